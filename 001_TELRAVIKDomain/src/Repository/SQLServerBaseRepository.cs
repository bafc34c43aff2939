/*
 * Base class for SQL Server repositories. It holds the configured connection-string name, looks
 * that name up in the application configuration, and closes connections that subclasses open.
 * Subclasses pass _connectionName to GetConnectionString and call CloseResources from their
 * finally blocks.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;
using TELRAVIK.Domain.Exceptions;

namespace TELRAVIK.Domain.Repository
{
    public abstract class SQLServerBaseRepository
    {
        public void CloseResources(SqlConnection conn)
        {
            // Close is skipped for a null or already closed connection, so this can run in finally
            // even when Open failed.
            if (conn != null && conn.State != System.Data.ConnectionState.Closed)
                conn.Close();

            conn = null;
        }

        public string GetConnectionString(string connectionName)
        {
            if (connectionName == null)
            {
                throw new RepositoryException("ConnectionString not found.");
            }
            else
            {
                string connection = ConfigurationManager.ConnectionStrings[connectionName].ToString();

                if (String.IsNullOrEmpty(connection))
                    throw new RepositoryException("ConnectionString not found.");

                return connection;
            }
        }


        /// <summary>
        /// Nome da connection string no arquivo de configuração.
        /// </summary>
        protected string _connectionName = "NIWebService";

    } // class

} // namespace
