/*
 * Reads the default nutrient restrictions for supplement formulation from SQLite through two
 * ADO.NET queries over the RestrictionDefault, RestrictionSupplementDefault,
 * RestrictionSupplementDefaultNutrient and Nutrient tables. List filters by profile and by the
 * supplement's category, period and consumption, then folds the flat joined rows into one
 * Restriction per restriction id, each carrying its nutrients and any stored formulation-specific
 * Min/Max. GetRestrictionSupplementDefaultExport returns every row unfiltered as flat DTOs with
 * numeric ids turned into text labels. Both methods open their own connection per call, wrap
 * DbException in RepositoryException and release the connection through the base class's
 * CloseResources.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// Repository for supplement default restrictions; connection lookup and cleanup come from
    /// SQLiteBaseRepository through GetConnectionString(_connectionName) and CloseResources.
    /// </summary>
    public class RestrictionSupplementDefaultRepository : SQLiteBaseRepository, IRestrictionSupplementDefaultRepository
    {
        /// <summary>
        /// Returns restrictions keyed by RestrictionDefault id; an empty dictionary means no
        /// default row matched all four filters. Only the SupplementCategory, PeriodFormulationn,
        /// Consumption and Id of the formulation are read.
        /// </summary>
        public IDictionary<int, Restriction> List(ProfileEnum profile, SupplementFormulationn supplementFormulationn)
        {
            var resultRestriction = new Dictionary<int, Restriction>();

            // The connection lives only for this call; the using block disposes it after the
            // finally block has run CloseResources.
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        // Each result row is one restriction paired with one of its nutrients, so
                        // a restriction with three nutrients comes back as three rows. The LEFT
                        // JOIN to Restriction adds values stored for this formulation; it can also
                        // multiply rows, for example two stored values (Min and Max) times three
                        // nutrients gives six rows for one restriction. Without a stored value the
                        // rr columns are NULL and the restriction still appears.
                        string sql = @"SELECT
                                                r.Id AS RestrictionId
                                                ,n.Id AS NutrientId
                                                ,n.ColumnName AS NutrientColumnName
                                                ,n.Name AS NutrientName
                                                ,n.UnitId AS NutrientUnitId
                                                ,rsn.Orderr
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
                                            INNER JOIN RestrictionSupplementDefault rs
                                                ON rs.RestrictionDefaultId = r.Id
                                            INNER JOIN RestrictionSupplementDefaultNutrient rsn
                                                ON rs.Id = rsn.RestrictionSupplementDefaultId
                                            INNER JOIN Nutrient n
                                                ON rsn.NutrientId = n.Id
                                            LEFT JOIN Restriction rr
                                                ON rr.FormulationnId = @formulationnId
                                                AND rr.RestrictionDefaultId = r.Id
                                            WHERE r.ProfileId = @profile
                                                AND rs.SupplementCategoryId = @supplementCategoryId
                                                AND rs.PeriodFormulationId = @periodFormulationId
                                                AND rs.Consumption = @consumption
                                            ORDER BY 
                                                rs.Id ASC
                                                ,rsn.Orderr ASC 
                                                ,n.ColumnOrder ASC";

                        // Ordering by supplement default, then rsn.Orderr, then ColumnOrder means
                        // a restriction's rows are read in that nutrient order.
                        command.CommandText = sql;

                        // Enum-typed values are bound as their integer codes to match the integer
                        // id columns; the formulation Id is bound for the LEFT JOIN only and does
                        // not filter which defaults are returned.
                        command.Parameters.AddWithValue("profile", (int)profile);
                        command.Parameters.AddWithValue("supplementCategoryId", (int)supplementFormulationn.SupplementCategory);
                        command.Parameters.AddWithValue("periodFormulationId", (int)supplementFormulationn.PeriodFormulationn);
                        // Consumption is compared with = against the stored value, so only an
                        // exactly equal number matches; a consumption with no matching row yields
                        // an empty result.
                        command.Parameters.AddWithValue("consumption", (double)supplementFormulationn.Consumption);
                        command.Parameters.AddWithValue("formulationnId", supplementFormulationn.Id);

                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int restrictionId = reader["RestrictionId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionId"]);
                                int restrictionTypeId = reader["RestrictionTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionTypeId"]);

                                Restriction restriction = null;
                                // The first row for a restriction id creates the Restriction and
                                // fills its scalar fields; later rows for the same id only add to
                                // the existing instance, so those fields come from the first row
                                // alone.
                                if (!resultRestriction.ContainsKey(restrictionId))
                                {
                                    restriction = new Restriction();
                                    restriction.Id = restrictionId;
                                    // Nutrients are keyed by column name, which lets the repeated
                                    // rows produced by the LEFT JOIN add each nutrient once.
                                    restriction.Nutrient = new Dictionary<string, Nutrient>();
                                    restriction.Name = reader["ExpressionName"] == DBNull.Value ? null : reader["ExpressionName"].ToString();
                                    restriction.Expression = reader["Expression"] == DBNull.Value ? null : reader["Expression"].ToString();
                                    restriction.Min = reader["Minn"] == DBNull.Value ? (double?)null : Convert.ToDouble(reader["Minn"]);
                                    restriction.Max = reader["Maxx"] == DBNull.Value ? (double?)null : Convert.ToDouble(reader["Maxx"]);

                                    // A NULL NonLinearityPointId leaves
                                    // RestrictionNonLinearityPoint at whatever default the
                                    // Restriction model gives it.
                                    if (reader["NonLinearityPointId"] != DBNull.Value)
                                        restriction.RestrictionNonLinearityPoint = (RestrictionNonLinearityPointEnum)Convert.ToInt32(reader["NonLinearityPointId"]);

                                    resultRestriction.Add(restrictionId, restriction);
                                }
                                else
                                {
                                    restriction = resultRestriction[restrictionId];
                                }

                                // The nested RestrictionFormulationn object is created only when a
                                // stored value row exists for this formulation (non-zero rr.Id),
                                // and only once per restriction, so values from later rows land on
                                // the same object.
                                if ((reader["RestrictionFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionFormulationnId"])) != 0
                                    && restriction.RestrictionFormulationn == null)
                                {
                                    restriction.RestrictionFormulationn = new Restriction();
                                }

                                // Each stored row holds one value and says through
                                // RestrictionValueTypeId whether it is the Min or the Max; for
                                // example rows (Min, 10) and (Max, 20) give
                                // RestrictionFormulationn.Min = 10 and Max = 20. Any other type id
                                // is ignored, and a NULL Value sets that bound to null.
                                if (reader["RestrictionValueTypeId"] != DBNull.Value)
                                {
                                    var restrictionValueType = (RestrictionValueTypeEnum)Convert.ToInt32(reader["RestrictionValueTypeId"]);
                                    var valueRestriction = reader["Value"] == DBNull.Value ? (double?)null : Convert.ToDouble(reader["Value"]);

                                    if (restrictionValueType == RestrictionValueTypeEnum.Min && restriction.RestrictionFormulationn != null)
                                        restriction.RestrictionFormulationn.Min = valueRestriction;
                                    else if (restrictionValueType == RestrictionValueTypeEnum.Max && restriction.RestrictionFormulationn != null)
                                        restriction.RestrictionFormulationn.Max = valueRestriction;
                                }

                                // Nutrient fields that are NULL fall back to 0, null or false;
                                // Unit and NutrientTypeEnum are assigned only when their ids are
                                // present.
                                string nutrientColumnName = reader["NutrientColumnName"] == DBNull.Value ? null : reader["NutrientColumnName"].ToString();
                                if (!restriction.Nutrient.ContainsKey(nutrientColumnName))
                                {
                                    var nutrientEntity = new Nutrient();
                                    nutrientEntity.Id = reader["NutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["NutrientId"]);
                                    nutrientEntity.ColumnName = nutrientColumnName;
                                    nutrientEntity.ViewerOrder = reader["ViewerOrder"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ViewerOrder"]);
                                    nutrientEntity.ColumnOrder = reader["ColumnOrder"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ColumnOrder"]);
                                    nutrientEntity.MultiplicationFactor = reader["MultiplicationFactor"] == DBNull.Value ? 0 : Convert.ToDouble(reader["MultiplicationFactor"]);
                                    nutrientEntity.Name = reader["NutrientName"] == DBNull.Value ? null : reader["NutrientName"].ToString();
                                    nutrientEntity.IsEditable = reader["IsEditable"] == DBNull.Value ? false : Convert.ToBoolean(reader["IsEditable"]);

                                    // Unlike the other numeric columns, NutrientUnitId is cast
                                    // straight from the boxed reader value instead of going
                                    // through Convert.ToInt32.
                                    if (reader["NutrientUnitId"] != DBNull.Value)
                                        nutrientEntity.Unit = (UnitEnum)reader["NutrientUnitId"];

                                    if (reader["TypeNutrientId"] != DBNull.Value)
                                        nutrientEntity.NutrientTypeEnum = (NutrientTypeEnum)Convert.ToInt32(reader["TypeNutrientId"]);

                                    restriction.Nutrient.Add(nutrientColumnName, nutrientEntity);
                                }
                            }
                        }
                    }
                }
                catch (DbException ex)
                {
                    // Only DbException is translated into RepositoryException, keeping the
                    // original as inner exception; any other exception type passes through
                    // unchanged.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }

            return resultRestriction;
        }

        /// <summary>
        /// Returns one DTO per restriction-nutrient row across all profiles, categories, periods
        /// and consumptions with no filtering or grouping, so a restriction id repeats once per
        /// linked nutrient. An empty list means the joined tables have no rows.
        /// </summary>
        public List<DTO.RestrictionSupplementDefaultImportDTO> GetRestrictionSupplementDefaultExport()
        {
            var connectionString = GetConnectionString(_connectionName);

            var result = new List<DTO.RestrictionSupplementDefaultImportDTO>();

            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        // The CASE expressions turn the numeric ids into fixed text labels.
                        // Profile and NonLinearityPoint fall back to the 'Indefinido' label for
                        // unknown ids, while an unknown SupplementCategory or PeriodFormulation
                        // becomes NULL and so reaches the DTO as null.
                        string sql = @"SELECT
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
                                                ,CASE WHEN rd.SupplementCategoryId = 0 THEN 'Default' 
                                                      WHEN rd.SupplementCategoryId = 1 THEN 'Creep e Bezerro' 
                                                      WHEN rd.SupplementCategoryId = 2 THEN 'Cria'
                                                      WHEN rd.SupplementCategoryId = 3 THEN 'Recria'
                                                      WHEN rd.SupplementCategoryId = 4 THEN 'Engorda'
                                                      ELSE NULL END AS 'SupplementCategory'
	                                            ,CASE WHEN rd.PeriodFormulationId = 0 THEN 'Default' 
                                                      WHEN rd.PeriodFormulationId = 1 THEN 'Águas' 
                                                      WHEN rd.PeriodFormulationId = 2 THEN 'Secas'
                                                      ELSE NULL END AS 'PeriodFormulation'
  	                                            ,CASE WHEN r.NonLinearityPointId = 0 THEN 'Linear' 
                                                      WHEN r.NonLinearityPointId = 1 THEN 'DryMatter' 
                                                      WHEN r.NonLinearityPointId = 2 THEN 'CaPerP'
                                                      WHEN r.NonLinearityPointId = 3 THEN 'PDRPerMCP'
                                                      ELSE 'Indefinido' END AS 'NonLinearityPoint'
                                            FROM RestrictionDefault r
                                            INNER JOIN RestrictionSupplementDefault rd
                                                ON rd.RestrictionDefaultId = r.Id
                                            INNER JOIN RestrictionSupplementDefaultNutrient rdn
                                                ON rd.Id = rdn.RestrictionSupplementDefaultId
                                            INNER JOIN Nutrient n
                                                ON rdn.NutrientId = n.Id
                                            ORDER BY  Profile, Consumption, SupplementCategory, PeriodFormulation ASC";

                        command.CommandText = sql;


                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Every column is read with the same NULL check: numbers become 0
                                // or null, and text becomes null.
                                var dto = new DTO.RestrictionSupplementDefaultImportDTO();
                                dto.RestrictionId = reader["RestrictionId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionId"]);
                                dto.NutrientName = reader["NutrientName"] == DBNull.Value ? null : reader["NutrientName"].ToString();
                                dto.Min = reader["Minn"] == DBNull.Value ? (double?)null : Convert.ToDouble(reader["Minn"]);
                                dto.Max = reader["Maxx"] == DBNull.Value ? (double?)null : Convert.ToDouble(reader["Maxx"]);
                                dto.Profile = reader["Profile"] == DBNull.Value ? null : reader["Profile"].ToString();
                                dto.Consumption = reader["Consumption"] == DBNull.Value ? (double?)null : Convert.ToDouble(reader["Consumption"]);
                                dto.SupplementCategory = reader["SupplementCategory"] == DBNull.Value ? null : reader["SupplementCategory"].ToString();
                                dto.PeriodFormulation = reader["PeriodFormulation"] == DBNull.Value ? null : reader["PeriodFormulation"].ToString();
                                dto.NonLinearityPoint = reader["NonLinearityPoint"] == DBNull.Value ? null : reader["NonLinearityPoint"].ToString();

                                result.Add(dto);
                            }
                        }

                    }
                }
                catch (DbException ex)
                {
                    // Same handling as in List: a DbException is rethrown as RepositoryException,
                    // and the finally block closes the connection whether or not the query fails.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }

            return result;
        }
    }
}
