using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System;
using System.Data.Common;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// Reads the cultures held in the Language table, each with the id that User.LanguageId
    /// stores.
    /// </summary>
    public class LanguageRepository : SQLiteBaseRepository, ILanguageRepository
    {
        /// <summary>
        /// Every culture name with its id, for example pt-BR = 1 and es-ES = 2. An empty table
        /// gives an empty dictionary, never null.
        /// </summary>
        public Language GetCmd()
        {
            Language language = new Language();

            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = @"SELECT Id
                                                ,CultureName
                                            FROM Language
                                            ORDER BY Id";

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Rows without a culture name cannot be chosen, so they are left
                                // out.
                                if (reader["CultureName"] != DBNull.Value)
                                {
                                    language.CulturesNames[reader["CultureName"].ToString()] = Convert.ToInt32(reader["Id"]);
                                }
                            }
                        }
                    }
                }
                catch (DbException dbex)
                {
                    throw new RepositoryException(dbex.Message, dbex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }

            return language;
        }
    }
}
