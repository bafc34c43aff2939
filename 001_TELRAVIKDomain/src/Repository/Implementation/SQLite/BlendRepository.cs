using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// A blend is stored as one Food row of category Blend in its formulation, with its own
    /// attributes and nutrients, plus one FoodBlend row (FoodBlendId = the blend, FoodAssociateId =
    /// the component) for each of its foods. The components are ordinary Food rows of the same
    /// formulation and are saved before the blend.
    /// </summary>
    public class BlendRepository : SQLiteBaseRepository, IBlendRepository
    {
        private readonly IFoodAttributeRepository _foodAttributeRepository;
        private readonly INutrientRepository _nutrientRepository;
        private readonly IFoodNutrientRepository _foodNutrientRepository;
        /// <summary>
        /// The food and formulation repositories depend on this one (through the mixer repository
        /// for formulations), so they are resolved only on first use.
        /// </summary>
        private readonly Lazy<IFoodRepository> _foodRepository;
        private readonly Lazy<IFormulationnRepository> _formulationnRepository;
        private readonly Lazy<ICustomerRepository> _customerRepository;

        public BlendRepository(IFoodAttributeRepository foodAttributeRepository
                                , INutrientRepository nutrientRepository
                                , IFoodNutrientRepository foodNutrientRepository
                                , Lazy<IFoodRepository> foodRepository
                                , Lazy<IFormulationnRepository> formulationnRepository
                                , Lazy<ICustomerRepository> customerRepository)
        {
            _foodAttributeRepository = foodAttributeRepository;
            _nutrientRepository = nutrientRepository;
            _foodNutrientRepository = foodNutrientRepository;
            _foodRepository = foodRepository;
            _formulationnRepository = formulationnRepository;
            _customerRepository = customerRepository;
        }

        /// <summary>
        /// Saves a blend made from foods already stored in its formulation, in one transaction:
        /// the formulation row (its status and mixer flag), each component's selection, mixer and
        /// attributes (BlendService has just set their shares), the blend itself and the
        /// customer's last-update stamp. Blend.Formulationn.Farm.Customer must be set.
        /// </summary>
        public void Create(Blend blend)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            _formulationnRepository.Value.UpdateCmd(blend.Formulationn, conn);

                            foreach (var food in blend.Food.Values)
                            {
                                UpdateFoodCmd(food, conn);
                            }

                            CreateCmd(blend, conn);

                            _customerRepository.Value.SetLastUpdate(blend.Formulationn.Farm.Customer.Id, conn);

                            tran.Commit();
                        }
                        catch (Exception)
                        {
                            tran.Rollback();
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
        /// Undoes a blend in one transaction: its links, attributes, nutrients and Food row go,
        /// and its foods are stored as Blend.Delete left them (selected, without blend shares).
        /// </summary>
        public void Delete(Blend blend)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            using (SQLiteCommand cmd = conn.CreateCommand())
                            {
                                cmd.CommandText = @"DELETE FROM FoodBlend
                                                    WHERE FoodBlendId = @foodBlendId";

                                cmd.Parameters.AddWithValue("foodBlendId", blend.Id);

                                cmd.ExecuteNonQuery();
                            }

                            _foodRepository.Value.DeleteCmd(blend, conn);

                            foreach (var food in blend.Food.Values)
                            {
                                UpdateFoodCmd(food, conn);
                            }

                            _customerRepository.Value.SetLastUpdate(blend.Formulationn.Farm.Customer.Id, conn);

                            tran.Commit();
                        }
                        catch (Exception)
                        {
                            tran.Rollback();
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
        /// Inserts the blend's Food row in Blend.Formulationn, with its attributes and nutrients,
        /// and links it to each of its foods, which must already have their ids. Sets blend.Id.
        /// Runs on the caller's connection and transaction.
        /// </summary>
        public void CreateCmd(Blend blend, SQLiteConnection conn)
        {
            // The grid shows and sorts foods by ViewerName; a new blend is shown by its name.
            if (blend.ViewerName == null)
            {
                blend.ViewerName = blend.Name;
            }

            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"INSERT INTO Food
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

                cmd.Parameters.AddWithValue("name", blend.Name);
                cmd.Parameters.AddWithValue("number", blend.Number == null ? (object)DBNull.Value : blend.Number);
                cmd.Parameters.AddWithValue("mixerId", blend.Mixer == null ? (object)DBNull.Value : blend.Mixer.Id);
                cmd.Parameters.AddWithValue("foodCategoryTypeId", (int)FoodCategoryTypeEnum.Blend);
                cmd.Parameters.AddWithValue("foodCategoryDefaultTypeId", (int)FoodCategoryTypeEnum.Blend);
                cmd.Parameters.AddWithValue("isSelected", blend.IsSelected);
                cmd.Parameters.AddWithValue("formulationnId", blend.Formulationn.Id);
                cmd.Parameters.AddWithValue("viewerName", blend.ViewerName);

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        blend.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                    }
                }
            }

            if (blend.FoodAttribute != null)
            {
                foreach (var foodAttributeKV in blend.FoodAttribute)
                {
                    var foodAttribute = foodAttributeKV.Value;
                    foodAttribute.FoodAttributeType = foodAttributeKV.Key;
                    foodAttribute.Food = blend;

                    _foodAttributeRepository.CreateCmd(foodAttribute, conn);
                }
            }

            if (blend.Nutrient != null)
            {
                // Nutrients are matched by column name, as FoodRepository does for plain foods.
                var nutrientDict = _nutrientRepository.GetAllCmd(conn);

                foreach (var foodNutrientKV in blend.Nutrient)
                {
                    var foodNutrient = foodNutrientKV.Value;

                    if (nutrientDict.ContainsKey(foodNutrientKV.Key))
                    {
                        foodNutrient.Nutrient = nutrientDict[foodNutrientKV.Key];
                    }

                    foodNutrient.Food = blend;

                    _foodNutrientRepository.CreateCmd(foodNutrient, conn);
                }
            }

            foreach (var food in blend.Food.Values)
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"INSERT INTO FoodBlend
                                                (FoodBlendId
                                                ,FoodAssociateId)
                                            VALUES
                                                (@foodBlendId
                                                ,@foodAssociateId);";

                    cmd.Parameters.AddWithValue("foodBlendId", blend.Id);
                    cmd.Parameters.AddWithValue("foodAssociateId", food.Id);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Removes the blend links of every food of the formulation; the Food rows themselves are
        /// left to the caller, which must run this while they still exist.
        /// </summary>
        public void DeleteByFormulationn(Formulationn formulationn, SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"DELETE FROM FoodBlend
                                    WHERE FoodBlendId IN (SELECT Id FROM Food WHERE FormulationnId = @formulationnId)
                                        OR FoodAssociateId IN (SELECT Id FROM Food WHERE FormulationnId = @formulationnId)";

                cmd.Parameters.AddWithValue("formulationnId", formulationn.Id);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The blends of a formulation, with Id, Name, Number and ViewerName only; used to keep
        /// blend names unique within it.
        /// </summary>
        public ICollection<Food> GetAllByFormulationnId(int id)
        {
            ICollection<Food> blends = new List<Food>();

            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = @"SELECT Id
                                                ,Name
                                                ,Number
                                                ,ViewerName
                                            FROM Food
                                            WHERE FormulationnId = @formulationnId
                                                AND FoodCategoryTypeId = @foodCategoryTypeId
                                            ORDER BY Name";

                        cmd.Parameters.AddWithValue("formulationnId", id);
                        cmd.Parameters.AddWithValue("foodCategoryTypeId", (int)FoodCategoryTypeEnum.Blend);

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Blend blend = new Blend();
                                blend.Id = Convert.ToInt32(reader["Id"]);
                                blend.Name = reader["Name"] == DBNull.Value ? null : reader["Name"].ToString();
                                blend.Number = reader["Number"] == DBNull.Value ? null : reader["Number"].ToString();
                                blend.ViewerName = reader["ViewerName"] == DBNull.Value ? null : reader["ViewerName"].ToString();
                                blend.FoodCategory = new FoodCategory();
                                blend.FoodCategory.FoodCategoryTypeEnum = FoodCategoryTypeEnum.Blend;
                                blend.FoodCategory.FoodCategoryDefaultTypeEnum = FoodCategoryTypeEnum.Blend;

                                blends.Add(blend);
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

            return blends;
        }

        /// <summary>
        /// Stores a stored food's selection, mixer and whole attribute set as they are in memory.
        /// </summary>
        private void UpdateFoodCmd(Food food, SQLiteConnection conn)
        {
            _foodRepository.Value.UpdateCmd(food, conn);
            _foodRepository.Value.UpdateMixerCmd(food, conn);
            _foodAttributeRepository.DeleteCmd(food.Id, conn);

            foreach (var foodAttributeKV in food.FoodAttribute)
            {
                var foodAttribute = foodAttributeKV.Value;
                foodAttribute.FoodAttributeType = foodAttributeKV.Key;
                foodAttribute.Food = food;

                _foodAttributeRepository.CreateCmd(foodAttribute, conn);
            }
        }
    }
}
