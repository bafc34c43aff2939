/*
 * Stores and loads diet formulations in SQLite, where one diet spans a formulation row, a
 * DietFormulationn row, its foods, restrictions and mixers, and the owning customer's last-update
 * mark. The public write methods (Create, Delete, Update, Formulate) each open a connection and a
 * transaction, run the *Cmd steps of this class and of the injected repositories on that one
 * connection in a fixed order, mark the customer as updated and commit. Any exception rolls the
 * transaction back and is rethrown, and DbException is wrapped in RepositoryException. The *Cmd
 * methods and the connection-taking Delete work on a connection the caller has opened and start no
 * transaction. GetById rebuilds the whole object graph from one wide join, merging repeated rows
 * through dictionaries, while GetByFarm and List return flat summaries.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System.Data.Common;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// The connection name, GetConnectionString and CloseResources come from SQLiteBaseRepository.
    /// Every method either builds its own connection or uses the one it is given, and the instance
    /// holds no state besides the injected repositories.
    /// </summary>
    public class DietFormulationnRepository : SQLiteBaseRepository, IDietFormulationnRepository
    {
        /// <summary>
        /// Writes and deletes the formulation row that the DietFormulationn row points to through
        /// its FormulationnId column.
        /// </summary>
        readonly IFormulationnRepository _formulationnRepository;
        /// <summary>
        /// Deletes and re-creates all foods of a diet. GetById does not call it; it reads foods
        /// itself through its join.
        /// </summary>
        readonly IFoodRepository _foodRepository;
        /// <summary>
        /// Saves and deletes restriction rows. Deletes pass the formulation id
        /// (dietFormulationn.Id), not DietFormulationnId.
        /// </summary>
        readonly IRestrictionRepository _restrictionRepository;
        readonly IFoodAttributeRepository _foodAttributeRepository;
        /// <summary>
        /// Called only by Formulate, to remove a formulation's mixers when clearMixer is set.
        /// </summary>
        readonly IMixerRepository _mixerRepository;
        /// <summary>
        /// SetLastUpdate is the only member called on it. Lazy defers creating the customer
        /// repository until the first write reaches that call.
        /// </summary>
        readonly Lazy<ICustomerRepository> _customerRepository;

		/// <summary>
		/// Stores the injected repositories as given. No argument is checked, so a null one shows
		/// up only when a method first calls it.
		/// </summary>
		public DietFormulationnRepository(IFormulationnRepository formulationnRepository
                                            , IFoodRepository foodRepository
                                            , IRestrictionRepository restrictionRepository
                                            , IFoodAttributeRepository foodAttributeRepository
                                            , IMixerRepository mixerRepository
                                            , Lazy<ICustomerRepository> customerRepository)
		{
            _formulationnRepository = formulationnRepository;
            _foodRepository = foodRepository;
            _restrictionRepository = restrictionRepository;
            _foodAttributeRepository = foodAttributeRepository;
            _mixerRepository = mixerRepository;
            _customerRepository = customerRepository;
        }

        public void Create(DietFormulationn dietFormulationn)
        {
            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    // The transaction belongs to this connection. Every repository call below
                    // receives conn, so its statements run inside this transaction.
                    using (var transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            // The formulation is written first because the DietFormulationn insert
                            // below takes its FormulationnId from dietFormulationn.Id.
                            _formulationnRepository.CreateCmd(dietFormulationn, conn);
                            // Inserts the diet row and stores the generated key in
                            // dietFormulationn.DietFormulationnId.
                            CreateCmd(dietFormulationn, conn);
                            // Writes the formulation, the foods and the restrictions through
                            // FormulateCmd. It uses the same connection, so these writes commit or
                            // roll back with the rest.
                            FormulateCmd(dietFormulationn, conn);
                            _restrictionRepository.SaveCmd(dietFormulationn, conn);
                            // Reads dietFormulationn.Farm.Customer.Id, so Farm and Customer must
                            // be set. If either is null, the NullReferenceException rolls
                            // everything back and, since it is not a DbException, reaches the
                            // caller unwrapped.
                            _customerRepository.Value.SetLastUpdate(dietFormulationn.Farm.Customer.Id, conn);
                            transaction.Commit();
                        }
                        catch (Exception) {
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
                catch (DbException ex)
                {
                    // Only database errors become RepositoryException, with the message copied and
                    // the original kept as the inner exception. Other exception types reach the
                    // caller as they were thrown.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Runs on success and on failure alike, after the transaction block has
                    // committed or rolled back. The using block then disposes the connection.
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Inserts one DietFormulationn row on the caller's connection and writes the generated key
        /// back onto the object. It opens no transaction, so it is atomic with other writes only if
        /// the caller wraps them in one.
        /// </summary>
        public void CreateCmd(DietFormulationn dietFormulationn, SQLiteConnection conn)
        {
            using (var command = conn.CreateCommand())
            {
                // The closing SELECT runs in the same batch on the same connection right after the
                // INSERT. last_insert_rowid() is tracked per connection in SQLite, so it returns
                // this row's key.
                string commandText = @"INSERT INTO DietFormulationn 
                                                (FormulationnId,
                                                PhaseEnum,
                                                BreedTypeId, 
                                                GenderEnum, 
                                                StartWeight, 
                                                EndWeight, 
                                                AverageDailyGain, 
                                                DryMatterConsumption,
                                                AnimalQuantity,
                                                InputYield,
                                                OutYield,
                                                Result,
                                                Purchase,
                                                Sale,
                                                OperationalCost,
                                                OtherCost,
                                                Observation)
                                            VALUES
                                                (@formulationnId,
                                                @phaseEnum,
                                                @BreedTypeId, 
                                                @genderEnum, 
                                                @startWeight, 
                                                @endWeight, 
                                                @averageDailyGain, 
                                                @dryMatterConsumption,
                                                @animalQuantity,
                                                @inputYield,
                                                @outYield,
                                                @result,
                                                @purchase,
                                                @sale,
                                                @operationalCost,
                                                @otherCost,
                                                @observation);
                                            SELECT last_insert_rowid() AS Id;";

                command.CommandText = commandText;
                // The FormulationnId column gets dietFormulationn.Id. On this object, Id is the
                // formulation's key and DietFormulationnId is this table's own key.
                command.Parameters.AddWithValue("formulationnId", dietFormulationn.Id);
                command.Parameters.AddWithValue("phaseEnum", dietFormulationn.PhaseEnum);
                // The BreedTypeId column is filled from BreedTypeEnum. GetById and List turn it
                // back into BreedTypeEnum with Convert.ToInt32.
                command.Parameters.AddWithValue("BreedTypeId", dietFormulationn.BreedTypeEnum);
                command.Parameters.AddWithValue("genderEnum", dietFormulationn.GenderEnum);
                command.Parameters.AddWithValue("startWeight", dietFormulationn.StartWeight);
                command.Parameters.AddWithValue("endWeight", dietFormulationn.EndWeight);
                command.Parameters.AddWithValue("averageDailyGain", dietFormulationn.AverageDailyGain);
                command.Parameters.AddWithValue("dryMatterConsumption", dietFormulationn.DryMatterConsumption);
                command.Parameters.AddWithValue("animalQuantity", dietFormulationn.AnimalQuantity);
                command.Parameters.AddWithValue("inputYield", dietFormulationn.InputYield);
                command.Parameters.AddWithValue("outYield", dietFormulationn.OutYield);
                command.Parameters.AddWithValue("result", dietFormulationn.Result);
                command.Parameters.AddWithValue("purchase", dietFormulationn.Purchase);
                command.Parameters.AddWithValue("sale", dietFormulationn.Sale);
                command.Parameters.AddWithValue("operationalCost", dietFormulationn.OperationalCost);
                command.Parameters.AddWithValue("otherCost", dietFormulationn.OtherCost);
                command.Parameters.AddWithValue("observation", dietFormulationn.Observation);

                // Read() yields the single row of the closing SELECT, which holds the new key.
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // A DBNull key becomes 0, and when the reader yields no row the property
                        // keeps its old value. Example: if the insert gets rowid 42,
                        // DietFormulationnId becomes 42, which Update and Delete later use to find
                        // this row.
                        dietFormulationn.DietFormulationnId = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                    }
                }
            }
        }        
        
        /// <summary>
        /// Removes a diet and everything stored under its formulation in one transaction, then
        /// marks the customer as updated. It needs both keys: DietFormulationnId for the diet row,
        /// and Id for the restriction and formulation rows.
        /// </summary>
        public void Delete(DietFormulationn dietFormulationn)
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
                            // Foods go first and the formulation row goes last, after the rows
                            // that refer to it by formulation id. Keep this children-before-parent
                            // order when adding steps.
                            _foodRepository.DeleteCmd(dietFormulationn, conn);
                            DeleteCmd(dietFormulationn.DietFormulationnId, conn);
                            _restrictionRepository.DeleteCmd(dietFormulationn.Id, conn);
                            _formulationnRepository.DeleteCmd(dietFormulationn.Id, conn);
                            // Farm.Customer must be set here as well. A failure in this call also
                            // rolls back the deletes above, because it runs before the commit.
                            _customerRepository.Value.SetLastUpdate(dietFormulationn.Farm.Customer.Id, conn);
                            transaction.Commit();
                        }
                        catch (Exception)
                        {
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
                catch (DbException ex)
                {
                    // As in Create, only DbException is wrapped. A rolled-back non-database error
                    // passes through as it was.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            } 
        }

        /// <summary>
        /// Runs the same four deletes as the other overload, in the same order, on a connection the
        /// caller has opened. It starts no transaction, does not mark the customer as updated and
        /// wraps no exception. The caller owns the connection, any transaction around it and error
        /// handling. A failure midway leaves the earlier deletes in place unless the caller rolls
        /// back.
        /// </summary>
        public void Delete(DietFormulationn dietFormulationn, SQLiteConnection conn)
        {
            try
            {
                _foodRepository.DeleteCmd(dietFormulationn, conn);
                DeleteCmd(dietFormulationn.DietFormulationnId, conn);
                _restrictionRepository.DeleteCmd(dietFormulationn.Id, conn);
                _formulationnRepository.DeleteCmd(dietFormulationn.Id, conn);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes the diet row whose primary key Id equals the given value, which is a
        /// DietFormulationnId, not a formulation id. When no row matches, nothing changes and no
        /// error is raised.
        /// </summary>
        public void DeleteCmd(int id, SQLiteConnection conn)
        {
            using (var command = conn.CreateCommand())
            {
                string commandText = @"DELETE FROM DietFormulationn
                                    WHERE Id = @id";

                command.CommandText = commandText;
                command.Parameters.AddWithValue("id", id);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Loads one diet by its DietFormulationnId from a single joined query. The diet comes with
        /// its farm, customer, the contact with order 1, address, foods, blends, mixers,
        /// attributes, nutrients and restrictions. Each result row is one combination of these
        /// children, so the same food, mixer or restriction shows up on many rows. The loop builds
        /// each object on its first appearance and later only adds parts still missing. Returns
        /// null when the query yields no row.
        /// </summary>
        public DietFormulationn GetById(int id)
        {
            DietFormulationn dietFormulationn = null;
            // Nutrient objects shared by all foods, keyed by nutrient id, so a nutrient that
            // appears under many foods is built once.
            IDictionary<int, Nutrient> nutrientAll = new Dictionary<int, Nutrient>();
            // For each formulation id, every food read so far, keyed by food id. It finds foods
            // already built on earlier rows and finds the blend a member food belongs to.
            IDictionary<int, IDictionary<int, Food>> foodAll = new Dictionary<int, IDictionary<int, Food>>();
            IDictionary<int, Formulationn> formulationnAll = new Dictionary<int, Formulationn>();
            // Every mixer read so far, keyed by mixer id. After the reader closes, it supplies the
            // full mixer for foods that so far carry only a mixer id.
            IDictionary<int, Mixer> mixerAll = new Dictionary<int, Mixer>();

            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var command = conn.CreateCommand())
                    {
                        // The query starts from Customer, and only the WHERE on df.Id narrows it
                        // to one diet. Address and contact use INNER JOINs, so the diet is found
                        // only if its customer has an address link and a contact with Orderr 1;
                        // otherwise no row comes back and GetById returns null. The address is the
                        // farm's own when the farm is not default and the customer's when it is. A
                        // mixer joins when it is the food's mixer or belongs to the formulation,
                        // which multiplies the rows further.
                        string commandText = $@"SELECT 
	                                                            c.Id AS CustomerId 
	                                                            ,c.Name AS CustomerName
	                                                            ,c.Code AS CustomerCode
	                                                            ,c.Representative AS CustomerRepresentative
	                                                            ,c.Active AS CustomerActive
	                                                            ,c.Observation AS CustomerObservation
	                                                            ,c.LastUpdate AS CustomerLastUpdate                                                   
	                                                            ,f.Id AS FarmId
	                                                            ,f.Name AS FarmName
                                                                ,f.IsDefault AS FarmDefault
                                                                ,ad.Id as AddressId
	                                                            ,ad.Street as AddressStreet
	                                                            ,ad.Neighborhood as AddressNeighborhood
	                                                            ,ad.Complement as AddressComplement
	                                                            ,ad.City as AddressCity
	                                                            ,ad.State as AddressState
	                                                            ,ad.Country as AddressCountry	                                                            
	                                                            ,con.Id as ContactId
	                                                            ,con.Name as ContactName
	                                                            ,con.PhoneNumber as ContactPhoneNumber
	                                                            ,con.Email as ContactEmail
	                                                            ,con.Orderr as ContactOrderr
	                                                            ,df.Id AS DietFormulationnId                                                            	                                                            
	                                                            ,df.PhaseEnum
	                                                            ,df.BreedTypeId AS BreedTypeId
	                                                            ,df.GenderEnum
	                                                            ,df.StartWeight
	                                                            ,df.EndWeight
	                                                            ,df.AverageDailyGain
	                                                            ,df.DryMatterConsumption
	                                                            ,df.AnimalQuantity
	                                                            ,df.InputYield
	                                                            ,df.OutYield
	                                                            ,df.Result
	                                                            ,df.Purchase
	                                                            ,df.Sale
	                                                            ,df.OperationalCost
	                                                            ,df.OtherCost
	                                                            ,df.Observation
	                                                            ,fo.Id AS FormulationnId
	                                                            ,fo.Name AS FormulationnName
	                                                            ,fo.FormulationnStatusTypeId as FormulationnStatusTypeId 
                                                                ,fo.mixerIsOnReport as FormulationnMixerIsOnReport
	                                                            ,food.Id AS FoodId
	                                                            ,food.IsSelected AS FoodIsSelected
	                                                            ,food.Name AS FoodName
                                                                ,food.ViewerName AS ViewerName
	                                                            ,food.Number AS FoodNumber
	                                                            ,food.FoodCategoryTypeId AS FoodCategoryTypeId
                                                                ,food.FoodCategoryDefaultTypeId as FoodCategoryDefaultTypeId
                                                                ,food.MixerId as FoodMixerId
                                                                ,mi.Id as MixerId
                                                                ,mi.Orderr as MixerOrderr
                                                                ,ma.MixerAttributeTypeId as MixerAttributeMixerAttributeTypeId
                                                                ,ma.Quantity as MixerAttributeQuantity
	                                                            ,foa.FoodAttributeTypeId AS FoodAttributeTypeId
	                                                            ,foa.Quantity AS FoodAttributeQuantity
	                                                            ,fn.Quantity AS FoodNutrientQuantity
                                                                ,fb.FoodBlendId as FoodBlendId
								                                ,fb.FoodAssociateId as FoodAssociateId 
	                                                            ,n.Id AS NutrientId
	                                                            ,n.Name AS NutrientName
	                                                            ,n.ColumnName AS NutrientColumnName
	                                                            ,n.MultiplicationFactor AS NutrientMultiplicationFactor
                                                                ,n.TypeNutrientId as TypeNutrientId
                                                                ,n.IsEditable NutrientIsEditable
                                                                ,re.RestrictionDefaultId AS RestrictionDefaultId
								                            	,re.RestrictionValueTypeId AS RestrictionValueTypeId
								                            	,re.Value AS RestrictionValue
                                                            FROM Customer c
                                                            LEFT JOIN Farm f
	                                                            ON f.CustomerId = c.Id
                                                            LEFT JOIN FarmAddress fad
	                                                            ON fad.FarmId = f.Id
                                                            INNER JOIN CustomerAddress ca 
	                                                            ON ca.CustomerId = c.Id
                                                            INNER JOIN Address ad
	                                                            ON (ad.Id = fad.AddressId AND f.IsDefault = 0)
	                                                            OR (ad.Id = ca.AddressId AND f.IsDefault = 1)
                                                            INNER JOIN CustomerContact cc
	                                                            ON cc.CustomerId = c.Id
                                                            INNER JOIN Contact con
	                                                            ON cc.ContactId = con.Id
	                                                            AND con.Orderr = 1
                                                            LEFT JOIN Formulationn fo
	                                                            ON f.Id = fo.FarmId
							                            	LEFT JOIN Restriction re
								                                ON fo.Id = re.FormulationnId
                                                            LEFT JOIN DietFormulationn df
	                                                            ON fo.Id = df.FormulationnId                                                            
                                                            LEFT JOIN Food food
	                                                            ON food.FormulationnId = fo.Id
                                                            LEFT JOIN Mixer mi
	                                                            ON food.MixerId = mi.Id
                                                                OR fo.Id = mi.FormulationnId
                                                            LEFT JOIN MixerAttribute ma
	                                                            ON ma.MixerId = mi.Id
                                                            LEFT JOIN FoodBlend fb
							                                    ON food.Id = fb.FoodAssociateId
                                                            LEFT JOIN FoodAttribute foa
	                                                            ON foa.FoodId = food.Id 
                                                            LEFT JOIN FoodNutrient fn 
	                                                            ON fn.FoodId = food.Id
                                                            LEFT JOIN Nutrient n
	                                                            ON n.Id = fn.NutrientId
                                                    WHERE df.Id = @id
                                                    ORDER BY 
                                                        c.Id
	                                                    ,f.Id
	                                                    ,df.Id
	                                                    ,fo.Id
							                            ,fb.FoodBlendId
                                                        ,food.Id
	                                                    ,foa.FoodAttributeTypeId
	                                                    ,n.Id
	                                                    ,re.RestrictionDefaultId
                                                        ,mi.Id
                                                        ,food.MixerId";

                        // The leading ORDER BY keys are constant for one diet, so rows are grouped
                        // first by fb.FoodBlendId. SQLite sorts NULLs first, so foods with no
                        // blend link, including blends themselves, come before blend members. Each
                        // blend is therefore in foodAll by the time its members are read.
                        command.CommandText = commandText;
                        // The id is matched against df.Id, the diet row's key, not the formulation
                        // id.
                        command.Parameters.AddWithValue("id", id);

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The first row fills the header: formulation, farm, customer, the
                                // diet's own fields, contact and address. These values repeat
                                // unchanged on every row, so later rows skip this block.
                                if (dietFormulationn == null)
                                {
                                    dietFormulationn = new DietFormulationn();
                                    dietFormulationn.Restriction = new Dictionary<int, Restriction>();
                                    // Id receives the formulation id, matching how CreateCmd and
                                    // Delete use it.
                                    dietFormulationn.Id = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                    dietFormulationn.Name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                    dietFormulationn.FormulationnStatusType = (FormulationnStatusTypeEnum)(reader["FormulationnStatusTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnStatusTypeId"].ToString()));
                                    dietFormulationn.MixerIsOnReport = reader["FormulationnMixerIsOnReport"] != DBNull.Value && Convert.ToBoolean(reader["FormulationnMixerIsOnReport"].ToString());
                                    dietFormulationn.Farm = new Farm();
                                    dietFormulationn.Farm.Id = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);
                                    dietFormulationn.Farm.IsDefault = reader["FarmDefault"] != DBNull.Value && Convert.ToBoolean(reader["FarmDefault"]);
                                    dietFormulationn.Farm.Customer = new Customer();
                                    dietFormulationn.Farm.Customer.Id = reader["CustomerId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["CustomerId"]);
                                    dietFormulationn.Farm.Customer.Name = reader["CustomerName"] == DBNull.Value ? null : reader["CustomerName"].ToString();
                                    dietFormulationn.Farm.Customer.Code = reader["CustomerCode"] == DBNull.Value ? null : reader["CustomerCode"].ToString();
                                    dietFormulationn.Farm.Customer.Representative = reader["CustomerRepresentative"] == DBNull.Value ? null : reader["CustomerRepresentative"].ToString();
                                    dietFormulationn.Farm.Customer.Active = reader["CustomerActive"] != DBNull.Value && Convert.ToBoolean(reader["CustomerActive"]);
                                    dietFormulationn.Farm.Customer.Observation = reader["CustomerObservation"] == DBNull.Value ? null : reader["CustomerObservation"].ToString();

                                    // A default farm takes the customer's name instead of its own
                                    // FarmName. The same flag chose the customer's address in the
                                    // join.
                                    if (dietFormulationn.Farm.IsDefault)
                                    {
                                        dietFormulationn.Farm.Name = dietFormulationn.Farm.Customer.Name;
                                    }
                                    else {
                                        dietFormulationn.Farm.Name = reader["FarmName"] == DBNull.Value ? null : reader["FarmName"].ToString();
                                    }

                                    dietFormulationn.DietFormulationnId = reader["DietFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnId"]);
                                    dietFormulationn.BreedTypeEnum = (BreedTypeEnum)(reader["BreedTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["BreedTypeId"]));
                                    dietFormulationn.PhaseEnum = (PhaseEnum)(reader["PhaseEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["PhaseEnum"]));
                                    dietFormulationn.GenderEnum = (GenderEnum)(reader["GenderEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["GenderEnum"]));
                                    // StartWeight, AverageDailyGain, DryMatterConsumption,
                                    // EndWeight, Result and AnimalQuantity become 0 when the
                                    // column is null, so a stored null does not come back as null.
                                    // InputYield, OutYield, Purchase, Sale, OperationalCost and
                                    // OtherCost are set only when present and otherwise keep the
                                    // value DietFormulationn starts with.
                                    dietFormulationn.StartWeight = reader["StartWeight"] == DBNull.Value ? 0 : (double?)Convert.ToDouble(reader["StartWeight"]);
                                    dietFormulationn.AverageDailyGain = reader["AverageDailyGain"] == DBNull.Value ? 0 : (double?)Convert.ToDouble(reader["AverageDailyGain"]);
                                    dietFormulationn.DryMatterConsumption = reader["DryMatterConsumption"] == DBNull.Value ? 0 : (double?)Convert.ToDouble(reader["DryMatterConsumption"]);
                                    dietFormulationn.EndWeight = reader["EndWeight"] == DBNull.Value ? 0 : (double?)Convert.ToDouble(reader["EndWeight"]);
                                    dietFormulationn.Result = reader["Result"] == DBNull.Value ? 0 : (double?)Convert.ToDouble(reader["Result"]);
                                    if (reader["InputYield"] != DBNull.Value)
                                    {
                                        dietFormulationn.InputYield = Convert.ToDouble(reader["InputYield"]);
                                    }                                    
                                    if (reader["OutYield"] != DBNull.Value)
                                    {
                                        dietFormulationn.OutYield = Convert.ToDouble(reader["OutYield"]);
                                    }                                    
                                    if (reader["Purchase"] != DBNull.Value)
                                    {
                                        dietFormulationn.Purchase = Convert.ToDouble(reader["Purchase"]);
                                    }                                    
                                    if (reader["Sale"] != DBNull.Value)
                                    {
                                        dietFormulationn.Sale = Convert.ToDouble(reader["Sale"]);
                                    }                                    
                                    if (reader["OperationalCost"] != DBNull.Value)
                                    {
                                        dietFormulationn.OperationalCost = Convert.ToDouble(reader["OperationalCost"]);
                                    }                                    
                                    if (reader["OtherCost"] != DBNull.Value)
                                    {
                                        dietFormulationn.OtherCost = Convert.ToDouble(reader["OtherCost"]);
                                    }
                                    dietFormulationn.Observation = reader["Observation"] == DBNull.Value ? null : reader["Observation"].ToString();
                                    dietFormulationn.AnimalQuantity = reader["AnimalQuantity"] == DBNull.Value ? 0 : (int?)Convert.ToInt32(reader["AnimalQuantity"]);

                                    // Only the contact with Orderr 1 reaches this query, so the
                                    // customer's Contact dictionary holds exactly that entry,
                                    // keyed by its order.
                                    Contact con = new Contact();
                                    con.Id = reader["ContactId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ContactId"]);
                                    con.Name = reader["ContactName"] == DBNull.Value ? null : reader["ContactName"].ToString();
                                    con.PhoneNumber = reader["ContactPhoneNumber"] == DBNull.Value ? null : reader["ContactPhoneNumber"].ToString();
                                    con.Email = reader["ContactEmail"] == DBNull.Value ? null : reader["ContactEmail"].ToString();
                                    con.Order = reader["ContactOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ContactOrderr"]);
                                    dietFormulationn.Farm.Customer.Contact = new Dictionary<int, Contact>();
                                    dietFormulationn.Farm.Customer.Contact.Add(con.Order, con);

                                    // One address per diet: the farm's or the customer's, as the
                                    // IsDefault test in the join chose.
                                    Address adr = new Address();
                                    adr.Id = reader["AddressId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["AddressId"]);
                                    adr.Neighborhood = reader["AddressNeighborhood"] == DBNull.Value ? null : reader["AddressNeighborhood"].ToString();
                                    adr.State = reader["AddressState"] == DBNull.Value ? null : reader["AddressState"].ToString();
                                    adr.Street = reader["AddressStreet"] == DBNull.Value ? null : reader["AddressStreet"].ToString();
                                    adr.Country = reader["AddressCountry"] == DBNull.Value ? null : reader["AddressCountry"].ToString();
                                    adr.City = reader["AddressCity"] == DBNull.Value ? null : reader["AddressCity"].ToString();
                                    adr.Complement = reader["AddressComplement"] == DBNull.Value ? null : reader["AddressComplement"].ToString();
                                    dietFormulationn.Farm.Address = adr;

                                    // These collections are created once, on the header row, and
                                    // the row handling below fills them. Mixer is keyed by mixer
                                    // order, not by id.
                                    dietFormulationn.Food = new List<Food>();
                                    dietFormulationn.Restriction = new Dictionary<int, Restriction>();
                                    dietFormulationn.Mixer = new Dictionary<int, Mixer>();
                                }

                                // A food bucket is opened per formulation id the first time that
                                // id is seen. The food code below indexes foodAll[formulationnId]
                                // directly, so the bucket must exist before any food on the row is
                                // handled.
                                int formulationnId = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                if (formulationnId > 0 && !foodAll.ContainsKey(formulationnId))
                                {
                                    foodAll.Add(formulationnId, new Dictionary<int, Food>());
                                }
                                if (formulationnId > 0 && !formulationnAll.ContainsKey(formulationnId))
                                {
                                    formulationnAll.Add(formulationnId, dietFormulationn);
                                }

                                // A mixer is built once per id: TryGetValue returns the existing
                                // one, and when mixerId is 0 the mixer stays null, so the
                                // mixer-attribute step is skipped. A new mixer goes into
                                // dietFormulationn.Mixer under its Order and into mixerAll under
                                // its Id. Two mixers with the same Order would make that Add
                                // throw.
                                int mixerId = reader["MixerId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MixerId"].ToString());
                                Mixer mixer = null;
                                if (mixerId > 0 && !mixerAll.TryGetValue(mixerId, out mixer))
                                {
                                    mixer = new Mixer();
                                    mixer.Id = mixerId;
                                    mixer.Formulationn = dietFormulationn;
                                    mixer.Order = reader["MixerOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MixerOrderr"].ToString());
                                    mixer.MixerAttribute = new Dictionary<MixerAttributeTypeEnum, MixerAttribute>();
                                    mixer.Food = new List<Food>();
                                    dietFormulationn.Mixer.Add(mixer.Order, mixer);
                                    mixerAll.Add(mixer.Id, mixer);
                                }

                                // Each attribute type is kept once per mixer. The row
                                // multiplication repeats the same pair many times, and only its
                                // first appearance is stored. A null quantity leaves Quantity at
                                // its default.
                                MixerAttributeTypeEnum mixerAttributeType = (MixerAttributeTypeEnum)(reader["MixerAttributeMixerAttributeTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MixerAttributeMixerAttributeTypeId"].ToString()));
                                if (mixer != null && !mixer.MixerAttribute.ContainsKey(mixerAttributeType))
                                {
                                    MixerAttribute mixerAttribute = new MixerAttribute();
                                    mixerAttribute.Mixer = mixer;
                                    mixerAttribute.MixerAttributeType = mixerAttributeType;
                                    if (reader["MixerAttributeQuantity"] != DBNull.Value)
                                    {
                                        mixerAttribute.Quantity = Convert.ToDouble(reader["MixerAttributeQuantity"].ToString());
                                    }
                                    mixer.MixerAttribute.Add(mixerAttributeType, mixerAttribute);
                                }

                                // FoodAssociateId and FoodBlendId come from the FoodBlend link
                                // whose associate is this food. For a blend member, FoodBlendId is
                                // the id of the blend food that holds it; 0 means the food has no
                                // such link.
                                int foodId = reader["FoodId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodId"].ToString());
                                int foodAssociateId = reader["FoodAssociateId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodAssociateId"].ToString());
                                int foodBlendId = reader["FoodBlendId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodBlendId"].ToString());
                                var food_Category_TypeEnum = (FoodCategoryTypeEnum)(reader["FoodCategoryTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodCategoryTypeId"].ToString()));
                                // Rows with no food still carry header and mixer data, but their
                                // attributes and nutrients are skipped, because those are read
                                // only when a food is present.
                                Food food = null;
                                if (foodId > 0)
                                {
                                    if (foodAll[formulationnId] != null && foodAll[formulationnId].ContainsKey(foodId))
                                    {
                                        food = foodAll[formulationnId][foodId];
                                    }

                                    // A food not seen before is built here. A Blend category
                                    // yields a Blend instance so it can hold member foods.
                                    if (food == null)
                                    {
                                        if (food_Category_TypeEnum == FoodCategoryTypeEnum.Blend)
                                        {
                                            food = new Blend();
                                        }
                                        else
                                        {
                                            food = new Food();
                                        }

                                        food.Formulationn = dietFormulationn;
                                        food.Id = foodId;
                                        food.Name = reader["FoodName"] == DBNull.Value ? null : reader["FoodName"].ToString();
                                        food.Number = reader["FoodNumber"] == DBNull.Value ? null : reader["FoodNumber"].ToString();
                                        food.ViewerName = reader["ViewerName"] == DBNull.Value ? null : reader["ViewerName"].ToString();
                                        food.IsSelected = reader["FoodIsSelected"] != DBNull.Value && Convert.ToBoolean(reader["FoodIsSelected"].ToString());

                                        // This row gives only the food's mixer id, so a bare Mixer
                                        // carrying just that Id is attached. The pass after the
                                        // reader replaces it with the full instance from mixerAll.
                                        int foodMixerId = reader["FoodMixerId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodMixerId"].ToString());
                                        if (food.Mixer == null && foodMixerId > 0)
                                        {
                                            Mixer _mixer = new Mixer();
                                            _mixer.Id = foodMixerId;
                                            food.Mixer = _mixer;
                                        }

                                        food.FoodCategory = new FoodCategory();
                                        food.FoodCategory.FoodCategoryTypeEnum = food_Category_TypeEnum;
                                        food.FoodCategory.FoodCategoryDefaultTypeEnum = (FoodCategoryTypeEnum)(reader["FoodCategoryDefaultTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodCategoryDefaultTypeId"].ToString()));
                                        food.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                                        food.Nutrient = new Dictionary<string, FoodNutrient>();

                                        // A non-blend food with an associate link becomes a member
                                        // of its blend, keyed by food.Unique(), and is not added
                                        // to the top-level list. If the blend is not in foodAll,
                                        // the member is left out of the tree but still stored in
                                        // foodAll. Foods without a link, and blends themselves, go
                                        // to the top-level list.
                                        if (food.FoodCategory.FoodCategoryTypeEnum != FoodCategoryTypeEnum.Blend)
                                        {
                                            if (foodAssociateId != 0)
                                            {
                                                Blend blend = null;
                                                if (foodAll[formulationnId] != null && foodAll[formulationnId].ContainsKey(foodBlendId))
                                                {
                                                    blend = (Blend)foodAll[formulationnId][foodBlendId];
                                                }

                                                if (blend != null)
                                                {
                                                    blend.Food.Add(food.Unique(), food);
                                                }
                                            }
                                            else
                                            {
                                                dietFormulationn.Food.Add(food);
                                            }
                                        }
                                        else
                                        {
                                            ((Blend)food).Food = new Dictionary<string, Food>();
                                            dietFormulationn.Food.Add(food);
                                        }

                                        // Registering the food here lets later rows for the same
                                        // food, which carry its other attributes and nutrients,
                                        // reuse this object.
                                        foodAll[formulationnId].Add(foodId, food);
                                    }
                                }

                                // Restrictions are read on every row, with or without a food.
                                var restrictionDeafultId = reader["RestrictionDefaultId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionDefaultId"].ToString());
                                // Restrictions are keyed by RestrictionDefaultId, and one
                                // restriction arrives as one row per value type, which this block
                                // merges. Example: a row with type Max and value 10 sets Max = 10;
                                // a later row with type Min and value 2 sets Min = 2, and since
                                // both now have values the type becomes MinMax. Repeated rows run
                                // the same steps and end on the same result. A null value is
                                // stored as 0, not null.
                                if (restrictionDeafultId != 0 && dietFormulationn.Restriction != null)
                                {
                                    Restriction restriction = null;

                                    if (dietFormulationn.Restriction.ContainsKey(restrictionDeafultId))
                                    {
                                        restriction = dietFormulationn.Restriction[restrictionDeafultId];
                                    }
                                    else
                                    {
                                        restriction = new Restriction();
                                        dietFormulationn.Restriction.Add(restrictionDeafultId, restriction);
                                    }

                                    restriction.Id = restrictionDeafultId;
                                    restriction.RestrictionValueType = (RestrictionValueTypeEnum)(reader["RestrictionValueTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionValueTypeId"].ToString()));

                                    if (restriction.RestrictionValueType == RestrictionValueTypeEnum.Max)
                                    {
                                        restriction.Max = reader["RestrictionValue"] == DBNull.Value ? 0 : (double?)Convert.ToDouble(reader["RestrictionValue"].ToString());
                                    }
                                    else if (restriction.RestrictionValueType == RestrictionValueTypeEnum.Min)
                                    {
                                        restriction.Min = reader["RestrictionValue"] == DBNull.Value ? 0 : (double?)Convert.ToDouble(reader["RestrictionValue"].ToString());
                                    }

                                    if (restriction.Min.HasValue)
                                    {
                                        if (restriction.Max.HasValue)
                                        {
                                            restriction.RestrictionValueType = RestrictionValueTypeEnum.MinMax;
                                        }
                                    }
                                }

                                // Attributes and nutrients are read only on rows with a food. In
                                // that case food is set, either found in foodAll or just built.
                                if (foodId > 0)
                                {
                                    // A type id of 0 means the row carries no attribute. Each type
                                    // is added once per food, from its first row.
                                    int attributeType = reader["FoodAttributeTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodAttributeTypeId"]);
                                    if (attributeType != 0)
                                    {
                                        FoodAttributeTypeEnum foodAttributeType = (FoodAttributeTypeEnum)attributeType;
                                        if (!food.FoodAttribute.ContainsKey(foodAttributeType))
                                        {
                                            FoodAttribute foodAttribute = new FoodAttribute();
                                            foodAttribute.FoodAttributeType = foodAttributeType;
                                            if (reader["FoodAttributeQuantity"] != DBNull.Value)
                                            {
                                                foodAttribute.Quantity = Convert.ToDouble(reader["FoodAttributeQuantity"]);
                                            }
                                            food.FoodAttribute.Add(foodAttributeType, foodAttribute);
                                        }
                                    }

                                    // Nutrient objects are shared through nutrientAll, while each
                                    // food's FoodNutrient is keyed by the nutrient's ColumnName,
                                    // so ColumnName must be non-null for ContainsKey and Add. The
                                    // first row for a given food and nutrient sets the quantity,
                                    // with null read as 0.
                                    int nutrientId = reader["NutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["NutrientId"]);
                                    if (nutrientId != 0)
                                    {
                                        Nutrient nutrient = null;
                                        if (!nutrientAll.ContainsKey(nutrientId))
                                        {
                                            nutrient = new Nutrient();
                                            nutrient.Id = nutrientId;
                                            nutrient.Name = reader["NutrientName"] == DBNull.Value ? null : reader["NutrientName"].ToString();
                                            nutrient.ColumnName = reader["NutrientColumnName"] == DBNull.Value ? null : reader["NutrientColumnName"].ToString();
                                            nutrient.MultiplicationFactor = reader["NutrientMultiplicationFactor"] == DBNull.Value ? 0 : Convert.ToDouble(reader["NutrientMultiplicationFactor"].ToString());
                                            nutrient.NutrientTypeEnum = (NutrientTypeEnum)(reader["TypeNutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["TypeNutrientId"].ToString()));
                                            nutrient.IsEditable = reader["NutrientIsEditable"] != DBNull.Value && Convert.ToBoolean(reader["NutrientIsEditable"].ToString());
                                            nutrientAll.Add(nutrient.Id, nutrient);
                                        }
                                        else
                                        {
                                            nutrient = nutrientAll[nutrientId];
                                        }

                                        if (!food.Nutrient.ContainsKey(nutrient.ColumnName))
                                        {
                                            FoodNutrient foodNutrient = new FoodNutrient();
                                            foodNutrient.Food = food;
                                            foodNutrient.Nutrient = nutrient;
                                            foodNutrient.Quantity = reader["FoodNutrientQuantity"] == DBNull.Value ? 0 : Convert.ToDouble(reader["FoodNutrientQuantity"]);
                                            food.Nutrient.Add(nutrient.ColumnName, foodNutrient);
                                        }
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

            // This runs after the connection is closed. Top-level foods are sorted by ViewerName,
            // then each food's Id-only mixer is replaced by the full one and the food is appended
            // to that mixer's Food list. Because sorting comes first, each mixer lists its foods
            // in ViewerName order. Blend members are not walked here, so they keep their Id-only
            // mixer.
            if (dietFormulationn != null && dietFormulationn.Food != null)
            {
                dietFormulationn.Food = dietFormulationn.Food.OrderBy(f => f.ViewerName).ToList();
                foreach (Food item in dietFormulationn.Food)
                {
                    if (item.Mixer != null && item.Mixer.Id > 0)
                    {
                        // The indexer needs the mixer id to be in mixerAll and throws
                        // KeyNotFoundException otherwise. This runs outside the try, so that
                        // exception is not wrapped.
                        item.Mixer = mixerAll[item.Mixer.Id];
                        item.Mixer.Food.Add(item);
                    }
                }
            }
            return dietFormulationn;
        }        
        
        /// <summary>
        /// Lists the formulations of one farm that have a diet row, filling only Id (the
        /// formulation id), Name and Farm.Id; DietFormulationnId and the diet fields stay unset.
        /// With no match it returns an empty list. The INNER JOIN leaves out formulations without a
        /// diet row and repeats a formulation once for each diet row it has.
        /// </summary>
        public ICollection<DietFormulationn> GetByFarm(int id)
        {
            ICollection<DietFormulationn> items = new List<DietFormulationn>();

            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var command = conn.CreateCommand())
                    {
                        string commandText = $@"SELECT 
                                                f.Id
                                                ,f.Name
                                                ,f.FarmId
                                            FROM Formulationn f
                                            INNER JOIN DietFormulationn df
                                                ON df.FormulationnId = f.Id
                                            WHERE f.FarmId = @id";

                        command.CommandText = commandText;
                        command.Parameters.AddWithValue("id", id);
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var dietFormulationn = new DietFormulationn();
                                dietFormulationn.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                                dietFormulationn.Name = reader["Name"] == DBNull.Value ? null : reader["Name"].ToString();
                                dietFormulationn.Farm = new Farm();
                                dietFormulationn.Farm.Id = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);

                                items.Add(dietFormulationn);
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

            return items;
        }        
        
        /// <summary>
        /// Loads every diet with its formulation name and diet fields, unfiltered in SQL. It then
        /// filters and sorts in memory after the connection is closed.
        /// </summary>
        public ICollection<DietFormulationn> List(string search)
        {
            ICollection<DietFormulationn> items = new List<DietFormulationn>();

            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var command = conn.CreateCommand())
                    {
                        string commandText = $@"SELECT 
                                                df.Id as DietFormulationnId
                                                ,f.Id
                                                ,f.Name
                                                ,f.FarmId
                                                ,df.PhaseEnum
                                                ,df.BreedTypeId AS BreedTypeId
                                                ,df.GenderEnum
                                                ,df.StartWeight
                                                ,df.EndWeight
                                                ,df.AverageDailyGain
                                                ,df.DryMatterConsumption
                                                ,df.AnimalQuantity
                                                ,df.InputYield
                                                ,df.OutYield
                                                ,df.Result
                                                ,df.Purchase
                                                ,df.Sale
                                                ,df.OperationalCost
                                                ,df.OtherCost
                                                ,df.Observation
                                            FROM DietFormulationn df
                                            INNER JOIN Formulationn f
                                                ON f.Id = df.FormulationnId";

                        command.CommandText = commandText;

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var dietFormulationn = new DietFormulationn();
                                // Id comes from f.Id, the formulation's key, while
                                // DietFormulationnId below is the diet row's own key, as in
                                // GetById.
                                dietFormulationn.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                                dietFormulationn.Name = reader["Name"] == DBNull.Value ? null : reader["Name"].ToString();
                                dietFormulationn.Farm = new Farm();
                                dietFormulationn.Farm.Id = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);
                                dietFormulationn.DietFormulationnId = reader["DietFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnId"]);
                                dietFormulationn.BreedTypeEnum = (BreedTypeEnum)(reader["BreedTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["BreedTypeId"]));
                                dietFormulationn.PhaseEnum = (PhaseEnum)(reader["PhaseEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["PhaseEnum"]));
                                dietFormulationn.GenderEnum = (GenderEnum)(reader["GenderEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["GenderEnum"]));
                                dietFormulationn.StartWeight = reader["StartWeight"] == DBNull.Value ? 0 : (double?)Convert.ToDouble(reader["StartWeight"]);
                                dietFormulationn.AverageDailyGain = reader["AverageDailyGain"] == DBNull.Value ? 0 : (double?)Convert.ToDouble(reader["AverageDailyGain"]);
                                dietFormulationn.DryMatterConsumption = reader["DryMatterConsumption"] == DBNull.Value ? 0 : (double?)Convert.ToDouble(reader["DryMatterConsumption"]);
                                dietFormulationn.EndWeight = reader["EndWeight"] == DBNull.Value ? 0 : (double?)Convert.ToDouble(reader["EndWeight"]);
                                if (reader["InputYield"] != DBNull.Value)
                                {
                                    dietFormulationn.InputYield = Convert.ToDouble(reader["InputYield"]);
                                }
                                if (reader["OutYield"] != DBNull.Value)
                                {
                                    dietFormulationn.OutYield = Convert.ToDouble(reader["OutYield"]);
                                }
                                if (reader["Purchase"] != DBNull.Value)
                                {
                                    dietFormulationn.Purchase = Convert.ToDouble(reader["Purchase"]);
                                }
                                if (reader["Sale"] != DBNull.Value)
                                {
                                    dietFormulationn.Sale = Convert.ToDouble(reader["Sale"]);
                                }
                                if (reader["OperationalCost"] != DBNull.Value)
                                {
                                    dietFormulationn.OperationalCost = Convert.ToDouble(reader["OperationalCost"]);
                                }
                                if (reader["OtherCost"] != DBNull.Value)
                                {
                                    dietFormulationn.OtherCost = Convert.ToDouble(reader["OtherCost"]);
                                }
                                dietFormulationn.Result = reader["Result"] == DBNull.Value ? 0 : (double?)Convert.ToDouble(reader["Result"]);
                                dietFormulationn.Observation = reader["Observation"] == DBNull.Value ? null : reader["Observation"].ToString();
                                dietFormulationn.AnimalQuantity = reader["AnimalQuantity"] == DBNull.Value ? 0 : (int?)Convert.ToInt32(reader["AnimalQuantity"]);

                                items.Add(dietFormulationn);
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

            // The match is a case-insensitive substring test on Name, using ToLower under the
            // current culture, and the result is ordered by Name. Example: search "Corn" becomes
            // "corn" and matches "Winter corn mix". An empty search matches every diet; a null
            // search or a null Name throws NullReferenceException.
            search = search.ToLower();
            return items.Where(x => x.Name.ToLower().Contains(search)).OrderBy(x => x.Name).ToList();
        }  
     
        /// <summary>
        /// Rewrites the formulation row and the diet row in one transaction and marks the customer
        /// as updated. Foods, restrictions and mixers are left as they are; Formulate handles
        /// those.
        /// </summary>
        public void Update(DietFormulationn dietFormulationn)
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
                            _formulationnRepository.UpdateCmd(dietFormulationn, conn);
                            // Finds the diet row by DietFormulationnId, so the object must carry
                            // the key that CreateCmd or GetById set.
                            UpdateCmd(dietFormulationn, conn);
                            _customerRepository.Value.SetLastUpdate(dietFormulationn.Farm.Customer.Id, conn);
                            transaction.Commit();
                        }
                        catch (Exception)
                        {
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
        /// Updates the diet's own columns on the caller's connection, finding the row by
        /// DietFormulationnId. The FormulationnId column is not changed. When DietFormulationnId
        /// matches no row, nothing is updated and no error is raised.
        /// </summary>
        public void UpdateCmd(DietFormulationn dietFormulationn, SQLiteConnection conn)
        {
            using (var command = conn.CreateCommand())
            {
                string commandText = @"UPDATE DietFormulationn SET
                                                PhaseEnum = @phaseEnum
                                                ,BreedTypeId = @BreedTypeId
                                                ,GenderEnum = @genderEnum
                                                ,StartWeight = @startWeight
                                                ,EndWeight = @endWeight
                                                ,AverageDailyGain = @averageDailyGain
                                                ,DryMatterConsumption = @dryMatterConsumption
                                                ,AnimalQuantity = @animalQuantity
                                                ,InputYield = @inputYield
                                                ,OutYield = @outYield
                                                ,Result = @result
                                                ,Purchase = @purchase
                                                ,Sale = @sale
                                                ,OperationalCost = @operationalCost
                                                ,OtherCost = @otherCost
                                                ,Observation = @observation
                                    WHERE Id = @Id";

                command.CommandText = commandText;
                command.Parameters.AddWithValue("Id", dietFormulationn.DietFormulationnId);
                command.Parameters.AddWithValue("phaseEnum", dietFormulationn.PhaseEnum);
                command.Parameters.AddWithValue("BreedTypeId", dietFormulationn.BreedTypeEnum);
                command.Parameters.AddWithValue("genderEnum", dietFormulationn.GenderEnum);
                command.Parameters.AddWithValue("startWeight", dietFormulationn.StartWeight);
                command.Parameters.AddWithValue("endWeight", dietFormulationn.EndWeight);
                command.Parameters.AddWithValue("averageDailyGain", dietFormulationn.AverageDailyGain);
                command.Parameters.AddWithValue("dryMatterConsumption", dietFormulationn.DryMatterConsumption);
                command.Parameters.AddWithValue("animalQuantity", dietFormulationn.AnimalQuantity);
                command.Parameters.AddWithValue("inputYield", dietFormulationn.InputYield);
                command.Parameters.AddWithValue("outYield", dietFormulationn.OutYield);
                command.Parameters.AddWithValue("result", dietFormulationn.Result);
                command.Parameters.AddWithValue("purchase", dietFormulationn.Purchase);
                command.Parameters.AddWithValue("sale", dietFormulationn.Sale);
                command.Parameters.AddWithValue("operationalCost", dietFormulationn.OperationalCost);
                command.Parameters.AddWithValue("otherCost", dietFormulationn.OtherCost);
                command.Parameters.AddWithValue("observation", dietFormulationn.Observation);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rewrites the formulation, its foods and its restrictions in one transaction and marks
        /// the customer as updated. When clearMixer is set, the formulation's mixers are deleted
        /// first.
        /// </summary>
        public void Formulate(DietFormulationn dietFormulationn, bool clearMixer)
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
                            if (clearMixer)
                            {
                                // Runs before FormulateCmd and inside the same transaction, so a
                                // later failure restores the deleted mixers as well.
                                _mixerRepository.DeleteByFormulationnId(dietFormulationn.Id, conn);
                            }
                            FormulateCmd(dietFormulationn, conn);
                            _customerRepository.Value.SetLastUpdate(dietFormulationn.Farm.Customer.Id, conn);
                            transaction.Commit();
                        }
                        catch (Exception)
                        {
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
        /// Runs on the caller's connection with no transaction of its own; Create and Formulate
        /// call it inside theirs. It updates the formulation row, replaces the stored foods with
        /// the object's current list, then hands the restrictions to SaveCmd.
        /// </summary>
        public void FormulateCmd(DietFormulationn dietFormulationn, SQLiteConnection conn)
        {
            _formulationnRepository.UpdateCmd(dietFormulationn, conn);
            // The stored foods are deleted before the current ones are written, so this order has
            // to stay.
            _foodRepository.DeleteCmd(dietFormulationn, conn);
            _foodRepository.CreateCmd(dietFormulationn, conn);
            _restrictionRepository.SaveCmd(dietFormulationn, conn);
        }
    }
}
