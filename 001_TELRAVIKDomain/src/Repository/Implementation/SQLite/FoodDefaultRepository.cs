/*
 * Reads and writes default food records in SQLite: a FoodDefault row with its FoodDefaultAttribute
 * and FoodDefaultNutrient child rows, plus an optional FoodUserDefault link to a user and a
 * formulation. Write helpers ending in Cmd take a connection the caller opened, so Create, Delete
 * and CreateAll can run several of them inside one transaction and roll them back together. Read
 * methods run one joined query and fold its repeated rows into Food objects, keeping attributes
 * unique by type and nutrients unique by column name. DbExceptions caught here are rethrown as
 * RepositoryException, and each method that opens its own connection closes it through
 * CloseResources in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Infrastructure.Enum;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// Connection handling comes from SQLiteBaseRepository: GetConnectionString, _connectionName
    /// and CloseResources are not declared in this class. The child and link tables are written
    /// only through the injected repositories, always on the connection passed in, so their work
    /// joins whatever transaction that connection is running.
    /// </summary>
    public class FoodDefaultRepository
        : SQLiteBaseRepository, IFoodDefaultRepository 
    {
        /// <summary>
        /// Writes, deletes per food and bulk-deletes FoodDefaultAttribute rows; each call receives
        /// the connection of the method that uses it.
        /// </summary>
        private readonly IFoodDefaultAttributeRepository _foodDefaultAttributeRepository;
        /// <summary>
        /// Read only by CreateAll and the category listings, through GetAll, to get the stored
        /// nutrients keyed by column name.
        /// </summary>
        private readonly INutrientRepository _nutrientRepository;
        /// <summary>
        /// Writes, deletes per food and bulk-deletes FoodDefaultNutrient rows, always after the
        /// owning food row has its id.
        /// </summary>
        private readonly IFoodDefaultNutrientRepository _foodDefaultNutrientRepository;
        /// <summary>
        /// Manages the FoodUserDefault link row, touched only when a food carries both a User and a
        /// Formulationn.
        /// </summary>
        private readonly IFoodUserDefaultRepository _foodUserDefaultRepository;
        /// <summary>
        /// Used only by CreateAll, which records a FoodUpdate version inside the same transaction
        /// as the bulk reload.
        /// </summary>
        private readonly IFoodUpdateRepository _foodUpdateRepository;


        /// <summary>
        /// Stores the five collaborators without checking them; a null one only fails when a method
        /// that needs it runs.
        /// </summary>
        public FoodDefaultRepository(IFoodDefaultAttributeRepository foodDefaultAttributeRepository, INutrientRepository nutrientRepository,
            IFoodDefaultNutrientRepository foodDefaultNutrientRepository, IFoodUserDefaultRepository foodUserDefaultRepository, IFoodUpdateRepository foodUpdateRepository)
        {
            this._foodDefaultAttributeRepository = foodDefaultAttributeRepository;
            this._nutrientRepository = nutrientRepository;
            this._foodDefaultNutrientRepository = foodDefaultNutrientRepository;
            this._foodUserDefaultRepository = foodUserDefaultRepository;
            this._foodUpdateRepository = foodUpdateRepository;
        }

        /// <summary>
        /// Inserts the FoodDefault row on the caller's connection, copies the new id into the food
        /// and into each of its nutrients, and writes the user link when both User and Formulationn
        /// are set. It writes no attribute or nutrient rows itself; Create, Create(Food,
        /// SQLiteConnection) and CreateAll do that afterwards using the id set here. It opens no
        /// transaction, so whether its work can be undone depends on the caller.
        /// </summary>
        public void CreateCmd(Food food, SQLiteConnection conn)
        {
            try
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    // The INSERT and SELECT last_insert_rowid() are sent as one command on the
                    // same connection, so the id selected is the rowid just generated by this
                    // insert on this connection.
                    string queryFood = @"INSERT INTO FoodDefault 
                                    (Name
                                    ,Number
                                    ,FoodCategoryTypeId)
                                VALUES
                                    (@name
                                    ,@number
                                    ,@foodCategoryTypeId);
                                SELECT last_insert_rowid() AS Id;";

                    cmd.CommandText = queryFood;
                    cmd.Parameters.AddWithValue("name", food.Name);
                    cmd.Parameters.AddWithValue("number", food.Number);
                    // A food without a category is stored under FoodCategoryTypeEnum.Default;
                    // otherwise the category object's FoodCategoryTypeEnum is bound as the value
                    // of the column.
                    if (food.FoodCategory == null)
                    {
                        cmd.Parameters.AddWithValue("foodCategoryTypeId", FoodCategoryTypeEnum.Default);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("foodCategoryTypeId", food.FoodCategory.FoodCategoryTypeEnum);
                    }


                    // ExecuteReader runs both statements; the INSERT yields no rows, so the row
                    // read here is the one produced by the SELECT. If no row comes back, food.Id
                    // keeps whatever it held before.
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            // A NULL id is turned into 0, which the caller would then propagate to
                            // the child rows below.
                            food.Id = ((rdr["Id"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["Id"]));
                        }
                    }

                    // food.Nutrient is iterated without a null check, so every caller must supply
                    // an initialised dictionary, even an empty one. A nutrient with no Food gets a
                    // new Food that carries only the id; one that already has a Food gets that
                    // object's Id overwritten, which also changes it for anyone else holding the
                    // same object.
                    foreach (var fn in food.Nutrient.Values)
                    {
                        fn.Food = (fn.Food == null ? new Food() : fn.Food);

                        fn.Food.Id = food.Id;
                    }

                    // Placed after the id has been assigned, so the FoodUserDefault repository
                    // receives the food with its new database id.
                    if (food.User != null && food.Formulationn != null)
                    {
                        _foodUserDefaultRepository.CreateCmd(food, conn);
                    }
                }

            }
            catch (DbException ex)
            {
                // Wraps the provider error, keeping it as the inner exception, so callers only
                // need to handle RepositoryException.
                throw new RepositoryException(ex.Message, ex);
            }

        }

        /// <summary>
        /// Opens its own connection and transaction, then writes the food row, its attributes and
        /// its nutrients; a DbException at any step rolls back all of them and reaches the caller
        /// as RepositoryException. Unlike Create(Food, SQLiteConnection), it does not reassign each
        /// nutrient's Food, so the nutrient rows rely on the Food reference and id that CreateCmd
        /// has set on them.
        /// </summary>
        public void Create(Food food)
        {
            string connectionString = GetConnectionString(_connectionName);
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    using (SQLiteTransaction transaction = conn.BeginTransaction())
                    {
                        try
                        {

                            // Must run first: the attribute and nutrient rows written below need
                            // the id this call puts into the food.
                            CreateCmd(food, conn);

                            // As in Create(Food, SQLiteConnection), each attribute is pointed at
                            // this food so that it is written with the id CreateCmd has just assigned.
                            if (food.FoodDefaultAttribute != null)
                            {
                                foreach (var foodDefaultAttribute in food.FoodDefaultAttribute.Values)
                                {
                                    foodDefaultAttribute.Food = food;
                                    _foodDefaultAttributeRepository.CreateCmd(foodDefaultAttribute, conn);
                                }
                            }

                            // Each nutrient row is written through the Food reference CreateCmd
                            // prepared, whose Id now equals the new food id.
                            if (food.Nutrient != null)
                            {
                                foreach (var foodNutrient in food.Nutrient.Values)
                                {
                                    _foodDefaultNutrientRepository.CreateCmd(foodNutrient, conn);
                                }
                            }

                            // Reached only when every insert succeeded, so the food and all its
                            // children become visible together.
                            transaction.Commit();
                        }
                        catch (DbException e)
                        {
                            // Undoes the partial insert, then rethrows so the outer handler wraps
                            // the error in RepositoryException.
                            transaction.Rollback();
                            throw e;
                        }
                    }
                }
                catch (DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Runs whether the work succeeded or failed, so the connection never outlives
                    // the call.
                    CloseResources(conn);
                }
            }
        }
        /// <summary>
        /// Deletes every FoodDefault row whose FoodCategoryTypeId is not 0 or 7, on the caller's
        /// connection and without a transaction of its own. CreateAll calls it after clearing the
        /// two child tables and before reinserting the imported foods, so rows in categories 0 and
        /// 7 remain after a bulk reload.
        /// </summary>
        public void DeleteAllCmd(SQLiteConnection conn)
        {
            try
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    string queryFood = @"DELETE FROM FoodDefault WHERE FoodCategoryTypeId NOT IN (0, 7)";

                    cmd.CommandText = queryFood;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (DbException ex)
            {
                throw new RepositoryException(ex.Message, ex);
            }

        }
        /// <summary>
        /// Removes one food by food.Id inside one transaction: its attribute rows, its nutrient
        /// rows, the user link when both User and Formulationn are set, and last the FoodDefault
        /// row. Children are removed before the parent so none is left referring to a row that no
        /// longer exists, and a DbException at any step rolls all of them back. An Id that matches
        /// no row makes the final DELETE affect zero rows without raising an error.
        /// </summary>
        public void Delete(Food food)
        {
            string connectionString = GetConnectionString(_connectionName);
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                
                try
                {
                    conn.Open();
                    using (SQLiteTransaction transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            //deleta FoodDefaultAttribute
                            _foodDefaultAttributeRepository.DeleteCmdByFoodId(food.Id, conn);

                            //deleta FoodDefaultNutrientRepository
                            _foodDefaultNutrientRepository.DeleteCmdByFoodId(food.Id, conn);

                            // The same condition CreateCmd uses to decide whether a link is
                            // written decides here whether one is deleted.
                            if (food.User != null && food.Formulationn != null)
                            {
                                _foodUserDefaultRepository.DeleteCmd(food, conn);
                            }
                            // The parent row goes last, after all rows that point to it are gone.
                            using (SQLiteCommand cmd = conn.CreateCommand())
                            {
                                string queryFood = @"DELETE FROM FoodDefault WHERE Id = @id";

                                cmd.CommandText = queryFood;
                                // food.Id is bound as a parameter, so only that exact id is
                                // matched.
                                cmd.Parameters.AddWithValue("id", food.Id);
                                cmd.ExecuteNonQuery();
                            }

                            // Commits only after all four deletes have run on this transaction.
                            transaction.Commit();
                        }
                        catch (DbException e)
                        {
                            // Rolls back every delete done so far, then rethrows for the outer
                            // handler to wrap.
                            transaction.Rollback();
                            throw e;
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
        /// Loads every FoodDefault row, one Food per id with only name, number and category, and
        /// filters them in memory. A food is kept when the lower-cased search text occurs in its
        /// lower-cased Name, in its Number, or in its category's description; for example, search
        /// "CORN" becomes "corn" and keeps a food named "Corn meal". Attributes and nutrients are
        /// not loaded, and the result is sorted by Name.
        /// </summary>
        public ICollection<Food> List(string search)
        {
            // Keyed by id; this query has no joins, so each id arrives once and the ContainsKey
            // check only guards against repeats.
            var dicFood = new Dictionary<int, Food>();
            string connectionString = GetConnectionString(_connectionName);
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {

                        // The SQL ordering is by name, but the list is ordered again after
                        // filtering, so this ORDER BY does not decide the final order.
                        string query = @"SELECT 
                                                f.Id
                                                ,f.Name
                                                ,f.Number
                                                ,f.FoodCategoryTypeId
                                            FROM FoodDefault f
                                            ORDER BY f.Name";

                        cmd.CommandText = query;

                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // A NULL id becomes 0; such a row would be stored under key 0.
                                int foodId = (rdr["Id"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["Id"]);

                                //Food
                                if (!dicFood.ContainsKey(foodId))
                                {
                                    // A FoodCategory is always attached, so the category test
                                    // below always has an object; a NULL category column becomes
                                    // enum value 0.
                                    dicFood.Add(
                                        foodId,
                                        new Food()
                                        {
                                            Id = foodId,
                                            Name = (rdr["Name"]) == DBNull.Value ? null : rdr["Name"].ToString(),
                                            Number = (rdr["Number"]) == DBNull.Value ? null : rdr["Number"].ToString(),
                                            FoodCategory = new FoodCategory()
                                            {
                                                FoodCategoryTypeEnum = (FoodCategoryTypeEnum)((rdr["FoodCategoryTypeId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FoodCategoryTypeId"].ToString()))
                                            }
                                        }
                                    );
                                }
                            }
                        }
                    }

                    // ToLower uses the current culture here and in the filter, so both sides of
                    // each Contains comparison are folded the same way.
                    search = search.ToLower();

                    // The category test calls GetDescription on the enum and skips foods for which
                    // it returns null. The final OrderBy uses .NET's default, culture-aware string
                    // comparison, which can order names differently from SQLite's byte-wise ORDER
                    // BY above.
                    return dicFood.Values
                        .Where(x => x.Name.ToLower().Contains(search)
                                 || x.Number.ToLower().Contains(search)
                                 || (x.FoodCategory != null && x.FoodCategory.FoodCategoryTypeEnum.GetDescription() != null && x.FoodCategory.FoodCategoryTypeEnum.GetDescription().ToLower().Contains(search))               
                                 )
                        .OrderBy(x => x.Name)
                        .ToList();
                }
                catch (DbException ex)
                {
                    // Any database failure during the read surfaces as RepositoryException with
                    // the original as inner exception.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Closes the connection even when the filter or the read throws.
                    CloseResources(conn);
                }
            }

        }
        /// <summary>
        /// Loads complete foods for a set of ids. The joined query returns one row per pair of
        /// attribute and nutrient for each food; a food with two attributes and three nutrients
        /// yields six rows, each repeating the food columns. The loop folds them back into one Food
        /// per Unique() key, with attributes keyed by type and nutrients keyed by column name, and
        /// returns them sorted by Name. A null or empty array makes the clause IN (0), which
        /// matches only a row whose Id is 0.
        /// </summary>
        public ICollection<Food> GetById(int[] id)
        {
            // Foods are grouped by the string Unique() returns, not by database id, so two rows
            // yielding the same key become one Food.
            var dicFood = new Dictionary<string, Food>();
            // Cache shared across all foods, so each nutrient id maps to a single Nutrient object
            // reused by every food that has it.
            var dicNutrient = new Dictionary<int, Nutrient>();
            string connectionString = GetConnectionString(_connectionName);
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {

                        // This text is placed inside IN (...); it stays "0" unless ids were given.
                        string _param = "0";
                        // Count() is the LINQ extension on the array, equal to its Length.
                        if (id != null && id.Count() > 0)
                        {
                            string[] parameterNames = new string[id.Count()];
                            for (int i = 0; i < id.Count(); i++)
                            {
                                // Each id gets its own parameter: for id = {5, 9} the names are
                                // @id0 and @id1, the values 5 and 9 are bound, and the clause
                                // becomes IN (@id0,@id1). Only these generated names are spliced
                                // into the SQL text.
                                parameterNames[i] = string.Format("@id{0}", i);
                                cmd.Parameters.AddWithValue(parameterNames[i], id[i]);
                            }
                            // Joins the parameter names with commas to form the IN list.
                            string inList = string.Join(",", parameterNames);
                            _param = inList;
                        }

                        // LEFT JOINs keep a food that has no attributes or nutrients, giving a
                        // single row with NULL child columns. Rows are ordered by food name and
                        // then by the nutrient's ColumnOrder, so each food's Nutrient dictionary
                        // is filled in column order.
                        string query = string.Format(@"SELECT 
                                                f.Id
                                                ,f.Number AS FoodNumber
                                                ,f.Name AS FoodName
                                                ,f.FoodCategoryTypeId as FoodCategoryTypeId
                                                ,fa.FoodDefaultAttributeTypeId
                                                ,fa.Quantity AS FoodAttributeQuantity
                                                ,fn.Quantity AS FoodDefaultNutrientQuantity
                                                ,n.Id AS NutrientId
                                                ,n.Name AS NutrientName
                                                ,n.ColumnName AS NutrientColumnName
                                                ,n.MultiplicationFactor
                                                ,n.TypeNutrientId as TypeNutrientId
                                                ,n.IsEditable NutrientIsEditable
                                            FROM FoodDefault f
                                           LEFT JOIN FoodDefaultAttribute fa
                                                ON fa.FoodDefaultId = f.Id
                                            LEFT JOIN FoodDefaultNutrient fn
                                                ON fn.FoodDefaultId = f.Id
                                            LEFT JOIN Nutrient n
                                                ON n.Id = fn.NutrientId
                                            WHERE f.Id IN ({0})
                                            ORDER BY 
                                                f.Name ASC
                                                ,n.ColumnOrder", _param);

                        // The formatted text contains only the generated parameter names or the
                        // literal 0.
                        cmd.CommandText = query;

                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                //Food
                                Food food = new Food()
                                {
                                    Id = (rdr["Id"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["Id"].ToString()),
                                    Name = (rdr["FoodName"]) == DBNull.Value ? null : rdr["FoodName"].ToString(),
                                    Number = (rdr["FoodNumber"]) == DBNull.Value ? null : rdr["FoodNumber"].ToString(),
                                    FoodCategory = new FoodCategory()
                                    {
                                        FoodCategoryTypeEnum = (FoodCategoryTypeEnum)((rdr["FoodCategoryTypeId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FoodCategoryTypeId"].ToString())),
                                        FoodCategoryDefaultTypeEnum = (FoodCategoryTypeEnum)((rdr["FoodCategoryTypeId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FoodCategoryTypeId"].ToString()))
                                    }
                                };
                                // A Food is built from every row but kept only the first time its
                                // Unique() key appears; later rows switch to the stored instance
                                // and the freshly built one is dropped. Both category fields,
                                // FoodCategoryTypeEnum and FoodCategoryDefaultTypeEnum, come from
                                // the same column; GetByUnique later searches by the latter.
                                if (!dicFood.ContainsKey(food.Unique()))
                                {
                                    // The child dictionaries are created only on the instance that
                                    // is kept, so they exist once per food.
                                    food.FoodDefaultAttribute = new Dictionary<FoodDefaultAttributeTypeEnum, FoodAttribute>();
                                    food.Nutrient = new Dictionary<string, FoodNutrient>();
                                    dicFood.Add(food.Unique(), food);
                                }
                                else
                                {
                                    // Later rows for the same food add their attribute and
                                    // nutrient to this stored instance.
                                    food = dicFood[food.Unique()];
                                }

                                //FoodDefaultAttribute
                                int foodDefaultAttributeTypeId = (rdr["FoodDefaultAttributeTypeId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FoodDefaultAttributeTypeId"]);
                                // A NULL type id, meaning the LEFT JOIN found no attribute,
                                // becomes 0 and is skipped. Each attribute repeats once per
                                // nutrient row, so only its first occurrence per type is stored.
                                if (foodDefaultAttributeTypeId != 0)
                                {
                                    // The integer is cast straight to the enum; a stored value
                                    // that no enum member names still produces an enum value.
                                    var foodDefaultAttributeTypeEnum = (FoodDefaultAttributeTypeEnum)foodDefaultAttributeTypeId;

                                    if (!food.FoodDefaultAttribute.ContainsKey(foodDefaultAttributeTypeEnum))
                                    {
                                        var foodDefaultAttribute = new FoodAttribute()
                                        {
                                            FoodDefaultAttributeType = foodDefaultAttributeTypeEnum,
                                            Quantity = ((rdr["FoodAttributeQuantity"]) == DBNull.Value ? 0 : Convert.ToDouble(rdr["FoodAttributeQuantity"]))
                                        };
                                        // The quantity kept is the one on the first row seen for
                                        // this attribute type; NULL quantity becomes 0.
                                        food.FoodDefaultAttribute.Add(foodDefaultAttributeTypeEnum, foodDefaultAttribute);
                                    }

                                }

                                //Nutrient
                                int nutrientId = (rdr["NutrientId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["NutrientId"]);
                                // A NULL nutrient id from the LEFT JOIN becomes 0 and means this
                                // row carries no nutrient.
                                if (nutrientId != 0)
                                {
                                    Nutrient nutrient = null;

                                    // A nutrient is built only the first time its id appears in
                                    // the result, across all foods.
                                    if (!dicNutrient.ContainsKey(nutrientId))
                                    {
                                        // MultiplicationFactor falls back to 0.0 and the nutrient
                                        // type to enum value 0 when their columns are NULL.
                                        // IsEditable is false when its column is NULL; otherwise
                                        // it is the column's text passed to Convert.ToBoolean.
                                        nutrient = new Nutrient()
                                        {
                                            Id = nutrientId,
                                            Name = (rdr["NutrientName"]) == DBNull.Value ? null : rdr["NutrientName"].ToString(),
                                            ColumnName = (rdr["NutrientColumnName"]) == DBNull.Value ? null : rdr["NutrientColumnName"].ToString(),
                                            MultiplicationFactor = (rdr["MultiplicationFactor"]) == DBNull.Value ? 0.0 : Convert.ToDouble(rdr["MultiplicationFactor"]),
                                            NutrientTypeEnum = (NutrientTypeEnum)((rdr["TypeNutrientId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["TypeNutrientId"].ToString())),
                                            IsEditable = ((rdr["NutrientIsEditable"]) != DBNull.Value && Convert.ToBoolean(rdr["NutrientIsEditable"].ToString()))
                                        };
                                        // Stored by id so the same object serves every later row
                                        // and every other food.
                                        dicNutrient.Add(nutrient.Id, nutrient);
                                    }
                                    else
                                    {
                                        // Reuses the cached object, so edits to one food's
                                        // Nutrient are seen by all foods sharing it.
                                        nutrient = dicNutrient[nutrientId];
                                    }

                                    // Nutrients are keyed by ColumnName, not by id. A second
                                    // nutrient with the same ColumnName for the same food is
                                    // ignored, and the quantity stored is the one from the first
                                    // row seen for that column.
                                    if (!food.Nutrient.ContainsKey(nutrient.ColumnName))
                                    {
                                        var foodNutrient = new FoodNutrient()
                                        {
                                            Food = food,
                                            Nutrient = nutrient,
                                            Quantity = (rdr["FoodDefaultNutrientQuantity"]) == DBNull.Value ? 0.0 : Convert.ToDouble(rdr["FoodDefaultNutrientQuantity"])
                                        };
                                        // Each FoodNutrient points back to its food, so code
                                        // holding only the nutrient entry can reach the owner.
                                        food.Nutrient.Add(nutrient.ColumnName, foodNutrient);
                                    }
                                }
                            }
                        }
                    }

                }
                catch (DbException ex)
                {
                    // Errors from the read are wrapped so callers deal only with
                    // RepositoryException.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Closes the connection before the result is built from the dictionary.
                    CloseResources(conn);
                }

            }
            // Sorted by Name with .NET's default string comparison; dictionary order is not relied
            // on.
            return dicFood.Values
                        .OrderBy(f => f.Name)
                        .ToList();
        }

        /// <summary>
        /// Finds the food linked to a formulation id through FoodUserDefault and records which kind
        /// of formulation that id belongs to. Only the food, category and user columns are read;
        /// attributes and nutrients are not loaded. Returns null when no link row matches the id.
        /// </summary>
        public Food GetByFormulationnId(int id)
        {
            Food food = null;
            var dicNutrient = new Dictionary<int, Nutrient>();
            string connectionString = GetConnectionString(_connectionName);
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {

                        // The INNER JOIN keeps only foods linked to this formulation id. The three
                        // LEFT JOINs each contribute a row id only when their table has an entry
                        // for the same FormulationnId, which tells the kind of formulation.
                        string query = @"SELECT 
                                                fd.Id
                                                ,fd.Number
                                                ,fd.Name
                                                ,fd.FoodCategoryTypeId
                                                ,fud.FormulationnId as FormulationnId
                                                ,fud.UserId as UserId
                                                ,df.Id AS DietFormulationnId
	                                            ,rf.Id as RationFormulationnId
                                                ,sf.Id AS SupplementFormulationnId
                                            FROM 
                                                FoodDefault fd
                                                INNER JOIN FoodUserDefault fud
                                                    ON fud.FoodDefaultId = fd.Id
                                                    AND fud.FormulationnId = @formulationnId
                                                LEFT JOIN RationFormulationn rf
	                                                ON fud.FormulationnId = rf.FormulationnId
                                                LEFT JOIN SupplementFormulationn sf
	                                                ON fud.FormulationnId = sf.FormulationnId
                                                LEFT JOIN DietFormulationn df
	                                                ON fud.FormulationnId = df.FormulationnId;";

                        cmd.CommandText = query;
                        // Binds the argument used both in the join condition and later as
                        // Formulationn.Id.
                        cmd.Parameters.AddWithValue("formulationnId", id);


                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            // food is replaced on every row, so when several rows match, the Food
                            // returned is the one built from the last row.
                            while (rdr.Read())
                            {
                                // The User carries only an Id, 0 when the link's UserId is NULL.
                                food = new Food()
                                {
                                    Id = (rdr["Id"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["Id"]),
                                    Name = (rdr["Name"]) == DBNull.Value ? null : rdr["Name"].ToString(),
                                    Number = (rdr["Number"]) == DBNull.Value ? null : rdr["Number"].ToString(),
                                    FoodCategory = new FoodCategory()
                                    {
                                        FoodCategoryTypeEnum = (FoodCategoryTypeEnum)((rdr["FoodCategoryTypeId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FoodCategoryTypeId"].ToString())),
                                    },
                                    User = new User()
                                    {
                                        Id = (rdr["UserId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["UserId"]),
                                    }
                                };

                                // Each kind's row id is 0 when its LEFT JOIN found nothing.
                                int supplementId = (rdr["SupplementFormulationnId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["SupplementFormulationnId"]);
                                int rationId = (rdr["RationFormulationnId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["RationFormulationnId"]);
                                int dietId = (rdr["DietFormulationnId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["DietFormulationnId"]);

                                // The kinds are tested in a fixed order: supplement, then ration,
                                // then diet. With supplementId 0 and rationId 12, the food gets a
                                // RationFormulationn with Id set to the argument and
                                // RationFormulationnId 12. When all three are 0, Formulationn
                                // stays unset.
                                if (supplementId > 0)
                                {
                                    // Id is the method's argument, the formulation id shared by
                                    // the three tables, while SupplementFormulationnId is that
                                    // table's own row id.
                                    food.Formulationn = new SupplementFormulationn()
                                    {
                                        Id = id,
                                        SupplementFormulationnId = supplementId
                                    };

                                }
                                else if (rationId > 0)
                                {
                                    // Reached only when no supplement row exists for this
                                    // formulation id.
                                    food.Formulationn = new RationFormulationn()
                                    {
                                        Id = id,
                                        RationFormulationnId = rationId
                                    };
                                }
                                else if (dietId > 0)
                                {
                                    // Reached only when neither a supplement nor a ration row
                                    // exists.
                                    food.Formulationn = new DietFormulationn()
                                    {
                                        Id = id,
                                        DietFormulationnId = dietId
                                    };
                                }
                            }
                        }
                    }

                }
                catch (DbException ex)
                {
                    // Database failures surface as RepositoryException.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Closes the connection before the food, or null, is returned.
                    CloseResources(conn);
                }

            }
            return food;
        }

        /// <summary>
        /// Loads one food with every nutrient flagged DisplayDefault = 1, giving quantity 0.0 for
        /// displayed nutrients the food has no row for. The query starts from Nutrient and
        /// left-joins only this food's nutrient rows, so each displayed nutrient yields a row even
        /// when the food lacks it; on those rows all food columns are NULL. Returns null only when
        /// no nutrient is flagged for display.
        /// </summary>
        public Food GetById(int id)
        {
            Food food = null;
            var dicNutrient = new Dictionary<int, Nutrient>();
            string connectionString = GetConnectionString(_connectionName);
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {

                        // The @id test sits in the JOIN condition rather than in WHERE, so it
                        // limits which FoodDefaultNutrient rows attach without removing Nutrient
                        // rows. SQLite sorts NULL below every value, so ORDER BY f.Name DESC puts
                        // rows carrying the food's columns before rows where they are NULL.
                        string query = @"SELECT 
	                                            f.Id
	                                            ,f.Number AS FoodNumber
	                                            ,f.Name AS FoodName
	                                            ,f.FoodCategoryTypeId as FoodCategoryTypeId
	                                            ,fa.FoodDefaultAttributeTypeId
	                                            ,fa.Quantity AS FoodAttributeQuantity
	                                            ,fn.Quantity AS FoodDefaultNutrientQuantity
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
                                            LEFT JOIN FoodDefaultNutrient fn
	                                            ON n.Id = fn.NutrientId
	                                            AND fn.FoodDefaultId = @id
                                            LEFT JOIN FoodDefault f
	                                            ON fn.FoodDefaultId = f.Id
                                            LEFT JOIN FoodDefaultAttribute fa
	                                            ON fa.FoodDefaultId = f.Id 
                                            WHERE 
                                                n.DisplayDefault = 1                                         
                                            ORDER BY 
	                                            f.Name DESC
	                                            ,n.ColumnOrder ASC;";

                        cmd.CommandText = query;
                        // The single id is bound once and used inside the join condition.
                        cmd.Parameters.AddWithValue("id", id);

                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                //Food
                                if (food == null)
                                {
                                    // The Food is built from the first row only. Because of the
                                    // DESC ordering, that row carries the food's data whenever the
                                    // food has at least one displayed nutrient row; if it has
                                    // none, or the id does not exist, the Food gets Id 0, null
                                    // Name and Number and category 0, yet still lists every
                                    // displayed nutrient at 0.0.
                                    food = new Food()
                                    {
                                        Id = (rdr["Id"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["Id"].ToString()),
                                        Name = (rdr["FoodName"]) == DBNull.Value ? null : rdr["FoodName"].ToString(),
                                        Number = (rdr["FoodNumber"]) == DBNull.Value ? null : rdr["FoodNumber"].ToString(),
                                        FoodCategory = new FoodCategory()
                                        {
                                            FoodCategoryTypeEnum = (FoodCategoryTypeEnum)((rdr["FoodCategoryTypeId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FoodCategoryTypeId"].ToString()))
                                        }
                                    };

                                    // Both dictionaries are created once, together with the food,
                                    // and filled by all later rows.
                                    food.FoodDefaultAttribute = new Dictionary<FoodDefaultAttributeTypeEnum, FoodAttribute>();
                                    food.Nutrient = new Dictionary<string, FoodNutrient>();
                                }

                                //FoodDefaultAttribute
                                int foodDefaultAttributeTypeId = (rdr["FoodDefaultAttributeTypeId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FoodDefaultAttributeTypeId"]);
                                // Attribute rows join only where a food row matched, and they
                                // repeat for each matched nutrient row; the first occurrence per
                                // type is kept.
                                if (foodDefaultAttributeTypeId != 0)
                                {
                                    var foodDefaultAttributeTypeEnum = (FoodDefaultAttributeTypeEnum)foodDefaultAttributeTypeId;

                                    if (!food.FoodDefaultAttribute.ContainsKey(foodDefaultAttributeTypeEnum))
                                    {
                                        var foodDefaultAttribute = new FoodAttribute()
                                        {
                                            FoodDefaultAttributeType = foodDefaultAttributeTypeEnum,
                                            Quantity = ((rdr["FoodAttributeQuantity"]) == DBNull.Value ? 0 : Convert.ToDouble(rdr["FoodAttributeQuantity"]))
                                        };
                                        food.FoodDefaultAttribute.Add(foodDefaultAttributeTypeEnum, foodDefaultAttribute);
                                    }

                                }

                                //Nutrient
                                int nutrientId = (rdr["NutrientId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["NutrientId"]);
                                // The id comes from the Nutrient table itself, so it is present on
                                // every row, including nutrients the food has no value for.
                                if (nutrientId != 0)
                                {
                                    Nutrient nutrient = null;

                                    if (!dicNutrient.ContainsKey(nutrientId))
                                    {
                                        // Unlike the array overload, ColumnOrder is read here as
                                        // well, with 0 when NULL.
                                        nutrient = new Nutrient()
                                        {
                                            Id = nutrientId,
                                            Name = (rdr["NutrientName"]) == DBNull.Value ? null : rdr["NutrientName"].ToString(),
                                            ColumnOrder = (rdr["NutrientColumnOrder"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["NutrientColumnOrder"].ToString()),
                                            ColumnName = (rdr["NutrientColumnName"]) == DBNull.Value ? null : rdr["NutrientColumnName"].ToString(),
                                            MultiplicationFactor = (rdr["MultiplicationFactor"]) == DBNull.Value ? 0.0 : Convert.ToDouble(rdr["MultiplicationFactor"]),
                                            NutrientTypeEnum = (NutrientTypeEnum)((rdr["TypeNutrientId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["TypeNutrientId"].ToString())),
                                            IsEditable = ((rdr["NutrientIsEditable"]) != DBNull.Value && Convert.ToBoolean(rdr["NutrientIsEditable"].ToString()))

                                        };

                                        // When the nutrient has a unit, the unit's description is
                                        // appended to Name in parentheses: a nutrient named
                                        // "Protein" whose unit describes itself as "g" becomes
                                        // "Protein (g)". Since the Nutrient is cached by id, this
                                        // happens once per nutrient.
                                        if (rdr["NutrientUnitId"] != DBNull.Value)
                                        {
                                            nutrient.Unit = (UnitEnum)rdr["NutrientUnitId"];
                                            nutrient.Name = String.Format("{0} ({1})", nutrient.Name, nutrient.Unit.GetDescription());
                                        }

                                        // Cached so the unit suffix is never appended twice to the
                                        // same nutrient.
                                        dicNutrient.Add(nutrient.Id, nutrient);
                                    }
                                    else
                                    {
                                        nutrient = dicNutrient[nutrientId];
                                    }

                                    // A nutrient without a row for this food gets Quantity 0.0
                                    // here, so the food lists every displayed nutrient.
                                    if (!food.Nutrient.ContainsKey(nutrient.ColumnName))
                                    {
                                        var foodNutrient = new FoodNutrient()
                                        {
                                            Food = food,
                                            Nutrient = nutrient,
                                            Quantity = (rdr["FoodDefaultNutrientQuantity"]) == DBNull.Value ? 0.0 : Convert.ToDouble(rdr["FoodDefaultNutrientQuantity"])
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
                    // Wraps database errors for the caller.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Closes the connection before the food is returned.
                    CloseResources(conn);
                }

            }
            return food;
        }

        /// <summary>
        /// Loads every food whose category id is not 7, 8, 9 or 0, with its attributes and
        /// nutrients, and returns them keyed by Food.Unique(). Id is never assigned on these Food
        /// objects, and each Nutrient gets only Id, Name and ColumnName.
        /// </summary>
        public IDictionary<string, Food> GetAllLevel()
        {
            var dicFood = new Dictionary<string, Food>();
            var dicNutrient = new Dictionary<int, Nutrient>();
            string connectionString = GetConnectionString(_connectionName);
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {

                        // Same join shape as GetById(int[]): one row per attribute and nutrient
                        // pair of each food, ordered by name and then by nutrient ColumnOrder.
                        string query = @"SELECT 
                                                f.Id
                                                ,f.Number AS FoodNumber
                                                ,f.Name AS FoodName
                                                ,f.FoodCategoryTypeId AS FoodCategoryTypeId
                                                ,fa.FoodDefaultAttributeTypeId
                                                ,fa.Quantity AS FoodAttributeQuantity
                                                ,fn.Quantity AS FoodDefaultNutrientQuantity
                                                ,n.Id AS NutrientId
                                                ,n.Name AS NutrientName
                                                ,n.ColumnName AS NutrientColumnName
                                            FROM FoodDefault f
                                            LEFT JOIN FoodDefaultAttribute fa
                                                ON fa.FoodDefaultId = f.Id
                                            LEFT JOIN FoodDefaultNutrient fn
                                                ON fn.FoodDefaultId = f.Id
                                            LEFT JOIN Nutrient n
                                                ON n.Id = fn.NutrientId
                                            WHERE f.FoodCategoryTypeId NOT IN (@fct1, @fct2, @fct3, @fct4)
                                            ORDER BY 
                                                f.Name ASC
                                                ,n.ColumnOrder";

                        cmd.CommandText = query;
                        // The four excluded category ids are bound as @fct1 to @fct4 rather than
                        // written into the SQL.
                        cmd.Parameters.AddWithValue("fct1", 7);
                        cmd.Parameters.AddWithValue("fct2", 8);
                        cmd.Parameters.AddWithValue("fct3", 9);
                        cmd.Parameters.AddWithValue("fct4", 0);

                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {

                                // Unique() is called on a Food that has Name, Number and category
                                // but no Id; foods that produce the same key merge into one entry.
                                Food food = new Food()
                                {
                                    Name = ((rdr["FoodName"]) == DBNull.Value ? null : rdr["FoodName"].ToString()),
                                    Number = ((rdr["FoodNumber"]) == DBNull.Value ? null : rdr["FoodNumber"].ToString()),
                                    FoodCategory = new FoodCategory()
                                    {
                                        FoodCategoryTypeEnum = (FoodCategoryTypeEnum)((rdr["FoodCategoryTypeId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FoodCategoryTypeId"].ToString()))
                                    }
                                };
                                // Only the first Food per key is stored, and its child
                                // dictionaries are created here once.
                                if (!dicFood.ContainsKey(food.Unique()))
                                {
                                    food.FoodDefaultAttribute = new Dictionary<FoodDefaultAttributeTypeEnum, FoodAttribute>();
                                    food.Nutrient = new Dictionary<string, FoodNutrient>();
                                    dicFood.Add(food.Unique(), food);
                                }
                                else
                                {
                                    // Later rows for the same key add their children to the stored
                                    // instance.
                                    food = dicFood[food.Unique()];
                                }

                                //FoodDefaultAttribute
                                int foodDefaultAttributeTypeId = (rdr["FoodDefaultAttributeTypeId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FoodDefaultAttributeTypeId"]);
                                // NULL attribute type becomes 0 and is skipped; repeated attribute
                                // rows keep their first quantity.
                                if (foodDefaultAttributeTypeId != 0)
                                {
                                    var foodDefaultAttributeTypeEnum = (FoodDefaultAttributeTypeEnum)foodDefaultAttributeTypeId;

                                    if (!food.FoodDefaultAttribute.ContainsKey(foodDefaultAttributeTypeEnum))
                                    {
                                        var foodDefaultAttribute = new FoodAttribute()
                                        {
                                            FoodDefaultAttributeType = foodDefaultAttributeTypeEnum,
                                            Quantity = ((rdr["FoodAttributeQuantity"]) == DBNull.Value ? 0 : Convert.ToDouble(rdr["FoodAttributeQuantity"]))
                                        };
                                        food.FoodDefaultAttribute.Add(foodDefaultAttributeTypeEnum, foodDefaultAttribute);
                                    }

                                }

                                //Nutrient
                                int nutrientId = (rdr["NutrientId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["NutrientId"]);
                                // NULL nutrient id from the LEFT JOIN becomes 0, meaning no
                                // nutrient on this row.
                                if (nutrientId != 0)
                                {
                                    Nutrient nutrient = null;

                                    if (!dicNutrient.ContainsKey(nutrientId))
                                    {
                                        // A lighter Nutrient than in the other reads: no factor,
                                        // type, editability, order or unit is read.
                                        nutrient = new Nutrient()
                                        {
                                            Id = nutrientId,
                                            Name = (rdr["NutrientName"]) == DBNull.Value ? null : rdr["NutrientName"].ToString(),
                                            ColumnName = (rdr["NutrientColumnName"]) == DBNull.Value ? null : rdr["NutrientColumnName"].ToString()
                                        };
                                        // One Nutrient object per id is shared by all foods in the
                                        // result.
                                        dicNutrient.Add(nutrient.Id, nutrient);
                                    }
                                    else
                                    {
                                        nutrient = dicNutrient[nutrientId];
                                    }

                                    // Keyed by ColumnName; a repeated column name for the same
                                    // food keeps the first row's quantity.
                                    if (!food.Nutrient.ContainsKey(nutrient.ColumnName))
                                    {
                                        var foodNutrient = new FoodNutrient()
                                        {
                                            Food = food,
                                            Nutrient = nutrient,
                                            Quantity = (rdr["FoodDefaultNutrientQuantity"]) == DBNull.Value ? 0.0 : Convert.ToDouble(rdr["FoodDefaultNutrientQuantity"])
                                        };
                                        // Each entry points back to its food.
                                        food.Nutrient.Add(nutrient.ColumnName, foodNutrient);
                                    }
                                }
                            }
                        }
                    }

                }
                catch (DbException ex)
                {
                    // Database failures surface as RepositoryException.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Closes the connection before the dictionary is returned.
                    CloseResources(conn);
                }

            }
            // The caller receives the dictionary keyed by Unique(), not a sorted list.
            return dicFood;
        }

        /// <summary>
        /// Replaces the stored default foods with dicFoodDefault in one transaction. It clears
        /// nutrient rows, attribute rows and the FoodDefault rows outside categories 0 and 7,
        /// optionally records a FoodUpdate, then inserts each food with its attributes and
        /// nutrients. Nutrients are resolved by column name against the map loaded before the
        /// connection opens. A DbException at any point rolls the whole reload back.
        /// </summary>
        public void CreateAll(IDictionary<int, Food> dicFoodDefault, FoodUpdate foodUpdate)
        {
            string connectionString = GetConnectionString(_connectionName);
            // Loaded through another repository before this connection opens; its keys are
            // nutrient column names, matching the keys of each food's Nutrient dictionary.
            var dicNutrient = this._nutrientRepository.GetAll();

            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    using (SQLiteTransaction transaction = conn.BeginTransaction())
                    {
                        try
                        {

                            //DELETE
                            _foodDefaultNutrientRepository.DeleteAllCmd(conn);
                            // Child tables are cleared before FoodDefault rows, nutrients first
                            // and then attributes, all on this transaction's connection.
                            _foodDefaultAttributeRepository.DeleteAllCmd(conn);
                            // Removes the food rows outside categories 0 and 7; those in 0 and 7
                            // stay.
                            this.DeleteAllCmd(conn);

                            //Create FoodUpdate
                            if (foodUpdate != null)
                            {
                                // The version record is written on the same transaction, so a
                                // failing reload undoes it together with the foods.
                                this._foodUpdateRepository.CreateVersionCmd(foodUpdate, conn);
                            }


                            // Each food gets its id from CreateCmd, and that id then reaches its
                            // attributes and nutrients.
                            foreach (var foodDefault in dicFoodDefault)
                            {
                                Food food = foodDefault.Value;
                                int key = foodDefault.Key;
                                try
                                {
                                    // Writes the food row first so the child rows below can refer
                                    // to its new id.
                                    this.CreateCmd(food, conn);


                                    // food.FoodDefaultAttribute and food.Nutrient are iterated
                                    // without null checks, so every food in the dictionary must
                                    // carry both dictionaries, even if empty.
                                    foreach (var foodDefaultAttributeDic in food.FoodDefaultAttribute)
                                    {
                                        var foodDefaultAttribute = foodDefaultAttributeDic.Value;

                                        // Points the attribute at this food so it is written with
                                        // the id CreateCmd has just assigned.
                                        foodDefaultAttribute.Food = food;

                                        _foodDefaultAttributeRepository.CreateCmd(foodDefaultAttribute, conn);

                                    }

                                    foreach (var foodNutrientDic in food.Nutrient)
                                    {

                                        FoodNutrient foodNutrient = foodNutrientDic.Value;
                                        string columnName = foodNutrientDic.Key;

                                        // A column name with no stored nutrient stops the reload
                                        // with a RepositoryException naming that column. It is not
                                        // a DbException, so no Rollback call runs for it, and the
                                        // transaction is disposed without being committed.
                                        if (!dicNutrient.ContainsKey(columnName))
                                        {
                                            throw new RepositoryException(String.Format("Nutriente \"{0}\" não encontrado", columnName));
                                        }

                                        foodNutrient.Food = food;
                                        // The nutrient loaded from the database replaces the one
                                        // the caller supplied, so the child row is written against
                                        // the stored nutrient record.
                                        foodNutrient.Nutrient = dicNutrient[columnName];

                                        _foodDefaultNutrientRepository.CreateCmd(foodNutrient, conn);

                                    }
                                }
                                catch (DbException e)
                                {
                                    // Rolls back at the first food whose inserts fail, which also
                                    // undoes the deletes and the foods inserted before it.
                                    transaction.Rollback();
                                    throw new RepositoryException(e.Message, e);
                                }
                            }

                            // Commits only after every food and child row has been written.
                            transaction.Commit();
                        }
                        catch (DbException e)
                        {
                            // Rolls back when clearing the tables or writing the FoodUpdate fails.
                            transaction.Rollback();
                            throw new RepositoryException(e.Message, e);
                        }
                    }
                }
                catch (DbException ex)
                {
                    // Catches failures from opening the connection or starting the transaction.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Closes the connection after commit, rollback or an exception.
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Lists the foods in one category that either belong to userId through FoodUserDefault or
        /// have no link at all. The LEFT JOIN gives one row per link, so a food is listed once for
        /// each link it has to this user, while a food linked only to other users is dropped by the
        /// WHERE. Each row becomes its own Food without attributes or nutrients; User.Id is 0 for
        /// unlinked foods.
        /// </summary>
        public ICollection<Food> GetAllByFoodCategoryAndUserId(FoodCategoryTypeEnum foodCategoryTypeEnum, int userId)
        {
            ICollection<Food> listFood = new List<Food>();

            string connectionString = GetConnectionString(_connectionName);
            var dicNutrient = this._nutrientRepository.GetAll();

            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {

                        // The IS NULL branch keeps foods for which the LEFT JOIN found no
                        // FoodUserDefault row, so shared foods are listed together with the user's
                        // own.
                        string query = @"SELECT 
                                                fd.Id
                                                ,fd.Number
                                                ,fd.Name
                                                ,fd.FoodCategoryTypeId
                                                ,fud.FormulationnId as FormulationnId
                                                ,fud.UserId as UserId
                                                ,df.Id AS DietFormulationnId
	                                            ,rf.Id as RationFormulationnId
                                                ,sf.Id AS SupplementFormulationnId
                                            FROM 
                                                FoodDefault fd
                                                LEFT JOIN FoodUserDefault fud
                                                    ON fud.FoodDefaultId = fd.Id
                                                LEFT JOIN RationFormulationn rf
	                                                ON fud.FormulationnId = rf.FormulationnId
                                                LEFT JOIN SupplementFormulationn sf
	                                                ON fud.FormulationnId = sf.FormulationnId
                                                LEFT JOIN DietFormulationn df
	                                                ON fud.FormulationnId = df.FormulationnId
                                            WHERE
                                                fd.FoodCategoryTypeId = @foodCategoryTypeId
                                                AND (fud.UserId = @userId
                                                OR fud.UserId IS NULL);";

                        cmd.CommandText = query;
                        // The enum is bound directly as the category parameter.
                        cmd.Parameters.AddWithValue("foodCategoryTypeId", foodCategoryTypeEnum);
                        cmd.Parameters.AddWithValue("userId", userId);

                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // A new Food per row, with no grouping, so the list can hold
                                // several entries with the same food id.
                                Food food = new Food()
                                {
                                    Id = (rdr["Id"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["Id"]),
                                    Name = (rdr["Name"]) == DBNull.Value ? null : rdr["Name"].ToString(),
                                    Number = (rdr["Number"]) == DBNull.Value ? null : rdr["Number"].ToString(),
                                    FoodCategory = new FoodCategory()
                                    {
                                        FoodCategoryTypeEnum = (FoodCategoryTypeEnum)((rdr["FoodCategoryTypeId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FoodCategoryTypeId"].ToString())),
                                    },
                                    User = new User()
                                    {
                                        Id = (rdr["UserId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["UserId"]),
                                    }
                                };

                                // Row ids of the three formulation kinds, each 0 when its table
                                // has no entry.
                                int supplementId = (rdr["SupplementFormulationnId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["SupplementFormulationnId"]);
                                int rationId = (rdr["RationFormulationnId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["RationFormulationnId"]);
                                int dietId = (rdr["DietFormulationnId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["DietFormulationnId"]);
                                // The link's formulation id, 0 when the food has no link.
                                int formulationnId = (rdr["FormulationnId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FormulationnId"]);

                                // Same precedence as in GetByFormulationnId, supplement then
                                // ration then diet, but Id here comes from the link row rather
                                // than from an argument.
                                if (supplementId > 0)
                                {
                                    food.Formulationn = new SupplementFormulationn()
                                    {
                                        Id = formulationnId,
                                        SupplementFormulationnId = supplementId
                                    };

                                }
                                else if (rationId > 0)
                                {
                                    // Reached only when no supplement row exists for this link.
                                    food.Formulationn = new RationFormulationn()
                                    {
                                        Id = formulationnId,
                                        RationFormulationnId = rationId
                                    };
                                }
                                else if (dietId > 0)
                                {
                                    // Reached only when neither a supplement nor a ration row
                                    // exists.
                                    food.Formulationn = new DietFormulationn()
                                    {
                                        Id = formulationnId,
                                        DietFormulationnId = dietId
                                    };
                                }

                                // Unlinked foods are added too, with Formulationn left unset.
                                listFood.Add(food);
                            }
                        }
                    }
                }
                catch (DbException ex)
                {
                    // Database failures surface as RepositoryException.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Closes the connection before the list is returned.
                    CloseResources(conn);
                }

                // Returned inside the using block after the finally has closed the connection.
                return listFood;
            }
        }
        /// <summary>
        /// Lists every food in one category, whoever it is linked to: one Food per FoodUserDefault
        /// link, plus one for each food without a link. Formulation kind and ids are filled as in
        /// GetAllByFoodCategoryAndUserId, and attributes and nutrients are not loaded.
        /// </summary>
        public ICollection<Food> GetAllByFoodCategory(FoodCategoryTypeEnum foodCategoryTypeEnum)
        {
            ICollection<Food> listFood = new List<Food>();

            string connectionString = GetConnectionString(_connectionName);
            var dicNutrient = this._nutrientRepository.GetAll();

            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {

                        // Without a user condition, the LEFT JOIN alone decides the row count: a
                        // food with three links yields three rows.
                        string query = @"SELECT 
                                                fd.Id
                                                ,fd.Number
                                                ,fd.Name
                                                ,fd.FoodCategoryTypeId
                                                ,fud.FormulationnId as FormulationnId
                                                ,fud.UserId as UserId
                                                ,df.Id AS DietFormulationnId
	                                            ,rf.Id as RationFormulationnId
                                                ,sf.Id AS SupplementFormulationnId
                                            FROM 
                                                FoodDefault fd
                                                LEFT JOIN FoodUserDefault fud
                                                    ON fud.FoodDefaultId = fd.Id
                                                LEFT JOIN RationFormulationn rf
	                                                ON fud.FormulationnId = rf.FormulationnId
                                                LEFT JOIN SupplementFormulationn sf
	                                                ON fud.FormulationnId = sf.FormulationnId
                                                LEFT JOIN DietFormulationn df
	                                                ON fud.FormulationnId = df.FormulationnId
                                            WHERE
                                                fd.FoodCategoryTypeId = @foodCategoryTypeId;";

                        cmd.CommandText = query;
                        // Only the category parameter is bound; no user filter is applied.
                        cmd.Parameters.AddWithValue("foodCategoryTypeId", foodCategoryTypeEnum);
                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // Each row becomes its own Food, and User.Id is 0 when the food
                                // has no link.
                                Food food = new Food()
                                {
                                    Id = (rdr["Id"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["Id"]),
                                    Name = (rdr["Name"]) == DBNull.Value ? null : rdr["Name"].ToString(),
                                    Number = (rdr["Number"]) == DBNull.Value ? null : rdr["Number"].ToString(),
                                    FoodCategory = new FoodCategory()
                                    {
                                        FoodCategoryTypeEnum = (FoodCategoryTypeEnum)((rdr["FoodCategoryTypeId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FoodCategoryTypeId"].ToString())),
                                    },
                                    User = new User()
                                    {
                                        Id = (rdr["UserId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["UserId"]),
                                    }
                                };

                                int supplementId = (rdr["SupplementFormulationnId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["SupplementFormulationnId"]);
                                int rationId = (rdr["RationFormulationnId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["RationFormulationnId"]);
                                int dietId = (rdr["DietFormulationnId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["DietFormulationnId"]);
                                int formulationnId = (rdr["FormulationnId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FormulationnId"]);

                                // Supplement is tested before ration and diet; if none has an
                                // entry, Formulationn stays unset.
                                if (supplementId > 0)
                                {
                                    food.Formulationn = new SupplementFormulationn()
                                    {
                                        Id = formulationnId,
                                        SupplementFormulationnId = supplementId
                                    };

                                }
                                else if (rationId > 0)
                                {
                                    food.Formulationn = new RationFormulationn()
                                    {
                                        Id = formulationnId,
                                        RationFormulationnId = rationId
                                    };
                                }
                                else if (dietId > 0)
                                {
                                    food.Formulationn = new DietFormulationn()
                                    {
                                        Id = formulationnId,
                                        DietFormulationnId = dietId
                                    };
                                }

                                // Appended in reader order; the query has no ORDER BY.
                                listFood.Add(food);
                            }
                        }
                    }
                }
                catch (DbException ex)
                {
                    // Database failures surface as RepositoryException.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Closes the connection before the list is returned.
                    CloseResources(conn);
                }

                return listFood;
            }
        }

        /// <summary>
        /// Loads every food outside the Rations_Supplements category, keyed by id, with its
        /// attributes and its nutrients flagged DisplayDefault = 1. The WHERE tests a column of the
        /// LEFT JOINed Nutrient table, and a NULL there fails it, so a food with no displayed
        /// nutrient is left out. Unlike GetById(int), missing nutrients are not filled with 0.0;
        /// each food lists only the nutrients it has rows for.
        /// </summary>
        public IDictionary<int, Food> List()
        {
            var dicFood = new Dictionary<int, Food>();
            var dicNutrient = new Dictionary<int, Nutrient>();
            string connectionString = GetConnectionString(_connectionName);
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {

                        // Joins nutrients before attributes, so each food yields one row per pair
                        // of displayed nutrient and attribute, ordered by name descending and then
                        // by ColumnOrder.
                        string query = @" SELECT 
	                                           f.Id
	                                           ,f.Number AS FoodNumber
	                                           ,f.Name AS FoodName                                                        
	                                           ,f.FoodCategoryTypeId as FoodCategoryTypeId
	                                           ,fa.FoodDefaultAttributeTypeId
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
                                       FROM FoodDefault f                                        
                                       LEFT JOIN FoodDefaultNutrient fn
	                                        ON f.Id = fn.FoodDefaultId
                                       LEFT JOIN Nutrient n
	                                        ON fn.NutrientId = n.Id                                    
                                       LEFT JOIN FoodDefaultAttribute fa
	                                        ON fa.FoodDefaultId = f.Id                                    
                                       WHERE 
                                            n.DisplayDefault = 1                                         
                                            AND f.FoodCategoryTypeId <> @foodCategoryTypeId
                                       ORDER BY 
	                                        f.Name DESC
                                            ,n.ColumnOrder ASC";

                        cmd.CommandText = query;
                        // The one excluded category is bound as an enum parameter.
                        cmd.Parameters.AddWithValue("foodCategoryTypeId", FoodCategoryTypeEnum.Rations_Supplements);


                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {

                                // Rows are grouped by database id here, not by Unique(), so two
                                // foods with equal names stay separate.
                                int foodId = (rdr["Id"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["Id"].ToString());
                                Food food = null;
                                //Food
                                if (!dicFood.ContainsKey(foodId))
                                {
                                    // Built only on the first row of each id; later rows reuse the
                                    // stored instance.
                                    food = new Food()
                                    {
                                        Id = foodId,
                                        Name = (rdr["FoodName"]) == DBNull.Value ? null : rdr["FoodName"].ToString(),
                                        Number = (rdr["FoodNumber"]) == DBNull.Value ? null : rdr["FoodNumber"].ToString(),
                                        FoodCategory = new FoodCategory()
                                        {
                                            FoodCategoryTypeEnum = (FoodCategoryTypeEnum)((rdr["FoodCategoryTypeId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FoodCategoryTypeId"].ToString())),
                                        }
                                    };
                                    food.FoodDefaultAttribute = new Dictionary<FoodDefaultAttributeTypeEnum, FoodAttribute>();
                                    food.Nutrient = new Dictionary<string, FoodNutrient>();

                                    dicFood.Add(foodId, food);
                                }
                                else
                                {
                                    food = dicFood[foodId];
                                }

                                //FoodDefaultAttribute
                                int foodDefaultAttributeTypeId = (rdr["FoodDefaultAttributeTypeId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FoodDefaultAttributeTypeId"]);
                                // NULL attribute type becomes 0 and is skipped; repeated rows keep
                                // the first quantity per type.
                                if (foodDefaultAttributeTypeId != 0)
                                {
                                    var foodDefaultAttributeTypeEnum = (FoodDefaultAttributeTypeEnum)foodDefaultAttributeTypeId;

                                    if (!food.FoodDefaultAttribute.ContainsKey(foodDefaultAttributeTypeEnum))
                                    {
                                        var foodDefaultAttribute = new FoodAttribute()
                                        {
                                            FoodDefaultAttributeType = foodDefaultAttributeTypeEnum,
                                            Quantity = ((rdr["FoodAttributeQuantity"]) == DBNull.Value ? 0 : Convert.ToDouble(rdr["FoodAttributeQuantity"]))
                                        };
                                        food.FoodDefaultAttribute.Add(foodDefaultAttributeTypeEnum, foodDefaultAttribute);
                                    }

                                }

                                //Nutrient
                                int nutrientId = (rdr["NutrientId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["NutrientId"]);
                                // Always non-zero here, since the WHERE on n.DisplayDefault
                                // already removed rows without a nutrient.
                                if (nutrientId != 0)
                                {
                                    Nutrient nutrient = null;

                                    if (!dicNutrient.ContainsKey(nutrientId))
                                    {
                                        // Full nutrient data including ColumnOrder, with the same
                                        // NULL fallbacks as the other reads.
                                        nutrient = new Nutrient()
                                        {
                                            Id = nutrientId,
                                            Name = (rdr["NutrientName"]) == DBNull.Value ? null : rdr["NutrientName"].ToString(),
                                            ColumnOrder = (rdr["NutrientColumnOrder"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["NutrientColumnOrder"].ToString()),
                                            ColumnName = (rdr["NutrientColumnName"]) == DBNull.Value ? null : rdr["NutrientColumnName"].ToString(),
                                            MultiplicationFactor = (rdr["MultiplicationFactor"]) == DBNull.Value ? 0.0 : Convert.ToDouble(rdr["MultiplicationFactor"]),
                                            NutrientTypeEnum = (NutrientTypeEnum)((rdr["TypeNutrientId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["TypeNutrientId"].ToString())),
                                            IsEditable = ((rdr["NutrientIsEditable"]) != DBNull.Value && Convert.ToBoolean(rdr["NutrientIsEditable"].ToString()))

                                        };

                                        // Appends the unit's description in parentheses to Name,
                                        // once per nutrient because of the cache.
                                        if (rdr["NutrientUnitId"] != DBNull.Value)
                                        {
                                            nutrient.Unit = (UnitEnum)rdr["NutrientUnitId"];
                                            nutrient.Name = String.Format("{0} ({1})", nutrient.Name, nutrient.Unit.GetDescription());
                                        }

                                        dicNutrient.Add(nutrient.Id, nutrient);
                                    }
                                    else
                                    {
                                        nutrient = dicNutrient[nutrientId];
                                    }

                                    // Keyed by ColumnName; the first row seen for a column
                                    // supplies the quantity.
                                    if (!food.Nutrient.ContainsKey(nutrient.ColumnName))
                                    {
                                        var foodNutrient = new FoodNutrient()
                                        {
                                            Food = food,
                                            Nutrient = nutrient,
                                            Quantity = (rdr["FoodNutrientQuantity"]) == DBNull.Value ? 0.0 : Convert.ToDouble(rdr["FoodNutrientQuantity"])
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
                    // Database failures surface as RepositoryException.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Closes the connection before the dictionary is returned.
                    CloseResources(conn);
                }

            }
            // The dictionary is returned as built, keyed by food id.
            return dicFood;
        }

        /// <summary>
        /// Writes a food, its attributes and its nutrients on a connection the caller owns, with no
        /// transaction or commit of its own, so a caller wanting all or nothing must wrap it in a
        /// transaction. Unlike Create(Food), it sets each nutrient's Food to this food object
        /// before writing the row.
        /// </summary>
        public void Create(Food food, SQLiteConnection conn)
        {
            try
            {

                // Runs first so the attribute and nutrient rows are written with the new id; it
                // also requires food.Nutrient to be non-null.
                this.CreateCmd(food, conn);

                //Create FoodDefaultAttribute
                if (food.FoodDefaultAttribute != null)
                {
                    foreach (var foodDefaultAttribute in food.FoodDefaultAttribute.Values)
                    {
                        // Points the attribute at this food so it is written with the id just
                        // assigned.
                        foodDefaultAttribute.Food = food;
                        _foodDefaultAttributeRepository.CreateCmd(foodDefaultAttribute, conn);
                    }
                }


                //Create FoodDefaultNutrient
                if (food.Nutrient != null)
                {
                    foreach (var foodNutrient in food.Nutrient.Values)
                    {
                        // Replaces whatever Food reference CreateCmd left on the nutrient with
                        // this food, which already holds the new id.
                        foodNutrient.Food = food;

                        _foodDefaultNutrientRepository.CreateCmd(foodNutrient, conn);
                    }
                }
            }
            catch (DbException ex)
            {
                // Wraps database errors; nothing is rolled back here, as the caller owns the
                // connection and any transaction.
                throw new RepositoryException(ex.Message, ex);
            }

        }

        /// <summary>
        /// Looks up a stored food by Name, Number and category, and loads it with its attributes
        /// and the nutrients it has rows for. Name and Number are compared with LIKE, which in
        /// SQLite ignores ASCII letter case and treats % and _ in the values as wildcards. The
        /// category compared is FoodCategoryDefaultTypeEnum, the field GetById(int[]) fills from
        /// the stored column. Returns null when nothing matches.
        /// </summary>
        public Food GetByUnique(Food f)
        {
            Food food = null;
            var dicNutrient = new Dictionary<int, Nutrient>();
            string connectionString = GetConnectionString(_connectionName);
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {                      

                        // Although the query starts from Nutrient, the WHERE conditions on f
                        // columns drop rows where no food matched. Only nutrients that have a row
                        // for a matching food come back, and a matching food with no nutrient rows
                        // is not found at all.
                        string query = @"SELECT 
	                                            f.Id
	                                            ,f.Number AS FoodNumber
	                                            ,f.Name AS FoodName
	                                            ,f.FoodCategoryTypeId as FoodCategoryTypeId
	                                            ,fa.FoodDefaultAttributeTypeId
	                                            ,fa.Quantity AS FoodAttributeQuantity
	                                            ,fn.Quantity AS FoodDefaultNutrientQuantity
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
                                            LEFT JOIN FoodDefaultNutrient fn
	                                            ON n.Id = fn.NutrientId
                                            LEFT JOIN FoodDefault f
	                                            ON fn.FoodDefaultId = f.Id
                                            LEFT JOIN FoodDefaultAttribute fa
	                                            ON fa.FoodDefaultId = f.Id 
                                            WHERE 
                                                f.Name LIKE @name
                                                AND f.Number LIKE @number
                                                AND f.FoodCategoryTypeId = @foodCategoryTypeId
                                            ORDER BY 
	                                            f.Name DESC
	                                            ,n.ColumnOrder ASC;";

                        cmd.CommandText = query;
                        cmd.Parameters.AddWithValue("name", f.Name);
                        // Name and Number are bound as LIKE patterns, not as exact values.
                        cmd.Parameters.AddWithValue("number", f.Number);

                        if (f.FoodCategory == null)
                        {
                            // Binding NULL makes f.FoodCategoryTypeId = NULL never true, so a food
                            // passed without a category finds nothing and null is returned.
                            cmd.Parameters.AddWithValue("foodCategoryTypeId", DBNull.Value);
                        }
                        else
                        {
                            // The default category field is used, not FoodCategoryTypeEnum.
                            cmd.Parameters.AddWithValue("foodCategoryTypeId", f.FoodCategory.FoodCategoryDefaultTypeEnum);
                        }


                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                //Food
                                if (food == null)
                                {
                                    // If several foods match the patterns, the Food's fields come
                                    // from the first row in name-descending order. Attributes and
                                    // nutrients from the other matches are merged in wherever
                                    // their type or column name is still free.
                                    food = new Food()
                                    {
                                        Id = (rdr["Id"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["Id"].ToString()),
                                        Name = (rdr["FoodName"]) == DBNull.Value ? null : rdr["FoodName"].ToString(),
                                        Number = (rdr["FoodNumber"]) == DBNull.Value ? null : rdr["FoodNumber"].ToString(),
                                        FoodCategory = new FoodCategory()
                                        {
                                            FoodCategoryTypeEnum = (FoodCategoryTypeEnum)((rdr["FoodCategoryTypeId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FoodCategoryTypeId"].ToString()))
                                        }
                                    };

                                    // Created once, together with the food.
                                    food.FoodDefaultAttribute = new Dictionary<FoodDefaultAttributeTypeEnum, FoodAttribute>();
                                    food.Nutrient = new Dictionary<string, FoodNutrient>();
                                }

                                //FoodDefaultAttribute
                                int foodDefaultAttributeTypeId = (rdr["FoodDefaultAttributeTypeId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FoodDefaultAttributeTypeId"]);
                                // NULL attribute type becomes 0 and is skipped; repeated rows keep
                                // the first quantity per type.
                                if (foodDefaultAttributeTypeId != 0)
                                {
                                    var foodDefaultAttributeTypeEnum = (FoodDefaultAttributeTypeEnum)foodDefaultAttributeTypeId;

                                    if (!food.FoodDefaultAttribute.ContainsKey(foodDefaultAttributeTypeEnum))
                                    {
                                        var foodDefaultAttribute = new FoodAttribute()
                                        {
                                            FoodDefaultAttributeType = foodDefaultAttributeTypeEnum,
                                            Quantity = ((rdr["FoodAttributeQuantity"]) == DBNull.Value ? 0 : Convert.ToDouble(rdr["FoodAttributeQuantity"]))
                                        };
                                        food.FoodDefaultAttribute.Add(foodDefaultAttributeTypeEnum, foodDefaultAttribute);
                                    }

                                }

                                //Nutrient
                                int nutrientId = (rdr["NutrientId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["NutrientId"]);
                                // NULL nutrient id becomes 0; with the WHERE above, rows reaching
                                // here normally carry a nutrient.
                                if (nutrientId != 0)
                                {
                                    Nutrient nutrient = null;

                                    if (!dicNutrient.ContainsKey(nutrientId))
                                    {
                                        // Full nutrient data, with the same NULL fallbacks as
                                        // GetById(int).
                                        nutrient = new Nutrient()
                                        {
                                            Id = nutrientId,
                                            Name = (rdr["NutrientName"]) == DBNull.Value ? null : rdr["NutrientName"].ToString(),
                                            ColumnOrder = (rdr["NutrientColumnOrder"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["NutrientColumnOrder"].ToString()),
                                            ColumnName = (rdr["NutrientColumnName"]) == DBNull.Value ? null : rdr["NutrientColumnName"].ToString(),
                                            MultiplicationFactor = (rdr["MultiplicationFactor"]) == DBNull.Value ? 0.0 : Convert.ToDouble(rdr["MultiplicationFactor"]),
                                            NutrientTypeEnum = (NutrientTypeEnum)((rdr["TypeNutrientId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["TypeNutrientId"].ToString())),
                                            IsEditable = ((rdr["NutrientIsEditable"]) != DBNull.Value && Convert.ToBoolean(rdr["NutrientIsEditable"].ToString()))

                                        };

                                        // Appends the unit's description in parentheses to Name,
                                        // once per nutrient id.
                                        if (rdr["NutrientUnitId"] != DBNull.Value)
                                        {
                                            nutrient.Unit = (UnitEnum)rdr["NutrientUnitId"];
                                            nutrient.Name = String.Format("{0} ({1})", nutrient.Name, nutrient.Unit.GetDescription());
                                        }

                                        dicNutrient.Add(nutrient.Id, nutrient);
                                    }
                                    else
                                    {
                                        nutrient = dicNutrient[nutrientId];
                                    }

                                    // Keyed by ColumnName; the first row seen for a column
                                    // supplies the quantity.
                                    if (!food.Nutrient.ContainsKey(nutrient.ColumnName))
                                    {
                                        var foodNutrient = new FoodNutrient()
                                        {
                                            Food = food,
                                            Nutrient = nutrient,
                                            Quantity = (rdr["FoodDefaultNutrientQuantity"]) == DBNull.Value ? 0.0 : Convert.ToDouble(rdr["FoodDefaultNutrientQuantity"])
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
                    // Database failures surface as RepositoryException.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Closes the connection before the result is returned.
                    CloseResources(conn);
                }

            }
            // Null when no row matched.
            return food;
        }
        /// <summary>
        /// Same lookup as GetByUnique, but the match uses only Name, with LIKE, and the default
        /// category, so Number plays no part. Foods whose names fit the same pattern in one
        /// category merge into the Food built from the first row in name-descending order.
        /// </summary>
        public Food GetByNameUnique(Food f)
        {
            Food food = null;
            var dicNutrient = new Dictionary<int, Nutrient>();
            string connectionString = GetConnectionString(_connectionName);
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {

                        // The WHERE keeps only nutrient rows of foods matching the name and
                        // category; a matching food with no nutrient rows is not returned.
                        string query = @"SELECT 
	                                            f.Id
	                                            ,f.Number AS FoodNumber
	                                            ,f.Name AS FoodName
	                                            ,f.FoodCategoryTypeId as FoodCategoryTypeId
	                                            ,fa.FoodDefaultAttributeTypeId
	                                            ,fa.Quantity AS FoodAttributeQuantity
	                                            ,fn.Quantity AS FoodDefaultNutrientQuantity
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
                                            LEFT JOIN FoodDefaultNutrient fn
	                                            ON n.Id = fn.NutrientId
                                            LEFT JOIN FoodDefault f
	                                            ON fn.FoodDefaultId = f.Id
                                            LEFT JOIN FoodDefaultAttribute fa
	                                            ON fa.FoodDefaultId = f.Id 
                                            WHERE 
                                                f.Name LIKE @name
                                                AND f.FoodCategoryTypeId = @foodCategoryTypeId
                                            ORDER BY 
	                                            f.Name DESC
	                                            ,n.ColumnOrder ASC;";

                        cmd.CommandText = query;
                        cmd.Parameters.AddWithValue("name", f.Name);
                        cmd.Parameters.AddWithValue("number", f.Number);

                        if (f.FoodCategory == null)
                        {
                            // Binding NULL makes the category comparison never true, so the lookup
                            // returns null.
                            cmd.Parameters.AddWithValue("foodCategoryTypeId", DBNull.Value);
                        }
                        else
                        {
                            // The default category field decides which category is searched.
                            cmd.Parameters.AddWithValue("foodCategoryTypeId", f.FoodCategory.FoodCategoryDefaultTypeEnum);
                        }


                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                //Food
                                if (food == null)
                                {
                                    // Food fields come only from the first row read.
                                    food = new Food()
                                    {
                                        Id = (rdr["Id"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["Id"].ToString()),
                                        Name = (rdr["FoodName"]) == DBNull.Value ? null : rdr["FoodName"].ToString(),
                                        Number = (rdr["FoodNumber"]) == DBNull.Value ? null : rdr["FoodNumber"].ToString(),
                                        FoodCategory = new FoodCategory()
                                        {
                                            FoodCategoryTypeEnum = (FoodCategoryTypeEnum)((rdr["FoodCategoryTypeId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FoodCategoryTypeId"].ToString()))
                                        }
                                    };

                                    // Created once, together with the food.
                                    food.FoodDefaultAttribute = new Dictionary<FoodDefaultAttributeTypeEnum, FoodAttribute>();
                                    food.Nutrient = new Dictionary<string, FoodNutrient>();
                                }

                                //FoodDefaultAttribute
                                int foodDefaultAttributeTypeId = (rdr["FoodDefaultAttributeTypeId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["FoodDefaultAttributeTypeId"]);
                                // NULL attribute type becomes 0 and is skipped; repeated rows keep
                                // the first quantity per type.
                                if (foodDefaultAttributeTypeId != 0)
                                {
                                    var foodDefaultAttributeTypeEnum = (FoodDefaultAttributeTypeEnum)foodDefaultAttributeTypeId;

                                    if (!food.FoodDefaultAttribute.ContainsKey(foodDefaultAttributeTypeEnum))
                                    {
                                        var foodDefaultAttribute = new FoodAttribute()
                                        {
                                            FoodDefaultAttributeType = foodDefaultAttributeTypeEnum,
                                            Quantity = ((rdr["FoodAttributeQuantity"]) == DBNull.Value ? 0 : Convert.ToDouble(rdr["FoodAttributeQuantity"]))
                                        };
                                        food.FoodDefaultAttribute.Add(foodDefaultAttributeTypeEnum, foodDefaultAttribute);
                                    }

                                }

                                //Nutrient
                                int nutrientId = (rdr["NutrientId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["NutrientId"]);
                                if (nutrientId != 0)
                                {
                                    Nutrient nutrient = null;

                                    // One Nutrient per id is built and cached for this call.
                                    if (!dicNutrient.ContainsKey(nutrientId))
                                    {
                                        nutrient = new Nutrient()
                                        {
                                            Id = nutrientId,
                                            Name = (rdr["NutrientName"]) == DBNull.Value ? null : rdr["NutrientName"].ToString(),
                                            ColumnOrder = (rdr["NutrientColumnOrder"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["NutrientColumnOrder"].ToString()),
                                            ColumnName = (rdr["NutrientColumnName"]) == DBNull.Value ? null : rdr["NutrientColumnName"].ToString(),
                                            MultiplicationFactor = (rdr["MultiplicationFactor"]) == DBNull.Value ? 0.0 : Convert.ToDouble(rdr["MultiplicationFactor"]),
                                            NutrientTypeEnum = (NutrientTypeEnum)((rdr["TypeNutrientId"]) == DBNull.Value ? 0 : Convert.ToInt32(rdr["TypeNutrientId"].ToString())),
                                            IsEditable = ((rdr["NutrientIsEditable"]) != DBNull.Value && Convert.ToBoolean(rdr["NutrientIsEditable"].ToString()))

                                        };

                                        // Appends the unit's description in parentheses to Name,
                                        // once per nutrient id.
                                        if (rdr["NutrientUnitId"] != DBNull.Value)
                                        {
                                            nutrient.Unit = (UnitEnum)rdr["NutrientUnitId"];
                                            nutrient.Name = String.Format("{0} ({1})", nutrient.Name, nutrient.Unit.GetDescription());
                                        }

                                        dicNutrient.Add(nutrient.Id, nutrient);
                                    }
                                    else
                                    {
                                        nutrient = dicNutrient[nutrientId];
                                    }

                                    // Keyed by ColumnName; the first row seen for a column
                                    // supplies the quantity.
                                    if (!food.Nutrient.ContainsKey(nutrient.ColumnName))
                                    {
                                        var foodNutrient = new FoodNutrient()
                                        {
                                            Food = food,
                                            Nutrient = nutrient,
                                            Quantity = (rdr["FoodDefaultNutrientQuantity"]) == DBNull.Value ? 0.0 : Convert.ToDouble(rdr["FoodDefaultNutrientQuantity"])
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
                    // Database failures surface as RepositoryException.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Closes the connection before the result is returned.
                    CloseResources(conn);
                }

            }
            // Null when no food matched the name and category.
            return food;
        }
    }
}
