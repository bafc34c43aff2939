/*
 * Reads and writes the default bounds of the RestrictionDefault table in the SQLite database.
 * UpdateRestrictions overwrites Minn and Maxx row by row inside a single transaction. GetAll reads
 * every row back as RestrictionDefaultImportDTO, the same DTO type UpdateRestrictions takes, so a
 * GetAll result can be edited and passed straight back. GetAll also turns the numeric ProfileId
 * and NonLinearityPointId into text labels inside the SQL. Both methods open their own connection
 * and report a DbException as RepositoryException.
 */
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Exceptions;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// The default limits (Minn, Maxx) of every restriction, as they travel in a spreadsheet import
    /// or in a downloaded nutritional-restrictions version.
    /// </summary>
    public class RestrictionDefaultRepository : SQLiteBaseRepository, IRestrictionDefaultRepository
    {
        /// <summary>
        /// Writes each entry's Min and Max onto the default with its RestrictionId, all in one
        /// transaction: a failure keeps every stored default as it was. A null bound clears that
        /// limit; an id with no default changes nothing.
        /// </summary>
        public void UpdateRestrictions(List<RestrictionDefaultImportDTO> restrictions)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    // The transaction covers every UPDATE in the list. An empty list commits at
                    // once and changes nothing.
                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // A null list throws NullReferenceException here. The inner catch
                            // rolls back and rethrows it, and the outer catch lets it through
                            // unchanged because it is not a DbException.
                            foreach (var restriction in restrictions)
                            {
                                // Each entry gets its own command. Entries run in list order, so
                                // when the same RestrictionId appears twice, the last entry
                                // decides the stored bounds.
                                using (SQLiteCommand cmd = conn.CreateCommand())
                                {
                                    // Only Minn and Maxx change. Name, ProfileId and
                                    // NonLinearityPointId keep their stored values.
                                    cmd.CommandText = @"UPDATE RestrictionDefault SET
                                                            Minn = @min
                                                            ,Maxx = @max
                                                        WHERE Id = @id";

                                    cmd.Parameters.AddWithValue("id", restriction.RestrictionId);
                                    // The cast to object gives both branches of the conditional
                                    // one type. Example: Min = 12.5 binds 12.5, while Min = null
                                    // binds DBNull and writes NULL.
                                    cmd.Parameters.AddWithValue("min", restriction.Min.HasValue ? (object)restriction.Min.Value : DBNull.Value);
                                    cmd.Parameters.AddWithValue("max", restriction.Max.HasValue ? (object)restriction.Max.Value : DBNull.Value);

                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // Reached only after every UPDATE in the loop has run without an
                            // exception.
                            tran.Commit();
                        }
                        catch (Exception)
                        {
                            // Any exception, database or not, undoes the updates already run in
                            // this call before it is rethrown.
                            tran.Rollback();
                            throw;
                        }
                    }
                }
                catch (DbException dbex)
                {
                    // A DbException rethrown by the inner catch arrives here after the rollback
                    // and is wrapped.
                    throw new RepositoryException(dbex.Message, dbex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// One entry per default restriction, ordered by id, with its name, limits, and the profile
        /// and non-linearity point labelled as in the spreadsheet exports.
        /// </summary>
        public List<RestrictionDefaultImportDTO> GetAll()
        {
            // Returned empty, not null, when the table has no rows.
            List<RestrictionDefaultImportDTO> restrictions = new List<RestrictionDefaultImportDTO>();

            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // The CASE expressions turn ProfileId values 0–4 and NonLinearityPointId
                        // values 0–3 into labels, and any other value or NULL gives 'Indefinido'.
                        // Example: ProfileId 2 gives 'Nível 3', and NonLinearityPointId 0 gives
                        // 'Linear'.
                        cmd.CommandText = @"SELECT
                                                r.Id AS RestrictionId
                                                ,r.Name AS NutrientName
                                                ,r.Minn
                                                ,r.Maxx
                                                ,CASE WHEN r.ProfileId = 0 THEN 'Default'
                                                      WHEN r.ProfileId = 1 THEN 'Nível 4'
                                                      WHEN r.ProfileId = 2 THEN 'Nível 3'
                                                      WHEN r.ProfileId = 3 THEN 'Nível 2'
                                                      WHEN r.ProfileId = 4 THEN 'Nível 1'
                                                      ELSE 'Indefinido' END AS 'Profile'
                                                ,CASE WHEN r.NonLinearityPointId = 0 THEN 'Linear'
                                                      WHEN r.NonLinearityPointId = 1 THEN 'DryMatter'
                                                      WHEN r.NonLinearityPointId = 2 THEN 'CaPerP'
                                                      WHEN r.NonLinearityPointId = 3 THEN 'PDRPerMCP'
                                                      ELSE 'Indefinido' END AS 'NonLinearityPoint'
                                            FROM RestrictionDefault r
                                            ORDER BY r.Id";

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                RestrictionDefaultImportDTO restriction = new RestrictionDefaultImportDTO();

                                // NULLs are mapped per type: 0 for the id, null for text, and null
                                // for Min and Max. A missing bound therefore stays distinguishable
                                // from a bound of 0, and writes back as NULL through
                                // UpdateRestrictions.
                                restriction.RestrictionId = reader["RestrictionId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionId"]);
                                restriction.NutrientName = reader["NutrientName"] == DBNull.Value ? null : reader["NutrientName"].ToString();
                                restriction.Min = reader["Minn"] == DBNull.Value ? (double?)null : Convert.ToDouble(reader["Minn"]);
                                restriction.Max = reader["Maxx"] == DBNull.Value ? (double?)null : Convert.ToDouble(reader["Maxx"]);
                                // Each CASE has an ELSE branch, so these two columns always hold
                                // text; the DBNull checks only guard the conversion.
                                restriction.Profile = reader["Profile"] == DBNull.Value ? null : reader["Profile"].ToString();
                                restriction.NonLinearityPoint = reader["NonLinearityPoint"] == DBNull.Value ? null : reader["NonLinearityPoint"].ToString();

                                restrictions.Add(restriction);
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

            return restrictions;
        }
    }
}
