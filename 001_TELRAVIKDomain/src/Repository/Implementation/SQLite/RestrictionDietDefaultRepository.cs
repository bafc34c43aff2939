/*
 * Loads default diet restrictions from a SQLite database and turns the joined rows into
 * restriction objects. The two List overloads run the same query for one profile and the phase of
 * a formulation. They fold the many rows a restriction produces into one Restriction that holds
 * its nutrients and any values saved for that formulation. GetRestrictionDietDefaultExport returns
 * a flat row-per-nutrient listing of every default restriction, with ids already turned into
 * display labels. Each method opens its own connection and wraps provider DbExceptions in
 * RepositoryException.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// Repository over the default restriction tables; the connection string comes from the base
    /// class using _connectionName, and no state is kept between calls beyond that name.
    /// </summary>
    public class RestrictionDietDefaultRepository : SQLiteBaseRepository, IRestrictionDietDefaultRepository
    {
        /// <summary>
        /// Builds a map from restriction id to Restriction for the given profile and the
        /// formulation's phase; saved per-formulation bounds go into RestrictionFormulationn. For
        /// example, a restriction over 2 nutrients with a saved Min row and a saved Max row arrives
        /// as 2 × 2 = 4 rows and yields one entry with 2 nutrients and both saved bounds.
        /// </summary>
        public IDictionary<int, Restriction> List(ProfileEnum profile, DietFormulationn dietFormulationn)
        {
            // Resolved on every call, so a change to the named connection is picked up by the next
            // call.
            var connectionString = GetConnectionString(_connectionName);

            // Keyed by restriction id; when the query returns no rows, the caller gets this empty
            // map rather than null.
            IDictionary<int, Restriction> listRestriction = new Dictionary<int, Restriction>();
            
            // Scoped to this call; the using block disposes the connection even when an exception
            // leaves the try.
            using (var connection = new SQLiteConnection(connectionString))
            {
                try
                {
                    connection.Open();

                    using (var command = connection.CreateCommand())
                    {
                        // The INNER JOINs give one row per restriction and nutrient in the phase;
                        // the LEFT JOIN multiplies that by each saved Restriction row for this
                        // formulation. A restriction with no saved values still appears once per
                        // nutrient, with NULL rr columns. Because every table is joined on its id,
                        // rows arrive grouped by rd.Id, then ordered by rdn.Orderr and
                        // n.ColumnOrder.
                        command.CommandText =
                                            @"SELECT
                                                r.Id AS RestrictionId     
                                                ,n.Id AS NutrientId
                                                ,n.ColumnName AS NutrientColumnName
                                                ,n.UnitId AS NutrientUnitId
                                                ,n.Name AS NutrientName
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
                                            INNER JOIN RestrictionDietDefault rd
                                                ON rd.RestrictionDefaultId = r.Id
                                            INNER JOIN RestrictionDietDefaultNutrient rdn
                                                ON rd.Id = rdn.RestrictionDietDefaultId
                                            INNER JOIN Nutrient n
                                                ON rdn.NutrientId = n.Id
                                            LEFT JOIN Restriction rr
                                                ON rr.FormulationnId = @formulationnId
                                                AND rr.RestrictionDefaultId = r.Id
                                            WHERE r.ProfileId = @profileId
                                                AND rd.PhaseId = @phaseId
                                            ORDER BY 
                                                rd.Id ASC
                                                ,rdn.Orderr ASC 
                                                ,n.ColumnOrder ASC";

                        // Values are bound as parameters, not spliced into the SQL; the enums are
                        // cast to int to match the integer ProfileId and PhaseId columns.
                        command.Parameters.AddWithValue("profileId", (int)profile);
                        command.Parameters.AddWithValue("phaseId", (int)dietFormulationn.PhaseEnum);
                        // The formulation's Id limits the LEFT JOIN to values saved for this
                        // formulation; an id with no saved rows just leaves the rr columns NULL.
                        command.Parameters.AddWithValue("formulationnId", dietFormulationn.Id);

                        // The reader is disposed before the command and the connection, in the
                        // reverse order of the using blocks.
                        using (var reader = (SQLiteDataReader)command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // A NULL id or type id falls back to 0, which for the type id
                                // leads to the default branch of the switch below unless 0 is one
                                // of the named cases.
                                var restrictionId = reader["RestrictionId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionId"]);
                                var restrictionTypeId = reader["RestrictionTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionTypeId"]);

                                Restriction restriction = null;

                                // Only the first row of each restriction builds the object; later
                                // rows for the same id reuse it and only add saved values and
                                // nutrients.
                                if (!listRestriction.ContainsKey(restrictionId))
                                {
                                    // The type id picks the subclass. Energy and Protein
                                    // restrictions get formulation-dependent data from their own
                                    // setters, and Energy also keeps the profile. Any other id,
                                    // including one with no enum member, gives a plain
                                    // Restriction.
                                    switch ((RestrictionTypeEnum)restrictionTypeId)
                                    {
                                        case RestrictionTypeEnum.Energy:
                                            restriction = new RestrictionEnergy();
                                            ((RestrictionEnergy)restriction).SetEnergyAttribute(dietFormulationn);
                                            ((RestrictionEnergy)restriction).ProfileEnum = profile;
                                            break;
                                        case RestrictionTypeEnum.Protein:
                                            restriction = new RestrictionProtein();
                                            ((RestrictionProtein)restriction).SetProteinAttribute(dietFormulationn);
                                            break;
                                        default:
                                            restriction = new Restriction();
                                            break;
                                    }

                                    // Common fields are read from the first row only; the later
                                    // rows of the same restriction repeat these columns and are
                                    // not read again for them.
                                    restriction.Id = restrictionId;
                                    // A fresh nutrient map per restriction, filled as rows for
                                    // this id are read.
                                    restriction.Nutrient = new Dictionary<string, Nutrient>();
                                    restriction.Name = reader["ExpressionName"] == DBNull.Value ? null : reader["ExpressionName"].ToString();
                                    restriction.Expression = reader["Expression"] == DBNull.Value ? null : reader["Expression"].ToString();
                                    // A NULL bound stays null, so "no bound" is kept apart from a
                                    // bound of 0.
                                    restriction.Min = reader["Minn"] == DBNull.Value ? default(double?) : Convert.ToDouble(reader["Minn"]);
                                    restriction.Max = reader["Maxx"] == DBNull.Value ? default(double?) : Convert.ToDouble(reader["Maxx"]);
                                    restriction.RestrictionType = (RestrictionTypeEnum)restrictionTypeId;
                                    
                                    // When NonLinearityPointId is NULL,
                                    // RestrictionNonLinearityPoint keeps the value the Restriction
                                    // constructor leaves it.
                                    if (reader["NonLinearityPointId"] != DBNull.Value)
                                    {
                                        restriction.RestrictionNonLinearityPoint = (RestrictionNonLinearityPointEnum)Convert.ToInt32(reader["NonLinearityPointId"]);
                                    }

                                    listRestriction.Add(restrictionId, restriction);
                                }
                                else
                                {
                                    restriction = listRestriction[restrictionId];
                                }

                                // The id of the saved row is 0 when the LEFT JOIN matched nothing,
                                // so no RestrictionFormulationn is created for restrictions that
                                // have no saved values.
                                var spreadSheetRestrictionFormulationnId = reader["RestrictionFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionFormulationnId"]);
                                if (spreadSheetRestrictionFormulationnId != 0)
                                {
                                    // Created once and then reused, so a Min from one row and a
                                    // Max from another row end up on the same object.
                                    if (restriction.RestrictionFormulationn == null) restriction.RestrictionFormulationn = new Restriction();
                                }

                                // Only Min and Max value types are copied, and only when a
                                // RestrictionFormulationn exists; any other value type is ignored.
                                // A NULL Value sets the matching bound to null.
                                if (reader["RestrictionValueTypeId"] != DBNull.Value)
                                {
                                    var restrictionValueTypeEnum = (RestrictionValueTypeEnum)Convert.ToInt32(reader["RestrictionValueTypeId"]);
                                    var value = reader["Value"] == DBNull.Value ? default(double?) : Convert.ToDouble(reader["Value"]);

                                    if (restrictionValueTypeEnum == RestrictionValueTypeEnum.Min && restriction.RestrictionFormulationn != null)
                                    {
                                        restriction.RestrictionFormulationn.Min = value;
                                    }
                                    else if (restrictionValueTypeEnum == RestrictionValueTypeEnum.Max && restriction.RestrictionFormulationn != null)
                                    {
                                        restriction.RestrictionFormulationn.Max = value;
                                    }
                                }

                                // Nutrients are deduplicated by column name, so the repeats that
                                // the LEFT JOIN makes (one per saved row) are skipped. In the
                                // 4-row example, rows 1 and 2 add the two nutrients and rows 3 and
                                // 4 find them already present.
                                string columnName = reader["NutrientColumnName"] == DBNull.Value ? null : reader["NutrientColumnName"].ToString();
                                if (!restriction.Nutrient.ContainsKey(columnName))
                                {
                                    Nutrient nutrient = new Nutrient();
                                    nutrient.Id = reader["NutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["NutrientId"]);
                                    nutrient.ColumnName = columnName;
                                    nutrient.ViewerOrder = reader["ViewerOrder"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ViewerOrder"]);
                                    nutrient.ColumnOrder = reader["ColumnOrder"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ColumnOrder"]);
                                    // NULL numeric columns become 0, and a NULL IsEditable becomes
                                    // false.
                                    nutrient.MultiplicationFactor = reader["MultiplicationFactor"] == DBNull.Value ? 0 : Convert.ToDouble(reader["MultiplicationFactor"]);
                                    nutrient.Name = reader["NutrientName"] == DBNull.Value ? null : reader["NutrientName"].ToString();
                                    nutrient.IsEditable = reader["IsEditable"] != DBNull.Value && Convert.ToBoolean(reader["IsEditable"]);

                                    // Unit and nutrient type keep the Nutrient object's initial
                                    // values when their columns are NULL.
                                    if (reader["NutrientUnitId"] != DBNull.Value)
                                    {
                                        nutrient.Unit = (UnitEnum)reader["NutrientUnitId"];
                                    }

                                    if (reader["TypeNutrientId"] != DBNull.Value)
                                    {
                                        nutrient.NutrientTypeEnum = (NutrientTypeEnum)Convert.ToInt32(reader["TypeNutrientId"]);
                                    }

                                    restriction.Nutrient.Add(columnName, nutrient);
                                }
                            }
                        }
                    }
                }
                catch (DbException ex)
                {
                    // Only DbException is wrapped, with its message and the original as inner
                    // exception; conversion or cast errors from the row mapping propagate
                    // unchanged.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Runs on success and on failure, before the using block disposes the
                    // connection.
                    CloseResources(connection);
                }
            }

            // The map is complete only once the reader is exhausted, since a restriction's
            // nutrients and saved values can come from any of its grouped rows.
            return listRestriction;
        }

        /// <summary>
        /// Lists every default restriction-nutrient pair across all profiles and phases, with
        /// readable labels, and returns one DTO per row and not one per restriction.
        /// </summary>
        public List<RestrictionDietDefaultImportDTO> GetRestrictionDietDefaultExport()
        {
            var connectionString = GetConnectionString(_connectionName);
            // Empty, not null, when the tables hold no matching rows.
            List<RestrictionDietDefaultImportDTO> listRestriction = new List<RestrictionDietDefaultImportDTO>();

            using (var connection = new SQLiteConnection(connectionString))
            {
                try
                {
                    connection.Open();

                    using (var command = connection.CreateCommand())
                    {
                        // With no WHERE clause, every profile and phase is included. The CASE
                        // expressions turn the profile, phase and non-linearity ids into the
                        // labels written here, and any unlisted id gets the fallback label. ORDER
                        // BY uses the Profile and Phase aliases, so rows sort by label text rather
                        // than by numeric id, and the order within one profile and phase is not
                        // fixed.
                        command.CommandText = @"SELECT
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
                                                ,CASE WHEN rd.PhaseId = 0 THEN 'Default' 
		                                              WHEN rd.PhaseId = 1 THEN 'Adaptação' 
	  	                                              WHEN rd.PhaseId = 2 THEN 'Transição'
	  	                                              WHEN rd.PhaseId = 3 THEN 'Terminação'
	  	                                              ELSE 'Indefinido' END AS 'Phase'
                                                ,CASE WHEN r.NonLinearityPointId = 0 THEN 'Linear' 
		                                              WHEN r.NonLinearityPointId = 1 THEN 'DryMatter' 
	  	                                              WHEN r.NonLinearityPointId = 2 THEN 'CaPerP'
	  	                                              WHEN r.NonLinearityPointId = 3 THEN 'PDRPerMCP'
	  	                                              ELSE 'Indefinido' END AS 'NonLinearityPoint'
                                            FROM RestrictionDefault r
                                            INNER JOIN RestrictionDietDefault rd
                                                ON rd.RestrictionDefaultId = r.Id
                                            INNER JOIN RestrictionDietDefaultNutrient rdn
                                                ON rd.Id = rdn.RestrictionDietDefaultId
                                            INNER JOIN Nutrient n
                                                ON rdn.NutrientId = n.Id
                                            ORDER BY  Profile, Phase ASC";

                        using (var reader = (SQLiteDataReader)command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // A restriction covering three nutrients gives three DTOs with the
                                // same RestrictionId, Min and Max, and different NutrientName
                                // values.
                                RestrictionDietDefaultImportDTO restriction = new RestrictionDietDefaultImportDTO();
                                restriction.RestrictionId = reader["RestrictionId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionId"]);
                                restriction.NutrientName = reader["NutrientName"] == DBNull.Value ? null : reader["NutrientName"].ToString();
                                // NULL bounds stay null, as in List, so exported rows can show an
                                // empty bound rather than 0.
                                restriction.Min = reader["Minn"] == DBNull.Value ? default(double?) : Convert.ToDouble(reader["Minn"]);
                                restriction.Max = reader["Maxx"] == DBNull.Value ? default(double?) : Convert.ToDouble(reader["Maxx"]);
                                // These columns carry the labels from the SQL CASE expressions,
                                // not enum values, so they are only ever null if the CASE itself
                                // yields NULL.
                                restriction.Profile = reader["Profile"] == DBNull.Value ? null : reader["Profile"].ToString();
                                restriction.Phase = reader["Phase"] == DBNull.Value ? null : reader["Phase"].ToString();
                                restriction.NonLinearityPoint = reader["NonLinearityPoint"] == DBNull.Value ? null : reader["NonLinearityPoint"].ToString();

                                // Rows are added in reader order, so the list keeps the SQL label
                                // ordering.
                                listRestriction.Add(restriction);
                            }
                        }
                    }
                }
                catch (DbException ex)
                {
                    // Same wrapping as in List: only provider DbExceptions become
                    // RepositoryException.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Runs whether reading finished or threw, before the using block disposes the
                    // connection.
                    CloseResources(connection);
                }
            }

            // Returned only after all rows are read.
            return listRestriction;
        }

        /// <summary>
        /// Overload for a consolidated formulation. It runs the same query and the same row folding
        /// as the other List, and the consolidated object is passed to the Energy and Protein
        /// setters in place of the diet formulation.
        /// </summary>
        public IDictionary<int, Restriction> List(ProfileEnum profile, ConsolidatedDietFormulationn consolidatedDietFormulationn)
        {
            // Resolved per call from the base class, as in the other overload.
            var connectionString = GetConnectionString(_connectionName);

            // Keyed by restriction id, and empty when no rows match.
            IDictionary<int, Restriction> listRestriction = new Dictionary<int, Restriction>();

            using (var connection = new SQLiteConnection(connectionString))
            {
                try
                {
                    connection.Open();

                    using (var command = connection.CreateCommand())
                    {
                        // Same joins and ordering as the other overload. The saved values are
                        // matched on the consolidated formulation's Id through the same
                        // FormulationnId column.
                        command.CommandText =
                                            @"SELECT
                                                r.Id AS RestrictionId     
                                                ,n.Id AS NutrientId
                                                ,n.ColumnName AS NutrientColumnName
                                                ,n.UnitId AS NutrientUnitId
                                                ,n.Name AS NutrientName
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
                                            INNER JOIN RestrictionDietDefault rd
                                                ON rd.RestrictionDefaultId = r.Id
                                            INNER JOIN RestrictionDietDefaultNutrient rdn
                                                ON rd.Id = rdn.RestrictionDietDefaultId
                                            INNER JOIN Nutrient n
                                                ON rdn.NutrientId = n.Id
                                            LEFT JOIN Restriction rr
                                                ON rr.FormulationnId = @formulationnId
                                                AND rr.RestrictionDefaultId = r.Id
                                            WHERE r.ProfileId = @profileId
                                                AND rd.PhaseId = @phaseId
                                            ORDER BY 
                                                rd.Id ASC
                                                ,rdn.Orderr ASC 
                                                ,n.ColumnOrder ASC";

                        // The phase and id come from the consolidated formulation, so its
                        // PhaseEnum chooses which default restrictions load.
                        command.Parameters.AddWithValue("profileId", (int)profile);
                        command.Parameters.AddWithValue("phaseId", (int)consolidatedDietFormulationn.PhaseEnum);
                        command.Parameters.AddWithValue("formulationnId", consolidatedDietFormulationn.Id);

                        // Read forward only, one row at a time; grouping depends on the rows of a
                        // restriction sharing its id key.
                        using (var reader = (SQLiteDataReader)command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // A NULL id or type falls back to 0, as in the other overload.
                                var restrictionId = reader["RestrictionId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionId"]);
                                var restrictionTypeId = reader["RestrictionTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionTypeId"]);

                                Restriction restriction = null;

                                // The first row of a restriction creates it; later rows only add
                                // saved values and nutrients.
                                if (!listRestriction.ContainsKey(restrictionId))
                                {
                                    // Energy and Protein subtypes are filled from the consolidated
                                    // formulation; every other type id gives a base Restriction.
                                    switch ((RestrictionTypeEnum)restrictionTypeId)
                                    {
                                        case RestrictionTypeEnum.Energy:
                                            restriction = new RestrictionEnergy();
                                            ((RestrictionEnergy)restriction).SetEnergyAttribute(consolidatedDietFormulationn);
                                            ((RestrictionEnergy)restriction).ProfileEnum = profile;                                            
                                            break;
                                        case RestrictionTypeEnum.Protein:
                                            restriction = new RestrictionProtein();
                                            ((RestrictionProtein)restriction).SetProteinAttribute(consolidatedDietFormulationn);
                                            break;
                                        default:
                                            restriction = new Restriction();
                                            break;
                                    }

                                    // Fields shared by all rows of the restriction are taken from
                                    // its first row only.
                                    restriction.Id = restrictionId;
                                    restriction.Nutrient = new Dictionary<string, Nutrient>();
                                    restriction.Name = reader["ExpressionName"] == DBNull.Value ? null : reader["ExpressionName"].ToString();
                                    restriction.Expression = reader["Expression"] == DBNull.Value ? null : reader["Expression"].ToString();
                                    // A NULL bound stays null rather than 0, so an absent limit
                                    // stays absent.
                                    restriction.Min = reader["Minn"] == DBNull.Value ? default(double?) : Convert.ToDouble(reader["Minn"]);
                                    restriction.Max = reader["Maxx"] == DBNull.Value ? default(double?) : Convert.ToDouble(reader["Maxx"]);
                                    restriction.RestrictionType = (RestrictionTypeEnum)restrictionTypeId;

                                    // NonLinearityPointId is only applied when present; otherwise
                                    // the constructor value remains.
                                    if (reader["NonLinearityPointId"] != DBNull.Value)
                                    {
                                        restriction.RestrictionNonLinearityPoint = (RestrictionNonLinearityPointEnum)Convert.ToInt32(reader["NonLinearityPointId"]);                                        
                                    }

                                    // Added after it is fully set up, so later rows for this id
                                    // find it through the else branch.
                                    listRestriction.Add(restrictionId, restriction);
                                }
                                else
                                {
                                    restriction = listRestriction[restrictionId];                                   
                                }

                                // 0 means no saved row for this consolidated formulation on this
                                // row, and then RestrictionFormulationn is left as it is.
                                var spreadSheetRestrictionFormulationnId = reader["RestrictionFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionFormulationnId"]);
                                if (spreadSheetRestrictionFormulationnId != 0)
                                {
                                    // Created once per restriction and shared by all its rows, so
                                    // the saved Min and Max can come from separate rows.
                                    if (restriction.RestrictionFormulationn == null) restriction.RestrictionFormulationn = new Restriction();
                                }

                                // Saved values whose type is neither Min nor Max are skipped; a
                                // NULL Value clears the matching bound.
                                if (reader["RestrictionValueTypeId"] != DBNull.Value)
                                {
                                    var restrictionValueTypeEnum = (RestrictionValueTypeEnum)Convert.ToInt32(reader["RestrictionValueTypeId"]);
                                    var value = reader["Value"] == DBNull.Value ? default(double?) : Convert.ToDouble(reader["Value"]);

                                    if (restrictionValueTypeEnum == RestrictionValueTypeEnum.Min && restriction.RestrictionFormulationn != null)
                                    {
                                        restriction.RestrictionFormulationn.Min = value;
                                    }
                                    else if (restrictionValueTypeEnum == RestrictionValueTypeEnum.Max && restriction.RestrictionFormulationn != null)
                                    {
                                        restriction.RestrictionFormulationn.Max = value;
                                    }
                                }
                                
                                // First row per column name wins; repeats made by multiple saved
                                // rows add nothing new.
                                string columnName = reader["NutrientColumnName"] == DBNull.Value ? null : reader["NutrientColumnName"].ToString();
                                if (!restriction.Nutrient.ContainsKey(columnName))
                                {
                                    Nutrient nutrient = new Nutrient();
                                    nutrient.Id = reader["NutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["NutrientId"]);
                                    nutrient.ColumnName = columnName;
                                    nutrient.ViewerOrder = reader["ViewerOrder"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ViewerOrder"]);
                                    nutrient.ColumnOrder = reader["ColumnOrder"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ColumnOrder"]);
                                    // NULL numbers become 0, and a NULL IsEditable is read as
                                    // false.
                                    nutrient.MultiplicationFactor = reader["MultiplicationFactor"] == DBNull.Value ? 0 : Convert.ToDouble(reader["MultiplicationFactor"]);
                                    nutrient.Name = reader["NutrientName"] == DBNull.Value ? null : reader["NutrientName"].ToString();
                                    nutrient.IsEditable = reader["IsEditable"] != DBNull.Value && Convert.ToBoolean(reader["IsEditable"]);

                                    // Unit and nutrient type stay at their initial values when
                                    // their columns are NULL.
                                    if (reader["NutrientUnitId"] != DBNull.Value)
                                    {
                                        nutrient.Unit = (UnitEnum)reader["NutrientUnitId"];
                                    }

                                    if (reader["TypeNutrientId"] != DBNull.Value)
                                    {
                                        nutrient.NutrientTypeEnum = (NutrientTypeEnum)Convert.ToInt32(reader["TypeNutrientId"]);
                                    }

                                    // Keyed by column name, which is why the ContainsKey check
                                    // above must come before the add.
                                    restriction.Nutrient.Add(columnName, nutrient);                                   
                                }
                            }
                        }
                    }
                }
                catch (DbException ex)
                {
                    // Provider errors surface as RepositoryException with the original kept as the
                    // inner exception.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Always runs before disposal, including when the catch block rethrows.
                    CloseResources(connection);
                }
            }

            // Every restriction in the map holds all nutrients and saved bounds from its rows by
            // this point.
            return listRestriction;
        }
    }
}
