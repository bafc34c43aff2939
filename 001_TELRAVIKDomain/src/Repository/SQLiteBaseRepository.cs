/*
 * Base class for SQLite repositories. It builds a connection string that points at a database file
 * under the machine's common application data folder, and reads the file path back out of that
 * string. ClearDatabase uses that path to delete the file, and CloseResources closes connections
 * that subclasses open. The connection name passed in is only checked for null and does not change
 * the resulting string.
 */
using System;
using System.Data.SQLite;
using TELRAVIK.Domain.Exceptions;
using System.Web;
using System.IO;
using System.Data.SqlClient;

namespace TELRAVIK.Domain.Repository
{
    public abstract class SQLiteBaseRepository
    {
        /// <summary>
        /// Nome da connectionString no arquivo app.config.
        /// </summary>
        protected string _connectionName = "NSForm";

        /// <summary>
        /// Apaga o arquivo do database.
        /// </summary>
        public virtual void ClearDatabase(string connectionName)
        {
            // Deleting the file removes the whole database. A missing file is skipped, so calling
            // this twice does no harm.
            var dataSource = this.GetDataSource(connectionName);

            if (File.Exists(dataSource))
                File.Delete(dataSource);
        }

        public void CloseResources(SQLiteConnection conn)
        {
            if (conn != null && conn.State != System.Data.ConnectionState.Closed)
                conn.Close();

            conn = null;
        }

        protected string GetDataSource(string connectionName)
        {
            var connString = this.GetConnectionString(connectionName);

            // Only the text before the first semicolon, the Data Source pair, is parsed. The
            // SQLite-specific keywords that follow never reach SqlConnectionStringBuilder, which
            // throws on keywords it does not support.
            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder(connString.Split(';')[0]);

            string dataSource = sqlConnectionStringBuilder.DataSource;

            if (String.IsNullOrEmpty(dataSource))
                throw new RepositoryException("Data Source not found.");

            return dataSource;
        }

        public string GetConnectionString(string connectionName)
        {
            if (connectionName == null)
            {
                throw new RepositoryException("ConnectionString not found.");
            }
            else
            {
                string dataSource = "";
                // On a typical Windows machine this folder is C:\ProgramData, so the data source
                // becomes a file named ns.sqlite in a fixed subfolder there.
                dataSource = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string connection = $"Data Source={dataSource}\\NutriSmart\\ns.sqlite;Version=3;foreign keys=true;Password=<database-password>;";


                if (String.IsNullOrEmpty(connection))
                    throw new RepositoryException("ConnectionString not found.");

                return connection;
            }
        }
    } // class
 
} // namespace
