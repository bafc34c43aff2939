/*
 * Loads customers by id from SQLite with their contacts, address, farms, farm addresses,
 * formulations, restrictions, foods, blends, food attributes and nutrients, all in one joined
 * query. Each LEFT JOIN to a one-to-many table multiplies the rows, so one customer comes back as
 * many flat rows that repeat the same parent columns. The reader loop rebuilds the object graph
 * from those rows. At each level it looks the model up by id, creates it only the first time that
 * id appears, and fills child collections from later rows. Dictionaries local to the call share
 * models across rows, and database errors are rethrown as RepositoryException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public partial class CustomerRepository : SQLiteBaseRepository, ICustomerRepository
    {
        /// <summary>
        /// Returns a map from customer id to a populated Customer for the given ids. A null or
        /// empty array still runs the query with IN (0), so the result is empty unless a customer
        /// row has Id 0. Ids that match no customer get no entry. A duplicate id in the array
        /// yields a single entry, because rows are merged by customer id and not by position in the
        /// array.
        /// </summary>
        public IDictionary<int, Customer> GetByIds (int[] id)
        {
            // Holds each customer once, keyed by its Id. This is the value returned, and every
            // later row for the same customer reuses the entry found here.
            IDictionary<int, Customer> resultDictionary = new Dictionary<int, Customer>();
            // Cache of food nutrients keyed by nutrient id. Every FoodNutrient that names the same
            // nutrient points at one Nutrient instance, across all foods and customers read in
            // this call.
            IDictionary<int, Nutrient> nutrientDictionary = new Dictionary<int, Nutrient>();
            // Two-level index from formulation id to a map of food id to Food. Repeated rows for a
            // food find the existing model through it, and a blend member finds its Blend through
            // it. Food ids are only looked up inside their own formulation.
            IDictionary<int, IDictionary<int, Food>> foodDictionary = new Dictionary<int, IDictionary<int, Food>>();
            // Maps each formulation id to the model chosen for it on the first row that carries
            // that id. Later rows never replace the entry.
            IDictionary<int, Formulationn> formulationnDictionary = new Dictionary<int, Formulationn>();

            // The connection lives for the whole read, and the using block disposes it even when
            // an exception leaves the try.
            using (SQLiteConnection con = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    // Opening inside the try means an open failure raised as a DbException is also
                    // wrapped by the catch below.
                    con.Open();
                    // The generated id parameters and the SQL text go on this one command, so the
                    // parameters must be added to it before ExecuteReader runs.
                    using (var command = con.CreateCommand())
                    {
                        // Fallback for a null or empty array. The WHERE becomes c.Id IN (0)
                        // instead of an empty IN list.
                        var joinClause = "0";
                        if (id != null && id.Count() > 0)
                        {
                            string[] ids = new string[id.Count()];

                            // Each id gets its own numbered parameter. For id = {5, 9} this binds
                            // @id0 = 5 and @id1 = 9, and it fills the names array with "@id0" and
                            // "@id1".
                            for (int i = 0; i < id.Count(); i++)
                            {
                                ids[i] = string.Format("@id{0}", i);
                                command.Parameters.AddWithValue(ids[i], id[i]);
                            }

                            // Only the parameter names are joined into the IN list, for example
                            // "@id0,@id1". The id values reach SQLite through the bound
                            // parameters.
                            joinClause = string.Join(",", ids);
                        }


                        // Every table is LEFT JOINed, so a customer without contacts, farms or
                        // formulations still returns a row with NULLs in those columns. Each
                        // one-to-many join multiplies the rows. A customer with 2 contacts and one
                        // farm, whose formulation holds 3 foods with 4 nutrients each, gives 2 × 3
                        // × 4 = 24 rows. That is why the loop below must deduplicate at every
                        // level. Aliases prefix the columns per table, so same-named columns such
                        // as Id and Observation can be read apart.
                        string sql = string.Format(
                                                        @"SELECT 
	                                                            c.Id
	                                                            ,c.Name
	                                                            ,c.Code
	                                                            ,c.Representative
	                                                            ,c.Active
	                                                            ,c.Observation
	                                                            ,c.LastUpdate
	                                                            ,ct.Id AS ContactId
	                                                            ,ct.Name AS ContactName
	                                                            ,ct.PhoneNumber AS ContactPhoneNumber
	                                                            ,ct.Email AS ContactEmail
	                                                            ,ct.Orderr AS ContactOrderr
	                                                            ,a.Id AS AddressId
	                                                            ,a.Street AS AddressStreet
	                                                            ,a.Neighborhood AS AddressNeighborhood
	                                                            ,a.Complement AS AddressComplement
	                                                            ,a.City AS AddressCity
	                                                            ,a.State AS AddressState
	                                                            ,a.Country AS AddressCountry
	                                                            ,a.Orderr AS AddressOrderr
	                                                            ,f.Id AS FarmId
	                                                            ,f.Name AS FarmName
                                                                ,f.IsDefault AS FarmDefault
	                                                            ,af.Id AS FarmAddressId
	                                                            ,af.Street AS FarmAddressStreet
	                                                            ,af.Neighborhood AS FarmAddressNeighborhood
	                                                            ,af.Complement AS FarmAddressComplement
	                                                            ,af.City AS FarmAddressCity
	                                                            ,af.State AS FarmAddressState
	                                                            ,af.Country AS FarmAddressCountry
	                                                            ,af.Orderr AS FarmAddressOrderr	
	                                                            ,sf.Id AS SupplementFormulationnId
	                                                            ,sf.SupplementCategoryId AS SupplementFormulationnCategoryId
	                                                            ,sf.Consumption AS SupplementFormulationnConsumption
	                                                            ,sf.MixTotal AS SupplementFormulationnMixTotal
	                                                            ,sf.BagTotal AS SupplementFormulationnBagTotal
	                                                            ,sf.ExpirationDate AS SupplementFormulationnExpirationDate
	                                                            ,sf.Observation AS SupplementFormulationnObservation
	                                                            ,sf.PeriodFormulationnId AS SupplementFormulationnPeriodFormulationnId
                                                                ,sf.StartWeight AS SupplementFormulationnStartWeight
                                                                ,sf.EndWeight AS SupplementFormulationnEndWeight
                                                                ,sf.ConfinementDay AS SupplementFormulationnConfinementDay
                                                                ,sf.AnimalQuantity AS SupplementFormulationnAnimalQuantity
	                                                            ,df.PhaseEnum AS DietFormulationnPhaseEnum
	                                                            ,df.BreedTypeId AS BreedTypeId
	                                                            ,df.GenderEnum AS DietFormulationnGenderEnum
	                                                            ,df.StartWeight AS DietFormulationnStartWeight
	                                                            ,df.EndWeight AS DietFormulationnEndWeight
	                                                            ,df.AverageDailyGain AS DietFormulationnAverageDailyGain
	                                                            ,df.DryMatterConsumption AS DietFormulationnDryMatterConsumption
	                                                            ,df.AnimalQuantity AS DietFormulationnAnimalQuantity
	                                                            ,df.InputYield AS DietFormulationnInputYield
	                                                            ,df.OutYield AS DietFormulationnOutYield
	                                                            ,df.Purchase AS DietFormulationnPurchase
	                                                            ,df.Sale AS DietFormulationnSale
	                                                            ,df.OperationalCost AS DietFormulationnOperationalCost
	                                                            ,df.OtherCost AS DietFormulationnOtherCost
	                                                            ,df.Observation AS DietFormulationnObservation
                                                                ,df.Id AS DietFormulationnId
	                                                            ,rf.Id as RationFormulationnId
	                                                            ,rf.RationCategoryEnum AS RationFormulationnRationCategoryEnum
	                                                            ,rf.Consumption AS RationFormulationnConsumption
	                                                            ,rf.MixTotal AS RationFormulationnMixTotal
	                                                            ,rf.BagTotal AS RationFormulationnBagTotal
	                                                            ,rf.ExpirationDate AS RationFormulationnExpirationDate
	                                                            ,rf.Observation AS RationFormulationnObservation
                                                                ,rf.StartWeight AS RationFormulationnStartWeight
                                                                ,rf.EndWeight AS RationFormulationnEndWeight
                                                                ,rf.ConfinementDay AS RationFormulationnConfinementDay
                                                                ,rf.AnimalQuantity AS RationFormulationnAnimalQuantity
	                                                            ,fo.Id AS FormulationnId
	                                                            ,fo.Name AS FormulationnName
	                                                            ,fo.FormulationnStatusTypeId as FormulationnStatusTypeId 
	                                                            ,food.Id AS FoodId
	                                                            ,food.IsSelected AS FoodIsSelected
	                                                            ,food.Name AS FoodName
	                                                            ,food.Number AS FoodNumber
	                                                            ,food.FoodCategoryTypeId AS FoodCategoryTypeId
                                                                ,food.FoodCategoryDefaultTypeId as FoodCategoryDefaultTypeId
	                                                            ,foa.FoodAttributeTypeId AS FoodAttributeTypeId
	                                                            ,foa.Quantity AS FoodAttributeQuantity
	                                                            ,fn.Quantity AS FoodNutrientQuantity
                                                                ,fb.FoodBlendId as FoodBlendId
														                ,fb.FoodAssociateId as FoodAssociateId 
	                                                            ,n.Id AS NutrientId
	                                                            ,n.Name AS NutrientName
	                                                            ,n.ColumnName AS NutrientColumnName
                                                                ,re.RestrictionDefaultId AS RestrictionDefaultId
								                                ,re.RestrictionValueTypeId AS RestrictionValueTypeId
								                                ,re.Value AS RestrictionValue
                                                                ,nut.Id AS RestrictionNutrientId
	                                                            ,nut.Name AS RestrictionNutrientName
	                                                            ,nut.TypeNutrientId AS RestrictionTypeNutrientId
                                                            FROM Customer c
                                                            LEFT JOIN CustomerContact cct
	                                                            ON cct.CustomerId = c.Id
                                                            LEFT JOIN Contact ct
	                                                            ON cct.ContactId = ct.Id 
                                                            LEFT JOIN CustomerAddress ca
	                                                            ON ca.CustomerId = c.Id
                                                            LEFT JOIN Address a
	                                                            ON ca.AddressId = a.Id                                                
                                                            LEFT JOIN Farm f
	                                                            ON f.CustomerId = c.Id
                                                            LEFT JOIN FarmAddress fa
	                                                            ON fa.FarmId = f.Id
                                                            LEFT JOIN Address af
	                                                            ON af.Id = fa.AddressId
                                                            LEFT JOIN Formulationn fo
	                                                            ON f.Id = fo.FarmId
								                            LEFT JOIN Restriction re
								                                ON fo.Id = re.FormulationnId
                                                            LEFT JOIN RationFormulationn rf
	                                                            ON fo.Id = rf.FormulationnId
                                                            LEFT JOIN SupplementFormulationn sf
	                                                            ON fo.Id = sf.FormulationnId
                                                            LEFT JOIN DietFormulationn df
	                                                            ON fo.Id = df.FormulationnId

                                                            LEFT JOIN RestrictionRationDefault rrd
								                                ON re.RestrictionDefaultId = rrd.RestrictionDefaultId
                                                                AND rf.id is not null
								                            LEFT JOIN RestrictionRationDefaultNutrient rrdn
								                                ON rrd.Id = rrdn.RestrictionRationDefaultId
								                            LEFT JOIN RestrictionDietDefault rdd
								                                ON re.RestrictionDefaultId = rdd.RestrictionDefaultId
                                                                AND df.id is not null
								                            LEFT JOIN RestrictionDietDefaultNutrient rddn
								                                ON rdd.Id = rddn.RestrictionDietDefaultId
								                            LEFT JOIN RestrictionSupplementDefault rsd
								                                ON re.RestrictionDefaultId = rsd.RestrictionDefaultId
                                                                AND sf.id is not null
								                            LEFT JOIN RestrictionSupplementDefaultNutrient rsdn
								                                ON rsd.Id = rsdn.RestrictionSupplementDefaultId                                                            
                                                            LEFT JOIN Nutrient nut
                                                                ON nut.Id = rsdn.NutrientId
	                                                            OR nut.Id = rddn.NutrientId
	                                                            OR nut.Id = rrdn.NutrientId

                                                            LEFT JOIN Food food
	                                                            ON food.FormulationnId = fo.Id
                                                            LEFT JOIN FoodBlend fb
								                                ON food.Id = fb.FoodAssociateId
                                                            LEFT JOIN FoodAttribute foa
	                                                            ON foa.FoodId = food.Id 
                                                            LEFT JOIN FoodNutrient fn 
	                                                            ON fn.FoodId = food.Id
                                                            LEFT JOIN Nutrient n
	                                                            ON n.Id = fn.NutrientId
                                                    WHERE c.Id IN ({0})
                                                    ORDER BY 
                                                        c.Id
	                                                    ,ct.Id
	                                                    ,a.Id
	                                                    ,f.Id
	                                                    ,af.Id
	                                                    ,sf.Id
	                                                    ,df.Id
	                                                    ,rf.Id
	                                                    ,fo.Id
							                            ,fb.FoodBlendId
                                                        ,food.Id
	                                                    ,foa.FoodAttributeTypeId
	                                                    ,n.Id
	                                                    ,re.RestrictionDefaultId"

                                                    , joinClause);

                        // The default-restriction tables join only when the matching formulation
                        // kind exists (rf, df or sf id not null). The nutrient join accepts a
                        // match from any of the three default tables. So a restriction row carries
                        // the nutrients of whichever default table applied to the formulation's
                        // kind.
                        command.CommandText = sql;
                        // The ORDER BY sorts by customer first and by fb.FoodBlendId before
                        // food.Id. SQLite sorts NULLs first in ascending order, so within a
                        // formulation, rows for foods with no FoodBlend link come before member
                        // rows. As a result, a blend that is not itself a member is read before
                        // the members that look it up.
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            // Each row is processed top-down: customer, contact, address, farm,
                            // farm address, the three formulation kinds, then the food with its
                            // restriction, attribute and nutrient. Every level is found or created
                            // before the level below reads it, because child models attach to the
                            // objects chosen just above on the same row.
                            while (reader.Read())
                            {
                                Customer customerModel;
                                // A NULL Id maps to 0. Since the WHERE filters on c.Id, rows
                                // normally carry a real customer id.
                                int customerId = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                                // Only the first row for a customer builds the model. Later rows
                                // reuse it and fall through to add their children.
                                if (!resultDictionary.TryGetValue(customerId, out customerModel))
                                {
                                    customerModel = new Customer ();
                                    customerModel.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                                    customerModel.Name = reader["Name"] == DBNull.Value ? null : reader["Name"].ToString();
                                    customerModel.Code = reader["Code"] == DBNull.Value ? null : reader["Code"].ToString();
                                    customerModel.Representative = reader["Representative"] == DBNull.Value ? null : reader["Representative"].ToString();
                                    // Active is false when NULL; otherwise Convert.ToBoolean
                                    // interprets the stored value.
                                    customerModel.Active = reader["Active"] != DBNull.Value && Convert.ToBoolean(reader["Active"]);
                                    customerModel.Observation = reader["Observation"] == DBNull.Value ? null : reader["Observation"].ToString();
                                    // LastUpdate is assigned only when present, so a NULL leaves
                                    // the model's default.
                                    if (reader["LastUpdate"] != DBNull.Value)
                                    {
                                        customerModel.LastUpdate = Convert.ToDateTime(reader["LastUpdate"]);
                                    }
                                    // Contacts are keyed by their Order value rather than their
                                    // Id. The Farm list starts empty and fills as farm ids appear
                                    // on later rows.
                                    customerModel.Contact = new Dictionary<int, Contact>();
                                    customerModel.Farm = new List<Farm>();
                                    // customerModel.Id is read from the same column as customerId,
                                    // so this key was absent in the failed lookup above. The guard
                                    // keeps Add from throwing on a duplicate key.
                                    if (!resultDictionary.ContainsKey(customerModel.Id))
                                    {
                                        resultDictionary.Add(customerModel.Id, customerModel);
                                    }
                                }

                                // A NULL ContactId (a customer without contacts) becomes 0 and
                                // skips the block. The duplicate check scans the existing contacts
                                // by Id, because the same contact repeats on every row produced by
                                // the later joins.
                                int contactId = reader["ContactId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ContactId"]);
                                if (contactId != 0 && !customerModel.Contact.Values.Any(c => c.Id == contactId))
                                {
                                    Contact contactModel = new Contact();
                                    contactModel.Id = contactId;
                                    contactModel.Name = reader["ContactName"] == DBNull.Value ? null : reader["ContactName"].ToString();
                                    contactModel.PhoneNumber = reader["ContactPhoneNumber"] == DBNull.Value ? null : reader["ContactPhoneNumber"].ToString();
                                    contactModel.Email = reader["ContactEmail"] == DBNull.Value ? null : reader["ContactEmail"].ToString();
                                    contactModel.Order = reader["ContactOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ContactOrderr"]);
                                    contactModel.Customer = customerModel;
                                    // The key is Order, so a second contact with a different Id
                                    // but the same Order is dropped. For contacts (Id 3, Order 1)
                                    // and (Id 4, Order 1), only Id 3 is kept, because ct.Id
                                    // ordering reads it first.
                                    if (!customerModel.Contact.ContainsKey(contactModel.Order))
                                    {
                                        customerModel.Contact.Add(contactModel.Order, contactModel);
                                    }
                                }

                                int addressId = reader["AddressId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["AddressId"]);
                                // Only one customer address is kept: the first non-null AddressId
                                // met in row order. Other addresses of the same customer appear on
                                // later rows but are never stored.
                                if (customerModel.Address == null && addressId != 0)
                                {
                                    Address addressModel = new Address();
                                    addressModel.Id = addressId;
                                    addressModel.Street = reader["AddressStreet"] == DBNull.Value ? null : reader["AddressStreet"].ToString();
                                    addressModel.Neighborhood = reader["AddressNeighborhood"] == DBNull.Value ? null : reader["AddressNeighborhood"].ToString();
                                    addressModel.Complement = reader["AddressComplement"] == DBNull.Value ? null : reader["AddressComplement"].ToString();
                                    addressModel.City = reader["AddressCity"] == DBNull.Value ? null : reader["AddressCity"].ToString();
                                    addressModel.State = reader["AddressState"] == DBNull.Value ? null : reader["AddressState"].ToString();
                                    addressModel.Country = reader["AddressCountry"] == DBNull.Value ? null : reader["AddressCountry"].ToString();
                                    addressModel.Order = reader["AddressOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(reader["AddressOrderr"]);
                                    addressModel.Customer = customerModel;
                                    customerModel.Address = addressModel;
                                }

                                // Farms are found by a linear scan of the customer's list. When
                                // the row has no farm, farmId is 0, nothing is created and
                                // farmModel stays null, so the formulation lookups below also
                                // yield null.
                                int farmId = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);
                                Farm farmModel = customerModel.Farm.Where(f => f.Id == farmId).FirstOrDefault();
                                if (farmModel == null && farmId != 0)
                                {
                                    farmModel = new Farm();
                                    farmModel.Id = farmId;
                                    // IsDefault is false when NULL; otherwise Convert.ToBoolean
                                    // interprets the stored value.
                                    farmModel.IsDefault = reader["FarmDefault"] != DBNull.Value && Convert.ToBoolean(reader["FarmDefault"]);
                                    farmModel.Name = reader["FarmName"] == DBNull.Value ? null : reader["FarmName"].ToString();
                                    // Each new farm gets three empty lists, one per formulation
                                    // kind, filled by the blocks below.
                                    farmModel.SupplementFormulationn = new List<SupplementFormulationn>();
                                    farmModel.RationFormulationn = new List<RationFormulationn>();
                                    farmModel.DietFormulationn = new List<DietFormulationn>();

                                    customerModel.Farm.Add(farmModel);
                                }

                                int farmAddressId = reader["FarmAddressId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmAddressId"]);
                                // Requires a farm on this row and keeps only the first farm
                                // address read for it. Later addresses of the same farm are
                                // ignored.
                                if (farmModel != null && farmAddressId != 0 && farmModel.Address == null)
                                {
                                    Address farmAddressModel = new Address();
                                    farmAddressModel.Id = farmAddressId;
                                    farmAddressModel.Street = reader["FarmAddressStreet"] == DBNull.Value ? null : reader["FarmAddressStreet"].ToString();
                                    farmAddressModel.Neighborhood = reader["FarmAddressNeighborhood"] == DBNull.Value ? null : reader["FarmAddressNeighborhood"].ToString();
                                    farmAddressModel.Complement = reader["FarmAddressComplement"] == DBNull.Value ? null : reader["FarmAddressComplement"].ToString();
                                    farmAddressModel.City = reader["FarmAddressCity"] == DBNull.Value ? null : reader["FarmAddressCity"].ToString();
                                    farmAddressModel.State = reader["FarmAddressState"] == DBNull.Value ? null : reader["FarmAddressState"].ToString();
                                    farmAddressModel.Country = reader["FarmAddressCountry"] == DBNull.Value ? null : reader["FarmAddressCountry"].ToString();
                                    farmAddressModel.Order = reader["FarmAddressOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmAddressOrderr"]);
                                    // The farm address records the customer as its owner, the same
                                    // way the customer address does.
                                    farmAddressModel.Customer = customerModel;
                                    farmModel.Address = farmAddressModel;
                                }

                                int supplementFormulationnId = reader["SupplementFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnId"]);
                                // Supplement formulations are matched within the current farm's
                                // list on SupplementFormulationnId, the sf row id, rather than on
                                // the shared formulation id.
                                SupplementFormulationn supplementFormulationnModel = farmModel == null ? null : farmModel.SupplementFormulationn.Where(s => s.SupplementFormulationnId == supplementFormulationnId).FirstOrDefault();
                                // Created once per sf id. Formulationn joins on the farm id, so an
                                // sf row only appears alongside its farm, and farmModel is set
                                // whenever this id is positive.
                                if (supplementFormulationnModel == null && supplementFormulationnId > 0)
                                {
                                    supplementFormulationnModel = new SupplementFormulationn();
                                    // Id, Name and status come from the shared Formulationn
                                    // columns; the remaining fields come from the
                                    // supplement-specific columns.
                                    supplementFormulationnModel.Id = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                    supplementFormulationnModel.Name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                    // The status is parsed from the column's text form with
                                    // Convert.ToInt32, and a NULL becomes enum value 0.
                                    supplementFormulationnModel.FormulationnStatusType = (FormulationnStatusTypeEnum)(reader["FormulationnStatusTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnStatusTypeId"].ToString()));
                                    // Farm here is a new Farm that carries only the id. It is not
                                    // the farmModel instance whose list holds this formulation.
                                    supplementFormulationnModel.Farm = new Farm();
                                    supplementFormulationnModel.Farm.Id = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);
                                    supplementFormulationnModel.SupplementFormulationnId = supplementFormulationnId;
                                    supplementFormulationnModel.BagTotal = reader["SupplementFormulationnBagTotal"] == DBNull.Value ? 0 : Convert.ToDouble(reader["SupplementFormulationnBagTotal"]);
                                    supplementFormulationnModel.MixTotal = reader["SupplementFormulationnMixTotal"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnMixTotal"]);
                                    // A NULL enum column casts to value 0. An integer with no
                                    // matching member is cast through unchanged.
                                    supplementFormulationnModel.PeriodFormulationn = (PeriodFormulationnEnum)(reader["SupplementFormulationnPeriodFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnPeriodFormulationnId"]));
                                    supplementFormulationnModel.SupplementCategory = (SupplementCategoryEnum)(reader["SupplementFormulationnCategoryId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnCategoryId"]));
                                    // ExpirationDate is assigned only when present, so a NULL
                                    // leaves the model's default.
                                    if (reader["SupplementFormulationnExpirationDate"] != DBNull.Value)
                                    {
                                        supplementFormulationnModel.ExpirationDate = Convert.ToDateTime(reader["SupplementFormulationnExpirationDate"]);
                                    }
                                    supplementFormulationnModel.Consumption = reader["SupplementFormulationnConsumption"] == DBNull.Value ? 0 : Convert.ToDouble(reader["SupplementFormulationnConsumption"]);
                                    supplementFormulationnModel.Observation = reader["SupplementFormulationnObservation"] == DBNull.Value ? null : reader["SupplementFormulationnObservation"].ToString();
                                    supplementFormulationnModel.StartWeight = reader["SupplementFormulationnStartWeight"] == DBNull.Value ? 0 : Convert.ToDouble(reader["SupplementFormulationnStartWeight"]);
                                    supplementFormulationnModel.EndWeight = reader["SupplementFormulationnEndWeight"] == DBNull.Value ? 0 : Convert.ToDouble(reader["SupplementFormulationnEndWeight"]);
                                    supplementFormulationnModel.ConfinementDay = reader["SupplementFormulationnConfinementDay"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnConfinementDay"]);
                                    supplementFormulationnModel.AnimalQuantity = reader["SupplementFormulationnAnimalQuantity"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnAnimalQuantity"]);
                                    // Food and Restriction start empty and are filled by the food
                                    // and restriction blocks on this row and later rows.
                                    supplementFormulationnModel.Food = new List<Food>();
                                    supplementFormulationnModel.Restriction = new Dictionary<int, Restriction>();
                                    farmModel.SupplementFormulationn.Add(supplementFormulationnModel);
                                }

                                int rationFormulationnId = reader["RationFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnId"]);
                                // Same find-or-create pattern as the supplement block, matched on
                                // RationFormulationnId, the rf row id.
                                RationFormulationn rationFormulationnModel = farmModel == null ? null : farmModel.RationFormulationn.Where(r => r.RationFormulationnId == rationFormulationnId).FirstOrDefault();
                                if (rationFormulationnModel == null && rationFormulationnId > 0)
                                {
                                    rationFormulationnModel = new RationFormulationn();
                                    // As with supplements, identity and status come from the
                                    // Formulationn columns and the rest from the ration columns.
                                    rationFormulationnModel.Id = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                    rationFormulationnModel.Name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                    rationFormulationnModel.FormulationnStatusType = (FormulationnStatusTypeEnum)(reader["FormulationnStatusTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnStatusTypeId"].ToString()));
                                    // Another Farm that carries only the id, separate from
                                    // farmModel.
                                    rationFormulationnModel.Farm = new Farm();
                                    rationFormulationnModel.Farm.Id = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);
                                    rationFormulationnModel.RationFormulationnId = rationFormulationnId;
                                    rationFormulationnModel.BagTotal = reader["RationFormulationnBagTotal"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RationFormulationnBagTotal"]);
                                    rationFormulationnModel.MixTotal = reader["RationFormulationnMixTotal"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnMixTotal"]);
                                    rationFormulationnModel.RationCategoryEnum = (RationCategoryEnum)(reader["RationFormulationnRationCategoryEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnRationCategoryEnum"]));
                                    // A NULL expiration date leaves the model's default.
                                    if (reader["RationFormulationnExpirationDate"] != DBNull.Value)
                                    {
                                        rationFormulationnModel.ExpirationDate = Convert.ToDateTime(reader["RationFormulationnExpirationDate"]);
                                    }
                                    rationFormulationnModel.Consumption = reader["RationFormulationnConsumption"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RationFormulationnConsumption"]);
                                    rationFormulationnModel.Observation = reader["RationFormulationnObservation"] == DBNull.Value ? null : reader["RationFormulationnObservation"].ToString();
                                    rationFormulationnModel.StartWeight = reader["RationFormulationnStartWeight"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RationFormulationnStartWeight"]);
                                    rationFormulationnModel.EndWeight = reader["RationFormulationnEndWeight"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RationFormulationnEndWeight"]);
                                    rationFormulationnModel.ConfinementDay = reader["RationFormulationnConfinementDay"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnConfinementDay"]);
                                    rationFormulationnModel.AnimalQuantity = reader["RationFormulationnAnimalQuantity"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnAnimalQuantity"]);
                                    rationFormulationnModel.Food = new List<Food>();
                                    rationFormulationnModel.Restriction = new Dictionary<int, Restriction>();
                                    farmModel.RationFormulationn.Add(rationFormulationnModel);
                                }

                                int dietFormulationnId = reader["DietFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnId"]);
                                // Same pattern again for diets, matched on DietFormulationnId, the
                                // df row id.
                                DietFormulationn dietFormulationnModel = farmModel == null ? null : farmModel.DietFormulationn.Where(r => r.DietFormulationnId == dietFormulationnId).FirstOrDefault();
                                if (dietFormulationnModel == null && dietFormulationnId > 0)
                                {
                                    dietFormulationnModel = new DietFormulationn();
                                    dietFormulationnModel.Id = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                    dietFormulationnModel.Name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                    dietFormulationnModel.FormulationnStatusType = (FormulationnStatusTypeEnum)(reader["FormulationnStatusTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnStatusTypeId"].ToString()));
                                    dietFormulationnModel.Farm = new Farm();
                                    dietFormulationnModel.Farm.Id = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);
                                    dietFormulationnModel.DietFormulationnId = dietFormulationnId;
                                    // BreedType, phase and gender are cast from integers, with
                                    // NULL becoming 0.
                                    dietFormulationnModel.BreedTypeEnum = (BreedTypeEnum)(reader["BreedTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["BreedTypeId"]));
                                    dietFormulationnModel.PhaseEnum = (PhaseEnum)(reader["DietFormulationnPhaseEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnPhaseEnum"]));
                                    dietFormulationnModel.GenderEnum = (GenderEnum)(reader["DietFormulationnGenderEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnGenderEnum"]));
                                    dietFormulationnModel.StartWeight = reader["DietFormulationnStartWeight"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnStartWeight"]);
                                    dietFormulationnModel.AverageDailyGain = reader["DietFormulationnAverageDailyGain"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnAverageDailyGain"]);
                                    dietFormulationnModel.DryMatterConsumption = reader["DietFormulationnDryMatterConsumption"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnDryMatterConsumption"]);
                                    dietFormulationnModel.EndWeight = reader["DietFormulationnEndWeight"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnEndWeight"]);
                                    // The yield, purchase, sale and cost fields are nullable
                                    // doubles. A NULL stays null here instead of becoming 0 as the
                                    // other numeric fields do, so callers can tell a missing value
                                    // from zero.
                                    dietFormulationnModel.InputYield = reader["DietFormulationnInputYield"] != DBNull.Value ? Convert.ToDouble(reader["DietFormulationnInputYield"]) : (double?)null;
                                    dietFormulationnModel.OutYield = reader["DietFormulationnOutYield"] != DBNull.Value ? Convert.ToDouble(reader["DietFormulationnOutYield"]) : (double?)null;
                                    dietFormulationnModel.Purchase = reader["DietFormulationnPurchase"] != DBNull.Value ? Convert.ToDouble(reader["DietFormulationnPurchase"]) : (double?)null;
                                    dietFormulationnModel.Sale = reader["DietFormulationnSale"] != DBNull.Value ? Convert.ToDouble(reader["DietFormulationnSale"]) : (double?)null;
                                    dietFormulationnModel.OperationalCost = reader["DietFormulationnOperationalCost"] != DBNull.Value ? Convert.ToDouble(reader["DietFormulationnOperationalCost"]) : (double?)null;
                                    dietFormulationnModel.OtherCost = reader["DietFormulationnOtherCost"] != DBNull.Value ? Convert.ToDouble(reader["DietFormulationnOtherCost"]) : (double?)null;
                                    dietFormulationnModel.Observation = reader["DietFormulationnObservation"] == DBNull.Value ? null : reader["DietFormulationnObservation"].ToString();
                                    dietFormulationnModel.AnimalQuantity = reader["DietFormulationnAnimalQuantity"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnAnimalQuantity"]);
                                    dietFormulationnModel.Food = new List<Food>();
                                    dietFormulationnModel.Restriction = new Dictionary<int, Restriction>();
                                    farmModel.DietFormulationn.Add(dietFormulationnModel);
                                }
                                
                                // formulationnId comes from fo.Id. Each formulation gets an empty
                                // food map the first time it appears, before any food on this row
                                // is looked up in it.
                                int formulationnId = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                if (formulationnId > 0 && !foodDictionary.ContainsKey(formulationnId))
                                {
                                    foodDictionary.Add(formulationnId, new Dictionary<int, Food>());
                                }

                                // Picks the model that foods and restrictions on this row attach
                                // to. The checks run in a fixed order: supplement, then ration,
                                // then diet. If one formulation id had rows of more than one kind,
                                // the supplement model would be used. The model stays null when
                                // the row has no id of any kind.
                                Formulationn formulationnModel = null;
                                if (supplementFormulationnId > 0)
                                {
                                    formulationnModel = supplementFormulationnModel;
                                }
                                else if (rationFormulationnId > 0)
                                {
                                    formulationnModel = rationFormulationnModel;
                                }else if(dietFormulationnId > 0) {
                                    formulationnModel = dietFormulationnModel;
                                }
                                // Only the first model chosen for a formulation id is recorded.
                                if (formulationnId > 0 && !formulationnDictionary.ContainsKey(formulationnId))
                                {
                                    formulationnDictionary.Add(formulationnId, formulationnModel);
                                }

                                // Every food-related id defaults to 0 on NULL. FoodBlendId and
                                // FoodAssociateId come from the FoodBlend row in which this food
                                // is the associate. So a non-zero foodAssociateId means this food
                                // is a member of blend FoodBlendId.
                                int foodId = reader["FoodId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodId"].ToString());
                                int foodAssociateId = reader["FoodAssociateId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodAssociateId"].ToString());
                                int blendId = reader["FoodBlendId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodBlendId"].ToString());
                                FoodCategoryTypeEnum FoodCategoryTypeEnumModel = (FoodCategoryTypeEnum)(reader["FoodCategoryTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodCategoryTypeId"].ToString()));
                                // Restrictions, attributes and nutrients are only read inside this
                                // block, so rows without a food skip all three.
                                if (foodId > 0)
                                {
                                    Food foodModel = null;
                                    // A food repeats on every row produced by its attributes,
                                    // nutrients, restrictions and the customer's contacts. Reusing
                                    // the stored model keeps one instance per food id within the
                                    // formulation.
                                    if (foodDictionary[formulationnId] != null && foodDictionary[formulationnId].ContainsKey(foodId))
                                    {
                                        foodModel = foodDictionary[formulationnId][foodId];
                                    }

                                    if (foodModel == null)
                                    {
                                        // The category decides the runtime type: foods in the
                                        // Blend category become Blend models that hold their
                                        // member foods.
                                        if (FoodCategoryTypeEnumModel == FoodCategoryTypeEnum.Blend)
                                        {
                                            foodModel = new Blend();
                                        }
                                        else
                                        {
                                            foodModel = new Food();
                                        }
                                        foodModel.Id = foodId;
                                        foodModel.Name = reader["FoodName"] == DBNull.Value ? null : reader["FoodName"].ToString();
                                        foodModel.Number = reader["FoodNumber"] == DBNull.Value ? null : reader["FoodNumber"].ToString();
                                        foodModel.IsSelected = reader["FoodIsSelected"] != DBNull.Value && Convert.ToBoolean(reader["FoodIsSelected"].ToString());
                                        foodModel.FoodCategory = new FoodCategory();
                                        foodModel.FoodCategory.FoodCategoryTypeEnum = FoodCategoryTypeEnumModel;
                                        // The default category id is cast to FoodCategoryTypeEnum,
                                        // the same enum used for the food's own category.
                                        foodModel.FoodCategory.FoodCategoryDefaultTypeEnum = (FoodCategoryTypeEnum)(reader["FoodCategoryDefaultTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodCategoryDefaultTypeId"].ToString()));
                                        // Attributes are keyed by type and nutrients by column
                                        // name; both are filled below on this row and later rows.
                                        foodModel.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                                        foodModel.Nutrient = new Dictionary<string, FoodNutrient>();

                                        // Placement rules: a plain food linked as a blend member
                                        // goes into that blend's Food map. A plain food without a
                                        // link goes into the formulation's Food list, and so does
                                        // every blend.
                                        if (foodModel.FoodCategory.FoodCategoryTypeEnum != FoodCategoryTypeEnum.Blend)
                                        {
                                            if (foodAssociateId != 0)
                                            {
                                                Blend blendModel = null;
                                                // Finds the blend by FoodBlendId within the same
                                                // formulation, relying on the blend's row having
                                                // been read first (see the ORDER BY). When
                                                // blendModel is null, the member is added to no
                                                // blend.
                                                if (foodDictionary[formulationnId] != null && foodDictionary[formulationnId].ContainsKey(blendId))
                                                {
                                                    blendModel = (Blend) foodDictionary[formulationnId][blendId];
                                                }
                                                if (blendModel != null)
                                                {
                                                    // Members inside a blend are keyed by
                                                    // foodModel.Unique() rather than by food id.
                                                    blendModel.Food.Add(foodModel.Unique(), foodModel);
                                                }
                                            }
                                            else
                                            {
                                                formulationnModel.Food.Add(foodModel);
                                            }
                                        }
                                        else
                                        {
                                            ((Blend)foodModel).Food = new Dictionary<string, Food>();
                                            // The blend gets its own empty member map before it is
                                            // listed in the formulation, so member rows that
                                            // follow can add to it.
                                            formulationnModel.Food.Add(foodModel);
                                        }

                                        // Registered only after placement, so the next row for
                                        // this food takes the reuse path and is not placed a
                                        // second time.
                                        foodDictionary[formulationnId].Add(foodId, foodModel);
                                    }

                                    // A restriction is keyed on RestrictionDefaultId within the
                                    // chosen formulation. The same restriction repeats across many
                                    // rows, and the find-or-create below keeps one model for it.
                                    int restrictionDefaultId = reader["RestrictionDefaultId"] == DBNull.Value ? 0 : Convert.ToInt32( reader["RestrictionDefaultId"].ToString());
                                    if (restrictionDefaultId != 0 && formulationnModel.Restriction != null)
                                    {
                                        Restriction restrictionModel = null;
                                        if (formulationnModel.Restriction.ContainsKey(restrictionDefaultId))
                                        {
                                            restrictionModel = formulationnModel.Restriction[restrictionDefaultId];
                                        }
                                        else
                                        {
                                            restrictionModel = new Restriction();
                                            formulationnModel.Restriction.Add(restrictionDefaultId, restrictionModel);
                                        }

                                        // The value type is re-read from every row, and then Min
                                        // or Max is filled according to it. Example: a row with
                                        // type Min and value 2 sets Min = 2. A later row for the
                                        // same restriction with type Max and value 8 sets Max = 8,
                                        // and because both now have values, the type becomes
                                        // MinMax.
                                        restrictionModel.Id = restrictionDefaultId;
                                        restrictionModel.RestrictionValueType = (RestrictionValueTypeEnum)(reader["RestrictionValueTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionValueTypeId"].ToString()));
                                        
                                        if (restrictionModel.RestrictionValueType == RestrictionValueTypeEnum.Max)
                                        {
                                            // A NULL RestrictionValue stores 0, not null, so the
                                            // bound still counts as present in the MinMax check
                                            // below.
                                            restrictionModel.Max = reader["RestrictionValue"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RestrictionValue"].ToString());
                                        }else if (restrictionModel.RestrictionValueType == RestrictionValueTypeEnum.Min)
                                        {
                                            restrictionModel.Min = reader["RestrictionValue"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RestrictionValue"].ToString());
                                        }

                                        // This check runs after each row, so a later Min or Max
                                        // row that reset the type is turned back into MinMax
                                        // whenever both bounds are set.
                                        if (restrictionModel.Min.HasValue && restrictionModel.Max.HasValue)
                                        {
                                            restrictionModel.RestrictionValueType = RestrictionValueTypeEnum.MinMax;
                                        }

                                        // The nutrient map is created lazily on the first row for
                                        // this restriction and reused on later rows.
                                        if (restrictionModel.Nutrient == null)
                                        {
                                            restrictionModel.Nutrient = new Dictionary<string, Nutrient>();
                                        }

                                        // Restriction nutrients are keyed by name, and only the
                                        // first row for a name creates one. The model gets the id
                                        // and nutrient type, while the name serves as the key.
                                        // Rows where the nutrient join found nothing have a NULL
                                        // name and add nothing.
                                        string nutrientName = reader["RestrictionNutrientName"] == DBNull.Value ? null : reader["RestrictionNutrientName"].ToString();
                                        if(nutrientName != null && !restrictionModel.Nutrient.ContainsKey(nutrientName)){
                                            Nutrient nutrientModel = new Nutrient();
                                            nutrientModel.Id = reader["RestrictionNutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionNutrientId"].ToString());
                                            nutrientModel.NutrientTypeEnum = (NutrientTypeEnum)(reader["RestrictionTypeNutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionTypeNutrientId"]));
                                            restrictionModel.Nutrient[nutrientName] = nutrientModel;
                                        }
                                    }

                                    // Attribute type 0 (from NULL) is skipped. Only the first row
                                    // for each type builds the attribute, and Quantity is left
                                    // unset when its column is NULL.
                                    int foodAttributeTypeId = reader["FoodAttributeTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodAttributeTypeId"]);
                                    if (foodAttributeTypeId != 0)
                                    {
                                        FoodAttributeTypeEnum foodAttributeTypeEnum = (FoodAttributeTypeEnum)foodAttributeTypeId;
                                        if (!foodModel.FoodAttribute.ContainsKey(foodAttributeTypeEnum))
                                        {
                                            FoodAttribute foodAttributeModel = new FoodAttribute();
                                            foodAttributeModel.FoodAttributeType = foodAttributeTypeEnum;
                                            if (reader["FoodAttributeQuantity"] != DBNull.Value) {
                                                foodAttributeModel.Quantity = Convert.ToDouble(reader["FoodAttributeQuantity"]);
                                            }
                                            foodModel.FoodAttribute.Add(foodAttributeTypeEnum, foodAttributeModel);
                                        }
                                        
                                    }

                                    // Nutrient models come from the shared cache, so the same
                                    // nutrient id always yields the same instance regardless of
                                    // which food or customer is being read.
                                    int nutrientId = reader["NutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["NutrientId"]);
                                    if (nutrientId != 0)
                                    {
                                        Nutrient nutrientModel = null;
                                        if (!nutrientDictionary.ContainsKey(nutrientId))
                                        {
                                            nutrientModel = new Nutrient();
                                            nutrientModel.Id = nutrientId;
                                            nutrientModel.Name = reader["NutrientName"] == DBNull.Value ? null : reader["NutrientName"].ToString();
                                            nutrientModel.ColumnName = reader["NutrientColumnName"] == DBNull.Value ? null : reader["NutrientColumnName"].ToString();
                                            nutrientDictionary.Add(nutrientModel.Id, nutrientModel);
                                        }
                                        else
                                        {
                                            nutrientModel = nutrientDictionary[nutrientId];
                                        }

                                        // FoodNutrient entries are keyed by the nutrient's
                                        // ColumnName, so two nutrients sharing a column name keep
                                        // only the first. A NULL quantity becomes 0.
                                        if (!foodModel.Nutrient.ContainsKey(nutrientModel.ColumnName))
                                        {
                                            FoodNutrient foodNutrientModel = new FoodNutrient();
                                            foodNutrientModel.Food = foodModel;
                                            foodNutrientModel.Nutrient = nutrientModel;
                                            foodNutrientModel.Quantity = reader["FoodNutrientQuantity"] == DBNull.Value ? 0 : Convert.ToDouble(reader["FoodNutrientQuantity"]);
                                            foodModel.Nutrient.Add(nutrientModel.ColumnName, foodNutrientModel);
                                        }

                                    }
                                }
                            }
                        }
                    }

                    // Returned inside the try, so the finally block runs CloseResources before the
                    // using block disposes the connection.
                    return resultDictionary;
                }
                catch (DbException ex)
                {
                    // Only DbException is wrapped, which includes SQLiteException since it derives
                    // from it. The message and the original exception are kept as the inner
                    // exception. Other exceptions, such as conversion failures from Convert,
                    // propagate unchanged.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Runs on both success and failure, before the using block disposes con.
                    CloseResources(con);
                }
            }
        }

    }
}
