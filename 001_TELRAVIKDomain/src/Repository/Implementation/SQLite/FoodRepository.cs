/*
 * Stores and loads the foods of a formulation in SQLite, together with each food's attribute and
 * nutrient rows, and hands blends to a separate blend repository. The methods ending in Cmd work
 * on a connection the caller supplies, so the caller owns opening it and any transaction around
 * them. Update and the three read methods open their own connection, turn DbException into
 * RepositoryException and close the connection in a finally block. Inserts write the Food row
 * first and then its attributes and nutrients, which point back at the food object. Deletes clear
 * child rows before the Food rows. Reads flatten a multi-table join and rebuild the object graph
 * from it, using dictionaries to skip rows they have already seen.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Infrastructure.Enum;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// Repository for Food rows; the child tables and blends are reached only through the four
    /// injected repositories.
    /// </summary>
    public class FoodRepository : SQLiteBaseRepository, IFoodRepository
    {
        /// <summary>
        /// These four repositories receive the same connection object that was passed to this
        /// class, so their commands run on that connection alongside the Food statements issued
        /// here.
        /// </summary>
        private readonly IFoodAttributeRepository _foodAttributeRepository;
        private readonly INutrientRepository _nutrientRepository;
        private readonly IFoodNutrientRepository _foodNutrientRepository;
        private readonly IBlendRepository _blendRepository;

        /// <summary>
        /// Stores the four collaborators as given, without checking them for null; a null one fails
        /// only when a method that uses it runs.
        /// </summary>
        public FoodRepository(
            IFoodAttributeRepository foodAttributeRepository,
            INutrientRepository nutrientRepository,
            IFoodNutrientRepository foodNutrientRepository,
            IBlendRepository blendRepository)
        {
            _foodAttributeRepository = foodAttributeRepository;
            _nutrientRepository = nutrientRepository;
            _foodNutrientRepository = foodNutrientRepository;
            _blendRepository = blendRepository;
        }

        /// <summary>
        /// Inserts every food of a formulation, all on the caller's connection. A null Food
        /// collection inserts nothing. For each food the mixer is first resolved against the
        /// formulation, and then the food is inserted, with blends taking an extra pass over their
        /// components.
        /// </summary>
        public void CreateCmd(Domain.Models.Formulationn formulationn, SQLiteConnection conn)
        {
            // A formulation with no Food collection is left alone rather than treated as an error.
            if (formulationn.Food != null)
            {
                foreach (var food in formulationn.Food)
                {
                    // The food's mixer is replaced by the formulation's mixer stored under the
                    // same Order, so the MixerId written later comes from the formulation's
                    // instance. If either mixer is null or that Order is not a key in the
                    // formulation's map, the food keeps the mixer it already has.
                    if (formulationn.Mixer != null && food.Mixer != null && formulationn.Mixer.ContainsKey(food.Mixer.Order))
                    {
                        food.Mixer = formulationn.Mixer[food.Mixer.Order];
                    }

                    // For a blend, a back-reference to the formulation is set, and each component
                    // is given the blend's resolved mixer and inserted before the blend itself.
                    // That way each component that goes through the plain insert path has its Id
                    // assigned by the time the blend reaches the blend repository.
                    if (food is Blend)
                    {
                        (food as Blend).Formulationn = formulationn;
                        foreach (var foodTmp in (food as Blend).Food.Values)
                        {
                            foodTmp.Mixer = food.Mixer;
                            CreateCmd(foodTmp, formulationn.Id, conn);
                        }
                    }

                    // Runs for blends too; the overload below routes a Blend to the blend
                    // repository instead of inserting a Food row.
                    CreateCmd(food, formulationn.Id, conn);
                }
            }
        }

        /// <summary>
        /// Inserts one food. A Blend goes wholly to the blend repository. Otherwise this inserts
        /// the Food row, reads back its new Id into food.Id, and then inserts its attributes and
        /// nutrients, which are linked to this food object. The child inserts come after the Id is
        /// set because they receive the food object itself.
        /// </summary>
        public void CreateCmd(Food food, int formulationnId, SQLiteConnection conn)
        {
            if (food is Blend)
            {
                _blendRepository.CreateCmd(food as Blend, conn);
            }
            else
            {
                using (var cmd = conn.CreateCommand())
                {
                    // Two statements in one command. The trailing SELECT returns
                    // last_insert_rowid() on this connection, which is the Id of the row just
                    // inserted, and the reader below reads it.
                    var sql = @"INSERT INTO Food
                                (Name
                                ,Number
                                ,MixerId
                                ,FoodCategoryTypeId
                                ,FoodCategoryDefaultTypeId
                                ,IsSelected
                                ,FormulationnId
                                ,ViewerName)
                            VALUES
                                (@name
                                ,@number
                                ,@mixerId
                                ,@foodCategoryTypeId
                                ,@foodCategoryDefaultTypeId
                                ,@isSelected
                                ,@formulationnId
                                ,@viewerName);
                            SELECT last_insert_rowid() AS Id;";

                    cmd.CommandText = sql;
                    cmd.Parameters.AddWithValue("name", food.Name);

                    // Number and Mixer are optional, so when they are missing the parameter is
                    // given DBNull.Value and the column is written as SQL NULL.
                    if (food.Number == null)
                    {
                        cmd.Parameters.AddWithValue("number", DBNull.Value);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("number", food.Number);
                    }

                    if (food.Mixer == null)
                    {
                        cmd.Parameters.AddWithValue("mixerId", DBNull.Value);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("mixerId", food.Mixer.Id);
                    }

                    cmd.Parameters.AddWithValue("isSelected", food.IsSelected);
                    cmd.Parameters.AddWithValue("formulationnId", formulationnId);
                    cmd.Parameters.AddWithValue("viewerName", food.ViewerName);

                    // With no FoodCategory, both the current and the default category columns get
                    // FoodCategoryTypeEnum.Default. Otherwise each column takes its own value from
                    // the category.
                    if (food.FoodCategory == null)
                    {
                        cmd.Parameters.AddWithValue("foodCategoryDefaultTypeId", FoodCategoryTypeEnum.Default);
                        cmd.Parameters.AddWithValue("foodCategoryTypeId", FoodCategoryTypeEnum.Default);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("foodCategoryTypeId", food.FoodCategory.FoodCategoryTypeEnum);
                        cmd.Parameters.AddWithValue("foodCategoryDefaultTypeId", food.FoodCategory.FoodCategoryDefaultTypeEnum);
                    }

                    // Only the first row is read; it carries the single Id produced by the
                    // trailing SELECT.
                    using (var dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            // A NULL Id from the database would leave the food with Id 0.
                            food.Id = dr["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Id"]);
                        }
                    }
                }

                // FoodAttribute must not be null here, since foreach over a null collection
                // throws. Each attribute is keyed by its type, so the key is copied into
                // FoodAttributeType and the food is attached before the attribute repository
                // inserts it.
                foreach (var foodAttributeKV in food.FoodAttribute)
                {
                    var foodAttribute = foodAttributeKV.Value;
                    foodAttribute.FoodAttributeType = foodAttributeKV.Key;
                    foodAttribute.Food = food;

                    _foodAttributeRepository.CreateCmd(foodAttribute, conn);
                }

                // The nutrient table is loaded once per food and keyed by column name, which is
                // the same key the food's Nutrient map uses.
                var nutrientDict = _nutrientRepository.GetAllCmd(conn);

                foreach (var foodNutrientKV in food.Nutrient)
                {
                    var foodNutrient = foodNutrientKV.Value;
                    var nutrientColumnName = foodNutrientKV.Key;

                    // When a column name is not found in the loaded nutrients, the FoodNutrient
                    // keeps whatever Nutrient it already had and is inserted anyway.
                    if (nutrientDict.ContainsKey(nutrientColumnName))
                    {
                        foodNutrient.Nutrient = nutrientDict[nutrientColumnName];
                    }

                    foodNutrient.Food = food;

                    _foodNutrientRepository.CreateCmd(foodNutrient, conn);
                }
            }
        }

        /// <summary>
        /// Deletes every food of a formulation in this order: blend data first, then food
        /// attributes, then food nutrients, all by formulation, and last the Food rows themselves.
        /// The child rows are cleared before the Food rows they belong to.
        /// </summary>
        public void DeleteCmd(Formulationn formulationn, SQLiteConnection conn)
        {
            _blendRepository.DeleteByFormulationn(formulationn, conn);
            _foodAttributeRepository.DeleteByFormulationnIdCmd(formulationn.Id, conn);
            _foodNutrientRepository.DeleteByFormulationnIdCmd(formulationn.Id, conn);

            using (var cmd = conn.CreateCommand())
            {
                var sql = @"DELETE FROM 
                                            Food
                                    WHERE
                                            FormulationnId = @formulationnId;";

                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("formulationnId", formulationn.Id);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes one food by its Id. Its attribute and nutrient rows go first, then the Food row.
        /// Blend data is not touched here.
        /// </summary>
        public void DeleteCmd(Food food, SQLiteConnection conn)
        {
            _foodAttributeRepository.DeleteCmd(food.Id, conn);
            _foodNutrientRepository.DeleteCmd(food.Id, conn);

            using (var cmd = conn.CreateCommand())
            {
                var sql = "DELETE FROM Food WHERE id = @id;";

                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("id", food.Id);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates an existing food inside a transaction on its own connection. The Food row gets
        /// only ViewerName and FoodCategoryTypeId; name, number, mixer and default category are
        /// left as they are. Then the DryMatter attribute and every nutrient entry are updated. Any
        /// failure rolls back and rethrows; a DbException reaches the caller as
        /// RepositoryException, and other exceptions reach it unchanged.
        /// </summary>
        public void Update(Food food)
        {
            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            using (var cmd = conn.CreateCommand())
                            {
                                var sql = @"UPDATE 
                                                        Food 
                                                    SET 
                                                        ViewerName = @viewerName, 
                                                        FoodCategoryTypeId = @foodCategoryTypeId 
                                                    WHERE 
                                                        Id = @id;";

                                cmd.CommandText = sql;
                                cmd.Parameters.AddWithValue("id", food.Id);
                                cmd.Parameters.AddWithValue("viewerName", food.ViewerName);
                                // FoodCategory is dereferenced without a null check, so callers
                                // must supply one.
                                cmd.Parameters.AddWithValue("foodCategoryTypeId", food.FoodCategory.FoodCategoryTypeEnum);

                                cmd.ExecuteNonQuery();
                            }

                            // Only the DryMatter attribute is written back, and the food's
                            // FoodAttribute map is expected to hold an entry for it. Other
                            // attribute types in the map are ignored.
                            _foodAttributeRepository.UpdateCmd(food.FoodAttribute[FoodAttributeTypeEnum.DryMatter], conn);

                            foreach (var foodNutrientKV in food.Nutrient)
                            {
                                _foodNutrientRepository.UpdateCmd(foodNutrientKV.Value, conn);
                            }

                            // The commit happens only after the Food row, the attribute and all
                            // nutrients have been updated, so a failure in any of them leaves none
                            // of the changes stored.
                            transaction.Commit();
                        }
                        catch (Exception)
                        {
                            // Rolls back and rethrows the original exception. The outer catch then
                            // wraps it only if it is a DbException.
                            transaction.Rollback();
                            throw;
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
        }

        /// <summary>
        /// Writes only the IsSelected flag of an existing Food row, on the caller's connection.
        /// </summary>
        public void UpdateCmd(Food food, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                var sql = "UPDATE Food SET IsSelected = @isSelected WHERE Id = @id;";

                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("id", food.Id);
                cmd.Parameters.AddWithValue("isSelected", food.IsSelected);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Clears MixerId for every food of the formulation with the given id, in one statement.
        /// </summary>
        public void RemoveMixerByFormulationnIdCmd(int id, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                var sql = "UPDATE Food SET MixerId = null WHERE FormulationnId = @id;";

                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("id", id);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sets a single food's MixerId from its current mixer, or to NULL when the food has no
        /// mixer.
        /// </summary>
        public void UpdateMixerCmd(Food food, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                var sql = @"UPDATE Food SET MixerId = @mixer WHERE Id = @id;";

                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("id", food.Id);

                if (food.Mixer == null)
                {
                    cmd.Parameters.AddWithValue("mixer", DBNull.Value);
                }
                else
                {
                    cmd.Parameters.AddWithValue("mixer", food.Mixer.Id);
                }

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Loads the foods whose Ids are listed, each with its attributes and nutrients, sorted by
        /// Name. The join returns one row for each attribute and nutrient pair of a food, so each
        /// food appears on several rows and is merged by key. For example, a food with 2 attributes
        /// and 3 nutrients comes back as 6 rows but yields one Food with 2 attributes and 3
        /// nutrients.
        /// </summary>
        public ICollection<Food> GetById(int[] id)
        {
            // foodDict merges repeated rows into one Food per Unique() key. nutrientDict makes
            // foods that share a nutrient Id share the same Nutrient object.
            IDictionary<string, Food> foodDict = new Dictionary<string, Food>();
            IDictionary<int, Nutrient> nutrientDict = new Dictionary<int, Nutrient>();

            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        // With a null or empty id array the IN list stays "0", so the query
                        // matches only a food whose Id is 0 instead of failing on an empty IN ().
                        var idSQL = "0";

                        if (id != null && id.Count() > 0)
                        {
                            var parameterNameList = new string[id.Count()];

                            // Each id gets its own named parameter, so the values never enter the
                            // SQL text. For ids {7, 9} this builds "@id0,@id1" and binds @id0=7
                            // and @id1=9.
                            for (int i = 0; i < id.Count(); i++)
                            {
                                parameterNameList[i] = string.Format("@id{0}", i);
                                cmd.Parameters.AddWithValue(parameterNameList[i], id[i]);
                            }

                            idSQL = String.Join(",", parameterNameList);
                        }

                        // LEFT JOINs keep a food that has no attribute or nutrient rows; the
                        // joined columns are then NULL, and the loop below skips them.
                        var sql = string.Format(@"SELECT 
                                                f.Id
                                                ,f.Number AS FoodNumber
                                                ,f.Name AS FoodName
                                                ,f.ViewerName AS FoodViewerName
                                                ,f.FoodCategoryTypeId as FoodCategoryTypeId
                                                ,f.FoodCategoryDefaultTypeId as FoodCategoryDefaultTypeId
                                                ,fa.FoodAttributeTypeId
                                                ,fa.Quantity AS FoodAttributeQuantity
                                                ,fn.Quantity AS FoodNutrientQuantity
                                                ,n.Id AS NutrientId
                                                ,n.Name AS NutrientName
                                                ,n.ColumnName AS NutrientColumnName
                                                ,n.MultiplicationFactor
                                                ,n.TypeNutrientId as TypeNutrientId
                                                ,n.IsEditable NutrientIsEditable
                                            FROM Food f
                                           LEFT JOIN FoodAttribute fa
                                                ON fa.FoodId = f.Id
                                            LEFT JOIN FoodNutrient fn
                                                ON fn.FoodId = f.Id
                                            LEFT JOIN Nutrient n
                                                ON n.Id = fn.NutrientId
                                            WHERE f.Id IN ({0})
                                            ORDER BY 
                                                f.Name ASC
                                                ,n.ColumnOrder", idSQL);

                        cmd.CommandText = sql;

                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // A Food is built from every row, but it is kept only the first
                                // time its Unique() key appears. On later rows the stored instance
                                // is used, and the new one is dropped.
                                Food food = new Food
                                {
                                    Id = dr["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Id"].ToString()),
                                    Name = dr["FoodName"] == DBNull.Value ? null : dr["FoodName"].ToString(),
                                    Number = dr["FoodNumber"] == DBNull.Value ? null : dr["FoodNumber"].ToString(),
                                    ViewerName = dr["FoodViewerName"] == DBNull.Value ? null : dr["FoodViewerName"].ToString(),
                                    FoodCategory = new FoodCategory
                                    {
                                        FoodCategoryTypeEnum = (FoodCategoryTypeEnum)(dr["FoodCategoryTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["FoodCategoryTypeId"].ToString())),
                                        FoodCategoryDefaultTypeEnum = (FoodCategoryTypeEnum)(dr["FoodCategoryDefaultTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["FoodCategoryDefaultTypeId"].ToString())),
                                    },
                                };

                                // The attribute and nutrient maps are created only for a food kept
                                // the first time, so later rows add to the same maps.
                                if (!foodDict.ContainsKey(food.Unique()))
                                {
                                    food.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                                    food.Nutrient = new Dictionary<string, FoodNutrient>();
                                    foodDict.Add(food.Unique(), food);
                                }
                                else
                                {
                                    food = foodDict[food.Unique()];
                                }

                                // A NULL attribute type, meaning the food has no attribute rows,
                                // is read as 0 and skipped. The ContainsKey check keeps the first
                                // row's value when the same attribute type repeats across the
                                // join.
                                var foodAttributeTypeId = dr["FoodAttributeTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["FoodAttributeTypeId"]);

                                if (foodAttributeTypeId != 0)
                                {
                                    var foodAttributeTypeEnum = (FoodAttributeTypeEnum)foodAttributeTypeId;

                                    if (!food.FoodAttribute.ContainsKey(foodAttributeTypeEnum))
                                    {
                                        FoodAttribute foodAttribute = new FoodAttribute
                                        {
                                            FoodAttributeType = foodAttributeTypeEnum,
                                            Quantity = dr["FoodAttributeQuantity"] == DBNull.Value ? default(double) : Convert.ToDouble(dr["FoodAttributeQuantity"]),
                                        };

                                        food.FoodAttribute.Add(foodAttributeTypeEnum, foodAttribute);
                                    }
                                }

                                // A NULL nutrient Id, meaning no FoodNutrient row, is read as 0
                                // and skipped.
                                var nutrientId = dr["NutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["NutrientId"]);

                                if (nutrientId != 0)
                                {
                                    Nutrient nutrient = null;

                                    // Each nutrient is built once, from the first row that carries
                                    // it; later rows with the same Id reuse that object.
                                    if (!nutrientDict.ContainsKey(nutrientId))
                                    {
                                        nutrient = new Nutrient
                                        {
                                            Id = nutrientId,
                                            Name = dr["NutrientName"] == DBNull.Value ? null : dr["NutrientName"].ToString(),
                                            ColumnName = dr["NutrientColumnName"] == DBNull.Value ? null : dr["NutrientColumnName"].ToString(),
                                            MultiplicationFactor = dr["MultiplicationFactor"] == DBNull.Value ? default(double) : Convert.ToDouble(dr["MultiplicationFactor"]),
                                            NutrientTypeEnum = (NutrientTypeEnum)(dr["TypeNutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["TypeNutrientId"].ToString())),
                                            IsEditable = (dr["NutrientIsEditable"] == DBNull.Value ? false : Convert.ToBoolean(dr["NutrientIsEditable"].ToString())),
                                        };

                                        nutrientDict.Add(nutrient.Id, nutrient);
                                    }
                                    else
                                    {
                                        nutrient = nutrientDict[nutrientId];
                                    }

                                    // Nutrients are keyed in the food's map by ColumnName, so a
                                    // repeated row for the same nutrient, which comes from
                                    // attribute fan-out, is added only once.
                                    if (!food.Nutrient.ContainsKey(nutrient.ColumnName))
                                    {
                                        FoodNutrient foodNutrient = new FoodNutrient
                                        {
                                            Food = food,
                                            Nutrient = nutrient,
                                            Quantity = dr["FoodNutrientQuantity"] == DBNull.Value ? default(double) : Convert.ToDouble(dr["FoodNutrientQuantity"]),
                                        };

                                        food.Nutrient.Add(nutrient.ColumnName, foodNutrient);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (DbException ex)
                {
                    // Database failures are rethrown as RepositoryException with the original as
                    // inner exception; the connection is closed in finally either way.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }

            // The result is sorted by Name again in memory, because the SQL ordering does not
            // carry through the dictionary's enumeration.
            return foodDict.Values.OrderBy(f => f.Name).ToList();
        }

        /// <summary>
        /// Loads all foods of one formulation with their attributes and nutrients, sorted by Name.
        /// It uses the same join, merge by Unique() key and sharing of nutrients as the id-list
        /// overload; only the WHERE clause differs, filtering on FormulationnId through a single
        /// parameter.
        /// </summary>
        public ICollection<Food> GetByFormulationnId(int id)
        {
            IDictionary<string, Food> foodDict = new Dictionary<string, Food>();
            IDictionary<int, Nutrient> nutrientDict = new Dictionary<int, Nutrient>();

            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        // Same columns and joins as the id-list query. Foods without attribute or
                        // nutrient rows still appear once, with NULL child columns.
                        var sql = @"SELECT 
                                                f.Id
                                                ,f.Number AS FoodNumber
                                                ,f.Name AS FoodName
                                                ,f.ViewerName AS FoodViewerName
                                                ,f.FoodCategoryTypeId as FoodCategoryTypeId
                                                ,f.FoodCategoryDefaultTypeId as FoodCategoryDefaultTypeId
                                                ,fa.FoodAttributeTypeId
                                                ,fa.Quantity AS FoodAttributeQuantity
                                                ,fn.Quantity AS FoodNutrientQuantity
                                                ,n.Id AS NutrientId
                                                ,n.Name AS NutrientName
                                                ,n.ColumnName AS NutrientColumnName
                                                ,n.MultiplicationFactor
                                                ,n.TypeNutrientId as TypeNutrientId
                                                ,n.IsEditable NutrientIsEditable
                                            FROM Food f
                                           LEFT JOIN FoodAttribute fa
                                                ON fa.FoodId = f.Id
                                            LEFT JOIN FoodNutrient fn
                                                ON fn.FoodId = f.Id
                                            LEFT JOIN Nutrient n
                                                ON n.Id = fn.NutrientId
                                            WHERE f.FormulationnId = @formulationnId
                                            ORDER BY 
                                                f.Name ASC
                                                ,n.ColumnOrder";

                        cmd.CommandText = sql;
                        cmd.Parameters.AddWithValue("formulationnId", id);

                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                Food food = new Food
                                {
                                    Id = dr["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Id"].ToString()),
                                    Name = dr["FoodName"] == DBNull.Value ? null : dr["FoodName"].ToString(),
                                    Number = dr["FoodNumber"] == DBNull.Value ? null : dr["FoodNumber"].ToString(),
                                    ViewerName = dr["FoodViewerName"] == DBNull.Value ? null : dr["FoodViewerName"].ToString(),
                                    FoodCategory = new FoodCategory
                                    {
                                        FoodCategoryTypeEnum = (FoodCategoryTypeEnum)(dr["FoodCategoryTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["FoodCategoryTypeId"].ToString())),
                                        FoodCategoryDefaultTypeEnum = (FoodCategoryTypeEnum)(dr["FoodCategoryDefaultTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["FoodCategoryDefaultTypeId"].ToString()))
                                    }
                                };

                                // Rows for a food already in the map reuse the stored instance, so
                                // its attributes and nutrients accumulate across all of its join
                                // rows.
                                if (!foodDict.ContainsKey(food.Unique()))
                                {
                                    food.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                                    food.Nutrient = new Dictionary<string, FoodNutrient>();
                                    foodDict.Add(food.Unique(), food);
                                }
                                else
                                {
                                    food = foodDict[food.Unique()];
                                }

                                // A NULL attribute type becomes 0 and is skipped. The first value
                                // seen for each type is kept.
                                var foodAttributeTypeId = dr["FoodAttributeTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["FoodAttributeTypeId"]);

                                if (foodAttributeTypeId != 0)
                                {
                                    var foodAttributeTypeEnum = (FoodAttributeTypeEnum)foodAttributeTypeId;

                                    if (!food.FoodAttribute.ContainsKey(foodAttributeTypeEnum))
                                    {
                                        FoodAttribute foodAttribute = new FoodAttribute
                                        {
                                            FoodAttributeType = foodAttributeTypeEnum,
                                            Quantity = dr["FoodAttributeQuantity"] == DBNull.Value ? default(double) : Convert.ToDouble(dr["FoodAttributeQuantity"]),
                                        };

                                        food.FoodAttribute.Add(foodAttributeTypeEnum, foodAttribute);
                                    }
                                }

                                // Rows with no nutrient become 0 and are skipped. Known nutrient
                                // Ids reuse the Nutrient already built.
                                var nutrientId = dr["NutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["NutrientId"]);

                                if (nutrientId != 0)
                                {
                                    Nutrient nutrient = null;

                                    if (!nutrientDict.ContainsKey(nutrientId))
                                    {
                                        nutrient = new Nutrient
                                        {
                                            Id = nutrientId,
                                            Name = dr["NutrientName"] == DBNull.Value ? null : dr["NutrientName"].ToString(),
                                            ColumnName = dr["NutrientColumnName"] == DBNull.Value ? null : dr["NutrientColumnName"].ToString(),
                                            MultiplicationFactor = dr["MultiplicationFactor"] == DBNull.Value ? default(double) : Convert.ToDouble(dr["MultiplicationFactor"]),
                                            NutrientTypeEnum = (NutrientTypeEnum)(dr["TypeNutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["TypeNutrientId"].ToString())),
                                            IsEditable = (dr["NutrientIsEditable"] == DBNull.Value ? false : Convert.ToBoolean(dr["NutrientIsEditable"].ToString())),
                                        };

                                        nutrientDict.Add(nutrient.Id, nutrient);
                                    }
                                    else
                                    {
                                        nutrient = nutrientDict[nutrientId];
                                    }

                                    // Keyed by ColumnName, so the repeats caused by several
                                    // attributes per food are added only once.
                                    if (!food.Nutrient.ContainsKey(nutrient.ColumnName))
                                    {
                                        FoodNutrient foodNutrient = new FoodNutrient
                                        {
                                            Food = food,
                                            Nutrient = nutrient,
                                            Quantity = dr["FoodNutrientQuantity"] == DBNull.Value ? default(double) : Convert.ToDouble(dr["FoodNutrientQuantity"]),
                                        };

                                        food.Nutrient.Add(nutrient.ColumnName, foodNutrient);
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

            // The order is applied in memory, for the same reason as in the id-list overload.
            return foodDict.Values.OrderBy(f => f.Name).ToList();
        }

        /// <summary>
        /// Loads one food laid out against every nutrient marked DisplayDefault = 1. The query
        /// starts from Nutrient and LEFT JOINs this food's values, so each of those nutrients
        /// appears in the result, with Quantity 0 when the food has no value for it. It returns
        /// null only when no nutrient is marked for default display. If the food has no matching
        /// FoodNutrient rows, a Food with Id 0 and null names is returned.
        /// </summary>
        public Food GetById(int id)
        {
            Food food = null;
            IDictionary<int, Nutrient> nutrientDict = new Dictionary<int, Nutrient>();

            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        // FoodCategoryDefaultTypeId is not selected here, so the returned category
                        // carries only the current type. Attributes come through the Food join,
                        // which depends on a FoodNutrient match, so they load only when the food
                        // has at least one value among the default-displayed nutrients.
                        var sql = @"SELECT 
	                                            f.Id
	                                            ,f.Number AS FoodNumber
	                                            ,f.Name AS FoodName
                                                ,f.ViewerName AS FoodViewerName
	                                            ,f.FoodCategoryTypeId as FoodCategoryTypeId
	                                            ,fa.FoodAttributeTypeId
	                                            ,fa.Quantity AS FoodAttributeQuantity
	                                            ,fn.Quantity AS FoodNutrientQuantity
	                                            ,n.Id AS NutrientId
	                                            ,n.Name AS NutrientName
	                                            ,n.ColumnName AS NutrientColumnName
	                                            ,n.MultiplicationFactor
	                                            ,n.TypeNutrientId as TypeNutrientId
	                                            ,n.IsEditable as NutrientIsEditable
                                                ,n.ColumnOrder as NutrientColumnOrder
                                                ,n.UnitId as NutrientUnitId
                                            FROM 
	                                            Nutrient n
                                            LEFT JOIN FoodNutrient fn
	                                            ON n.Id = fn.NutrientId
	                                            AND fn.FoodId = @id
                                            LEFT JOIN Food f
	                                            ON fn.FoodId = f.Id
                                            LEFT JOIN FoodAttribute fa
	                                            ON fa.FoodId = f.Id 
                                            WHERE 
                                                n.DisplayDefault = 1                                         
                                            ORDER BY 
	                                            f.Name DESC
	                                            ,n.ColumnOrder ASC;";

                        cmd.CommandText = sql;
                        cmd.Parameters.AddWithValue("id", id);

                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // The Food is built from the first row only. SQLite sorts NULLs
                                // lowest, so ORDER BY f.Name DESC puts rows that matched the food
                                // ahead of nutrient-only rows. The first row therefore carries the
                                // food's columns, as long as its Name is not NULL.
                                if (food == null)
                                {
                                    food = new Food
                                    {
                                        Id = dr["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Id"].ToString()),
                                        Name = dr["FoodName"] == DBNull.Value ? null : dr["FoodName"].ToString(),
                                        Number = dr["FoodNumber"] == DBNull.Value ? null : dr["FoodNumber"].ToString(),
                                        ViewerName = dr["FoodViewerName"] == DBNull.Value ? null : dr["FoodViewerName"].ToString(),
                                        FoodCategory = new FoodCategory
                                        {
                                            FoodCategoryTypeEnum = (FoodCategoryTypeEnum)(dr["FoodCategoryTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["FoodCategoryTypeId"].ToString())),
                                        },
                                        FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>(),
                                        Nutrient = new Dictionary<string, FoodNutrient>()
                                    };
                                }

                                // A NULL attribute type becomes 0 and is skipped; attribute
                                // columns are NULL on the rows with no food match.
                                var foodAttributeTypeId = dr["FoodAttributeTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["FoodAttributeTypeId"]);

                                if (foodAttributeTypeId != 0)
                                {
                                    var foodAttributeTypeEnum = (FoodAttributeTypeEnum)foodAttributeTypeId;

                                    if (!food.FoodAttribute.ContainsKey(foodAttributeTypeEnum))
                                    {
                                        FoodAttribute foodAttribute = new FoodAttribute
                                        {
                                            FoodAttributeType = foodAttributeTypeEnum,
                                            Quantity = dr["FoodAttributeQuantity"] == DBNull.Value ? default(double) : Convert.ToDouble(dr["FoodAttributeQuantity"]),
                                        };

                                        food.FoodAttribute.Add(foodAttributeTypeEnum, foodAttribute);
                                    }
                                }

                                // Every row here comes from Nutrient, so NutrientId is normally
                                // present. The 0 check skips a NULL Id all the same.
                                var nutrientId = dr["NutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["NutrientId"]);

                                if (nutrientId != 0)
                                {
                                    Nutrient nutrient = null;

                                    if (!nutrientDict.ContainsKey(nutrientId))
                                    {
                                        nutrient = new Nutrient
                                        {
                                            Id = nutrientId,
                                            Name = dr["NutrientName"] == DBNull.Value ? null : dr["NutrientName"].ToString(),
                                            ColumnOrder = dr["NutrientColumnOrder"] == DBNull.Value ? default(int) : Convert.ToInt32(dr["NutrientColumnOrder"].ToString()),
                                            ColumnName = dr["NutrientColumnName"] == DBNull.Value ? null : dr["NutrientColumnName"].ToString(),
                                            MultiplicationFactor = dr["MultiplicationFactor"] == DBNull.Value ? default(double) : Convert.ToDouble(dr["MultiplicationFactor"]),
                                            NutrientTypeEnum = (NutrientTypeEnum)(dr["TypeNutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["TypeNutrientId"].ToString())),
                                            IsEditable = (dr["NutrientIsEditable"] == DBNull.Value ? false : Convert.ToBoolean(dr["NutrientIsEditable"].ToString())),
                                        };

                                        // When a unit is set, its description is added to the
                                        // display name: a name "X" with unit description "Y"
                                        // becomes "X (Y)". Nutrients without a unit keep the plain
                                        // name.
                                        if (dr["NutrientUnitId"] != DBNull.Value)
                                        {
                                            nutrient.Unit = (UnitEnum)dr["NutrientUnitId"];
                                            nutrient.Name = String.Format("{0} ({1})", nutrient.Name, nutrient.Unit.GetDescription());
                                        }

                                        nutrientDict.Add(nutrient.Id, nutrient);
                                    }
                                    else
                                    {
                                        nutrient = nutrientDict[nutrientId];
                                    }

                                    // When the food has no value for a nutrient, the FoodNutrient
                                    // is still added with Quantity 0. The map then holds an entry
                                    // for every default-displayed nutrient.
                                    if (!food.Nutrient.ContainsKey(nutrient.ColumnName))
                                    {
                                        FoodNutrient foodNutrient = new FoodNutrient
                                        {
                                            Food = food,
                                            Nutrient = nutrient,
                                            Quantity = dr["FoodNutrientQuantity"] == DBNull.Value ? default(double) : Convert.ToDouble(dr["FoodNutrientQuantity"]),
                                        };

                                        food.Nutrient.Add(nutrient.ColumnName, foodNutrient);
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

            // This is null when the query returned no rows at all, which happens when no nutrient
            // has DisplayDefault = 1.
            return food;
        }
    }
}
