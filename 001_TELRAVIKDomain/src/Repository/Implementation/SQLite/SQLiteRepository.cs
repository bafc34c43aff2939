/*
 * Creates and upgrades the application's SQLite database file. InitializeDatabase builds a missing
 * or empty file from the Schema.sql resource embedded in the assembly, then always calls
 * MigrateToV3. MigrateToV3 backs the file up and adds tables and columns when the
 * Language.CultureName column is absent, and afterwards inserts seed rows that are not yet
 * present. IsColumnExist and IsValuesColumnExist probe the schema and data, and ApplyMigrateToV3
 * runs a list of SQL statements on one connection, reporting success as a bool and errors through
 * the EventLog delegate.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Resources.Languages;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Infrastructure.IO;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public partial class SQLiteRepository : SQLiteBaseRepository, ISQLiteRepository
    {
        /// <summary>Assinatura método de registro de eventos</summary>
        public delegate void EventLog(string message, EventLogEntryType type);

        #region public methods

        /// <summary>
        /// Creates the folder and the database from the embedded Schema.sql when the file is
        /// missing or empty (0 bytes, as a connection opened before the schema leaves it), then
        /// brings the file up to date with MigrateToV3. Progress goes to the log file;
        /// a failure throws, since nothing works without the database.
        /// </summary>
        public void InitializeDatabase(string connectionName)
        {
            // Adapts Log.Write to the EventLog signature by prefixing the entry type, so migration
            // messages land in the log file.
            EventLog eventLog = (message, type) => Log.Write($"{type}: {message}");

            var strPath = GetDataSource(connectionName);
            if (!File.Exists(strPath) || new FileInfo(strPath).Length == 0)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(strPath));

                var assembly = typeof(SQLiteRepository).Assembly;
                string schema;
                // Takes the first manifest resource whose name ends with .Schema.sql; First throws
                // InvalidOperationException if there is none.
                using (var stream = assembly.GetManifestResourceStream(assembly.GetManifestResourceNames().First(n => n.EndsWith(".Schema.sql"))))
                using (var reader = new StreamReader(stream))
                {
                    schema = reader.ReadToEnd();
                }

                // A half-made file would pass for a database on the next start, so it is removed.
                if (!ApplyMigrateToV3(GetConnectionString(connectionName), new List<string> { schema }, eventLog))
                {
                    ClearDatabase(connectionName);
                    throw new RepositoryException(StringsWords.ErrorInternal);
                }
            }

            // Runs for new and existing files alike, so a freshly created file goes through the
            // same column checks and seed inserts.
            if (!MigrateToV3(connectionName, eventLog))
                throw new RepositoryException(StringsWords.ErrorInternal);
        }

        /// <summary>
        /// Returns false only when a batch of DDL or DML statements fails. When the folder or file
        /// is missing, it does nothing and returns true.
        /// </summary>
        public bool MigrateToV3(string connectionName, EventLog eventLog)
        {
            eventLog("Inicio do processo de atualização do modelo de dados V3", EventLogEntryType.Information);

            var strPath = GetDataSource(connectionName);
            var strConn = GetConnectionString(connectionName);
            if (Directory.Exists(Path.GetDirectoryName(strPath)) && File.Exists(strPath))
            {
                // Language.CultureName serves as the marker of the upgraded model: only when it is
                // absent is the file backed up and the DDL batch built.
                if (!IsColumnExist(strConn, "Language", "CultureName"))
                {
                    //Realiza cópia de segurança do banco antes de realizar os ajustes no modelo de dados.
                    var strNewFileName = $"{strPath}Backup{DateTime.Now.ToString("yyyyMMddHHmm")}";
                    // The backup sits next to the database, named by appending Backup and a
                    // yyyyMMddHHmm stamp to the path. File.Copy without overwrite throws if that
                    // name already exists, for instance on a second run within the same minute.
                    File.Copy(strPath, strNewFileName);
                    var fSecurity = File.GetAccessControl(strNewFileName);
                    // Grants the current account full control on the backup copy, so the ACL is
                    // replaced before the file's existence is checked.
                    fSecurity.SetAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().User,
                        FileSystemRights.FullControl,
                        AccessControlType.Allow));
                    File.SetAccessControl(strNewFileName, fSecurity);
                    // DDL runs only when the backup file is found; otherwise this block is skipped
                    // and execution goes on to the seed inserts.
                    if (File.Exists(strNewFileName))
                    {
                        eventLog($"Cópia de segurança do arquivo sqlite realizada com sucesso em {strNewFileName}.", EventLogEntryType.Information);

                        var lstSQLCommands = new List<string>();

                        //Language Table
                        if (!IsColumnExist(strConn, "Language", "CultureName"))
                        {
                            eventLog("Tabela Language, Coluna CultureName não foi identificado no modelo de dados", EventLogEntryType.Information);
                            // A missing Language table also reads as a missing column, since
                            // IsColumnExist returns false when the query fails, which is why
                            // creating the table is the step taken here.
                            lstSQLCommands.Add(@"CREATE TABLE Language 
                                                             (Id INTEGER IDENTITY,
                                                              CultureName TEXT,
                                                              CONSTRAINT PK_Idioma PRIMARY KEY (Id));");
                        }

                        //NutritionalRestrictionsUpdate Table
                        if (!IsColumnExist(strConn, "NutritionalRestrictionsUpdate", "DownloadDate"))
                        {
                            eventLog("Tabela NutritionalRestrictionsUpdate, Coluna DownloadDate não foi identificado no modelo de dados", EventLogEntryType.Information);
                            lstSQLCommands.Add(@"CREATE TABLE NutritionalRestrictionsUpdate
                                                                                  (Id INTEGER,
	                                                                                LastUpdate DATETIME,
	                                                                                DownloadDate DATETIME,
						                                                            RestrictionVersion INTEGER,
	                                                                                CONSTRAINT PK_NutritionalRestrictionsUpdate PRIMARY KEY (Id));");
                        }

                        //User Table
                        if (!IsColumnExist(strConn, "User", "LanguageId"))
                        {
                            eventLog("Tabela User, Coluna LanguageId não foi identificada no modelo de dados", EventLogEntryType.Information);
                            // The brackets quote User as a table name. The new column references
                            // Language(Id), which is created earlier in the same batch when
                            // needed.
                            lstSQLCommands.Add(@"ALTER TABLE [User] ADD column LanguageId INTEGER REFERENCES Language(Id);");
                        }

                        // A failure here returns false before any seed data is inserted.
                        if (ApplyMigrateToV3(strConn, lstSQLCommands, eventLog))
                        {
                            eventLog("Comandos DDL's aplicado com sucesso!", EventLogEntryType.SuccessAudit);
                        }
                        else
                        {
                            return false;
                        }
                        }
                }

                // Seed inserts run on every call where the file exists, each added only when its
                // marker row is missing. An empty list still runs through ApplyMigrateToV3 and
                // reports success.
                List<string> lstSQLDMLCommands = new List<string>();
                //Language
                if (!IsValuesColumnExist(strConn, "Language", "CultureName in ('pt-BR','es-ES')"))
                {
                    lstSQLDMLCommands.Add(@"INSERT INTO Language(Id, CultureName) VALUES (1, 'pt-BR'), (2, 'es-ES');");
                }

                //FormulationnFoodCategory
                if (!IsValuesColumnExist(strConn, "FormulationnFoodCategory", "FormulationnEnum = 1 and FoodCategoryTypeId = 0"))
                {
                    lstSQLDMLCommands.Add(@"INSERT INTO FormulationnFoodCategory(FormulationnEnum, FoodCategoryTypeId) VALUES  (1, 0),(2, 0),(3, 0);");
                }

                if (ApplyMigrateToV3(strConn, lstSQLDMLCommands, eventLog))
                {
                    eventLog("Comandos DML's aplicado com sucesso!", EventLogEntryType.SuccessAudit);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reports whether any row of tableName satisfies the raw WHERE text in
        /// conditionFieldValue, which is spliced into the SQL as given. Blank arguments throw
        /// ArgumentNullException, and any database error, such as a missing table, yields false.
        /// </summary>
        private bool IsValuesColumnExist(string strConnString, string tableName, string conditionFieldValue)
        {
            if (string.IsNullOrEmpty(strConnString))
                throw new ArgumentNullException("strConnString");
            if (String.IsNullOrEmpty(tableName))
                throw new ArgumentNullException("tableName");
            if (String.IsNullOrEmpty(conditionFieldValue))
                throw new ArgumentNullException("conditionFieldValue");

            using (SQLiteConnection cnn = new SQLiteConnection(strConnString))
            {
                try
                {
                    //open connection
                    cnn.Open();

                    using (var dbCommand = new SQLiteCommand(cnn))
                    {
                        dbCommand.CommandText = $"SELECT * FROM {tableName} Where {conditionFieldValue};";
                        using (var dr = dbCommand.ExecuteReader())
                        {
                            return dr.HasRows;
                        }
                    }
                }
                catch
                {
                    return false;
                }
                finally
                {
                    CloseResources(cnn);
                }
            }
        }

        /// <summary>
        /// Reads the column names from a one-row SELECT and compares them case-insensitively with
        /// fieldName, so an empty table still reports its columns. Blank arguments throw, and a
        /// query error, such as a missing table, returns false.
        /// </summary>
        private bool IsColumnExist(string strConnString, string tableName, string fieldName)
        {
            if (string.IsNullOrEmpty(strConnString))
                throw new ArgumentNullException("strConnString");
            if (String.IsNullOrEmpty(tableName))
                throw new ArgumentNullException("tableName");
            if (String.IsNullOrEmpty(fieldName))
                throw new ArgumentNullException("fieldName");

            using (SQLiteConnection cnn = new SQLiteConnection(strConnString))
            {
                try
                {
                    //open connection
                    cnn.Open();

                    using (var dbCommand = new SQLiteCommand(cnn))
                    {
                        dbCommand.CommandText = $"SELECT * FROM {tableName} LIMIT 1;";
                        using (var dr = dbCommand.ExecuteReader())
                        {
                            for (var i = 0; i < dr.FieldCount; i++)
                            {
                                if (!string.IsNullOrEmpty(dr.GetName(i)) && fieldName.ToUpper().Equals(dr.GetName(i).ToUpper()))
                                    return true;
                            }
                        }
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
                finally
                {
                    CloseResources(cnn);
                }               
            }
        }

        /// <summary>
        /// Executes the statements in list order on one connection and command. No transaction
        /// wraps them, so when one fails the earlier ones stay applied and the rest are skipped.
        /// The error message goes to eventLog if one is given, and false is returned.
        /// </summary>
        private bool ApplyMigrateToV3(string strConnString, List<string> lstDDLs, EventLog eventLog = null)
        {
            using (SQLiteConnection cnn = new SQLiteConnection(strConnString))
            {
                try
                {
                    //open connection
                    cnn.Open();
               
                    using (var dbCommand = new SQLiteCommand(cnn))
                    {
                        foreach (var sql in lstDDLs)
                        {
                            dbCommand.CommandText = sql;
                            dbCommand.ExecuteNonQuery();
                        }                                                
                    }
                    return true;
                }
                catch(Exception ex)
                {
                    eventLog?.Invoke($"Erro aplicando alterações: {ex.Message}", EventLogEntryType.SuccessAudit);
                    return false;
                }
                finally
                {
                    CloseResources(cnn);
                }               
            }
        }
        #endregion

    }
}
