/*
 * Stores and reads the history of nutritional-restriction versions in the
 * NutritionalRestrictionsUpdate table of the SQLite database. DoBackup opens its own connection
 * and passes the insert to CreateVersionCmd. Callers that already hold a connection and
 * transaction can call CreateVersionCmd directly instead. Both paths leave the generated row id on
 * the object passed in. GetLastVersion reads back a single row, ranked by version, then download
 * date, then id. The two self-opening methods report database errors as RepositoryException with
 * the original DbException inside, and release the connection through CloseResources in finally.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System;
using System.Data.Common;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// Records each nutritional-restriction version this machine received or imported as a new
    /// row, with the version number it came with; the newest version is chosen when reading. The
    /// restriction values themselves live in RestrictionDefault.
    /// </summary>
    public class NutritionalRestrictionsUpdateRepositorySQLite : SQLiteBaseRepository, INutritionalRestrictionsUpdateRepositorySQLite
    {
        /// <summary>
        /// Inserts one version row on a fresh connection without an explicit transaction, so the
        /// insert commits on its own as soon as the command finishes. On success the passed
        /// object's Id holds the new row id.
        /// </summary>
        public void DoBackup(NutritionalRestrictionsUpdate nutritionalRestrictionsUpdate)
        {
            // The using block disposes the connection after the finally block has run, whichever
            // path the try took.
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    CreateVersionCmd(nutritionalRestrictionsUpdate, conn);
                }
                catch (DbException dbex)
                {
                    // Only DbException is converted, so callers handle RepositoryException rather
                    // than a SQLite-specific type. The message is copied and the original is kept
                    // as the inner exception. Other exceptions, such as a NullReferenceException
                    // from a null argument inside CreateVersionCmd, pass through unchanged.
                    throw new RepositoryException(dbex.Message, dbex);
                }
                finally
                {
                    // Runs on success and on failure alike, including after the catch has built
                    // its RepositoryException.
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Same insert as DoBackup on a connection the caller owns and keeps open, so it can share
        /// the caller's transaction. A DbException reaches the caller unchanged. The new row id is
        /// set on the passed object.
        /// </summary>
        public void CreateVersionCmd(NutritionalRestrictionsUpdate nutritionalRestrictionsUpdate, DbConnection conn)
        {
            // The cast is needed because DbConnection.CreateCommand returns a plain DbCommand,
            // while AddWithValue and SQLiteDataReader belong to the SQLite types. Passing a
            // connection of another provider makes this cast throw InvalidCastException.
            using (SQLiteCommand cmd = (SQLiteCommand)conn.CreateCommand())
            {
                // One command holds two statements. The INSERT writes the row, then
                // last_insert_rowid() returns the rowid this connection inserted last. That value
                // is read back below as a one-row result named Id.
                cmd.CommandText = @"INSERT INTO NutritionalRestrictionsUpdate
                                                (LastUpdate
                                                ,DownloadDate
                                                ,RestrictionVersion)
                                            VALUES
                                                (@lastUpdate
                                                ,@downloadDate
                                                ,@restrictionVersion);
                                            SELECT last_insert_rowid() AS Id;";

                // A local import clears LastUpdate, so it is stored as NULL.
                if (nutritionalRestrictionsUpdate.LastUpdate.HasValue)
                {
                    cmd.Parameters.AddWithValue("lastUpdate", nutritionalRestrictionsUpdate.LastUpdate.Value);
                }
                else
                {
                    cmd.Parameters.AddWithValue("lastUpdate", DBNull.Value);
                }

                cmd.Parameters.AddWithValue("downloadDate", nutritionalRestrictionsUpdate.DownloadDate);
                cmd.Parameters.AddWithValue("restrictionVersion", nutritionalRestrictionsUpdate.RestrictionVersion);

                // ExecuteReader runs both statements; the INSERT yields no rows, so the row the
                // reader sees comes from the SELECT.
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // A NULL Id becomes 0. If no row is read at all, Id keeps whatever value
                        // it had before the call.
                        nutritionalRestrictionsUpdate.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the highest RestrictionVersion, then the latest DownloadDate. Returns null when
        /// nothing was recorded yet.
        /// </summary>
        public NutritionalRestrictionsUpdate GetLastVersion()
        {
            // Stays null when the table has no rows, so callers must check the result for null
            // before using it.
            NutritionalRestrictionsUpdate nutritionalRestrictionsUpdate = null;

            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // Example: stored rows with versions 2, 5 and 5. The two version-5 rows
                        // tie, so the one with the later DownloadDate wins. If those dates also
                        // match, the larger Id, the later insert, wins. LIMIT 1 returns only that
                        // row.
                        cmd.CommandText = @"SELECT Id
                                                ,LastUpdate
                                                ,DownloadDate
                                                ,RestrictionVersion
                                            FROM
                                                NutritionalRestrictionsUpdate
                                            ORDER BY
                                                RestrictionVersion DESC
                                                ,DownloadDate DESC
                                                ,Id DESC LIMIT 1";

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                nutritionalRestrictionsUpdate = new NutritionalRestrictionsUpdate();
                                nutritionalRestrictionsUpdate.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                                // BackupTypeEnum is not a column; every object read here is tagged
                                // NutritionalRestrictions.
                                nutritionalRestrictionsUpdate.BackupTypeEnum = BackupTypeEnum.NutritionalRestrictions;
                                // A NULL version reads as 0, which sorts below any positive
                                // version in the query above.
                                nutritionalRestrictionsUpdate.RestrictionVersion = reader["RestrictionVersion"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionVersion"]);

                                // When the column is NULL the property is left unset, so a row
                                // written without a LastUpdate comes back without one.
                                if (reader["LastUpdate"] != DBNull.Value)
                                {
                                    nutritionalRestrictionsUpdate.LastUpdate = Convert.ToDateTime(reader["LastUpdate"]);
                                }

                                // DownloadDate is likewise assigned only when the column holds a
                                // value; a NULL leaves the model's default.
                                if (reader["DownloadDate"] != DBNull.Value)
                                {
                                    nutritionalRestrictionsUpdate.DownloadDate = Convert.ToDateTime(reader["DownloadDate"]);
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

            return nutritionalRestrictionsUpdate;
        }
    }
}
