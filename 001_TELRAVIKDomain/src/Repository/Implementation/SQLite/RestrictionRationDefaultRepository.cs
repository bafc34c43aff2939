/*
 * Reads default ration restrictions and their nutrients from SQLite, either filtered for one
 * formulation or in full for export. List joins each default restriction to its ration settings
 * and nutrients. It filters by profile, ration category and consumption, then folds the result,
 * one row per nutrient and override, into one Restriction per id, attaching any per-formulation
 * Min/Max override found through a left join. GetRestrictionRationDefaultExport runs a similar
 * join with no filter and returns one flat DTO per row, with ids turned into text labels inside
 * the SQL. Both methods open their own connection per call, wrap DbException in
 * RepositoryException and pass the connection to CloseResources in finally.
 */
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// SQLite implementation of IRestrictionRationDefaultRepository. It takes connection lookup
    /// through GetConnectionString(_connectionName) and CloseResources from SQLiteBaseRepository,
    /// and keeps no state of its own between calls.
    /// </summary>
    public class RestrictionRationDefaultRepository : SQLiteBaseRepository, IRestrictionRationDefaultRepository
    {

        /// <summary>
        /// Returns restrictions keyed by RestrictionDefault id. Because the query joins nutrients
        /// and left-joins Restriction rows, one restriction spans several rows. For example,
        /// restriction 7 with nutrients A and B and two override rows (Min, Max) yields 2 x 2 = 4
        /// rows. These collapse into one entry holding two nutrients and an override with both
        /// bounds. rationFormulationn must not be null: its Id selects the overrides, and its
        /// category and consumption select the defaults.
        /// </summary>
        public IDictionary<int, Restriction> List(ProfileEnum profile, RationFormulationn rationFormulationn)
        {
            // Accumulator shared by all rows; an entry is created on the first row for an id and
            // reused by later rows with the same id.
            IDictionary<int, Restriction> restrictionsDic = new Dictionary<int, Restriction>();
            using (var sQLiteConnection = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    sQLiteConnection.Open();
                    using (var sQLiteCommand = sQLiteConnection.CreateCommand())
                    {
                        // The LEFT JOIN keeps defaults that have no override for this formulation,
                        // leaving the rr columns NULL; the ORDER BY fixes the order in which
                        // nutrients are added to each restriction.
                        var queryString = @"SELECT  
                                              r.Id AS RestrictionId
                                              ,n.Id AS NutrientId
                                              ,n.ColumnName AS NutrientColumnName
                                              ,n.Name AS NutrientName
                                              ,n.UnitId AS NutrientUnitId
                                              ,rdn.Orderr
                                              ,r.Minn
                                              ,r.Maxx
                                              ,r.Expression
                                              ,r.Name AS ExpressionName
                                              ,n.ColumnOrder
                                              ,n.ViewerOrder
                                              ,n.MultiplicationFactor
                                              ,n.IsEditable
                                              ,r.NonLinearityPointId
                                              ,r.RestrictionTypeId
                                              ,n.TypeNutrientId
                                              ,rr.Id AS RestrictionFormulationnId                                                
                                              ,rr.Value
                                              ,rr.RestrictionValueTypeId
                                        FROM RestrictionDefault r
                                            INNER JOIN RestrictionRationDefault rd
                                        ON rd.RestrictionDefaultId = r.Id
                                        INNER JOIN RestrictionRationDefaultNutrient rdn
                                           ON rd.Id = rdn.RestrictionRationDefaultId
                                        INNER JOIN Nutrient n
                                            ON rdn.NutrientId = n.Id
                                        LEFT JOIN Restriction rr
                                            ON rr.FormulationnId = @formulationnId
                                            AND rr.RestrictionDefaultId = r.Id
                                        WHERE r.ProfileId = @profileId
                                            AND rd.RationCategoryId = @rationCategory
                                            AND rd.Consumption = @consumption
                                        ORDER BY
                                            rd.Id ASC
                                            ,rdn.Orderr ASC 
                                            ,n.ColumnOrder ASC";

                        sQLiteCommand.CommandText = queryString;

                        // Enums are bound as their integer values to match the id columns;
                        // consumption is compared with equality in SQL, so it must match the
                        // stored value exactly.
                        sQLiteCommand.Parameters.AddWithValue("profileId", (int)profile);
                        sQLiteCommand.Parameters.AddWithValue("rationCategory", (int)rationFormulationn.RationCategoryEnum);
                        sQLiteCommand.Parameters.AddWithValue("consumption", rationFormulationn.Consumption);
                        sQLiteCommand.Parameters.AddWithValue("formulationnId", rationFormulationn.Id);

                        using (var sQLiteDataReader = sQLiteCommand.ExecuteReader())
                        {
                            while (sQLiteDataReader.Read())
                            {
                                // Null ids fall back to 0, so such rows would group under key 0; a
                                // RestrictionFormulationnId of 0 is later read as no matching
                                // override row.
                                var restrictionId = sQLiteDataReader["RestrictionId"] == DBNull.Value ? 0 : Convert.ToInt32(sQLiteDataReader["RestrictionId"]);
                                var restrictionFormulationnId = sQLiteDataReader["RestrictionFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(sQLiteDataReader["RestrictionFormulationnId"]);

                                if (sQLiteDataReader["RestrictionTypeId"] != DBNull.Value)
                                    Convert.ToInt32(sQLiteDataReader["RestrictionTypeId"]);

                                Restriction restriction = null;

                                // First row for this id: the default fields are read only here, so
                                // the same values repeated on later rows of this restriction are
                                // not read again.
                                if (!restrictionsDic.ContainsKey(restrictionId))
                                {
                                    restriction = new Restriction();
                                    restriction.Id = restrictionId;
                                    restriction.Nutrient = new Dictionary<string, Nutrient>();
                                    restriction.Name = sQLiteDataReader["ExpressionName"] == DBNull.Value ? null : sQLiteDataReader["ExpressionName"].ToString();
                                    restriction.Expression = sQLiteDataReader["Expression"] == DBNull.Value ? null : sQLiteDataReader["Expression"].ToString();

                                    // NULL bounds stay null instead of becoming 0, keeping an
                                    // absent limit distinct from a zero limit.
                                    restriction.Min = sQLiteDataReader["Minn"] != DBNull.Value ? Convert.ToDouble(sQLiteDataReader["Minn"]) : (double?)null;
                                    restriction.Max = sQLiteDataReader["Maxx"] != DBNull.Value ? Convert.ToDouble(sQLiteDataReader["Maxx"]) : (double?)null;

                                    // When NonLinearityPointId is NULL the property keeps whatever
                                    // value the Restriction constructor gave it.
                                    if (sQLiteDataReader["NonLinearityPointId"] != DBNull.Value)
                                        restriction.RestrictionNonLinearityPoint = (RestrictionNonLinearityPointEnum)Convert.ToInt32(sQLiteDataReader["NonLinearityPointId"]);


                                    restrictionsDic.Add(restrictionId, restriction);
                                }
                                else
                                {
                                    restriction = restrictionsDic[restrictionId];
                                }

                                // The override object is created once, on the first row with a
                                // nonzero override id, and reused by the following rows, so Min
                                // and Max arriving on separate rows end up on the same object.
                                if(restrictionFormulationnId != 0 && restriction.RestrictionFormulationn == null)
                                {
                                    restriction.RestrictionFormulationn = new Restriction();
                                }

                                // Each Restriction row carries one value tagged by
                                // RestrictionValueTypeId; only the Min and Max tags are applied.
                                // If the same tag occurs twice, the later row in query order
                                // overwrites the earlier one. The null check on
                                // RestrictionFormulationn skips rows processed before any override
                                // object exists.
                                if(sQLiteDataReader["RestrictionValueTypeId"] != DBNull.Value)
                                {
                                    var restrictionValueTypeEnum = (RestrictionValueTypeEnum)Convert.ToInt32(sQLiteDataReader["RestrictionValueTypeId"]);
                                    // A NULL Value sets that bound on the override to null rather
                                    // than 0.
                                    double? value = sQLiteDataReader["Value"] != DBNull.Value ? Convert.ToDouble(sQLiteDataReader["Value"]) : (double?)null;

                                    if(restrictionValueTypeEnum == RestrictionValueTypeEnum.Min && restriction.RestrictionFormulationn != null)
                                    {
                                        restriction.RestrictionFormulationn.Min = value;
                                    }
                                    else if(restrictionValueTypeEnum == RestrictionValueTypeEnum.Max && restriction.RestrictionFormulationn != null)
                                    {
                                        restriction.RestrictionFormulationn.Max = value;
                                    }
                                
                                }

                                // Nutrients are keyed by column name, so a nutrient repeated
                                // across the override rows of the same restriction is added only
                                // once, from the first row that carries it.
                                var nutrientColumnName = sQLiteDataReader["NutrientColumnName"] == DBNull.Value ? null : sQLiteDataReader["NutrientColumnName"].ToString();
                                if (!restriction.Nutrient.ContainsKey(nutrientColumnName))
                                {

                                    var nutrient = new Nutrient();
                                    // Missing numeric columns default to 0, a missing IsEditable
                                    // to false, and a missing name to null.
                                    nutrient.Id = sQLiteDataReader["NutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(sQLiteDataReader["NutrientId"]);
                                    nutrient.ColumnOrder = sQLiteDataReader["ColumnOrder"] == DBNull.Value ? 0 : Convert.ToInt32(sQLiteDataReader["ColumnOrder"]);
                                    nutrient.ViewerOrder = sQLiteDataReader["ViewerOrder"] == DBNull.Value ? 0 : Convert.ToInt32(sQLiteDataReader["ViewerOrder"]);
                                    nutrient.MultiplicationFactor = sQLiteDataReader["MultiplicationFactor"] == DBNull.Value ? 0 : Convert.ToDouble(sQLiteDataReader["MultiplicationFactor"]);
                                    nutrient.ColumnName = nutrientColumnName;
                                    nutrient.Name = sQLiteDataReader["NutrientName"] == DBNull.Value ? null : sQLiteDataReader["NutrientName"].ToString();                                    
                                    nutrient.IsEditable = sQLiteDataReader["IsEditable"] != DBNull.Value && Convert.ToBoolean(sQLiteDataReader["IsEditable"]);                                    
                                    // Unit and nutrient type are assigned only when their columns
                                    // are present; otherwise the Nutrient keeps its constructed
                                    // values.
                                    if (sQLiteDataReader["NutrientUnitId"] != DBNull.Value)
                                        nutrient.Unit = ((UnitEnum)sQLiteDataReader["NutrientUnitId"]);

                                    if (sQLiteDataReader["TypeNutrientId"] != DBNull.Value)
                                        nutrient.NutrientTypeEnum = ((NutrientTypeEnum)Convert.ToInt32(sQLiteDataReader["TypeNutrientId"]));

                                    restriction.Nutrient.Add(nutrientColumnName, nutrient);
                                }
                            }
                        }
                    }
                }
                catch (System.Data.Common.DbException ex)
                {
                    // Database errors reach callers as RepositoryException with the original as
                    // inner exception; exceptions of other types are not caught here and pass
                    // through unchanged.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // CloseResources runs on both success and failure, before the using block
                    // disposes the connection.
                    CloseResources(sQLiteConnection);
                }
            }

            // An empty dictionary is returned when no default matches the profile, category and
            // consumption.
            return restrictionsDic;
        }

        /// <summary>
        /// Returns every default restriction with its nutrients as flat rows, one DTO per
        /// restriction and nutrient pair, without grouping or filtering. A restriction with three
        /// nutrients therefore contributes three DTOs repeating the same Min, Max and labels.
        /// </summary>
        public List<RestrictionRationDefaultImportDTO> GetRestrictionRationDefaultExport()
        {
            string connectionString = base.GetConnectionString(base._connectionName);
            List<RestrictionRationDefaultImportDTO> restrictionRationDefaultList = new List<RestrictionRationDefaultImportDTO>();

            using (SQLiteConnection sQLiteConnection = new SQLiteConnection(connectionString))
            {
                try
                {
                    sQLiteConnection.Open();
                    using (SQLiteCommand sQLiteCommand = sQLiteConnection.CreateCommand())
                    {
                        // The CASE expressions turn ids into display labels. ProfileId 0 to 4 and
                        // NonLinearityPointId 0 to 3 have labels, with 'Indefinido' for any other
                        // value, while an unknown RationCategoryId gives NULL. Sorting uses these
                        // label strings, so profiles come out in text order rather than id order:
                        // ProfileId 0, 4, 3, 2, 1, since 'Default' sorts before 'Nível 1'.
                        string queryString = @"SELECT
                                                 r.Id AS RestrictionId    
                                                ,n.Name AS NutrientName
                                                ,r.Minn
                                                ,r.Maxx
                                                ,CASE WHEN r.ProfileId = 0 THEN 'Default' 
                                                      WHEN r.ProfileId = 1 THEN 'Nível 4' 
                                                      WHEN r.ProfileId = 2 THEN 'Nível 3'
                                                      WHEN r.ProfileId = 3 THEN 'Nível 2'
                                                      WHEN r.ProfileId = 4 THEN 'Nível 1'
                                                      ELSE 'Indefinido' END AS 'Profile'
                                                ,rd.Consumption
                                                ,CASE WHEN rd.RationCategoryId = 0 THEN 'Default' 
                                                      WHEN rd.RationCategoryId = 1 THEN 'Creep e Bezerro' 
                                                      WHEN rd.RationCategoryId = 2 THEN 'Recria e Engorda'
                                                      ELSE NULL END AS 'RationCategory'
	                                            ,CASE WHEN r.NonLinearityPointId = 0 THEN 'Linear' 
                                                      WHEN r.NonLinearityPointId = 1 THEN 'DryMatter' 
                                                      WHEN r.NonLinearityPointId = 2 THEN 'CaPerP'
                                                      WHEN r.NonLinearityPointId = 3 THEN 'PDRPerMCP'
                                                      ELSE 'Indefinido' END AS 'NonLinearityPoint'
                                            FROM RestrictionDefault r
                                            INNER JOIN RestrictionRationDefault rd
                                                ON rd.RestrictionDefaultId = r.Id
                                            INNER JOIN RestrictionRationDefaultNutrient rdn
                                                ON rd.Id = rdn.RestrictionRationDefaultId
                                            INNER JOIN Nutrient n
                                                ON rdn.NutrientId = n.Id
                                            ORDER BY  Profile, Consumption, RationCategory ASC";

                        // The query has no parameters, so the result is the same for every call
                        // until the tables change.
                        sQLiteCommand.CommandText = queryString;

                        using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
                        {
                            while (sQLiteDataReader.Read())
                            {
                                RestrictionRationDefaultImportDTO restrictionRationDefaultDTO = new RestrictionRationDefaultImportDTO();

                                // Min, Max and Consumption keep NULL as null; an unknown
                                // RationCategory arrives as DBNull and becomes a null string,
                                // while unknown profile and non-linearity ids arrive as the
                                // 'Indefinido' text.
                                restrictionRationDefaultDTO.RestrictionId = sQLiteDataReader["RestrictionId"] == DBNull.Value ? 0 : Convert.ToInt32(sQLiteDataReader["RestrictionId"]);
                                restrictionRationDefaultDTO.NutrientName = sQLiteDataReader["NutrientName"] == DBNull.Value ? null : sQLiteDataReader["NutrientName"].ToString();
                                restrictionRationDefaultDTO.Min = sQLiteDataReader["Minn"] != DBNull.Value ? Convert.ToDouble(sQLiteDataReader["Minn"]) : (double?)null;
                                restrictionRationDefaultDTO.Max = sQLiteDataReader["Maxx"] != DBNull.Value ? Convert.ToDouble(sQLiteDataReader["Maxx"]) : (double?)null;
                                restrictionRationDefaultDTO.Profile = sQLiteDataReader["Profile"] == DBNull.Value ? null : sQLiteDataReader["Profile"].ToString();
                                restrictionRationDefaultDTO.Consumption = sQLiteDataReader["Consumption"] != DBNull.Value ? Convert.ToDouble(sQLiteDataReader["Consumption"]) : (double?)null;
                                restrictionRationDefaultDTO.RationCategory = sQLiteDataReader["RationCategory"] == DBNull.Value ? null : sQLiteDataReader["RationCategory"].ToString();
                                restrictionRationDefaultDTO.NonLinearityPoint = sQLiteDataReader["NonLinearityPoint"] == DBNull.Value ? null : sQLiteDataReader["NonLinearityPoint"].ToString();

                                // Rows are appended in reader order, so the list follows the SQL
                                // ORDER BY.
                                restrictionRationDefaultList.Add(restrictionRationDefaultDTO);
                            }
                        }

                    }
                }
                catch (System.Data.Common.DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(sQLiteConnection);
                }
            }

            // Rows tied on all three sort keys come in whatever order SQLite returns them; an
            // empty list is returned when the tables hold no joined rows.
            return restrictionRationDefaultList;
        }
    }
}
