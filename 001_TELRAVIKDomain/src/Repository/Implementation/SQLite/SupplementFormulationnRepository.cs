/*
 * Persists supplement formulations across several tables: a Formulationn row, its
 * SupplementFormulationn row, and the foods, restrictions and mixers that hang off them. Each
 * child table is handled by an injected repository. Create, Update, Delete and Formulate each open
 * one connection and one transaction, run the matching ...Cmd steps in a fixed order, stamp the
 * customer's last update, and commit. The ...Cmd methods and the two-argument Delete instead run
 * on a connection the caller supplies. GetById rebuilds the full object graph from one wide join,
 * while GetByFarm and List return shallow objects.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// Repository for supplement formulations: a Formulationn row plus one SupplementFormulationn
    /// row that points at it through FormulationnId. Foods, restrictions and mixers hang off the
    /// Formulationn id (Id); SupplementFormulationnId is the SupplementFormulationn row id, the key
    /// GetById, Update and Delete use.
    /// </summary>
    public class SupplementFormulationnRepository : SQLiteBaseRepository, ISupplementFormulationnRepository
    {
        /// <summary>
        /// Writes, updates and deletes the Formulationn row that the supplement row points to.
        /// </summary>
        private readonly IFormulationnRepository _formulationnRepository;
        /// <summary>
        /// Deletes and recreates the foods of a formulation during FormulateCmd, and deletes them
        /// during Delete.
        /// </summary>
        private readonly IFoodRepository _foodRepository;
        /// <summary>
        /// Replaces the formulation's restrictions in FormulateCmd and removes them in Delete.
        /// </summary>
        private readonly IRestrictionRepository _restrictionRepository;
        /// <summary>
        /// Used only by Formulate, to remove the formulation's mixers when clearMixer is true.
        /// </summary>
        private readonly IMixerRepository _mixerRepository;
        /// <summary>
        /// Resolved only on the first use of Value, which happens in the transactional methods that
        /// call SetLastUpdate. The two-argument Delete and the ...Cmd methods never touch it.
        /// </summary>
        private readonly Lazy<ICustomerRepository> _customerRepository;

        /// <summary>
        /// Stores the dependencies as given. A null dependency surfaces only when a method that
        /// uses it runs.
        /// </summary>
        public SupplementFormulationnRepository
            (IFormulationnRepository formulationnRepository
            , IFoodRepository foodRepository
            , IRestrictionRepository restrictionRepository
            , IMixerRepository mixerRepository
            , Lazy<ICustomerRepository> customerRepository
            )
        {
            _formulationnRepository = formulationnRepository;
            _foodRepository = foodRepository;
            _restrictionRepository = restrictionRepository;
            _customerRepository = customerRepository;
            _mixerRepository = mixerRepository;
        }

        /// <summary>
        /// Creates the formulation, its supplement row, foods and restrictions, then stamps the
        /// customer, all in one transaction. Any exception rolls everything back. Only DbException
        /// is wrapped in RepositoryException; other exceptions pass through unchanged.
        /// </summary>
        public void Create(SupplementFormulationn supplementFormulationn)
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
                            // This must run first. It is expected to set supplementFormulationn.Id,
                            // which CreateCmd stores as FormulationnId and which the later steps
                            // key on.
                            _formulationnRepository.CreateCmd(supplementFormulationn, conn);
                            CreateCmd(supplementFormulationn, conn);
                            // Writes the foods and restrictions of the new formulation.
                            FormulateCmd(supplementFormulationn, conn);

                            // Requires Farm and Farm.Customer to be set. A null there throws
                            // inside the try, so every row written above in this call is rolled
                            // back.
                            _customerRepository.Value.SetLastUpdate(supplementFormulationn.Farm.Customer.Id, conn);

                            // Nothing written in this call becomes visible to other connections
                            // until this commit.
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
                    // Reached after the rollback when any step threw a DbException; exceptions of
                    // other types skip this catch.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Runs for every outcome, and the using block then disposes the connection.
                    this.CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Requires an open connection, and a transaction if the caller wants atomicity. It stores
        /// the generated row id in SupplementFormulationnId, which Update and Delete later use as
        /// the key of this row.
        /// </summary>
        public void CreateCmd(SupplementFormulationn supplementFormulationn, SQLiteConnection conn)
        {
            // Makes no transaction of its own; atomicity depends on the caller's transaction.
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                // The SELECT after the INSERT returns the rowid just inserted on this connection
                // under the name Id, which is read back below.
                string cmdText = @"INSERT INTO SupplementFormulationn 
                                                (FormulationnId
                                                ,SupplementCategoryId
                                                ,PeriodFormulationnId
                                                ,Consumption
                                                ,StartWeight
                                                ,EndWeight
                                                ,ConfinementDay
                                                ,AnimalQuantity
                                                ,MixTotal
                                                ,BagTotal
                                                ,ExpirationDate
                                                ,Observation)
                                            VALUES
                                                (@formulationnId
                                                ,@supplementCategoryId
                                                ,@periodFormulationnId
                                                ,@consumption
                                                ,@startWeight
                                                ,@endWeight
                                                ,@confinementDay
                                                ,@animalQuantity
                                                ,@mixTotal
                                                ,@bagTotal
                                                ,@expirationDate
                                                ,@observation);
                                            SELECT last_insert_rowid() AS Id;";

                cmd.CommandText = cmdText;

                // Binds the formulation's Id, not SupplementFormulationnId; this value links the
                // new row to its Formulationn row.
                cmd.Parameters.AddWithValue("formulationnId", supplementFormulationn.Id);
                // Enums are stored as their integer values. GetById and List cast them back, and a
                // NULL comes back as enum value 0.
                cmd.Parameters.AddWithValue("supplementCategoryId", (int)supplementFormulationn.SupplementCategory);
                cmd.Parameters.AddWithValue("periodFormulationnId", (int)supplementFormulationn.PeriodFormulationn);
                cmd.Parameters.AddWithValue("consumption", supplementFormulationn.Consumption);
                cmd.Parameters.AddWithValue("startWeight", supplementFormulationn.StartWeight);
                cmd.Parameters.AddWithValue("endWeight", supplementFormulationn.EndWeight);
                cmd.Parameters.AddWithValue("confinementDay", supplementFormulationn.ConfinementDay);
                cmd.Parameters.AddWithValue("animalQuantity", supplementFormulationn.AnimalQuantity);
                cmd.Parameters.AddWithValue("mixTotal", supplementFormulationn.MixTotal);
                cmd.Parameters.AddWithValue("bagTotal", supplementFormulationn.BagTotal);
                // ExpirationDate is bound as given. GetById and List assign it back only when the
                // column is not NULL.
                cmd.Parameters.AddWithValue("expirationDate", supplementFormulationn.ExpirationDate);
                cmd.Parameters.AddWithValue("observation", supplementFormulationn.Observation);

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // A NULL id is stored as 0. If no row comes back, SupplementFormulationnId
                        // keeps its previous value.
                        supplementFormulationn.SupplementFormulationnId = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                    }
                }
            }
        }

        /// <summary>
        /// Deletion runs children before parents: foods, then the supplement row, restrictions, and
        /// the formulation last. This keeps rows that point to the formulation from being left
        /// without it. Everything runs in one transaction together with the customer stamp.
        /// </summary>
        public void Delete(SupplementFormulationn supplementFormulationn)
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
                            // Passes the whole object instead of an id, so the food repository
                            // reads whatever key it needs from it.
                            _foodRepository.DeleteCmd(supplementFormulationn, conn);
                            // The supplement row is addressed by SupplementFormulationnId.
                            // Restrictions and the formulation are addressed by the formulation Id.
                            DeleteCmd(supplementFormulationn.SupplementFormulationnId, conn);
                            _restrictionRepository.DeleteCmd(supplementFormulationn.Id, conn);
                            _formulationnRepository.DeleteCmd(supplementFormulationn.Id, conn);
                            // The customer stamp runs last, inside the same transaction, so a
                            // failed delete also leaves the customer's last update unchanged.
                            _customerRepository.Value.SetLastUpdate(supplementFormulationn.Farm.Customer.Id, conn);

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
                    this.CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Runs the same four deletes in the same order as Delete, but on the caller's connection
        /// and transaction. It does not stamp the customer and does not wrap exceptions, so a
        /// DbException reaches the caller as it was thrown.
        /// </summary>
        public void Delete(SupplementFormulationn supplementFormulationn, SQLiteConnection conn)
        {
            _foodRepository.DeleteCmd(supplementFormulationn, conn);
            DeleteCmd(supplementFormulationn.SupplementFormulationnId, conn);
            _restrictionRepository.DeleteCmd(supplementFormulationn.Id, conn);
            _formulationnRepository.DeleteCmd(supplementFormulationn.Id, conn);
        }

        /// <summary>
        /// The id is the supplement row's own Id, not the formulation Id.
        /// </summary>
        public void DeleteCmd(int id, SQLiteConnection conn)
        {
            // Deleting an id that matches no row affects nothing and raises no error.
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                string cmdText = @"DELETE FROM SupplementFormulationn
                                    WHERE Id = @id";
                cmd.CommandText = cmdText;

                cmd.Parameters.AddWithValue("id", id);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Loads one supplement, selected by its SupplementFormulationnId, together with its farm,
        /// customer, first contact, address, foods with their attributes and nutrients, blends,
        /// mixers and restrictions. Returns null when the query yields no row. The reading runs in
        /// two phases: the reader loop builds every object, and after the connection closes the
        /// top-level foods are sorted and linked to their mixers.
        /// </summary>
        public SupplementFormulationn GetById(int id)
        {
            // Stays null when the query returns no rows, and that null is what the method returns.
            SupplementFormulationn supplementFormulationn = null;
            // Holds one Nutrient per nutrient id, shared by every food in this supplement that has
            // that nutrient.
            IDictionary<int, Nutrient> nutrientDictionary = new Dictionary<int, Nutrient>();
            // Holds the foods already built, grouped by formulation id and then by food id. Blend
            // members also look up their blend here.
            IDictionary<int, IDictionary<int, Food>> dictFoodsByFormulaion = new Dictionary<int, IDictionary<int, Food>>();
            IDictionary<int, Formulationn> dictFormulation = new Dictionary<int, Formulationn>();
            // Holds the mixers by id. After the loop it supplies the full Mixer that replaces each
            // food's stub mixer.
            IDictionary<int, Mixer> dictMixer = new Dictionary<int, Mixer>();

            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // A single join loads the whole supplement. Each food, attribute, nutrient,
                        // restriction and mixer combination repeats the parent columns, so the
                        // reader loop below builds each object once and skips repeats using the
                        // dictionaries declared above.
                        string cmdText = @"SELECT 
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
	                                                            ,sf.Id as SupplementFormulationnId
	                                                            ,sf.SupplementCategoryId AS SupplementFormulationnSupplementCategoryId
	                                                            ,sf.PeriodFormulationnId AS SupplementFormulationnPeriodFormulationnId
	                                                            ,sf.Consumption AS SupplementFormulationnConsumption
	                                                            ,sf.StartWeight AS SupplementFormulationnStartWeight
	                                                            ,sf.EndWeight AS SupplementFormulationnEndWeight
	                                                            ,sf.ConfinementDay AS SupplementFormulationnConfinementDay
	                                                            ,sf.AnimalQuantity AS SupplementFormulationnAnimalQuantity
	                                                            ,sf.MixTotal AS SupplementFormulationnMixTotal
	                                                            ,sf.BagTotal AS SupplementFormulationnBagTotal
	                                                            ,sf.ExpirationDate AS SupplementFormulationnExpirationDate
	                                                            ,sf.Observation AS SupplementFormulationnObservation	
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
                                                            LEFT JOIN SupplementFormulationn sf
	                                                            ON fo.Id = sf.FormulationnId                                                            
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
                                                    WHERE sf.Id = @id
                                                    ORDER BY 
                                                        c.Id
	                                                    ,f.Id
	                                                    ,fo.Id
							                            ,fb.FoodBlendId
                                                        ,food.Id
	                                                    ,foa.FoodAttributeTypeId
	                                                    ,n.Id
	                                                    ,re.RestrictionDefaultId
                                                        ,mi.Id
                                                        ,food.MixerId";

                        // Filtering on sf.Id keeps only the requested supplement's rows. The INNER
                        // JOINs to CustomerAddress, Address, CustomerContact and Contact with
                        // Orderr = 1 mean that a customer without an address or without an order-1
                        // contact yields no rows, so the method returns null. A food without a
                        // FoodBlend match has a NULL FoodBlendId, which SQLite sorts first, so
                        // those rows precede rows of blend members, which are grouped by their
                        // blend.
                        cmd.CommandText = cmdText;

                        // The id is the supplement row's own Id, not the formulation Id.
                        cmd.Parameters.AddWithValue("id", id);

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            // Each row carries one combination of food, attribute, nutrient,
                            // restriction and mixer, so a single row can add pieces to several of
                            // the objects below.
                            while (reader.Read())
                            {
                                #region Supplements
                                // The first row fills the supplement, farm, customer, contact and
                                // address. Those columns are the same on every row for this sf.Id.
                                if (supplementFormulationn == null)
                                {
                                    supplementFormulationn = new SupplementFormulationn();

                                    // Id comes from the formulation column, while
                                    // SupplementFormulationnId further down comes from the
                                    // supplement column; the two keys differ.
                                    supplementFormulationn.Id = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                    supplementFormulationn.Name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                    // The value is converted through its string form. A NULL
                                    // status gives enum value 0.
                                    supplementFormulationn.FormulationnStatusType = (FormulationnStatusTypeEnum)(reader["FormulationnStatusTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnStatusTypeId"].ToString()));
                                    // A NULL flag reads as false, as do the other boolean columns
                                    // below.
                                    supplementFormulationn.MixerIsOnReport = reader["FormulationnMixerIsOnReport"] != DBNull.Value && Convert.ToBoolean(reader["FormulationnMixerIsOnReport"].ToString());
                                    supplementFormulationn.Farm = new Farm();
                                    supplementFormulationn.Farm.Id = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);
                                    supplementFormulationn.Farm.IsDefault = reader["FarmDefault"] != DBNull.Value && Convert.ToBoolean(reader["FarmDefault"]);
                                    supplementFormulationn.Farm.Customer = new Customer();
                                    supplementFormulationn.Farm.Customer.Id = reader["CustomerId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["CustomerId"]);
                                    supplementFormulationn.Farm.Customer.Name = reader["CustomerName"] == DBNull.Value ? null : reader["CustomerName"].ToString();
                                    supplementFormulationn.Farm.Customer.Code = reader["CustomerCode"] == DBNull.Value ? null : reader["CustomerCode"].ToString();
                                    supplementFormulationn.Farm.Customer.Representative = reader["CustomerRepresentative"] == DBNull.Value ? null : reader["CustomerRepresentative"].ToString();
                                    supplementFormulationn.Farm.Customer.Active = reader["CustomerActive"] != DBNull.Value && Convert.ToBoolean(reader["CustomerActive"]);
                                    supplementFormulationn.Farm.Customer.Observation = reader["CustomerObservation"] == DBNull.Value ? null : reader["CustomerObservation"].ToString();

                                    // A default farm shows the customer's name instead of its own.
                                    // The query matches this case by joining the customer's
                                    // address rather than the farm's for a default farm.
                                    if (supplementFormulationn.Farm.IsDefault)
                                    {
                                        supplementFormulationn.Farm.Name = supplementFormulationn.Farm.Customer.Name;
                                    }
                                    else
                                    {
                                        supplementFormulationn.Farm.Name = reader["FarmName"] == DBNull.Value ? null : reader["FarmName"].ToString();
                                    }

                                    supplementFormulationn.SupplementFormulationnId = reader["SupplementFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnId"]);
                                    supplementFormulationn.BagTotal = reader["SupplementFormulationnBagTotal"] == DBNull.Value ? 0 : Convert.ToDouble(reader["SupplementFormulationnBagTotal"]);
                                    supplementFormulationn.MixTotal = reader["SupplementFormulationnMixTotal"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnMixTotal"]);
                                    supplementFormulationn.SupplementCategory = (SupplementCategoryEnum)(reader["SupplementFormulationnSupplementCategoryId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnSupplementCategoryId"]));
                                    supplementFormulationn.PeriodFormulationn = (PeriodFormulationnEnum)(reader["SupplementFormulationnPeriodFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnPeriodFormulationnId"]));

                                    // When the column is NULL, ExpirationDate keeps the model's
                                    // default.
                                    if (reader["SupplementFormulationnExpirationDate"] != DBNull.Value)
                                    {
                                        supplementFormulationn.ExpirationDate = Convert.ToDateTime(reader["SupplementFormulationnExpirationDate"]);
                                    }

                                    supplementFormulationn.Consumption = reader["SupplementFormulationnConsumption"] == DBNull.Value ? 0D : Convert.ToDouble(reader["SupplementFormulationnConsumption"]);
                                    supplementFormulationn.StartWeight = reader["SupplementFormulationnStartWeight"] == DBNull.Value ? 0D : Convert.ToDouble(reader["SupplementFormulationnStartWeight"]);
                                    supplementFormulationn.EndWeight = reader["SupplementFormulationnEndWeight"] == DBNull.Value ? 0D : Convert.ToDouble(reader["SupplementFormulationnEndWeight"]);
                                    supplementFormulationn.ConfinementDay = reader["SupplementFormulationnConfinementDay"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnConfinementDay"]);
                                    supplementFormulationn.AnimalQuantity = reader["SupplementFormulationnAnimalQuantity"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnAnimalQuantity"]);
                                    supplementFormulationn.Observation = reader["SupplementFormulationnObservation"] == DBNull.Value ? null : reader["SupplementFormulationnObservation"].ToString();

                                    // Only the contact with Orderr = 1 is joined, so the
                                    // dictionary receives a single entry keyed by that order.
                                    Contact contact = new Contact();
                                    contact.Id = reader["ContactId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ContactId"]);
                                    contact.Name = reader["ContactName"] == DBNull.Value ? null : reader["ContactName"].ToString();
                                    contact.PhoneNumber = reader["ContactPhoneNumber"] == DBNull.Value ? null : reader["ContactPhoneNumber"].ToString();
                                    contact.Email = reader["ContactEmail"] == DBNull.Value ? null : reader["ContactEmail"].ToString();
                                    contact.Order = reader["ContactOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ContactOrderr"]);

                                    supplementFormulationn.Farm.Customer.Contact = new Dictionary<int, Contact>();
                                    supplementFormulationn.Farm.Customer.Contact.Add(contact.Order, contact);

                                    // This is the farm's own address or the customer's address, as
                                    // chosen by the IsDefault condition in the join.
                                    Address address = new Address();
                                    address.Id = reader["AddressId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["AddressId"]);
                                    address.Neighborhood = reader["AddressNeighborhood"] == DBNull.Value ? null : reader["AddressNeighborhood"].ToString();
                                    address.State = reader["AddressState"] == DBNull.Value ? null : reader["AddressState"].ToString();
                                    address.Street = reader["AddressStreet"] == DBNull.Value ? null : reader["AddressStreet"].ToString();
                                    address.Country = reader["AddressCountry"] == DBNull.Value ? null : reader["AddressCountry"].ToString();
                                    address.City = reader["AddressCity"] == DBNull.Value ? null : reader["AddressCity"].ToString();
                                    address.Complement = reader["AddressComplement"] == DBNull.Value ? null : reader["AddressComplement"].ToString();

                                    supplementFormulationn.Farm.Address = address;

                                    // These collections are created once, on the first row; later
                                    // rows only add to them.
                                    supplementFormulationn.Food = new List<Food>();
                                    supplementFormulationn.Restriction = new Dictionary<int, Restriction>();
                                    supplementFormulationn.Mixer = new Dictionary<int, Mixer>();

                                }
                                #endregion

                                // Read on every row. Because of the filter on sf.Id it is the same
                                // formulation each time, and it is 0 only when the column is NULL.
                                int formulationnId = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);

                                // The per-formulation food dictionary must exist before the food
                                // and blend lookups below index it by formulationnId.
                                if (formulationnId > 0 && !dictFoodsByFormulaion.ContainsKey(formulationnId))
                                {
                                    dictFoodsByFormulaion.Add(formulationnId, new Dictionary<int, Food>());
                                }

                                if (formulationnId > 0 && !dictFormulation.ContainsKey(formulationnId))
                                {
                                    dictFormulation.Add(formulationnId, supplementFormulationn);
                                }

                                #region Mixer
                                // A row has a mixer when either the food's own mixer or a mixer of
                                // the formulation matched the OR condition in the join.
                                int mixerId = reader["MixerId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MixerId"].ToString());
                                Mixer mixer = null;

                                // When the mixer is already cached, TryGetValue hands it back
                                // through mixer, so the attribute code below works for new and
                                // repeated mixers alike. With mixerId 0, mixer stays null and the
                                // attribute step is skipped.
                                if (mixerId > 0 && !dictMixer.TryGetValue(mixerId, out mixer))
                                {
                                    mixer = new Mixer();
                                    mixer.Id = mixerId;
                                    // Each new mixer points back to the supplement being built.
                                    mixer.Formulationn = supplementFormulationn;
                                    mixer.Order = reader["MixerOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MixerOrderr"].ToString());
                                    mixer.MixerAttribute = new Dictionary<MixerAttributeTypeEnum, MixerAttribute>();
                                    mixer.Food = new List<Food>();
                                    // Supplement mixers are keyed by Order. Two distinct mixers with
                                    // the same Order would make Add throw.
                                    supplementFormulationn.Mixer.Add(mixer.Order, mixer);

                                    dictMixer.Add(mixer.Id, mixer);
                                }

                                // The first row carrying a given attribute type for a mixer
                                // creates that attribute. Later rows with the same type are
                                // skipped, so the first Quantity read wins.
                                MixerAttributeTypeEnum att = (MixerAttributeTypeEnum)(reader["MixerAttributeMixerAttributeTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MixerAttributeMixerAttributeTypeId"].ToString()));

                                if (mixer != null && !mixer.MixerAttribute.ContainsKey(att))
                                {
                                    MixerAttribute mixerAttribute = new MixerAttribute();
                                    mixerAttribute.Mixer = mixer;
                                    mixerAttribute.MixerAttributeType = att;

                                    if (reader["MixerAttributeQuantity"] != DBNull.Value)
                                    {
                                        mixerAttribute.Quantity = Convert.ToDouble(reader["MixerAttributeQuantity"].ToString());
                                    }

                                    mixer.MixerAttribute.Add(att, mixerAttribute);
                                }
                                #endregion

                                #region Foods
                                // A NULL in any of these columns reads as 0, meaning the row has
                                // no food, no blend link, or no blend respectively.
                                int foodId = reader["FoodId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodId"].ToString());
                                int foodAssociateId = reader["FoodAssociateId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodAssociateId"].ToString());
                                int foodBlendId = reader["FoodBlendId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodBlendId"].ToString());
                                // The category decides below whether a Blend or a plain Food is
                                // built.
                                FoodCategoryTypeEnum fType = (FoodCategoryTypeEnum)(reader["FoodCategoryTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodCategoryTypeId"].ToString()));

                                Food food = null;
                                if (foodId > 0)
                                {
                                    // Reuses the food if an earlier row already built it; a single
                                    // food appears on many rows, one per combination of the other
                                    // joined tables.
                                    if (dictFoodsByFormulaion[formulationnId] != null && dictFoodsByFormulaion[formulationnId].ContainsKey(foodId))
                                    {
                                        food = dictFoodsByFormulaion[formulationnId][foodId];
                                    }

                                    if (food == null)
                                    {
                                        // Blend derives from Food, so a blend can sit in the same
                                        // lists and dictionaries as plain foods.
                                        if (fType == FoodCategoryTypeEnum.Blend)
                                        {
                                            food = new Blend();
                                        }
                                        else
                                        {
                                            food = new Food();
                                        }

                                        food.Formulationn = supplementFormulationn;
                                        food.Id = foodId;
                                        food.Name = reader["FoodName"] == DBNull.Value ? null : reader["FoodName"].ToString();
                                        food.ViewerName = reader["ViewerName"] == DBNull.Value ? null : reader["ViewerName"].ToString();
                                        food.Number = reader["FoodNumber"] == DBNull.Value ? null : reader["FoodNumber"].ToString();
                                        food.IsSelected = reader["FoodIsSelected"] != DBNull.Value && Convert.ToBoolean(reader["FoodIsSelected"].ToString());

                                        // Only the mixer id is kept at this point. The loop after
                                        // the reader replaces this stub with the full Mixer from
                                        // dictMixer.
                                        int mixId = reader["FoodMixerId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodMixerId"].ToString());
                                        if (food.Mixer == null && mixId > 0)
                                        {
                                            Mixer foodMixer = new Mixer();
                                            foodMixer.Id = mixId;
                                            food.Mixer = foodMixer;
                                        }

                                        food.FoodCategory = new FoodCategory();
                                        food.FoodCategory.FoodCategoryTypeEnum = fType;
                                        // The default category is read the same way as the
                                        // category, with NULL giving enum value 0.
                                        food.FoodCategory.FoodCategoryDefaultTypeEnum = (FoodCategoryTypeEnum)(reader["FoodCategoryDefaultTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodCategoryDefaultTypeId"].ToString()));
                                        food.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                                        food.Nutrient = new Dictionary<string, FoodNutrient>();

                                        // A non-blend food with a FoodAssociateId is a blend
                                        // member. It goes inside its blend, keyed by
                                        // food.Unique(), and not into the supplement's top-level list.
                                        // If its blend has not been read yet, it is attached
                                        // nowhere, but it is still cached below.
                                        if (food.FoodCategory.FoodCategoryTypeEnum != FoodCategoryTypeEnum.Blend)
                                        {
                                            if (foodAssociateId != 0)
                                            {
                                                Blend blend = null;

                                                // The blend is looked up by FoodBlendId in the same
                                                // formulation's food dictionary, and the cast
                                                // expects the food found there to be a Blend.
                                                if (dictFoodsByFormulaion[formulationnId] != null && dictFoodsByFormulaion[formulationnId].ContainsKey(foodBlendId))
                                                {
                                                    blend = (Blend)dictFoodsByFormulaion[formulationnId][foodBlendId];
                                                }

                                                if (blend != null)
                                                {
                                                    // Members are keyed by food.Unique() rather than by
                                                    // Id, and Dictionary.Add throws if two members
                                                    // produce the same key.
                                                    blend.Food.Add(food.Unique(), food);
                                                }
                                            }
                                            else
                                            {
                                                // A plain food that belongs to no blend is a
                                                // top-level supplement food.
                                                supplementFormulationn.Food.Add(food);
                                            }
                                        }
                                        else
                                        {
                                            ((Blend)food).Food = new Dictionary<string, Food>();
                                            // A blend starts with an empty member dictionary and
                                            // joins the top-level list. Its members are added as
                                            // their rows arrive.
                                            supplementFormulationn.Food.Add(food);
                                        }

                                        // Every new food is cached under its id, whether or not it
                                        // was attached above. Later rows for the same food reuse
                                        // it and never attach it a second time.
                                        dictFoodsByFormulaion[formulationnId].Add(foodId, food);
                                    }
                                }

                                #region Restriction
                                // Restrictions are read on every row, with or without a food.
                                int restrictionDefaultId = reader["RestrictionDefaultId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionDefaultId"].ToString());

                                // Each Restriction row carries one bound. A default restriction
                                // with both bounds therefore arrives on several rows and is merged
                                // into one object keyed by RestrictionDefaultId.
                                if (restrictionDefaultId != 0 && supplementFormulationn.Restriction != null)
                                {
                                    Restriction restriction = null;

                                    if (supplementFormulationn.Restriction.ContainsKey(restrictionDefaultId))
                                    {
                                        restriction = supplementFormulationn.Restriction[restrictionDefaultId];
                                    }
                                    else
                                    {
                                        restriction = new Restriction();
                                        supplementFormulationn.Restriction.Add(restrictionDefaultId, restriction);
                                    }

                                    restriction.Id = restrictionDefaultId;
                                    // Each row first resets the type to this row's bound. The
                                    // check below then raises it back to MinMax when both bounds
                                    // are already present.
                                    restriction.RestrictionValueType = (RestrictionValueTypeEnum)(reader["RestrictionValueTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionValueTypeId"].ToString()));

                                    if (restriction.RestrictionValueType == RestrictionValueTypeEnum.Max)
                                    {
                                        // A NULL value reads as 0, and the same applies to Min
                                        // below.
                                        restriction.Max = reader["RestrictionValue"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RestrictionValue"].ToString());
                                    }
                                    else if (restriction.RestrictionValueType == RestrictionValueTypeEnum.Min)
                                    {
                                        restriction.Min = reader["RestrictionValue"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RestrictionValue"].ToString());
                                    }

                                    // Example: rows (Min, 10) then (Max, 25) for the same id. The
                                    // first row sets Min to 10 and the type to Min. The second
                                    // sets Max to 25 and the type to Max, and because Min still
                                    // holds 10, the type becomes MinMax. Repeated rows end the
                                    // same way.
                                    if (restriction.Min.HasValue)
                                    {
                                        if (restriction.Max.HasValue)
                                        {
                                            restriction.RestrictionValueType = RestrictionValueTypeEnum.MinMax;
                                        }
                                    }
                                }
                                #endregion

                                // Attributes and nutrients belong to a food, so rows without one
                                // skip this part.
                                if (foodId > 0)
                                {
                                    #region FoodAttribute
                                    int foodAttributeTypeId = reader["FoodAttributeTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodAttributeTypeId"]);

                                    if (foodAttributeTypeId != 0)
                                    {
                                        FoodAttributeTypeEnum foatype = (FoodAttributeTypeEnum)foodAttributeTypeId;

                                        // The first row for each attribute type creates it;
                                        // repeats of that type from other join branches are
                                        // skipped.
                                        if (!food.FoodAttribute.ContainsKey(foatype))
                                        {
                                            FoodAttribute foodAttribute = new FoodAttribute();
                                            foodAttribute.FoodAttributeType = foatype;

                                            if (reader["FoodAttributeQuantity"] != DBNull.Value)
                                            {
                                                foodAttribute.Quantity = Convert.ToDouble(reader["FoodAttributeQuantity"]);
                                            }

                                            food.FoodAttribute.Add(foatype, foodAttribute);
                                        }
                                    }
                                    #endregion

                                    #region FoodNutrient
                                    // A NULL nutrient id reads as 0 and adds nothing to the food.
                                    int nutritionId = reader["NutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["NutrientId"]);

                                    if (nutritionId != 0)
                                    {
                                        Nutrient nutrient = null;

                                        // Nutrient definitions are shared across foods. One
                                        // instance per Id is reused for every food in this supplement.
                                        if (!nutrientDictionary.ContainsKey(nutritionId))
                                        {
                                            nutrient = new Nutrient();
                                            nutrient.Id = nutritionId;
                                            nutrient.Name = reader["NutrientName"] == DBNull.Value ? null : reader["NutrientName"].ToString();
                                            nutrient.ColumnName = reader["NutrientColumnName"] == DBNull.Value ? null : reader["NutrientColumnName"].ToString();
                                            nutrient.MultiplicationFactor = reader["NutrientMultiplicationFactor"] == DBNull.Value ? 0D : Convert.ToDouble(reader["NutrientMultiplicationFactor"].ToString());
                                            nutrient.NutrientTypeEnum = (NutrientTypeEnum)(reader["TypeNutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["TypeNutrientId"].ToString()));
                                            nutrient.IsEditable = reader["NutrientIsEditable"] != DBNull.Value && Convert.ToBoolean(reader["NutrientIsEditable"].ToString());

                                            nutrientDictionary.Add(nutrient.Id, nutrient);
                                        }
                                        else
                                        {
                                            nutrient = nutrientDictionary[nutritionId];
                                        }

                                        // The food's nutrients are keyed by ColumnName, not by Id.
                                        // The first quantity read for a column is the one kept.
                                        if (!food.Nutrient.ContainsKey(nutrient.ColumnName))
                                        {
                                            FoodNutrient foodNutrient = new FoodNutrient();
                                            foodNutrient.Food = food;
                                            foodNutrient.Nutrient = nutrient;
                                            foodNutrient.Quantity = reader["FoodNutrientQuantity"] == DBNull.Value ? 0D : Convert.ToDouble(reader["FoodNutrientQuantity"]);

                                            food.Nutrient.Add(nutrient.ColumnName, foodNutrient);
                                        }
                                    }

                                    #endregion
                                }
                                #endregion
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
                    this.CloseResources(conn);
                }
            }

            // Runs after the reader and the connection are closed, and only when at least one row
            // was read.
            if (supplementFormulationn != null && supplementFormulationn.Food != null)
            {

                // OrderBy is stable, so foods with the same ViewerName keep the order in which
                // they were read.
                supplementFormulationn.Food = supplementFormulationn.Food.OrderBy(f => f.ViewerName).ToList();

                foreach (Food f in supplementFormulationn.Food)
                {
                    // Only top-level foods are linked here; blend members keep their stub mixer
                    // holding just an Id.
                    if (f.Mixer != null && f.Mixer.Id > 0)
                    {
                        // Replaces the stub with the full mixer from the query and adds the food
                        // to that mixer's list, so the food and the mixer point at each other. The
                        // lookup throws KeyNotFoundException if the id was not among the mixers
                        // read.
                        f.Mixer = dictMixer[f.Mixer.Id];
                        f.Mixer.Food.Add(f);
                    }
                }

            }

            return supplementFormulationn;
        }

        /// <summary>
        /// Lists only the formulations of the farm that have a supplement row, filled with just
        /// Id, Name and Farm.Id.
        /// </summary>
        public ICollection<SupplementFormulationn> GetByFarm(int id)
        {
            // Returns an empty list when the farm has no supplement formulations.
            ICollection<SupplementFormulationn> supplementFormulationnList = new List<SupplementFormulationn>();

            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // Only the formulation columns are selected. SupplementFormulationnId and
                        // the supplement fields keep their defaults on these objects.
                        string cmdText = @"SELECT 
                                                f.Id
                                                ,f.Name
                                                ,f.FarmId
                                            FROM Formulationn f
                                            INNER JOIN SupplementFormulationn sf
                                                ON sf.FormulationnId = f.Id
                                            WHERE f.FarmId = @id";

                        cmd.CommandText = cmdText;

                        cmd.Parameters.AddWithValue("id", id);

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                SupplementFormulationn supplementFormulationn = new SupplementFormulationn();
                                supplementFormulationn.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                                supplementFormulationn.Name = reader["Name"] == DBNull.Value ? null : reader["Name"].ToString();
                                supplementFormulationn.Farm = new Farm();
                                supplementFormulationn.Farm.Id = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);
                                supplementFormulationnList.Add(supplementFormulationn);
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
                    this.CloseResources(conn);
                }
            }

            return supplementFormulationnList;
        }

        /// <summary>
        /// Loads every supplement and filters in memory after the connection is closed. The match
        /// is a case-insensitive substring of Name, ordered by Name, and an empty search returns
        /// all rows.
        /// </summary>
        public ICollection<SupplementFormulationn> List(string search)
        {
            // Returns an empty list when no supplement exists or none matches the search.
            ICollection<SupplementFormulationn> supplementFormulationnList = new List<SupplementFormulationn>();

            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // There is no WHERE clause, so every supplement is read with its scalar
                        // columns only. Foods, restrictions, mixers and customer are not loaded,
                        // and Farm carries only its Id.
                        string cmdText = @"SELECT 
                                                sf.Id as SupplementFormulationnId
                                                ,sf.SupplementCategoryId
                                                ,sf.PeriodFormulationnId
                                                ,sf.Consumption
                                                ,sf.StartWeight
                                                ,sf.EndWeight
                                                ,sf.ConfinementDay
                                                ,sf.AnimalQuantity
                                                ,sf.MixTotal
                                                ,sf.BagTotal
                                                ,sf.ExpirationDate
                                                ,sf.Observation
                                                ,f.Id
                                                ,f.Name
                                                ,f.FarmId
                                            FROM SupplementFormulationn sf
                                            INNER JOIN Formulationn f
                                                ON f.Id = sf.FormulationnId";
                        cmd.CommandText = cmdText;

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                SupplementFormulationn supplementFormulationn = new SupplementFormulationn();
                                // As in GetById, Id is the formulation Id and
                                // SupplementFormulationnId is the supplement row id.
                                supplementFormulationn.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                                supplementFormulationn.Name = reader["Name"] == DBNull.Value ? null : reader["Name"].ToString();
                                supplementFormulationn.Farm = new Farm();
                                supplementFormulationn.Farm.Id = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);
                                supplementFormulationn.SupplementFormulationnId = reader["SupplementFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnId"]);
                                supplementFormulationn.BagTotal = reader["BagTotal"] == DBNull.Value ? 0 : Convert.ToDouble(reader["BagTotal"]);
                                supplementFormulationn.MixTotal = reader["MixTotal"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MixTotal"]);
                                supplementFormulationn.SupplementCategory = (SupplementCategoryEnum)(reader["SupplementCategoryId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementCategoryId"]));
                                supplementFormulationn.PeriodFormulationn = (PeriodFormulationnEnum)(reader["PeriodFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["PeriodFormulationnId"]));

                                if (reader["ExpirationDate"] != DBNull.Value)
                                {
                                    supplementFormulationn.ExpirationDate = Convert.ToDateTime(reader["ExpirationDate"]);
                                }

                                supplementFormulationn.Consumption = reader["Consumption"] == DBNull.Value ? 0D : Convert.ToDouble(reader["Consumption"]);
                                supplementFormulationn.StartWeight = reader["StartWeight"] == DBNull.Value ? 0D : Convert.ToDouble(reader["StartWeight"]);
                                supplementFormulationn.EndWeight = reader["EndWeight"] == DBNull.Value ? 0D : Convert.ToDouble(reader["EndWeight"]);
                                supplementFormulationn.ConfinementDay = reader["ConfinementDay"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ConfinementDay"]);
                                supplementFormulationn.AnimalQuantity = reader["AnimalQuantity"] == DBNull.Value ? 0 : Convert.ToInt32(reader["AnimalQuantity"]);
                                supplementFormulationn.Observation = reader["Observation"] == DBNull.Value ? null : reader["Observation"].ToString();
                                supplementFormulationnList.Add(supplementFormulationn);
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
                    this.CloseResources(conn);
                }
            }

            // Example: the search "Mix" becomes "mix" and matches a name such as "Summer MIX". An
            // empty string matches every name.
            search = search.ToLower();
            return supplementFormulationnList.Where(x => x.Name.ToLower().Contains(search)).OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Updates the formulation and its supplement row, and stamps the customer, in one
        /// transaction. Foods and restrictions are not touched here; Formulate handles them.
        /// </summary>
        public void Update(SupplementFormulationn supplementFormulationn)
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
                            // The formulation row is updated first and the supplement row second,
                            // inside the same transaction.
                            _formulationnRepository.UpdateCmd(supplementFormulationn, conn);
                            UpdateCmd(supplementFormulationn, conn);

                            // The customer stamp shares the transaction, so an exception here also
                            // undoes both updates.
                            _customerRepository.Value.SetLastUpdate(supplementFormulationn.Farm.Customer.Id, conn);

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
                    this.CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// The row is found by SupplementFormulationnId. FormulationnId is never changed here.
        /// </summary>
        public void UpdateCmd(SupplementFormulationn supplementFormulationn, SQLiteConnection conn)
        {
            // Unlike CreateCmd, this reads nothing back. If SupplementFormulationnId matches no
            // row, nothing changes and no error is raised.
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                string cmdText = @"UPDATE SupplementFormulationn SET
                                                SupplementCategoryId = @supplementCategoryId
                                                ,PeriodFormulationnId = @periodFormulationnId
                                                ,Consumption = @consumption
                                                ,StartWeight = @startWeight
                                                ,EndWeight = @endWeight
                                                ,ConfinementDay = @confinementDay
                                                ,AnimalQuantity = @animalQuantity
                                                ,MixTotal = @mixTotal
                                                ,BagTotal = @bagTotal
                                                ,ExpirationDate = @expirationDate
                                                ,Observation = @observation
                                    WHERE Id = @Id";

                cmd.CommandText = cmdText;
                // Parameters are matched by name, so the order in which they are added does not
                // matter.
                cmd.Parameters.AddWithValue("Id", supplementFormulationn.SupplementFormulationnId);
                cmd.Parameters.AddWithValue("supplementCategoryId", (int)supplementFormulationn.SupplementCategory);
                cmd.Parameters.AddWithValue("periodFormulationnId", (int)supplementFormulationn.PeriodFormulationn);
                cmd.Parameters.AddWithValue("consumption", supplementFormulationn.Consumption);
                cmd.Parameters.AddWithValue("startWeight", supplementFormulationn.StartWeight);
                cmd.Parameters.AddWithValue("endWeight", supplementFormulationn.EndWeight);
                cmd.Parameters.AddWithValue("confinementDay", supplementFormulationn.ConfinementDay);
                cmd.Parameters.AddWithValue("animalQuantity", supplementFormulationn.AnimalQuantity);
                cmd.Parameters.AddWithValue("mixTotal", supplementFormulationn.MixTotal);
                cmd.Parameters.AddWithValue("bagTotal", supplementFormulationn.BagTotal);
                cmd.Parameters.AddWithValue("expirationDate", supplementFormulationn.ExpirationDate);
                cmd.Parameters.AddWithValue("observation", supplementFormulationn.Observation);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rewrites the formulation's foods and restrictions in one transaction, then stamps the
        /// customer. When clearMixer is true, every mixer of the formulation Id is deleted first;
        /// when it is false, the mixers are left in place.
        /// </summary>
        public void Formulate(SupplementFormulationn supplementFormulationn, bool clearMixer)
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
                            if (clearMixer)
                            {
                                // Mixers are removed inside the same transaction, so a failure in
                                // a later step restores them too.
                                _mixerRepository.DeleteByFormulationnId(supplementFormulationn.Id, conn);
                            }

                            FormulateCmd(supplementFormulationn, conn);
                            _customerRepository.Value.SetLastUpdate(supplementFormulationn.Farm.Customer.Id, conn);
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
                    this.CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Foods are deleted and recreated, not updated in place, so food Ids change on every call.
        /// Callers must reload the supplement rather than reuse the old food Ids.
        /// </summary>
        public void FormulateCmd(SupplementFormulationn supplementFormulationn, SQLiteConnection conn)
        {
            // Runs the formulation update first, then deletes and recreates the foods, then
            // replaces the restrictions. Create also calls this method, right after first
            // inserting the rows.
            _formulationnRepository.UpdateCmd(supplementFormulationn, conn);
            _foodRepository.DeleteCmd(supplementFormulationn, conn);
            _foodRepository.CreateCmd(supplementFormulationn, conn);
            // SaveCmd itself deletes and reinserts the restrictions by the formulation Id, so
            // running it again leaves a single copy.
            _restrictionRepository.SaveCmd(supplementFormulationn, conn);
        }
    }
}

