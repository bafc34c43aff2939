/*
 * Reads nutrient definitions from the SQLite Nutrient table into dictionaries keyed by ColumnName,
 * keeping only rows with DisplayDefault = 1 in ColumnOrder order. The parameterless GetAll opens
 * its own connection and hands it to GetAllCmd, which needs a connection that is already open. The
 * overload that takes a formulation kind builds its query from that kind: except for Analyze, it
 * adds a report-flag column and a filter on a formulation-flag column. Both GetAll methods wrap a
 * DbException in RepositoryException and release the connection in finally. Rows with a null
 * ColumnName are skipped, and for a repeated ColumnName only the first row read is kept.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Infrastructure.Enum;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Text;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// The connection string comes from the inherited GetConnectionString, using the inherited
    /// _connectionName.
    /// </summary>
    public class NutrientRepository : SQLiteBaseRepository, INutrientRepository
    {
        public IDictionary<string, Nutrient> GetAll()
        {
            IDictionary<string, Nutrient> dic = new Dictionary<string, Nutrient>();
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    // Open must come before GetAllCmd, because GetAllCmd neither opens nor closes
                    // the connection; it only creates and disposes its own command and reader.
                    dic = GetAllCmd(conn);
                }
                catch (DbException ex)
                {
                    // Only a DbException is wrapped, with the original kept as the inner
                    // exception; any other exception passes through unchanged, and the finally
                    // block still runs in both cases.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // The using block also disposes the connection after this base-class call
                    // returns.
                    CloseResources(conn);
                }
            }
            return dic;
        }
        /// <summary>
        /// This method is public so a caller with an open connection can reuse it. The caller keeps
        /// ownership of the connection and must close it.
        /// </summary>
        public IDictionary<string, Nutrient> GetAllCmd(SQLiteConnection conn)
        {
            IDictionary<string, Nutrient> dic = new Dictionary<string, Nutrient>();
            using (var cmd = conn.CreateCommand())
            {
                string sql = @"SELECT 
                                        Id
                                        ,Name
                                        ,ColumnName
                                        ,ColumnOrder
                                        ,UnitId
                                        ,MultiplicationFactor
                                        ,TypeNutrientId
                                    FROM Nutrient
                                    WHERE DisplayDefault = 1
                                    ORDER BY 
                                        ColumnOrder ASC";
                cmd.CommandText = sql;
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A null ColumnName cannot be a dictionary key, so such rows produce no
                        // entry at all.
                        var columnName = reader["ColumnName"] == DBNull.Value ? null : reader["ColumnName"].ToString();
                        if (columnName != null)

                        {
                            Nutrient nutrient = null;
                            // Because the query orders by ColumnOrder, the row with the lowest
                            // order wins a duplicate. For example, if two rows share the
                            // ColumnName "Fat" with orders 3 and 7, only the order-3 row is stored
                            // and the other is silently ignored.
                            if (!dic.ContainsKey(columnName))
                            {
                                nutrient = new Nutrient();
                                // A null Id, ColumnOrder or MultiplicationFactor becomes 0, and a
                                // null Name stays null.
                                nutrient.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                                nutrient.Name = reader["Name"] == DBNull.Value ? null : reader["Name"].ToString();
                                nutrient.ColumnName = reader["ColumnName"] == DBNull.Value ? null : reader["ColumnName"].ToString();
                                nutrient.MultiplicationFactor = reader["MultiplicationFactor"] == DBNull.Value ? 0 : Convert.ToDouble(reader["MultiplicationFactor"]);
                                nutrient.ColumnOrder = reader["ColumnOrder"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ColumnOrder"].ToString());
                                // When UnitId is null, Unit keeps the default value set by the
                                // Nutrient constructor.
                                if (reader["UnitId"] != DBNull.Value)
                                {
                                    nutrient.Unit = (UnitEnum)reader["UnitId"];
                                }
                                // Here a null TypeNutrientId maps to enum value 0. The overload
                                // below leaves the property untouched instead.
                                nutrient.NutrientTypeEnum = (NutrientTypeEnum)(reader["TypeNutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["TypeNutrientId"].ToString()));
                                dic.Add(nutrient.ColumnName, nutrient);
                            }
                        }
                    }
                }
            }
            return dic;
        }

        /// <summary>
        /// Unlike GetAllCmd, this overload also fills ViewerOrder, IsEditable and IsReport, and it
        /// appends the unit description to Name.
        /// </summary>
        public IDictionary<string, Nutrient> GetAll(FormulationnEnum formulationnEnum)
        {
            IDictionary<string, Nutrient> dic = new Dictionary<string, Nutrient>();
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // The Analyze case matches no switch branch, so both column names stay
                        // empty; the later appends and the IsReport read are all guarded on
                        // Analyze for that reason.
                        string columnFormaluation = "";
                        string columnReport = "";
                        switch (formulationnEnum)
                        {
                            case FormulationnEnum.Diet:
                                columnFormaluation = "IsDietFormulationn";
                                columnReport = "IsDietReport";
                                break;
                            case FormulationnEnum.Ration:
                                columnFormaluation = "IsRationFormulationn";
                                columnReport = "IsRationReport";
                                break;
                            case FormulationnEnum.Supplement:
                                columnFormaluation = "IsSupplementFormulationn";
                                columnReport = "IsSupplementReport";
                                break;
                            default:
                                break;
                        }
                        StringBuilder sql = new StringBuilder();
                        sql.Append(@"SELECT 
                                                Id
                                                ,Name
                                                ,ColumnOrder
                                                ,ViewerOrder
                                                ,ColumnName
                                                ,UnitId
                                                ,MultiplicationFactor
                                                ,IsDietFormulationn
                                                ,IsRationFormulationn
                                                ,IsSupplementFormulationn
                                                ,IsEditable
                                                ,TypeNutrientId");
                        // For example, Ration produces "...,TypeNutrientId,IsRationReport FROM
                        // Nutrient WHERE DisplayDefault = 1 AND IsRationFormulationn = 1 ORDER BY
                        // ColumnOrder ASC". Analyze produces the base select with only the
                        // DisplayDefault filter.
                        if (formulationnEnum != FormulationnEnum.Analyze)
                        {
                            sql.AppendFormat(",{0} ", columnReport);
                        }
                        // This text starts with a space so it stays separate from the preceding
                        // column list.
                        sql.Append(@" FROM Nutrient
                                          WHERE DisplayDefault = 1");
                        if (formulationnEnum != FormulationnEnum.Analyze)
                        {
                            sql.AppendFormat(" AND {0} = 1 ", columnFormaluation);
                        }
                        sql.Append(" ORDER BY ColumnOrder ASC");
                        cmd.CommandText = sql.ToString();
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var columnName = reader["ColumnName"] == DBNull.Value ? null : reader["ColumnName"].ToString();
                                if (columnName != null)
                                {
                                    Nutrient nutrient = null;
                                    if (!dic.ContainsKey(columnName))
                                    {
                                        nutrient = new Nutrient();
                                        nutrient.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                                        nutrient.Name = reader["Name"] == DBNull.Value ? null : reader["Name"].ToString();
                                        nutrient.ColumnName = reader["ColumnName"] == DBNull.Value ? null : reader["ColumnName"].ToString();
                                        nutrient.ViewerOrder = reader["ViewerOrder"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ViewerOrder"]);
                                        nutrient.MultiplicationFactor = reader["MultiplicationFactor"] == DBNull.Value ? 0 : Convert.ToDouble(reader["MultiplicationFactor"]);
                                        nutrient.ColumnOrder = reader["ColumnOrder"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ColumnOrder"]);
                                        // A null IsEditable is read as false. Otherwise the
                                        // value's text form goes through Convert.ToBoolean.
                                        nutrient.IsEditable = reader["IsEditable"] == DBNull.Value ? false : Convert.ToBoolean(reader["IsEditable"].ToString());
                                        // The report column exists in the result only when it was
                                        // appended above, so reading it under the same condition
                                        // avoids asking the reader for a missing column. For
                                        // Analyze, IsReport keeps its default.
                                        if (formulationnEnum != FormulationnEnum.Analyze)
                                        {
                                            nutrient.IsReport = reader[columnReport] == DBNull.Value ? false : Convert.ToBoolean(reader[columnReport].ToString());
                                        }
                                        if (reader["UnitId"] != DBNull.Value)
                                        {
                                            nutrient.Unit = (UnitEnum)reader["UnitId"];
                                            // The display name gains the unit's enum description
                                            // in parentheses. For example, a Name of "Protein"
                                            // with a unit whose description is "g" becomes
                                            // "Protein (g)". GetAllCmd keeps the plain name.
                                            nutrient.Name = string.Format("{0} ({1})", nutrient.Name, EnumUtil.GetDescription<UnitEnum>(nutrient.Unit));
                                        }
                                        if (reader["TypeNutrientId"] != DBNull.Value)
                                        {
                                            nutrient.NutrientTypeEnum = (NutrientTypeEnum)Convert.ToInt32(reader["TypeNutrientId"]);
                                        }
                                        // The key is ColumnName, which equals the non-null
                                        // columnName checked above, so this Add cannot hit a
                                        // duplicate key.
                                        dic.Add(nutrient.ColumnName, nutrient);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
            // If the query returns no matching rows, an empty dictionary is returned rather than
            // null.
            return dic;
        }
    }
}
