/*
 * Reads, writes and clears the key, IV and salt strings kept in dbo.CryptographyKey, each method
 * on its own connection. Delete and Create run as separate statements, not in one transaction, so
 * a failure between them can leave the table empty. SqlExceptions come out as RepositoryException,
 * or as DuplicateKeyRepositoryException for error 2627 on insert.
 */
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Enums;
using System.Data.SqlClient;
using TELRAVIK.Domain.Exceptions;
using System.Data.Common;
using TELRAVIK.Domain.DTO;

namespace TELRAVIK.Domain.Repository.Implementation.SQLServer
{
    /// <summary>
    /// Stores a single set of key material in dbo.CryptographyKey; callers Delete before Create to
    /// keep exactly one row.
    /// </summary>
    public class CryptographyKeyRepository : SQLServerBaseRepository, ICryptographyKeyRepository
    {
        /// <summary>
        /// Inserts one row and adds it to whatever rows are already there; this method removes
        /// nothing.
        /// </summary>
        public void Create(CryptographyKeyDTO cryptographyKey)
        {
            using (SqlConnection conn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        // Key is bracketed because KEY is a reserved word in T-SQL.
                        cmd.CommandText = @"INSERT INTO dbo.[CryptographyKey]
                                                ([Key]
                                                ,IV
                                                ,Salt)
                                            VALUES
                                                (@key
                                                ,@iv
                                                ,@salt)";
                        // SqlClient drops a parameter whose value is null, so null is sent as DBNull.
                        cmd.Parameters.AddWithValue("key", (object)cryptographyKey.Key ?? System.DBNull.Value);
                        cmd.Parameters.AddWithValue("iv", (object)cryptographyKey.IV ?? System.DBNull.Value);
                        cmd.Parameters.AddWithValue("salt", (object)cryptographyKey.Salt ?? System.DBNull.Value);

                        // The affected-row count is ignored; failure shows only as an exception.
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlException sql)
                {
                    // 2627 means the insert broke a primary key or unique constraint on the table.
                    if (sql.Number == 2627)
                    {
                        throw new DuplicateKeyRepositoryException(sql.Message, sql);
                    }
                    throw new RepositoryException(sql.Message, sql);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Returns null when the table is empty.
        /// </summary>
        public CryptographyKeyDTO Get()
        {
            CryptographyKeyDTO cryptographyKey = null;

            using (SqlConnection conn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        // The column comes back under the alias Keyy, the name the reader uses
                        // below. There is no ORDER BY, so when several rows are stored, which one
                        // TOP 1 returns is not defined.
                        cmd.CommandText = @"SELECT TOP 1
                                                [Key] AS Keyy
                                                ,IV
                                                ,Salt
                                            FROM 
                                                dbo.[CryptographyKey]";

                        using (SqlDataReader rd = cmd.ExecuteReader())
                        {
                            if (rd.Read())
                            {
                                cryptographyKey = new CryptographyKeyDTO();
                                // NULL columns become null strings. Other values pass through
                                // ToString, so the DTO holds the text the columns store.
                                cryptographyKey.IV = rd["IV"] == System.DBNull.Value ? null : rd["IV"].ToString();
                                cryptographyKey.Salt = rd["Salt"] == System.DBNull.Value ? null : rd["Salt"].ToString();
                                cryptographyKey.Key = rd["Keyy"] == System.DBNull.Value ? null : rd["Keyy"].ToString();
                            }
                        }
                    }
                }
                catch (SqlException sql)
                {
                    throw new RepositoryException(sql.Message, sql);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
            return cryptographyKey;
        }

        /// <summary>
        /// Removes every row.
        /// </summary>
        public void Delete()
        {
            using (SqlConnection conn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        // An empty table is not an error here; the statement then affects zero
                        // rows.
                        cmd.CommandText = @"DELETE dbo.[CryptographyKey]";

                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlException sql)
                {
                    throw new RepositoryException(sql.Message, sql);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }
    }

}
