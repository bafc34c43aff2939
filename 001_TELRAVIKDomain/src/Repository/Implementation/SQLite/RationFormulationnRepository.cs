/*
 * Persists ration formulations in SQLite. Each ration spans a Formulationn row, a
 * RationFormulationn row linked by FormulationnId, its foods, restrictions and mixers, and a
 * customer last-update stamp. The public writers Create, Delete, Update and Formulate each open
 * their own connection and transaction and pass that connection to the sibling repositories'
 * methods ending in Cmd, so every row commits or rolls back together; the Cmd methods and the
 * overloads that take a connection run on the caller's connection instead. GetById rebuilds the
 * whole object graph from one wide join, while GetByFarm and List return flat objects.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// A ration carries two keys. Id holds the Formulationn key, which foods, restrictions and
    /// mixers share. RationFormulationnId holds the RationFormulationn row's own key. Statements on
    /// the ration row itself (GetById, UpdateCmd, DeleteCmd) use RationFormulationnId. The sibling
    /// repositories are given the object or its Id. Passing one key where the other is expected
    /// selects, updates or deletes the wrong rows.
    /// </summary>
    public class RationFormulationnRepository : SQLiteBaseRepository, IRationFormulationnRepository
    {
        /// <summary>
        /// Writes and deletes the Formulationn row that the ration row points to. Its CreateCmd
        /// runs before this class's CreateCmd inside Create, and its DeleteCmd runs last inside
        /// both Delete overloads.
        /// </summary>
        private readonly IFormulationnRepository _formulationnRepository;
        /// <summary>
        /// Deletes and inserts a ration's foods. FormulateCmd calls the delete before the create,
        /// so the stored foods are replaced by those on the object.
        /// </summary>
        private readonly IFoodRepository _foodRepository;
        /// <summary>
        /// Saves and deletes restriction rows. On save it is handed the whole ration; on delete it
        /// gets only the formulation Id.
        /// </summary>
        private readonly IRestrictionRepository _restrictionRepository;
        private readonly IFoodAttributeRepository _foodAttributeRepository;
        /// <summary>
        /// Used only by Formulate, to drop a formulation's mixers when clearMixer is true.
        /// </summary>
        private readonly IMixerRepository _mixerRepository;
        /// <summary>
        /// Resolved on the first access to Value, which happens when Create, the transactional
        /// Delete, Update or Formulate stamps the customer's last update. Delete with a caller
        /// connection never touches it.
        /// </summary>
        private readonly Lazy<ICustomerRepository> _customerRepository;

        /// <summary>
        /// Stores the collaborators as given. Each one is first dereferenced only when a method
        /// uses it, so a missing one surfaces at that call rather than at construction.
        /// </summary>
        public RationFormulationnRepository
            (IFormulationnRepository formulationnRepository
            , IFoodRepository foodRepository
            , IRestrictionRepository restrictionRepository
            , IFoodAttributeRepository foodAttributeRepository
            , IMixerRepository mixerRepository
            , Lazy<ICustomerRepository> customerRepository
            )
        {
            _formulationnRepository = formulationnRepository;
            _foodRepository = foodRepository;
            _restrictionRepository = restrictionRepository;
            _foodAttributeRepository = foodAttributeRepository;
            _customerRepository = customerRepository;
            _mixerRepository = mixerRepository;
        }

        /// <summary>
        /// Inserts a new ration and everything under it inside one transaction. The order is: the
        /// formulation row, the ration row, foods and restrictions through FormulateCmd, a direct
        /// restriction save, the gross-protein repointing, and the customer stamp. Any exception
        /// inside rolls all of it back and is rethrown. Only DbException is wrapped in
        /// RepositoryException, so other exceptions, such as a NullReferenceException from a
        /// missing Farm or Customer, reach the caller unwrapped.
        /// </summary>
        public void Create(RationFormulationn rationFormulationn)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    // The connection is opened inside the outer try, so a DbException raised while
                    // opening is wrapped as well.
                    conn.Open();
                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // Runs first because CreateCmd below writes rationFormulationn.Id into
                            // the ration row's FormulationnId column.
                            _formulationnRepository.CreateCmd(rationFormulationn, conn);
                            CreateCmd(rationFormulationn, conn);
                            // FormulateCmd updates the formulation row just inserted, deletes and
                            // inserts its foods, and saves restrictions. It uses this same
                            // connection, so its statements fall under the open transaction.
                            FormulateCmd(rationFormulationn, conn);
                            _restrictionRepository.SaveCmd(rationFormulationn, conn);

                            // Skipped when Restriction is null or empty. The null test comes first
                            // so an unset dictionary does not throw on Count.
                            if (rationFormulationn.Restriction != null && rationFormulationn.Restriction.Count > 0)
                            {
                                // Needs Farm.Customer.User set, because the profile for the
                                // default lookup is read from it.
                                UpdateGrossProtein(rationFormulationn, conn);
                            }

                            // Stamps the customer as changed inside the transaction, so a failed
                            // insert leaves no stamp. It requires Farm.Customer to be set.
                            _customerRepository.Value.SetLastUpdate(rationFormulationn.Farm.Customer.Id, conn);

                            // Commit is the last step, so a failure in any earlier call leaves
                            // none of the inserts behind.
                            tran.Commit();
                        }
                        catch (Exception)
                        {
                            // Rolls back on any exception, not only database ones, then rethrows
                            // with throw so the original stack trace is kept.
                            tran.Rollback();
                            throw;
                        }
                    }
                }
                catch (DbException ex)
                {
                    // Database errors from opening, any statement, commit or rollback are wrapped
                    // in RepositoryException with the original as the inner exception.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // CloseResources comes from SQLiteBaseRepository. It runs on success and on
                    // failure, before the using block disposes the connection.
                    this.CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Inserts only the ration row, on the caller's connection, and stores the new row key in
        /// RationFormulationnId. The INSERT and SELECT last_insert_rowid() travel as one command
        /// text on the same connection, so the key read back is the one this insert produced.
        /// Example: if the insert creates row 42, reader["Id"] is 42 and RationFormulationnId
        /// becomes 42. A NULL would give 0.
        /// </summary>
        public void CreateCmd(RationFormulationn rationFormulationn, SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                string cmdText = @"INSERT INTO rationFormulationn 
                                                (FormulationnId
                                                ,RationCategoryEnum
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
                                                ,@rationCategoryEnum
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

                // FormulationnId comes from rationFormulationn.Id, the formulation key, not from
                // RationFormulationnId, which this method fills afterwards.
                cmd.Parameters.AddWithValue("formulationnId", rationFormulationn.Id);
                cmd.Parameters.AddWithValue("rationCategoryEnum", rationFormulationn.RationCategoryEnum);
                cmd.Parameters.AddWithValue("consumption", rationFormulationn.Consumption);
                cmd.Parameters.AddWithValue("startWeight", rationFormulationn.StartWeight);
                cmd.Parameters.AddWithValue("endWeight", rationFormulationn.EndWeight);
                cmd.Parameters.AddWithValue("confinementDay", rationFormulationn.ConfinementDay);
                cmd.Parameters.AddWithValue("animalQuantity", rationFormulationn.AnimalQuantity);
                cmd.Parameters.AddWithValue("mixTotal", rationFormulationn.MixTotal);
                cmd.Parameters.AddWithValue("bagTotal", rationFormulationn.BagTotal);
                cmd.Parameters.AddWithValue("expirationDate", rationFormulationn.ExpirationDate);
                cmd.Parameters.AddWithValue("observation", rationFormulationn.Observation);

                // ExecuteReader is used instead of ExecuteNonQuery because the second statement
                // returns the new Id as a result row.
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    // If no row comes back, RationFormulationnId keeps whatever value it held
                    // before.
                    if (reader.Read())
                    {
                        rationFormulationn.RationFormulationnId = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                    }
                }
            }
        }

        /// <summary>
        /// Removes a ration and its dependents in one transaction. Foods go first, then the ration
        /// row by RationFormulationnId, then restrictions, and the formulation row last. Rows that
        /// carry a FormulationnId are therefore gone before the formulation they refer to. The
        /// customer stamp at the end needs Farm.Customer loaded, as GetById does.
        /// </summary>
        public void Delete(RationFormulationn rationFormulationn)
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
                            // The food repository receives the whole object, while the other three
                            // deletes take a single key.
                            _foodRepository.DeleteCmd(rationFormulationn, conn);
                            // Uses RationFormulationnId. CreateCmd, GetById and List fill it, but
                            // GetByFarm does not.
                            DeleteCmd(rationFormulationn.RationFormulationnId, conn);
                            _restrictionRepository.DeleteCmd(rationFormulationn.Id, conn);
                            _formulationnRepository.DeleteCmd(rationFormulationn.Id, conn);
                            // Stamped inside the transaction, so a delete that fails part way does
                            // not mark the customer as changed.
                            _customerRepository.Value.SetLastUpdate(rationFormulationn.Farm.Customer.Id, conn);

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
        /// Runs the same four deletes in the same order as the other Delete, but on the caller's
        /// connection. It opens no transaction and stamps no last update, so the caller owns both.
        /// Exceptions pass through unchanged and are not wrapped in RepositoryException.
        /// </summary>
        public void Delete(RationFormulationn rationFormulationn, SQLiteConnection conn)
        {
            try
            {
                _foodRepository.DeleteCmd(rationFormulationn, conn);
                DeleteCmd(rationFormulationn.RationFormulationnId, conn);
                _restrictionRepository.DeleteCmd(rationFormulationn.Id, conn);
                _formulationnRepository.DeleteCmd(rationFormulationn.Id, conn);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes the ration row whose own key is id, so callers pass RationFormulationnId rather
        /// than the formulation Id. An id that matches no row deletes nothing and raises no error.
        /// </summary>
        public void DeleteCmd(int id, SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                string cmdText = @"DELETE FROM RationFormulationn
                                    WHERE Id = @id";
                cmd.CommandText = cmdText;

                cmd.Parameters.AddWithValue("id", id);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Loads one ration from a single join filtered by the ration row key: its farm, customer,
        /// first contact, address, foods, blends, mixers, restrictions, food attributes and
        /// nutrients. The join yields one row per combination of child rows. The loop therefore
        /// builds the header from the first row only and reuses objects through the dictionaries
        /// below, adding each child once. Returns null when no row matches.
        /// </summary>
        public RationFormulationn GetById(int id)
        {
            RationFormulationn rationFormulationn = null;
            // Shared across all foods, so each nutrient id maps to one Nutrient instance, built
            // from the first row that names it.
            IDictionary<int, Nutrient> nutrientDictionary = new Dictionary<int, Nutrient>();
            // Foods read so far, keyed by formulation id and then food id. Later rows of the same
            // food use it to find that food, and blend members use it to find their blend.
            IDictionary<int, IDictionary<int, Food>> dictFoodsByFormulaion = new Dictionary<int, IDictionary<int, Food>>();
            IDictionary<int, Formulationn> dictFormulation = new Dictionary<int, Formulationn>();
            // Mixers by id. It deduplicates mixer rows during the loop, and after the loop it
            // supplies the full Mixer that replaces each food's placeholder.
            IDictionary<int, Mixer> dictMixer = new Dictionary<int, Mixer>();

            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // Customer address, contact and address are inner joins. A ration whose
                        // customer lacks an address link, or has no contact with Orderr 1, returns
                        // no rows, and GetById then returns null. Mixers are joined both through
                        // food.MixerId and through the formulation, so a formulation's mixers
                        // appear even when no food points to them.
                        string cmdText = string.Format(@"SELECT 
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
	                                                            ,rf.Id as RationFormulationnId
	                                                            ,rf.RationCategoryEnum AS RationFormulationnRationCategoryEnum
	                                                            ,rf.Consumption AS RationFormulationnConsumption
	                                                            ,rf.StartWeight AS RationFormulationnStartWeight
	                                                            ,rf.EndWeight AS RationFormulationnEndWeight
	                                                            ,rf.ConfinementDay AS RationFormulationnConfinementDay
	                                                            ,rf.AnimalQuantity AS RationFormulationnAnimalQuantity
	                                                            ,rf.MixTotal AS RationFormulationnMixTotal
	                                                            ,rf.BagTotal AS RationFormulationnBagTotal
	                                                            ,rf.ExpirationDate AS RationFormulationnExpirationDate
	                                                            ,rf.Observation AS RationFormulationnObservation	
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
                                                                ,n.MultiplicationFactor AS NutrientMultiplicationFactor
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
                                                            LEFT JOIN RationFormulationn rf
	                                                            ON fo.Id = rf.FormulationnId                                                            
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
                                                    WHERE rf.Id = @id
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
                                                        ,food.MixerId");

                        // The ORDER BY puts fb.FoodBlendId ahead of food.Id, and SQLite sorts NULL
                        // first in ascending order. Rows of foods with no FoodBlend link therefore
                        // come before rows of blend members, which lets a member find its blend
                        // already in the dictionary.
                        cmd.CommandText = cmdText;

                        // id is compared with rf.Id, the ration row key, not the formulation key.
                        cmd.Parameters.AddWithValue("id", id);

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                #region Rations
                                // Header fields come from the first row. Every later row belongs
                                // to the same ration and carries the same values.
                                if (rationFormulationn == null)
                                {
                                    rationFormulationn = new RationFormulationn();

                                    // Id receives the formulation key; RationFormulationnId, set
                                    // further down, receives the ration row key.
                                    rationFormulationn.Id = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                    rationFormulationn.Name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                    rationFormulationn.FormulationnStatusType = (FormulationnStatusTypeEnum)(reader["FormulationnStatusTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnStatusTypeId"].ToString()));
                                    rationFormulationn.MixerIsOnReport = reader["FormulationnMixerIsOnReport"] != DBNull.Value && Convert.ToBoolean(reader["FormulationnMixerIsOnReport"].ToString());
                                    rationFormulationn.Farm = new Farm();
                                    rationFormulationn.Farm.Id = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);
                                    rationFormulationn.Farm.IsDefault = reader["FarmDefault"] != DBNull.Value && Convert.ToBoolean(reader["FarmDefault"]);
                                    rationFormulationn.Farm.Customer = new Customer();
                                    rationFormulationn.Farm.Customer.Id = reader["CustomerId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["CustomerId"]);
                                    rationFormulationn.Farm.Customer.Name = reader["CustomerName"] == DBNull.Value ? null : reader["CustomerName"].ToString();
                                    rationFormulationn.Farm.Customer.Code = reader["CustomerCode"] == DBNull.Value ? null : reader["CustomerCode"].ToString();
                                    rationFormulationn.Farm.Customer.Representative = reader["CustomerRepresentative"] == DBNull.Value ? null : reader["CustomerRepresentative"].ToString();
                                    rationFormulationn.Farm.Customer.Active = reader["CustomerActive"] != DBNull.Value && Convert.ToBoolean(reader["CustomerActive"]);
                                    rationFormulationn.Farm.Customer.Observation = reader["CustomerObservation"] == DBNull.Value ? null : reader["CustomerObservation"].ToString();

                                    // For the default farm, the farm name is taken from the
                                    // customer's name and FarmName is ignored.
                                    if (rationFormulationn.Farm.IsDefault)
                                    {
                                        rationFormulationn.Farm.Name = rationFormulationn.Farm.Customer.Name;
                                    }
                                    else
                                    {
                                        rationFormulationn.Farm.Name = reader["FarmName"] == DBNull.Value ? null : reader["FarmName"].ToString();
                                    }

                                    rationFormulationn.RationFormulationnId = reader["RationFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnId"]);
                                    rationFormulationn.BagTotal = reader["RationFormulationnBagTotal"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RationFormulationnBagTotal"]);
                                    rationFormulationn.MixTotal = reader["RationFormulationnMixTotal"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnMixTotal"]);
                                    rationFormulationn.RationCategoryEnum = (RationCategoryEnum)(reader["RationFormulationnRationCategoryEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnRationCategoryEnum"]));

                                    // A NULL expiration date leaves the property at the model's
                                    // own initial value.
                                    if (reader["RationFormulationnExpirationDate"] != DBNull.Value)
                                    {
                                        rationFormulationn.ExpirationDate = Convert.ToDateTime(reader["RationFormulationnExpirationDate"]);
                                    }

                                    rationFormulationn.Consumption = reader["RationFormulationnConsumption"] == DBNull.Value ? 0D : Convert.ToDouble(reader["RationFormulationnConsumption"]);
                                    rationFormulationn.StartWeight = reader["RationFormulationnStartWeight"] == DBNull.Value ? 0D : Convert.ToDouble(reader["RationFormulationnStartWeight"]);
                                    rationFormulationn.EndWeight = reader["RationFormulationnEndWeight"] == DBNull.Value ? 0D : Convert.ToDouble(reader["RationFormulationnEndWeight"]);
                                    rationFormulationn.ConfinementDay = reader["RationFormulationnConfinementDay"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnConfinementDay"]);
                                    rationFormulationn.AnimalQuantity = reader["RationFormulationnAnimalQuantity"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnAnimalQuantity"]);
                                    rationFormulationn.Observation = reader["RationFormulationnObservation"] == DBNull.Value ? null : reader["RationFormulationnObservation"].ToString();

                                    // Only the contact with Orderr 1 reaches this point, because
                                    // the join filters on it. The contact dictionary is keyed by
                                    // that order.
                                    Contact contact = new Contact();
                                    contact.Id = reader["ContactId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ContactId"]);
                                    contact.Name = reader["ContactName"] == DBNull.Value ? null : reader["ContactName"].ToString();
                                    contact.PhoneNumber = reader["ContactPhoneNumber"] == DBNull.Value ? null : reader["ContactPhoneNumber"].ToString();
                                    contact.Email = reader["ContactEmail"] == DBNull.Value ? null : reader["ContactEmail"].ToString();
                                    contact.Order = reader["ContactOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ContactOrderr"]);

                                    rationFormulationn.Farm.Customer.Contact = new Dictionary<int, Contact>();
                                    rationFormulationn.Farm.Customer.Contact.Add(contact.Order, contact);

                                    // Holds the address the join chose: the customer's address for
                                    // a default farm, the farm's own address otherwise.
                                    Address address = new Address();
                                    address.Id = reader["AddressId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["AddressId"]);
                                    address.Neighborhood = reader["AddressNeighborhood"] == DBNull.Value ? null : reader["AddressNeighborhood"].ToString();
                                    address.State = reader["AddressState"] == DBNull.Value ? null : reader["AddressState"].ToString();
                                    address.Street = reader["AddressStreet"] == DBNull.Value ? null : reader["AddressStreet"].ToString();
                                    address.Country = reader["AddressCountry"] == DBNull.Value ? null : reader["AddressCountry"].ToString();
                                    address.City = reader["AddressCity"] == DBNull.Value ? null : reader["AddressCity"].ToString();
                                    address.Complement = reader["AddressComplement"] == DBNull.Value ? null : reader["AddressComplement"].ToString();

                                    rationFormulationn.Farm.Address = address;

                                    // The three collections are created once with the header, so
                                    // every later row can add to them without null checks.
                                    rationFormulationn.Food = new List<Food>();
                                    rationFormulationn.Restriction = new Dictionary<int, Restriction>();
                                    rationFormulationn.Mixer = new Dictionary<int, Mixer>();

                                }
                                #endregion

                                // Read on every row. With the WHERE on a single ration, it is the
                                // same value on each row.
                                int formulationnId = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);

                                // Each formulation gets its food dictionary before any of its
                                // foods is looked up below.
                                if (formulationnId > 0 && !dictFoodsByFormulaion.ContainsKey(formulationnId))
                                {
                                    dictFoodsByFormulaion.Add(formulationnId, new Dictionary<int, Food>());
                                }

                                if (formulationnId > 0 && !dictFormulation.ContainsKey(formulationnId))
                                {
                                    dictFormulation.Add(formulationnId, rationFormulationn);
                                }

                                #region Mixer
                                // A row with no mixer gives 0 and leaves mixer null, so the
                                // attribute step below is skipped for that row. When the id was
                                // seen before, TryGetValue fills mixer with the Mixer already
                                // built.
                                int mixerId = reader["MixerId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MixerId"].ToString());
                                Mixer mixer = null;

                                if (mixerId > 0 && !dictMixer.TryGetValue(mixerId, out mixer))
                                {
                                    mixer = new Mixer();
                                    mixer.Id = mixerId;
                                    mixer.Formulationn = rationFormulationn;
                                    mixer.Order = reader["MixerOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MixerOrderr"].ToString());
                                    mixer.MixerAttribute = new Dictionary<MixerAttributeTypeEnum, MixerAttribute>();
                                    mixer.Food = new List<Food>();
                                    // The ration's mixer dictionary is keyed by Order, while
                                    // dictMixer is keyed by Id.
                                    rationFormulationn.Mixer.Add(mixer.Order, mixer);

                                    dictMixer.Add(mixer.Id, mixer);
                                }

                                MixerAttributeTypeEnum att = (MixerAttributeTypeEnum)(reader["MixerAttributeMixerAttributeTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MixerAttributeMixerAttributeTypeId"].ToString()));

                                // The cross product repeats each mixer and attribute pair on many
                                // rows. Only the first row for a pair adds the attribute.
                                if (mixer != null && !mixer.MixerAttribute.ContainsKey(att))
                                {
                                    MixerAttribute mixerAttribute = new MixerAttribute();
                                    mixerAttribute.Mixer = mixer;
                                    mixerAttribute.MixerAttributeType = att;

                                    // Quantity is set only when present, so a NULL leaves the
                                    // model's default in place.
                                    if (reader["MixerAttributeQuantity"] != DBNull.Value)
                                    {
                                        mixerAttribute.Quantity = Convert.ToDouble(reader["MixerAttributeQuantity"].ToString());
                                    }

                                    mixer.MixerAttribute.Add(att, mixerAttribute);
                                }
                                #endregion

                                #region Foods
                                // foodAssociateId and foodBlendId come from the FoodBlend left
                                // join on FoodAssociateId. Both are 0 for a food that is not a
                                // member of any blend.
                                int foodId = reader["FoodId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodId"].ToString());
                                int foodAssociateId = reader["FoodAssociateId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodAssociateId"].ToString());
                                int foodBlendId = reader["FoodBlendId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodBlendId"].ToString());
                                FoodCategoryTypeEnum fType = (FoodCategoryTypeEnum)(reader["FoodCategoryTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodCategoryTypeId"].ToString()));

                                Food food = null;
                                // A row with no food skips food building but still reaches the
                                // restriction step.
                                if (foodId > 0)
                                {
                                    // Reuses the food created on an earlier row, so this row's
                                    // attribute and nutrient land on the same object.
                                    if (dictFoodsByFormulaion[formulationnId] != null && dictFoodsByFormulaion[formulationnId].ContainsKey(foodId))
                                    {
                                        food = dictFoodsByFormulaion[formulationnId][foodId];
                                    }

                                    if (food == null)
                                    {
                                        // The category decides the runtime type. A Blend row
                                        // becomes a Blend, whose Food dictionary holds its
                                        // members.
                                        if (fType == FoodCategoryTypeEnum.Blend)
                                        {
                                            food = new Blend();
                                        }
                                        else
                                        {
                                            food = new Food();
                                        }

                                        food.Formulationn = rationFormulationn;
                                        food.Id = foodId;
                                        food.Name = reader["FoodName"] == DBNull.Value ? null : reader["FoodName"].ToString();
                                        food.ViewerName = reader["ViewerName"] == DBNull.Value ? null : reader["ViewerName"].ToString();
                                        food.Number = reader["FoodNumber"] == DBNull.Value ? null : reader["FoodNumber"].ToString();
                                        food.IsSelected = reader["FoodIsSelected"] != DBNull.Value && Convert.ToBoolean(reader["FoodIsSelected"].ToString());

                                        // The food's mixer starts as a placeholder holding only
                                        // the id. After the loop it is replaced by the full Mixer
                                        // from dictMixer.
                                        int mixId = reader["FoodMixerId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodMixerId"].ToString());
                                        if (food.Mixer == null && mixId > 0)
                                        {
                                            Mixer foodMixer = new Mixer();
                                            foodMixer.Id = mixId;
                                            food.Mixer = foodMixer;
                                        }

                                        food.FoodCategory = new FoodCategory();
                                        food.FoodCategory.FoodCategoryTypeEnum = fType;
                                        food.FoodCategory.FoodCategoryDefaultTypeEnum = (FoodCategoryTypeEnum)(reader["FoodCategoryDefaultTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodCategoryDefaultTypeId"].ToString()));
                                        food.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                                        food.Nutrient = new Dictionary<string, FoodNutrient>();

                                        // Placement follows three cases. A blend goes to the
                                        // top-level list. A plain food goes to the top-level list
                                        // unless it is a blend member, in which case it goes only
                                        // into its blend's dictionary, keyed by food.Unique().
                                        if (food.FoodCategory.FoodCategoryTypeEnum != FoodCategoryTypeEnum.Blend)
                                        {
                                            if (foodAssociateId != 0)
                                            {
                                                Blend blend = null;

                                                // The blend is looked up by foodBlendId within the
                                                // same formulation, and the cast expects that entry
                                                // to be a Blend. If the blend is not found, the
                                                // member is added to no list but is still recorded
                                                // below.
                                                if (dictFoodsByFormulaion[formulationnId] != null && dictFoodsByFormulaion[formulationnId].ContainsKey(foodBlendId))
                                                {
                                                    blend = (Blend)dictFoodsByFormulaion[formulationnId][foodBlendId];
                                                }

                                                if (blend != null)
                                                {
                                                    blend.Food.Add(food.Unique(), food);
                                                }
                                            }
                                            else
                                            {
                                                rationFormulationn.Food.Add(food);
                                            }
                                        }
                                        else
                                        {
                                            ((Blend)food).Food = new Dictionary<string, Food>();
                                            // The blend's member dictionary is created just before
                                            // the blend is listed, so members read on later rows
                                            // can be added to it.
                                            rationFormulationn.Food.Add(food);
                                        }

                                        // Every new food is recorded, blend members included, so
                                        // its later rows find it through the lookup above.
                                        dictFoodsByFormulaion[formulationnId].Add(foodId, food);
                                    }
                                }

                                #region Restriction
                                // Restrictions are read on every row, with or without a food.
                                int restrictionDefaultId = reader["RestrictionDefaultId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionDefaultId"].ToString());

                                // The same restriction repeats on many rows. The dictionary, keyed
                                // by RestrictionDefaultId, keeps one Restriction per default, and
                                // the branches below fill it in across rows.
                                if (restrictionDefaultId != 0 && rationFormulationn.Restriction != null)
                                {
                                    Restriction restriction = null;

                                    if (rationFormulationn.Restriction.ContainsKey(restrictionDefaultId))
                                    {
                                        restriction = rationFormulationn.Restriction[restrictionDefaultId];
                                    }
                                    else
                                    {
                                        restriction = new Restriction();
                                        rationFormulationn.Restriction.Add(restrictionDefaultId, restriction);
                                    }

                                    restriction.Id = restrictionDefaultId;
                                    // The value type is rewritten on every row and decides which
                                    // bound this row's RestrictionValue fills.
                                    restriction.RestrictionValueType = (RestrictionValueTypeEnum)(reader["RestrictionValueTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionValueTypeId"].ToString()));

                                    if (restriction.RestrictionValueType == RestrictionValueTypeEnum.Max)
                                    {
                                        restriction.Max = reader["RestrictionValue"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RestrictionValue"].ToString());
                                    }
                                    else if (restriction.RestrictionValueType == RestrictionValueTypeEnum.Min)
                                    {
                                        restriction.Min = reader["RestrictionValue"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RestrictionValue"].ToString());
                                    }

                                    // Once both bounds hold values, the type becomes MinMax.
                                    // Example: a Max row with value 20 followed by a Min row with
                                    // value 10 gives Min 10, Max 20 and type MinMax. A later Max
                                    // row sets the type back to Max, but this check sets MinMax
                                    // again.
                                    if (restriction.Min.HasValue)
                                    {
                                        if (restriction.Max.HasValue)
                                        {
                                            restriction.RestrictionValueType = RestrictionValueTypeEnum.MinMax;
                                        }
                                    }
                                }
                                #endregion

                                // Attributes and nutrients exist only on rows with a food. Here
                                // food is not null, because the block above found or created it
                                // for this same foodId.
                                if (foodId > 0)
                                {
                                    #region FoodAttribute
                                    int foodAttributeTypeId = reader["FoodAttributeTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodAttributeTypeId"]);

                                    if (foodAttributeTypeId != 0)
                                    {
                                        FoodAttributeTypeEnum foatype = (FoodAttributeTypeEnum)foodAttributeTypeId;

                                        // Only the first row for each attribute type is used; the
                                        // repeats that the nutrient and restriction joins produce
                                        // are skipped.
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
                                    int nutritionId = reader["NutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["NutrientId"]);

                                    if (nutritionId != 0)
                                    {
                                        Nutrient nutrient = null;

                                        // Each Nutrient is built once per id for the whole ration,
                                        // so foods that share a nutrient share the instance.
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

                                        // On the food, nutrients are keyed by ColumnName rather
                                        // than by id. The quantity comes from the first row seen
                                        // for that column.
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
                    // Errors from opening, running the query or reading are wrapped, and the
                    // partly built ration is discarded.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    this.CloseResources(conn);
                }
            }

            // Post-processing runs after the connection is closed, and only when at least one row
            // was read.
            if (rationFormulationn != null && rationFormulationn.Food != null)
            {

                // Top-level foods are sorted by ViewerName. Blend members keep their dictionary
                // order.
                rationFormulationn.Food = rationFormulationn.Food.OrderBy(f => f.ViewerName).ToList();

                // Only top-level foods are linked to their mixers, each appended to its mixer's
                // Food list in ViewerName order. The lookup by id expects that mixer to be among
                // those the join returned.
                foreach (Food f in rationFormulationn.Food)
                {
                    if (f.Mixer != null && f.Mixer.Id > 0)
                    {
                        f.Mixer = dictMixer[f.Mixer.Id];
                        f.Mixer.Food.Add(f);
                    }
                }

            }

            return rationFormulationn;
        }

        /// <summary>
        /// Lists the formulations of one farm that have a ration row, as light objects with only
        /// Id, Name and Farm.Id set. The inner join drops formulations that have no ration row.
        /// RationFormulationnId, Farm.Customer and the ration fields stay unset, so these objects
        /// do not carry what Delete and Update read.
        /// </summary>
        public ICollection<RationFormulationn> GetByFarm(int id)
        {
            ICollection<RationFormulationn> rationFormulationnList = new List<RationFormulationn>();

            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        string cmdText = @"SELECT 
                                                f.Id
                                                ,f.Name
                                                ,f.FarmId
                                            FROM Formulationn f
                                            INNER JOIN RationFormulationn rf
                                                ON rf.FormulationnId = f.Id
                                            WHERE f.FarmId = @id";

                        cmd.CommandText = cmdText;

                        // id is the farm key, compared with Formulationn.FarmId.
                        cmd.Parameters.AddWithValue("id", id);

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                RationFormulationn rationFormulationn = new RationFormulationn();
                                rationFormulationn.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                                rationFormulationn.Name = reader["Name"] == DBNull.Value ? null : reader["Name"].ToString();
                                rationFormulationn.Farm = new Farm();
                                rationFormulationn.Farm.Id = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);
                                rationFormulationnList.Add(rationFormulationn);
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

            return rationFormulationnList;
        }

        /// <summary>
        /// Reads every ration with its formulation Id, Name and farm key, then filters in memory.
        /// The search text never reaches the SQL, so all ration rows are loaded on each call.
        /// </summary>
        public ICollection<RationFormulationn> List(string search)
        {
            ICollection<RationFormulationn> rationFormulationnList = new List<RationFormulationn>();

            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        string cmdText = @"SELECT 
                                                rf.Id as RationFormulationnId
                                                ,rf.RationCategoryEnum
                                                ,rf.Consumption
                                                ,rf.StartWeight
                                                ,rf.EndWeight
                                                ,rf.ConfinementDay
                                                ,rf.AnimalQuantity
                                                ,rf.MixTotal
                                                ,rf.BagTotal
                                                ,rf.ExpirationDate
                                                ,rf.Observation
                                                ,f.Id
                                                ,f.Name
                                                ,f.FarmId
                                            FROM RationFormulationn rf
                                            INNER JOIN Formulationn f
                                                ON f.Id = rf.FormulationnId";
                        cmd.CommandText = cmdText;

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                RationFormulationn rationFormulationn = new RationFormulationn();
                                rationFormulationn.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                                rationFormulationn.Name = reader["Name"] == DBNull.Value ? null : reader["Name"].ToString();
                                rationFormulationn.Farm = new Farm();
                                rationFormulationn.Farm.Id = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);
                                rationFormulationn.RationFormulationnId = reader["RationFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnId"]);
                                rationFormulationn.BagTotal = reader["BagTotal"] == DBNull.Value ? 0 : Convert.ToDouble(reader["BagTotal"]);
                                rationFormulationn.MixTotal = reader["MixTotal"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MixTotal"]);
                                rationFormulationn.RationCategoryEnum = (RationCategoryEnum)(reader["RationCategoryEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationCategoryEnum"]));

                                if (reader["ExpirationDate"] != DBNull.Value)
                                {
                                    rationFormulationn.ExpirationDate = Convert.ToDateTime(reader["ExpirationDate"]);
                                }

                                rationFormulationn.Consumption = reader["Consumption"] == DBNull.Value ? 0D : Convert.ToDouble(reader["Consumption"]);
                                rationFormulationn.StartWeight = reader["StartWeight"] == DBNull.Value ? 0D : Convert.ToDouble(reader["StartWeight"]);
                                rationFormulationn.EndWeight = reader["EndWeight"] == DBNull.Value ? 0D : Convert.ToDouble(reader["EndWeight"]);
                                rationFormulationn.ConfinementDay = reader["ConfinementDay"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ConfinementDay"]);
                                rationFormulationn.AnimalQuantity = reader["AnimalQuantity"] == DBNull.Value ? 0 : Convert.ToInt32(reader["AnimalQuantity"]);
                                rationFormulationn.Observation = reader["Observation"] == DBNull.Value ? null : reader["Observation"].ToString();
                                rationFormulationnList.Add(rationFormulationn);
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

            // The match is a case-insensitive substring test on Name, and the results are sorted
            // by name. Example: "STA" becomes "sta" and keeps names such as "Starter" and "Post
            // Start".
            search = search.ToLower();
            return rationFormulationnList.Where(x => x.Name.ToLower().Contains(search)).OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Updates the formulation row and the ration row in one transaction and stamps the
        /// customer. Foods, restrictions and mixers are not touched here; Formulate rewrites foods
        /// and restrictions.
        /// </summary>
        public void Update(RationFormulationn rationFormulationn)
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
                            _formulationnRepository.UpdateCmd(rationFormulationn, conn);
                            // Targets the ration row by RationFormulationnId, so the object must
                            // carry the key that GetById, List or CreateCmd filled.
                            UpdateCmd(rationFormulationn, conn);

                            _customerRepository.Value.SetLastUpdate(rationFormulationn.Farm.Customer.Id, conn);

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
        /// Rewrites every ration column except FormulationnId, on the caller's connection. A
        /// RationFormulationnId with no matching row changes nothing and raises no error.
        /// </summary>
        public void UpdateCmd(RationFormulationn rationFormulationn, SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                string cmdText = @"UPDATE RationFormulationn SET
                                                rationCategoryEnum = @rationCategoryEnum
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
                // The Id parameter is the ration row key, not the formulation key.
                cmd.Parameters.AddWithValue("Id", rationFormulationn.RationFormulationnId);
                cmd.Parameters.AddWithValue("rationCategoryEnum", rationFormulationn.RationCategoryEnum);
                cmd.Parameters.AddWithValue("consumption", rationFormulationn.Consumption);
                cmd.Parameters.AddWithValue("startWeight", rationFormulationn.StartWeight);
                cmd.Parameters.AddWithValue("endWeight", rationFormulationn.EndWeight);
                cmd.Parameters.AddWithValue("confinementDay", rationFormulationn.ConfinementDay);
                cmd.Parameters.AddWithValue("animalQuantity", rationFormulationn.AnimalQuantity);
                cmd.Parameters.AddWithValue("mixTotal", rationFormulationn.MixTotal);
                cmd.Parameters.AddWithValue("bagTotal", rationFormulationn.BagTotal);
                cmd.Parameters.AddWithValue("expirationDate", rationFormulationn.ExpirationDate);
                cmd.Parameters.AddWithValue("observation", rationFormulationn.Observation);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rewrites a formulation's foods and restrictions in one transaction and stamps the
        /// customer. When clearMixer is true, the formulation's mixers are deleted first.
        /// </summary>
        public void Formulate(RationFormulationn rationFormulationn, bool clearMixer)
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
                                // Runs before FormulateCmd, so the mixers are gone before the
                                // foods, which carry a MixerId, are deleted and inserted again.
                                _mixerRepository.DeleteByFormulationnId(rationFormulationn.Id, conn);
                            }

                            FormulateCmd(rationFormulationn, conn);
                            _customerRepository.Value.SetLastUpdate(rationFormulationn.Farm.Customer.Id, conn);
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
        /// Shared by Create and Formulate, on the caller's connection. It updates the formulation
        /// row, deletes the ration's foods and inserts them again from the object, then saves the
        /// restrictions. The delete runs before the create so the stored foods are replaced rather
        /// than added to.
        /// </summary>
        public void FormulateCmd(RationFormulationn rationFormulationn, SQLiteConnection conn)
        {
            _formulationnRepository.UpdateCmd(rationFormulationn, conn);
            _foodRepository.DeleteCmd(rationFormulationn, conn);
            _foodRepository.CreateCmd(rationFormulationn, conn);
            _restrictionRepository.SaveCmd(rationFormulationn, conn);
        }

        /// <summary>
        /// Opens its own connection and runs a single statement across all of the user's rations.
        /// Errors are wrapped in RepositoryException, as in the other methods.
        /// </summary>
        public void UpdateGrossProtein(User user)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // Resets every gross-protein restriction, across all formulations of all
                        // customers owned by this user, to the default for the user's profile and
                        // the ration's category and consumption; with no such default a restriction
                        // keeps its own. It opens no transaction, so it is a single statement run
                        // on its own.
                        string cmdText = @"UPDATE Restriction SET 
                                    RestrictionDefaultId = COALESCE(
                                                            (SELECT
                                                                r.Id
                                                            FROM RestrictionDefault r
                                                                INNER JOIN RestrictionRationDefault rd
                                                            ON rd.RestrictionDefaultId = r.Id
                                                            INNER JOIN RestrictionRationDefaultNutrient rdn
                                                                ON rd.Id = rdn.RestrictionRationDefaultId
                                                            INNER JOIN Nutrient n
                                                                ON rdn.NutrientId = n.Id
                                                            INNER JOIN RationFormulationn rf
                                                                ON rf.FormulationnId = Restriction.FormulationnId
                                                            WHERE
                                                                r.ProfileId = @profileId
                                                                AND rd.RationCategoryId = rf.RationCategoryEnum
                                                                AND rd.Consumption = rf.Consumption
                                                                    AND n.TypeNutrientId = @typeNutrientId), RestrictionDefaultId)
                                WHERE 
                                    Id IN
                                        (SELECT
                                            rr.Id AS RestrictionFormulationnId
                                        FROM RestrictionDefault r
                                            INNER JOIN RestrictionRationDefault rd
                                        ON rd.RestrictionDefaultId = r.Id
                                        INNER JOIN RestrictionRationDefaultNutrient rdn
                                            ON rd.Id = rdn.RestrictionRationDefaultId
                                        INNER JOIN Nutrient n
                                            ON rdn.NutrientId = n.Id
                                        INNER JOIN Restriction rr
                                            ON rr.RestrictionDefaultId = r.Id
                                        INNER JOIN Formulationn f
                                            ON rr.FormulationnId = f.Id
                                        INNER JOIN Farm fa
                                            ON fa.Id = f.FarmId
                                        INNER JOIN Customer c
                                            ON c.Id = fa.CustomerId
                                        INNER JOIN RationFormulationn rf
                                            ON rf.FormulationnId = f.Id
                                        WHERE 
                                            c.UserId = @userId
                                            AND rd.RationCategoryId = rf.RationCategoryEnum
                                            AND rd.Consumption = rf.Consumption
                                            AND n.TypeNutrientId = @typeNutrientId)";

                        // A restriction is selected only when the default it points to is already
                        // a gross-protein default for its ration's category and consumption, under
                        // a customer whose UserId is the user's.
                        cmd.CommandText = cmdText;
                        
                        // The user's Profile is bound as given. The per-ration overload below maps
                        // Nutritionist to Coordinator before its lookup; this overload does not.
                        cmd.Parameters.AddWithValue("userId", user.Id);
                        // The nutrient type is fixed to GrossProtein in both the default lookup
                        // and the selection, so restrictions on other nutrients are not changed.
                        cmd.Parameters.AddWithValue("typeNutrientId", NutrientTypeEnum.GrossProtein);
                        cmd.Parameters.AddWithValue("profileId", user.Profile);

                        cmd.ExecuteNonQuery();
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
        /// Repoints this formulation's gross-protein restrictions to the default for its owner's
        /// profile, ration category and consumption. It runs two statements on the caller's
        /// connection: a lookup of the default id, then an UPDATE. Create calls it after saving the
        /// restrictions, inside its transaction.
        /// </summary>
        public void UpdateGrossProtein(RationFormulationn rationFormulationn, SQLiteConnection conn)
        {
            int id = 0;

            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                string cmdText = @"SELECT
                                    r.Id
                                FROM RestrictionDefault r
                                    INNER JOIN RestrictionRationDefault rd
                                ON rd.RestrictionDefaultId = r.Id
                                INNER JOIN RestrictionRationDefaultNutrient rdn
                                    ON rd.Id = rdn.RestrictionRationDefaultId
                                INNER JOIN Nutrient n
                                    ON rdn.NutrientId = n.Id
                                WHERE
                                    r.ProfileId = @profileId
                                    AND rd.RationCategoryId = @rationCategoryId
                                    AND rd.Consumption = @consumption
                                    AND n.TypeNutrientId = @typeNutrientId;";

                cmd.CommandText = cmdText;
                cmd.Parameters.AddWithValue("rationCategoryId", rationFormulationn.RationCategoryEnum);
                cmd.Parameters.AddWithValue("consumption", rationFormulationn.Consumption);
                cmd.Parameters.AddWithValue("typeNutrientId", NutrientTypeEnum.GrossProtein);

                // A Nutritionist's ration is matched against the Coordinator's defaults; other
                // profiles are used as they are. Farm.Customer.User must be set.
                ProfileEnum profile = rationFormulationn.Farm.Customer.User.Profile == ProfileEnum.Nutritionist ? ProfileEnum.Coordinator : rationFormulationn.Farm.Customer.User.Profile;

                cmd.Parameters.AddWithValue("profileId", profile);

                // ExecuteScalar returns null when no default matches, and Convert.ToInt32(null)
                // gives 0. If several defaults match, only the first row's Id is used.
                id = Convert.ToInt32(cmd.ExecuteScalar());
            }

            // With no default for this profile, category and consumption, the restrictions keep
            // the default they point to.
            if (id == 0)
            {
                return;
            }

            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                // The UPDATE ignores the profile. It picks this formulation's restrictions whose
                // current default is any gross-protein default with the same category and
                // consumption, and points them all at the id found above. Example: if defaults 7
                // and 9 both match and the lookup returned 9, a restriction on 7 moves to 9.
                string cmdText = @"UPDATE Restriction SET 
                                    RestrictionDefaultId = @id
                                WHERE 
                                    Id IN
                                        (SELECT
                                            rr.Id AS RestrictionFormulationnId
                                        FROM RestrictionDefault r
                                            INNER JOIN RestrictionRationDefault rd
                                        ON rd.RestrictionDefaultId = r.Id
                                        INNER JOIN RestrictionRationDefaultNutrient rdn
                                            ON rd.Id = rdn.RestrictionRationDefaultId
                                        INNER JOIN Nutrient n
                                            ON rdn.NutrientId = n.Id
                                        INNER JOIN Restriction rr
                                            ON rr.FormulationnId = @formulationnId
                                            AND rr.RestrictionDefaultId = r.Id
                                        WHERE 
                                            rd.RationCategoryId = @rationCategoryId
                                            AND rd.Consumption = @consumption
                                            AND n.TypeNutrientId = @typeNutrientId)";

                cmd.CommandText = cmdText;

                // Formulation key, since restrictions are stored per formulation and not per
                // ration row.
                cmd.Parameters.AddWithValue("formulationnId", rationFormulationn.Id);
                cmd.Parameters.AddWithValue("rationCategoryId", rationFormulationn.RationCategoryEnum);
                cmd.Parameters.AddWithValue("consumption", rationFormulationn.Consumption);
                cmd.Parameters.AddWithValue("typeNutrientId", NutrientTypeEnum.GrossProtein);
                cmd.Parameters.AddWithValue("id", id);

                cmd.ExecuteNonQuery();
            }
        }
    }
}
