/*
 * Stores, reads and clears the key material held in the CryptographyKey table, each method opening
 * its own SQLite connection from the base class's connection string. Create adds a row, Get
 * returns the first row that the unordered query yields, and Delete empties the table. Nothing
 * stops a second Create from adding another row, and once there are several, the query does not
 * fix which one Get picks. Each database failure surfaces as a RepositoryException that wraps the
 * original DbException, and CloseResources runs in every finally block whether or not the
 * statement succeeded.
 */
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Repository;
using System;
using System.Data.Common;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public class CryptographyKeyRepository : SQLiteBaseRepository, ICryptographyKeyRepository
    {
        public void Create(CryptographyKeyDTO cryptographyKey)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = @"INSERT INTO CryptographyKey
                                                (Key
                                                ,IV
                                                ,Salt)
                                            VALUES
                                                (@key
                                                ,@iv
                                                ,@salt)";
                        cmd.Parameters.AddWithValue("key", cryptographyKey.Key);
                        cmd.Parameters.AddWithValue("iv", cryptographyKey.IV);
                        cmd.Parameters.AddWithValue("salt", cryptographyKey.Salt);

                        cmd.ExecuteNonQuery();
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
        }

        public CryptographyKeyDTO Get()
        {
            CryptographyKeyDTO cryptographyKey = null;

            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // Key is returned under the alias Keyy, so the reader below must look it
                        // up by that alias rather than by Key.
                        cmd.CommandText = @"SELECT
                                                Key AS Keyy
                                                ,IV
                                                ,Salt
                                            FROM 
                                                CryptographyKey";

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            // Only one row is read. With no row the method returns null. With
                            // several rows SQLite does not guarantee which comes first, since the
                            // query has no ORDER BY.
                            if (reader.Read())
                            {
                                cryptographyKey = new CryptographyKeyDTO();

                                // A NULL column becomes a null string, and any other value is
                                // turned into text with ToString.
                                cryptographyKey.IV = reader["IV"] == DBNull.Value ? null : reader["IV"].ToString();
                                cryptographyKey.Salt = reader["Salt"] == DBNull.Value ? null : reader["Salt"].ToString();
                                cryptographyKey.Key = reader["Keyy"] == DBNull.Value ? null : reader["Keyy"].ToString();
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
                // The value is returned after the finally block has run, so the connection has
                // already been passed to CloseResources.
                return cryptographyKey;
            }
        }

        public void Delete()
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // There is no WHERE clause, so every stored key row is removed, and an
                        // already empty table is not an error.
                        cmd.CommandText = @"DELETE FROM CryptographyKey";

                        cmd.ExecuteNonQuery();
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
        }
    }
}
