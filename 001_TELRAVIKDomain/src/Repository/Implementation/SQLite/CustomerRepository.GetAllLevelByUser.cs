/*
 * Loads every customer that belongs to one user, with contacts, address, farms, farm addresses,
 * formulations, foods, food attributes and nutrients, from a single SQLite query. The query
 * flattens that whole tree into rows, and the read loop rebuilds it by looking up each level by
 * id: customer in a dictionary, farm and formulation in the parent's list, food by its Unique()
 * value. A row only creates the objects that are not yet there and adds the child values it
 * carries. A nutrient cache shared across the whole call makes foods reuse one Nutrient instance
 * per id. Database errors come back wrapped in RepositoryException.
 */
using Newtonsoft.Json;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public partial class CustomerRepository : SQLiteBaseRepository, ICustomerRepository
    {
        /// <summary>
        /// Builds the customer tree for user.Id and returns it keyed by customer id; the dictionary
        /// is empty when the user has no customers. Nothing is cached between calls, so each call
        /// runs the query again and builds new objects.
        /// </summary>
        public IDictionary<int, Customer> GetAllLevelById(User user)
        {
            // Result map, and the lookup that lets later rows for a known customer id attach to
            // the same instance instead of building a duplicate.
            IDictionary<int, Customer> lCustomerById = new Dictionary<int, Customer>();
            // Nutrients seen so far in this call, shared by all customers, farms and foods, so the
            // same nutrient id always maps to one Nutrient instance.
            IDictionary<int, Nutrient> lNutrientById = new Dictionary<int, Nutrient>();

            // The connection is created per call and disposed by the using block after the finally
            // clause below has run CloseResources.
            using (SQLiteConnection vConnection = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    // Open sits inside the try so a failure to open, which System.Data.SQLite
                    // reports as a DbException, is wrapped like any query error.
                    vConnection.Open();

                    using (var lCommand = vConnection.CreateCommand())
                    {
                        // Every join is a LEFT JOIN, so a customer with no contacts, address or
                        // farms still returns one row with NULL child columns. Rows multiply
                        // across the joined children: 2 contacts × 2 addresses × 1 farm × 1
                        // formulation × 3 foods × 2 attributes × 5 nutrients gives 2×2×1×1×3×2×5 =
                        // 120 rows for one customer, which the loop folds back into one object
                        // graph.
                        String vSQL = @"SELECT 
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
	                                                            ,fo.Id AS FormulationnId
	                                                            ,fo.Name AS FormulationnName	
	                                                            ,food.Id AS FoodId
	                                                            ,food.IsSelected AS FoodIsSelected
	                                                            ,food.Name AS FoodName
	                                                            ,food.Number AS FoodNumber
	                                                            ,food.FoodCategoryTypeId AS FoodCategoryTypeId
	                                                            ,foa.FoodAttributeTypeId AS FoodAttributeTypeId
	                                                            ,foa.Quantity AS FoodAttributeQuantity
	                                                            ,fn.Quantity AS FoodNutrientQuantity
	                                                            ,n.Id AS NutrientId
	                                                            ,n.Name AS NutrientName
	                                                            ,n.ColumnName AS NutrientColumnName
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
                                                            LEFT JOIN RationFormulationn rf
	                                                            ON fo.Id = rf.FormulationnId
                                                            LEFT JOIN SupplementFormulationn sf
	                                                            ON fo.Id = sf.FormulationnId
                                                            LEFT JOIN DietFormulationn df
	                                                            ON fo.Id = df.FormulationnId
                                                            LEFT JOIN Food food
	                                                            ON food.FormulationnId = fo.Id
                                                            LEFT JOIN FoodAttribute foa
	                                                            ON foa.FoodId = food.Id 
                                                            LEFT JOIN FoodNutrient fn 
	                                                            ON fn.FoodId = food.Id
                                                            LEFT JOIN Nutrient n
	                                                            ON n.Id = fn.NutrientId
                                                            WHERE
                                                                c.UserId = @userId;";

                        lCommand.CommandText = vSQL;
                        // The user id drives the WHERE filter, so only that user's customers are
                        // read; a null user fails here with a NullReferenceException, which the
                        // DbException catch does not wrap.
                        lCommand.Parameters.AddWithValue("userId", user.Id);

                        using (SQLiteDataReader vReader = lCommand.ExecuteReader())
                        {
                            // Rows are not assumed to come in any order; each row finds its
                            // customer, farm, formulation and food through lookups, so interleaved
                            // rows for different customers still merge correctly.
                            while (vReader.Read())
                            {
                                // Reset per row so a value from the previous row never carries
                                // over to a customer it does not belong to.
                                int vIdCustomer = 0;
                                Customer vCustomer = null;

                                // A NULL Id leaves the key at 0, which is then used like any other
                                // customer id.
                                if (vReader["Id"] != DBNull.Value)
                                {
                                    vIdCustomer = Convert.ToInt32(vReader["Id"]);
                                }

                                // On a hit, TryGetValue hands back the existing instance, and the
                                // rest of the row attaches its contact, farm and food data to it.
                                if (!lCustomerById.TryGetValue(vIdCustomer, out vCustomer))
                                {
                                    vCustomer = new Customer();
                                    vCustomer.Id = vIdCustomer;
                                    vCustomer.Code = vReader["Code"] == DBNull.Value ? null : vReader["Code"].ToString();
                                    vCustomer.Name = vReader["Name"] == DBNull.Value ? null : vReader["Name"].ToString();
                                    vCustomer.Code = vReader["Code"] == DBNull.Value ? null : vReader["Code"].ToString();
                                    vCustomer.Representative = vReader["Representative"] == DBNull.Value ? null : vReader["Representative"].ToString();
                                    // NULL reads as inactive; a non-null value goes through
                                    // Convert.ToBoolean, so a stored bool or any non-zero number
                                    // reads as true.
                                    vCustomer.Active = vReader["Active"] != DBNull.Value && Convert.ToBoolean(vReader["Active"]);
                                    vCustomer.Observation = vReader["Observation"] == DBNull.Value ? null : vReader["Observation"].ToString();
                                    
                                    // When LastUpdate is NULL the property keeps its default
                                    // value.
                                    if (vReader["LastUpdate"] != DBNull.Value)
                                    {
                                        vCustomer.LastUpdate = Convert.ToDateTime(vReader["LastUpdate"]);
                                    }

                                    // The child collections are created once, when the customer is
                                    // first seen, so every later row can add to them without a
                                    // null check; Address is left null until a row carries one.
                                    vCustomer.Contact = new Dictionary<int, Contact>();
                                    vCustomer.Farm = new List<Farm>();

                                    if (!lCustomerById.ContainsKey(vCustomer.Id))
                                    {
                                        lCustomerById.Add(vCustomer.Id, vCustomer);
                                    }
                                }

                                // A NULL ContactId, as on rows for a customer without contacts,
                                // turns into 0 and skips the contact block.
                                int vIdContact = vReader["ContactId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["ContactId"]);

                                if (vIdContact != 0)
                                {
                                    // The dictionary is keyed by the contact's Order, so a
                                    // contact repeated on later rows is found by its id among
                                    // the values and built only once.
                                    if (!vCustomer.Contact.Values.Any(c => c.Id == vIdContact))
                                    {
                                        Contact vContact = new Contact();
                                        vContact.Id = vIdContact;
                                        vContact.Name = vReader["ContactName"] == DBNull.Value ? null : vReader["ContactName"].ToString();
                                        vContact.PhoneNumber = vReader["ContactPhoneNumber"] == DBNull.Value ? null : vReader["ContactPhoneNumber"].ToString();
                                        vContact.Email = vReader["ContactEmail"] == DBNull.Value ? null : vReader["ContactEmail"].ToString();
                                        vContact.Order = vReader["ContactOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["ContactOrderr"]);
                                        // Back-reference to the shared customer instance, not a
                                        // copy.
                                        vContact.Customer = vCustomer;

                                        // A contact whose Order is already used by another contact
                                        // of this customer is not stored, and it is skipped again
                                        // on every later row that repeats it.
                                        if (!vCustomer.Contact.ContainsKey(vContact.Order))
                                        {
                                            vCustomer.Contact.Add(vContact.Order, vContact);
                                        }
                                    }
                                }

                                // A NULL AddressId becomes 0, which the check below treats as "no
                                // address on this row".
                                int vIdAddress = vReader["AddressId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["AddressId"]);

                                // Customer holds a single Address, so the first non-null address
                                // read wins; rows from other CustomerAddress links are ignored
                                // once one is set.
                                if (vCustomer.Address == null && vIdAddress != 0)
                                {
                                    Address vAddress = new Address();
                                    vAddress.Id = vIdAddress;
                                    vAddress.Street = vReader["AddressStreet"] == DBNull.Value ? null : vReader["AddressStreet"].ToString();
                                    vAddress.Neighborhood = vReader["AddressNeighborhood"] == DBNull.Value ? null : vReader["AddressNeighborhood"].ToString();
                                    vAddress.Complement = vReader["AddressComplement"] == DBNull.Value ? null : vReader["AddressComplement"].ToString();
                                    vAddress.City = vReader["AddressCity"] == DBNull.Value ? null : vReader["AddressCity"].ToString();
                                    vAddress.State = vReader["AddressState"] == DBNull.Value ? null : vReader["AddressState"].ToString();
                                    vAddress.Country = vReader["AddressCountry"] == DBNull.Value ? null : vReader["AddressCountry"].ToString();
                                    vAddress.Order = vReader["AddressOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["AddressOrderr"]);
                                    // The address points back to the owning customer instance.
                                    vAddress.Customer = vCustomer;
                                    vCustomer.Address = vAddress;
                                }

                                // A NULL FarmId becomes 0; farms are only added with a non-zero
                                // id, so the lookup below finds nothing for 0 and vFarm stays null
                                // on rows without a farm.
                                int vIdFarm = vReader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["FarmId"]);
                                // Linear search through the customer's farms, run on every row;
                                // the shared instance it returns is what the formulation lookups
                                // below use.
                                Farm vFarm = vCustomer.Farm.Where(f => f.Id == vIdFarm).FirstOrDefault();

                                // A new farm gets empty formulation lists here so the formulation
                                // blocks below can add to them without a null check.
                                if (vFarm == null && vIdFarm != 0)
                                {
                                    vFarm = new Farm();
                                    vFarm.Id = vIdFarm;
                                    // NULL reads as not default; otherwise the value goes through
                                    // Convert.ToBoolean.
                                    vFarm.IsDefault = vReader["FarmDefault"] != DBNull.Value && Convert.ToBoolean(vReader["FarmDefault"]);
                                    vFarm.Name = vReader["FarmName"] == DBNull.Value ? null : vReader["FarmName"].ToString();
                                    vFarm.SupplementFormulationn = new List<SupplementFormulationn>();
                                    vFarm.RationFormulationn = new List<RationFormulationn>();
                                    vFarm.DietFormulationn = new List<DietFormulationn>();
                                    vCustomer.Farm.Add(vFarm);
                                }

                                // A NULL FarmAddressId becomes 0, meaning this row has no farm
                                // address.
                                int vIdFarmAddress = vReader["FarmAddressId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["FarmAddressId"]);

                                // Like the customer address, the first farm address read is kept
                                // and later ones for the same farm are ignored.
                                if (vFarm != null && vIdFarmAddress != 0 && vFarm.Address == null)
                                {
                                    Address vFarmAddress = new Address();
                                    vFarmAddress.Id = vIdFarmAddress;
                                    vFarmAddress.Street = vReader["FarmAddressStreet"] == DBNull.Value ? null : vReader["FarmAddressStreet"].ToString();
                                    vFarmAddress.Neighborhood = vReader["FarmAddressNeighborhood"] == DBNull.Value ? null : vReader["FarmAddressNeighborhood"].ToString();
                                    vFarmAddress.Complement = vReader["FarmAddressComplement"] == DBNull.Value ? null : vReader["FarmAddressComplement"].ToString();
                                    vFarmAddress.City = vReader["FarmAddressCity"] == DBNull.Value ? null : vReader["FarmAddressCity"].ToString();
                                    vFarmAddress.State = vReader["FarmAddressState"] == DBNull.Value ? null : vReader["FarmAddressState"].ToString();
                                    vFarmAddress.Country = vReader["FarmAddressCountry"] == DBNull.Value ? null : vReader["FarmAddressCountry"].ToString();
                                    vFarmAddress.Order = vReader["FarmAddressOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["FarmAddressOrderr"]);
                                    // The farm address's Customer is set to the owning customer;
                                    // the farm itself is not linked from the address.
                                    vFarmAddress.Customer = vCustomer;
                                    vFarm.Address = vFarmAddress;
                                }

                                // sf.Id, not the shared formulation id, is what tells supplement
                                // formulations apart within a farm.
                                int vIdSupplementFormulationn = vReader["SupplementFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["SupplementFormulationnId"]);
                                // With no farm on the row the lookup is skipped and the value is
                                // null. Since entries are only added with an id above 0, a row
                                // without a supplement also yields null, and that null steers
                                // where the food below goes.
                                SupplementFormulationn vSupplementFormulationn = vFarm == null ? null : vFarm.SupplementFormulationn.Where(s => s.SupplementFormulationnId == vIdSupplementFormulationn).FirstOrDefault();

                                // Uses > 0, so zero and negative ids are both treated as absent,
                                // unlike the != 0 checks used for contacts, addresses and farms.
                                if (vSupplementFormulationn == null && vIdSupplementFormulationn > 0)
                                {
                                    vSupplementFormulationn = new SupplementFormulationn();
                                    // Id and Name come from the Formulationn row (fo), while
                                    // SupplementFormulationnId holds the sf.Id used for the lookup
                                    // above, so the object carries both ids.
                                    vSupplementFormulationn.Id = vReader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["FormulationnId"]);
                                    vSupplementFormulationn.Name = vReader["FormulationnName"] == DBNull.Value ? null : vReader["FormulationnName"].ToString();
                                    // The formulation's Farm is a new Farm that carries only the
                                    // id read from the row, not the vFarm instance built above, so
                                    // its name, address and lists are not filled.
                                    vSupplementFormulationn.Farm = new Farm();
                                    vSupplementFormulationn.Farm.Id = vReader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["FarmId"]);
                                    vSupplementFormulationn.SupplementFormulationnId = vIdSupplementFormulationn;
                                    vSupplementFormulationn.BagTotal = vReader["SupplementFormulationnBagTotal"] == DBNull.Value ? 0 : Convert.ToDouble(vReader["SupplementFormulationnBagTotal"]);
                                    vSupplementFormulationn.MixTotal = vReader["SupplementFormulationnMixTotal"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["SupplementFormulationnMixTotal"]);
                                    // NULL maps to enum value 0; the cast accepts any integer,
                                    // even one with no named member in the enum.
                                    vSupplementFormulationn.PeriodFormulationn = (PeriodFormulationnEnum)(vReader["SupplementFormulationnPeriodFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["SupplementFormulationnPeriodFormulationnId"]));
                                    vSupplementFormulationn.SupplementCategory = (SupplementCategoryEnum)(vReader["SupplementFormulationnCategoryId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["SupplementFormulationnCategoryId"]));

                                    // When the expiration date is NULL the property keeps its
                                    // default value.
                                    if (vReader["SupplementFormulationnExpirationDate"] != DBNull.Value)
                                    {
                                        vSupplementFormulationn.ExpirationDate = Convert.ToDateTime(vReader["SupplementFormulationnExpirationDate"]);
                                    }

                                    vSupplementFormulationn.Consumption = vReader["SupplementFormulationnConsumption"] == DBNull.Value ? 0 : Convert.ToDouble(vReader["SupplementFormulationnConsumption"]);
                                    vSupplementFormulationn.Observation = vReader["SupplementFormulationnObservation"] == DBNull.Value ? null : vReader["SupplementFormulationnObservation"].ToString();
                                    // An empty food list is created for the new formulation so
                                    // foods from this and later rows can be added.
                                    vSupplementFormulationn.Food = new List<Food>();
                                    vFarm.SupplementFormulationn.Add(vSupplementFormulationn);
                                }

                                // rf.Id identifies the ration formulation within the farm, the
                                // same way sf.Id does for supplements.
                                int vIdRationFormulationn = vReader["RationFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["RationFormulationnId"]);
                                // Null when there is no farm or no ration on this row, because
                                // entries are only added with an id above 0.
                                RationFormulationn vRationFormulationn = vFarm == null ? null : vFarm.RationFormulationn.Where(r => r.RationFormulationnId == vIdRationFormulationn).FirstOrDefault();

                                if (vRationFormulationn == null && vIdRationFormulationn > 0)
                                {
                                    vRationFormulationn = new RationFormulationn();
                                    // As with supplements, Id and Name come from the shared
                                    // Formulationn row and RationFormulationnId holds rf.Id.
                                    vRationFormulationn.Id = vReader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["FormulationnId"]);
                                    vRationFormulationn.Name = vReader["FormulationnName"] == DBNull.Value ? null : vReader["FormulationnName"].ToString();
                                    // Again only the farm id is kept on this new Farm, not a
                                    // reference to vFarm.
                                    vRationFormulationn.Farm = new Farm();
                                    vRationFormulationn.Farm.Id = vReader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["FarmId"]);
                                    vRationFormulationn.RationFormulationnId = vIdRationFormulationn;
                                    vRationFormulationn.BagTotal = vReader["RationFormulationnBagTotal"] == DBNull.Value ? 0 : Convert.ToDouble(vReader["RationFormulationnBagTotal"]);
                                    vRationFormulationn.MixTotal = vReader["RationFormulationnMixTotal"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["RationFormulationnMixTotal"]);
                                    // NULL maps to category 0; any stored integer is cast as is.
                                    vRationFormulationn.RationCategoryEnum = (RationCategoryEnum)(vReader["RationFormulationnRationCategoryEnum"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["RationFormulationnRationCategoryEnum"]));

                                    // When the expiration date is NULL the property keeps its
                                    // default value.
                                    if (vReader["RationFormulationnExpirationDate"] != DBNull.Value)
                                    {
                                        vRationFormulationn.ExpirationDate = Convert.ToDateTime(vReader["RationFormulationnExpirationDate"]);
                                    }

                                    vRationFormulationn.Consumption = vReader["RationFormulationnConsumption"] == DBNull.Value ? 0 : Convert.ToDouble(vReader["RationFormulationnConsumption"]);
                                    vRationFormulationn.Observation = vReader["RationFormulationnObservation"] == DBNull.Value ? null : vReader["RationFormulationnObservation"].ToString();
                                    vRationFormulationn.Food = new List<Food>();
                                    vFarm.RationFormulationn.Add(vRationFormulationn);
                                }

                                // df.Id identifies the diet formulation within the farm.
                                int vIdDietFormulationn = vReader["DietFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["DietFormulationnId"]);
                                // Null when there is no farm or no diet on this row.
                                DietFormulationn vDietFormulationn = vFarm == null ? null : vFarm.DietFormulationn.Where(r => r.DietFormulationnId == vIdDietFormulationn).FirstOrDefault();

                                if (vDietFormulationn == null && vIdDietFormulationn > 0)
                                {
                                    vDietFormulationn = new DietFormulationn();
                                    // Id and Name come from the shared Formulationn row and
                                    // DietFormulationnId holds df.Id.
                                    vDietFormulationn.Id = vReader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["FormulationnId"]);
                                    vDietFormulationn.Name = vReader["FormulationnName"] == DBNull.Value ? null : vReader["FormulationnName"].ToString();
                                    vDietFormulationn.Farm = new Farm();
                                    vDietFormulationn.Farm.Id = vReader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["FarmId"]);
                                    vDietFormulationn.DietFormulationnId = vIdDietFormulationn;
                                    // The query aliases df.BreedTypeId as BreedTypeId without the
                                    // DietFormulationn prefix, so the column is read under that
                                    // name.
                                    vDietFormulationn.BreedTypeEnum = (BreedTypeEnum)(vReader["BreedTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["BreedTypeId"]));
                                    vDietFormulationn.PhaseEnum = (PhaseEnum)(vReader["DietFormulationnPhaseEnum"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["DietFormulationnPhaseEnum"]));
                                    vDietFormulationn.GenderEnum = (GenderEnum)(vReader["DietFormulationnGenderEnum"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["DietFormulationnGenderEnum"]));
                                    // Each numeric diet field reads as 0 when its column is NULL,
                                    // so a missing value and a real zero cannot be told apart
                                    // afterwards.
                                    vDietFormulationn.StartWeight = vReader["DietFormulationnStartWeight"] == DBNull.Value ? 0 : Convert.ToDouble(vReader["DietFormulationnStartWeight"]);
                                    vDietFormulationn.AverageDailyGain = vReader["DietFormulationnAverageDailyGain"] == DBNull.Value ? 0 : Convert.ToDouble(vReader["DietFormulationnAverageDailyGain"]);
                                    vDietFormulationn.DryMatterConsumption = vReader["DietFormulationnDryMatterConsumption"] == DBNull.Value ? 0 : Convert.ToDouble(vReader["DietFormulationnDryMatterConsumption"]);
                                    vDietFormulationn.EndWeight = vReader["DietFormulationnEndWeight"] == DBNull.Value ? 0 : Convert.ToDouble(vReader["DietFormulationnEndWeight"]);
                                    vDietFormulationn.InputYield = vReader["DietFormulationnInputYield"] == DBNull.Value ? 0 : Convert.ToDouble(vReader["DietFormulationnInputYield"]);
                                    vDietFormulationn.OutYield = vReader["DietFormulationnOutYield"] == DBNull.Value ? 0 : Convert.ToDouble(vReader["DietFormulationnOutYield"]);
                                    vDietFormulationn.Purchase = vReader["DietFormulationnPurchase"] == DBNull.Value ? 0 : Convert.ToDouble(vReader["DietFormulationnPurchase"]);
                                    vDietFormulationn.Sale = vReader["DietFormulationnSale"] == DBNull.Value ? 0 : Convert.ToDouble(vReader["DietFormulationnSale"]);
                                    vDietFormulationn.OperationalCost = vReader["DietFormulationnOperationalCost"] == DBNull.Value ? 0 : Convert.ToDouble(vReader["DietFormulationnOperationalCost"]);
                                    vDietFormulationn.OtherCost = vReader["DietFormulationnOtherCost"] == DBNull.Value ? 0 : Convert.ToDouble(vReader["DietFormulationnOtherCost"]);
                                    vDietFormulationn.Observation = vReader["DietFormulationnObservation"] == DBNull.Value ? null : vReader["DietFormulationnObservation"].ToString();
                                    vDietFormulationn.AnimalQuantity = vReader["DietFormulationnAnimalQuantity"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["DietFormulationnAnimalQuantity"]);
                                    vDietFormulationn.Food = new List<Food>();
                                    vFarm.DietFormulationn.Add(vDietFormulationn);
                                }

                                // The food id is converted from the value's text rather than from
                                // the raw value.
                                int vIdFood = vReader["FoodId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["FoodId"].ToString());

                                // Zero or negative ids mean the row carries no food, as on
                                // formulations without foods or rows without any formulation.
                                if (vIdFood > 0)
                                {
                                    // A candidate Food is built on every food row before the
                                    // duplicate check, because the check compares candidates by
                                    // the value Unique() returns.
                                    Food vFood = new Food();
                                    vFood.Id = vIdFood;
                                    vFood.Name = vReader["FoodName"] == DBNull.Value ? null : vReader["FoodName"].ToString();
                                    vFood.Number = vReader["FoodNumber"] == DBNull.Value ? null : vReader["FoodNumber"].ToString();
                                    // This conversion goes through the value's text, so it
                                    // succeeds only when that text is "True" or "False" in any
                                    // letter case.
                                    vFood.IsSelected = vReader["FoodIsSelected"] != DBNull.Value && Convert.ToBoolean(vReader["FoodIsSelected"].ToString());
                                    vFood.FoodCategory = new FoodCategory();
                                    // FoodCategory is created with only its type enum set; NULL
                                    // maps to 0.
                                    vFood.FoodCategory.FoodCategoryTypeEnum = (FoodCategoryTypeEnum)(vReader["FoodCategoryTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["FoodCategoryTypeId"].ToString()));
                                    Formulationn vFormulationn = null;
                                    Food vFoodTemp = null;

                                    // The food goes to the first formulation found on this row, in
                                    // the order supplement, ration, diet. Since all three tables
                                    // join on fo.Id, a formulation with rows in both
                                    // SupplementFormulationn and RationFormulationn gets its foods
                                    // under the supplement only.
                                    if (vSupplementFormulationn != null)
                                    {
                                        // Foods within a formulation are matched by Unique(), not
                                        // by Id.
                                        vFoodTemp = vSupplementFormulationn.Food.Where(fo => fo.Unique() == vFood.Unique()).FirstOrDefault();
                                        vFormulationn = vSupplementFormulationn;
                                    }
                                    else if (vRationFormulationn != null)
                                    {
                                        vFoodTemp = vRationFormulationn.Food.Where(fo => fo.Unique() == vFood.Unique()).FirstOrDefault();
                                        vFormulationn = vRationFormulationn;
                                    }
                                    else if (vDietFormulationn != null)
                                    {
                                        vFoodTemp = vDietFormulationn.Food.Where(fo => fo.Unique() == vFood.Unique()).FirstOrDefault();
                                        vFormulationn = vDietFormulationn;
                                    }

                                    // Only a food not yet in the list gets new attribute and
                                    // nutrient dictionaries and is added to the formulation.
                                    if (vFoodTemp == null)
                                    {
                                        vFood.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                                        vFood.Nutrient = new Dictionary<string, FoodNutrient>();
                                        vFormulationn.Food.Add(vFood);
                                    }
                                    else
                                    {
                                        // For a food already in the list the row switches to that
                                        // stored instance, so the attribute and nutrient below are
                                        // added to it and the freshly built candidate is dropped.
                                        vFood = vFoodTemp;
                                    }

                                    // A NULL attribute type becomes 0 and skips the attribute
                                    // block.
                                    int vIdFoodAttributeType = vReader["FoodAttributeTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["FoodAttributeTypeId"]);

                                    if (vIdFoodAttributeType != 0)
                                    {
                                        // The stored integer is cast to the enum as is.
                                        FoodAttributeTypeEnum vFoodAttributeTypeEnum = (FoodAttributeTypeEnum)vIdFoodAttributeType;

                                        // A food's attributes repeat once for each of its nutrient
                                        // rows (2 attributes × 5 nutrients gives 10 rows), so
                                        // keying by type keeps one entry per type and the first
                                        // quantity read wins.
                                        if (!vFood.FoodAttribute.ContainsKey(vFoodAttributeTypeEnum))
                                        {
                                            FoodAttribute vFoodAttribute = new FoodAttribute();
                                            vFoodAttribute.FoodAttributeType = vFoodAttributeTypeEnum;

                                            // When the quantity is NULL it keeps its default
                                            // value.
                                            if (vReader["FoodAttributeQuantity"] != DBNull.Value)
                                            {
                                                vFoodAttribute.Quantity = Convert.ToDouble(vReader["FoodAttributeQuantity"]);
                                            }

                                            vFood.FoodAttribute.Add(vFoodAttributeTypeEnum, vFoodAttribute);
                                        }
                                    }

                                    // A NULL NutrientId becomes 0, meaning the row carries no
                                    // nutrient for this food.
                                    int vIdNutrient = vReader["NutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(vReader["NutrientId"]);

                                    if (vIdNutrient != 0)
                                    {
                                        Nutrient vNutrientTemp = null;

                                        // The first row seen for a nutrient id decides its Name
                                        // and ColumnName for the whole call.
                                        if (!lNutrientById.ContainsKey(vIdNutrient))
                                        {
                                            vNutrientTemp = new Nutrient();
                                            vNutrientTemp.Id = vIdNutrient;
                                            vNutrientTemp.Name = vReader["NutrientName"] == DBNull.Value ? null : vReader["NutrientName"].ToString();
                                            vNutrientTemp.ColumnName = vReader["NutrientColumnName"] == DBNull.Value ? null : vReader["NutrientColumnName"].ToString();
                                            lNutrientById.Add(vNutrientTemp.Id, vNutrientTemp);
                                        }
                                        else
                                        {
                                            // Reuses the cached instance so every FoodNutrient for
                                            // this id points to the same Nutrient.
                                            vNutrientTemp = lNutrientById[vIdNutrient];
                                        }

                                        // Food nutrients are keyed by ColumnName, not by id, so a
                                        // second nutrient with the same column name keeps the
                                        // first entry; the repeats caused by the attribute join
                                        // are dropped here too.
                                        if (!vFood.Nutrient.ContainsKey(vNutrientTemp.ColumnName))
                                        {
                                            FoodNutrient vFoodNutrient = new FoodNutrient();
                                            vFoodNutrient.Food = vFood;
                                            vFoodNutrient.Nutrient = vNutrientTemp;
                                            // A NULL quantity is stored as 0.
                                            vFoodNutrient.Quantity = vReader["FoodNutrientQuantity"] == DBNull.Value ? 0 : Convert.ToDouble(vReader["FoodNutrientQuantity"]);
                                            vFood.Nutrient.Add(vNutrientTemp.ColumnName, vFoodNutrient);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (DbException ex)
                {                    
                    // Only DbException is wrapped, keeping its message and inner exception;
                    // conversion errors from Convert (FormatException, InvalidCastException) and
                    // null references pass through unchanged.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Runs on success and on failure, before the using block disposes the
                    // connection.
                    CloseResources(vConnection);
                }
            }

            // Keys are customer ids; each value is the fully linked customer built from all rows
            // with that id.
            return lCustomerById;
        }
    }
}
