/*
 * Loads the customers whose UserId matches one user from a SQLite database, with their contacts,
 * an address, farms, farm addresses, formulations, foods, food attributes and nutrients, all in a
 * single joined query. The LEFT JOINs flatten that tree into one row per combination of child
 * records. GetAllLevelByCode reads the rows once and rebuilds the object graph, looking up each
 * level's existing object before creating one, so repeated parent columns do not create
 * duplicates. Customers are collected in a dictionary keyed by code, and nutrients in a second
 * dictionary shared across all foods of the call. A DbException is rewrapped as
 * RepositoryException, and CloseResources receives the connection whether or not the read
 * succeeded.
 */
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public partial class CustomerRepository : SQLiteBaseRepository, ICustomerRepository
    {
        /// <summary>
        /// Returns the user's customers keyed by Code, with a null code stored under the empty
        /// string. The whole graph is built in memory during one pass over the reader, into
        /// dictionaries created fresh for each call. user must not be null, because its Id is read
        /// when the query parameter is bound.
        /// </summary>
        public IDictionary<string, Customer> GetAllLevelByCode(User user)
        {
            // Serves as both the result and the lookup index. Rows are matched to their customer
            // by code, so two customers sharing a code, or both having a null code, merge into
            // whichever one was read first, and the second one's contacts and farms attach to it.
            var customerByCode = new Dictionary<string, Customer>();
            // Nutrient cache that lives for this call only. Each nutrient id gets one Nutrient
            // object, and every FoodNutrient that refers to that id reuses it, so a nutrient
            // appearing under many foods is shared rather than rebuilt.
            var nutrientById = new Dictionary<Int32, Nutrient>();

            // The connection string is looked up through GetConnectionString using
            // _connectionName. The using block disposes the connection after the finally block has
            // called CloseResources.
            using (var connection = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    // Opening inside the try means a DbException raised by Open is wrapped as
                    // RepositoryException as well.
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        // Every join is a LEFT JOIN, so a customer with no contacts, address or
                        // farms still yields one row with NULL child columns. Address is joined
                        // twice, as a for the customer and as af for the farm. Children multiply
                        // the rows: a customer with 2 contacts, 1 address and 3 farms gives 2 × 1
                        // × 3 = 6 rows before the formulation joins. A food with 2 attributes and
                        // 4 nutrients gives 2 × 4 = 8 rows, with each attribute repeated 4 times.
                        // There is no ORDER BY, so SQLite decides which row comes first.
                        command.CommandText =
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
                        // Only customers whose UserId equals user.Id are selected. A user with
                        // none gets an empty dictionary back.
                        command.Parameters.AddWithValue("userId", user.Id);

                        // The reader is disposed before the connection. All mapping happens inside
                        // the loop while the reader is open.
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            // Each row is handled top-down: customer, contact, customer address,
                            // farm and farm address. Only when the row has a farm does it go on to
                            // the three formulation kinds and then a food with at most one
                            // attribute and one nutrient. At each level the code first looks for
                            // an object already built from an earlier row.
                            while (reader.Read())
                            {
                                // DBNull is mapped to null here; a null code is keyed as an empty string.
                                var code = reader["Code"] == DBNull.Value ? null : reader["Code"].ToString();
                                Customer customer;
                                // A customer is created only on the first row carrying its code;
                                // later rows reuse it and go on to add children. Example: rows
                                // with codes 'A', 'A' and null produce two entries, 'A' and the
                                // empty string.
                                if (!customerByCode.TryGetValue(code ?? string.Empty, out customer))
                                {
                                    customer = new Customer();

                                    // Throughout, a NULL numeric column becomes 0, NULL text
                                    // becomes null and a NULL flag becomes false. Callers
                                    // therefore cannot tell a stored 0 from a missing value.
                                    customer.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]); ;
                                    customer.Code = code;
                                    customer.Name = reader["Name"] == DBNull.Value ? null : reader["Name"].ToString();
                                    customer.Code = reader["Code"] == DBNull.Value ? null : reader["Code"].ToString();
                                    customer.Representative = reader["Representative"] == DBNull.Value ? null : reader["Representative"].ToString();
                                    // Active is false for a NULL column and for a stored false
                                    // value. Convert.ToBoolean also accepts an integer value,
                                    // where nonzero counts as true.
                                    customer.Active = reader["Active"] != DBNull.Value && Convert.ToBoolean(reader["Active"]);
                                    customer.Observation = reader["Observation"] == DBNull.Value ? null : reader["Observation"].ToString();
                                    // LastUpdate is assigned only when the column is present, so a
                                    // NULL leaves the property at its default.
                                    if (reader["LastUpdate"] != DBNull.Value)
                                    {
                                        customer.LastUpdate = Convert.ToDateTime(reader["LastUpdate"]);
                                    }
                                    // Both collections are created together with the customer so
                                    // later rows can add to them without null checks. Contacts are
                                    // keyed by their Order value, not by their Id.
                                    customer.Contact = new Dictionary<int, Contact>();
                                    customer.Farm = new List<Farm>();

                                    // Uses the same key as the lookup above, with a null code
                                    // stored as the empty string.
                                    if (!customerByCode.ContainsKey(customer.Code ?? string.Empty))
                                    {
                                        customerByCode.Add(customer.Code ?? string.Empty, customer);
                                    }
                                }

                                // ContactId is 0 on rows where the LEFT JOIN found no contact, and
                                // the next check treats 0 as no contact.
                                var contactId = reader["ContactId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ContactId"]);
                                // The duplicate check scans the existing contacts by Id. It is
                                // needed because the same contact repeats on every row produced by
                                // the customer's other children.
                                if (contactId != 0 && !customer.Contact.Values.Any(c => c.Id == contactId))
                                {
                                    var contact = new Contact();

                                    contact.Id = contactId;
                                    contact.Name = reader["ContactName"] == DBNull.Value ? null : reader["ContactName"].ToString();
                                    contact.PhoneNumber = reader["ContactPhoneNumber"] == DBNull.Value ? null : reader["ContactPhoneNumber"].ToString();
                                    contact.Email = reader["ContactEmail"] == DBNull.Value ? null : reader["ContactEmail"].ToString();
                                    // A NULL Orderr becomes 0, and that value becomes the
                                    // contact's dictionary key.
                                    contact.Order = reader["ContactOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ContactOrderr"]);
                                    contact.Customer = customer;

                                    // Only one contact per Order value is kept. If contacts 7 and
                                    // 8 both have Order 1, whichever row comes first wins and the
                                    // other is dropped without error. Because the dropped contact
                                    // never enters the dictionary, the Id check above lets it
                                    // through again, so it is rebuilt and discarded on each of its
                                    // rows.
                                    if (!customer.Contact.ContainsKey(contact.Order))
                                    {
                                        customer.Contact.Add(contact.Order, contact);
                                    }
                                }

                                // Only one customer address is kept. The first row with a non-null
                                // AddressId sets it; later rows find Address already set and skip
                                // the block, so any further addresses are ignored.
                                var addressId = reader["AddressId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["AddressId"]);
                                if (customer.Address == null && addressId != 0)
                                {
                                    var address = new Address();

                                    address.Id = addressId;
                                    address.Street = reader["AddressStreet"] == DBNull.Value ? null : reader["AddressStreet"].ToString();
                                    address.Neighborhood = reader["AddressNeighborhood"] == DBNull.Value ? null : reader["AddressNeighborhood"].ToString();
                                    address.Complement = reader["AddressComplement"] == DBNull.Value ? null : reader["AddressComplement"].ToString();
                                    address.City = reader["AddressCity"] == DBNull.Value ? null : reader["AddressCity"].ToString();
                                    address.State = reader["AddressState"] == DBNull.Value ? null : reader["AddressState"].ToString();
                                    address.Country = reader["AddressCountry"] == DBNull.Value ? null : reader["AddressCountry"].ToString();
                                    address.Order = reader["AddressOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(reader["AddressOrderr"]);
                                    address.Customer = customer;

                                    customer.Address = address;
                                }

                                // FarmId is 0 on rows for a customer with no farms.
                                var farmId = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);
                                // Searches the customer's farms by Id. When farmId is 0 nothing
                                // matches, because farms are added only for nonzero ids, so farm
                                // stays null.
                                Farm farm = customer.Farm.Where(f => f.Id == farmId).FirstOrDefault();
                                // A farm is created only for a nonzero id not yet in the list.
                                // Each farm therefore appears once, however many formulation and
                                // food rows follow it.
                                if (farm == null && farmId != 0)
                                {
                                    farm = new Farm();

                                    farm.Id = farmId;
                                    // IsDefault follows the same rule as Active: NULL means false.
                                    farm.IsDefault = reader["FarmDefault"] != DBNull.Value && Convert.ToBoolean(reader["FarmDefault"]);
                                    farm.Name = reader["FarmName"] == DBNull.Value ? null : reader["FarmName"].ToString();
                                    // Each farm gets three separate formulation lists. A
                                    // formulation row is sorted into them according to which of
                                    // the supplement, ration and diet ids it carries.
                                    farm.SupplementFormulationn = new List<SupplementFormulationn>();
                                    farm.RationFormulationn = new List<RationFormulationn>();
                                    farm.DietFormulationn = new List<DietFormulationn>();

                                    customer.Farm.Add(farm);
                                }

                                // The farm address comes from the second Address join, af, through
                                // FarmAddress.
                                var farmAddressId = reader["FarmAddressId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmAddressId"]);
                                // Requires a farm on this row. The farm.Address == null test means
                                // only the first farm address row is used for each farm.
                                if (farm != null && farmAddressId != 0 && farm.Address == null)
                                {
                                    var address = new Address();
                                    address.Id = farmAddressId;
                                    address.Street = reader["FarmAddressStreet"] == DBNull.Value ? null : reader["FarmAddressStreet"].ToString();
                                    address.Neighborhood = reader["FarmAddressNeighborhood"] == DBNull.Value ? null : reader["FarmAddressNeighborhood"].ToString();
                                    address.Complement = reader["FarmAddressComplement"] == DBNull.Value ? null : reader["FarmAddressComplement"].ToString();
                                    address.City = reader["FarmAddressCity"] == DBNull.Value ? null : reader["FarmAddressCity"].ToString();
                                    address.State = reader["FarmAddressState"] == DBNull.Value ? null : reader["FarmAddressState"].ToString();
                                    address.Country = reader["FarmAddressCountry"] == DBNull.Value ? null : reader["FarmAddressCountry"].ToString();
                                    address.Order = reader["FarmAddressOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmAddressOrderr"]);
                                    // The farm's address points back to the owning customer, not
                                    // to the farm.
                                    address.Customer = customer;

                                    farm.Address = address;
                                }

                                // Formulation and food joins hang off the farm, so a row without a
                                // farm carries no such data and its processing ends here.
                                if (farm == null)
                                {
                                    continue;
                                }

                                // Supplement, ration and diet rows are all reached through the
                                // same Formulationn row fo. Any combination of the three may be
                                // present on one row.
                                var supplementFormulationnId = reader["SupplementFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnId"]);
                                // Matched by the supplement table's own id, not by the formulation
                                // id. With id 0 nothing matches, so supplementFormulation is null
                                // on rows without a supplement.
                                SupplementFormulationn supplementFormulation = farm.SupplementFormulationn.Where(s => s.SupplementFormulationnId == supplementFormulationnId).FirstOrDefault();
                                // Created once per supplement id per farm. The same supplement
                                // repeats on every food, attribute and nutrient row beneath it.
                                if (supplementFormulation == null && supplementFormulationnId > 0)
                                {
                                    supplementFormulation = new SupplementFormulationn();

                                    // Id and Name come from the shared Formulationn columns, while
                                    // SupplementFormulationnId holds the child table's id, so the
                                    // object carries both ids.
                                    supplementFormulation.Id = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                    supplementFormulation.Name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                    // Farm here is a new Farm holding only the Id, not the farm
                                    // object built above. Its name, address and lists are
                                    // therefore not filled.
                                    supplementFormulation.Farm = new Farm();
                                    supplementFormulation.Farm.Id = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);
                                    supplementFormulation.SupplementFormulationnId = supplementFormulationnId;
                                    // These nullable numbers are set to 0 rather than null when
                                    // the column is NULL, so each of them has a value after this
                                    // block.
                                    supplementFormulation.BagTotal = reader["SupplementFormulationnBagTotal"] == DBNull.Value ? (double?)0 : Convert.ToDouble(reader["SupplementFormulationnBagTotal"]);
                                    supplementFormulation.MixTotal = reader["SupplementFormulationnMixTotal"] == DBNull.Value ? (int?)0 : Convert.ToInt32(reader["SupplementFormulationnMixTotal"]);
                                    // A NULL enum column becomes enum value 0. The integer is cast
                                    // without a range check, so a stored value with no named
                                    // member is kept as a bare number.
                                    supplementFormulation.PeriodFormulationn = (Enums.PeriodFormulationnEnum)(reader["SupplementFormulationnPeriodFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnPeriodFormulationnId"]));
                                    supplementFormulation.SupplementCategory = (Enums.SupplementCategoryEnum)(reader["SupplementFormulationnCategoryId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnCategoryId"]));
                                    // ExpirationDate is assigned only when present and otherwise
                                    // keeps its default.
                                    if (reader["SupplementFormulationnExpirationDate"] != DBNull.Value)
                                    {
                                        supplementFormulation.ExpirationDate = Convert.ToDateTime(reader["SupplementFormulationnExpirationDate"]);
                                    }
                                    supplementFormulation.Consumption = reader["SupplementFormulationnConsumption"] == DBNull.Value ? (double?)0 : Convert.ToDouble(reader["SupplementFormulationnConsumption"]);
                                    supplementFormulation.Observation = reader["SupplementFormulationnObservation"] == DBNull.Value ? null : reader["SupplementFormulationnObservation"].ToString();
                                    supplementFormulation.Food = new List<Food>();
                                    farm.SupplementFormulationn.Add(supplementFormulation);
                                }

                                // Ration formulations follow the supplement pattern. They are
                                // found by RationFormulationnId within this farm, created once,
                                // and given a stub Farm with only the Id.
                                var rationFormulationnId = reader["RationFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnId"]);
                                RationFormulationn rationFormulation = farm.RationFormulationn.Where(r => r.RationFormulationnId == rationFormulationnId).FirstOrDefault();
                                if (rationFormulation == null && rationFormulationnId > 0)
                                {
                                    rationFormulation = new RationFormulationn();

                                    // As with supplements, Id and Name belong to the shared
                                    // formulation, and RationFormulationnId is the ration table's
                                    // own id.
                                    rationFormulation.Id = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                    rationFormulation.Name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                    rationFormulation.Farm = new Farm();
                                    rationFormulation.Farm.Id = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);
                                    rationFormulation.RationFormulationnId = rationFormulationnId;
                                    rationFormulation.BagTotal = reader["RationFormulationnBagTotal"] == DBNull.Value ? (double?)0 : Convert.ToDouble(reader["RationFormulationnBagTotal"]);
                                    rationFormulation.MixTotal = reader["RationFormulationnMixTotal"] == DBNull.Value ? (int?)0 : Convert.ToInt32(reader["RationFormulationnMixTotal"]);
                                    rationFormulation.RationCategoryEnum = (Enums.RationCategoryEnum)(reader["RationFormulationnRationCategoryEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnRationCategoryEnum"]));
                                    if (reader["RationFormulationnExpirationDate"] != DBNull.Value)
                                    {
                                        rationFormulation.ExpirationDate = Convert.ToDateTime(reader["RationFormulationnExpirationDate"]);
                                    }
                                    rationFormulation.Consumption = reader["RationFormulationnConsumption"] == DBNull.Value ? (double?)0 : Convert.ToDouble(reader["RationFormulationnConsumption"]);
                                    rationFormulation.Observation = reader["RationFormulationnObservation"] == DBNull.Value ? null : reader["RationFormulationnObservation"].ToString();
                                    rationFormulation.Food = new List<Food>();
                                    farm.RationFormulationn.Add(rationFormulation);
                                }

                                // Diet formulations follow the same pattern, keyed by
                                // DietFormulationnId within the farm.
                                var dietFormulationnId = reader["DietFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnId"]);
                                DietFormulationn dietFormulation = farm.DietFormulationn.Where(r => r.DietFormulationnId == dietFormulationnId).FirstOrDefault();
                                if (dietFormulation == null && dietFormulationnId > 0)
                                {
                                    dietFormulation = new DietFormulationn();

                                    dietFormulation.Id = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                    dietFormulation.Name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                    dietFormulation.Farm = new Farm();
                                    dietFormulation.Farm.Id = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);
                                    dietFormulation.DietFormulationnId = dietFormulationnId;
                                    // BreedTypeId is read under its unprefixed alias, as it is
                                    // selected in the query.
                                    dietFormulation.BreedTypeEnum = (Enums.BreedTypeEnum)(reader["BreedTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["BreedTypeId"]));
                                    dietFormulation.PhaseEnum = (Enums.PhaseEnum)(reader["DietFormulationnPhaseEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnPhaseEnum"]));
                                    dietFormulation.GenderEnum = (Enums.GenderEnum)(reader["DietFormulationnGenderEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnGenderEnum"]));
                                    dietFormulation.StartWeight = reader["DietFormulationnStartWeight"] == DBNull.Value ? (double?)0 : Convert.ToDouble(reader["DietFormulationnStartWeight"]);
                                    dietFormulation.AverageDailyGain = reader["DietFormulationnAverageDailyGain"] == DBNull.Value ? (double?)0 : Convert.ToDouble(reader["DietFormulationnAverageDailyGain"]);
                                    dietFormulation.DryMatterConsumption = reader["DietFormulationnDryMatterConsumption"] == DBNull.Value ? (double?)0 : Convert.ToDouble(reader["DietFormulationnDryMatterConsumption"]);
                                    dietFormulation.EndWeight = reader["DietFormulationnEndWeight"] == DBNull.Value ? (double?)0 : Convert.ToDouble(reader["DietFormulationnEndWeight"]);
                                    dietFormulation.InputYield = reader["DietFormulationnInputYield"] == DBNull.Value ? (double?)0 : Convert.ToDouble(reader["DietFormulationnInputYield"]);
                                    dietFormulation.OutYield = reader["DietFormulationnOutYield"] == DBNull.Value ? (double?)0 : Convert.ToDouble(reader["DietFormulationnOutYield"]);
                                    dietFormulation.Purchase = reader["DietFormulationnPurchase"] == DBNull.Value ? (double?)0 : Convert.ToDouble(reader["DietFormulationnPurchase"]);
                                    dietFormulation.Sale = reader["DietFormulationnSale"] == DBNull.Value ? (double?)0 : Convert.ToDouble(reader["DietFormulationnSale"]);
                                    dietFormulation.OperationalCost = reader["DietFormulationnOperationalCost"] == DBNull.Value ? (double?)0 : Convert.ToDouble(reader["DietFormulationnOperationalCost"]);
                                    dietFormulation.OtherCost = reader["DietFormulationnOtherCost"] == DBNull.Value ? (double?)0 : Convert.ToDouble(reader["DietFormulationnOtherCost"]);
                                    dietFormulation.Observation = reader["DietFormulationnObservation"] == DBNull.Value ? null : reader["DietFormulationnObservation"].ToString();
                                    dietFormulation.AnimalQuantity = reader["DietFormulationnAnimalQuantity"] == DBNull.Value ? (int?)0 : Convert.ToInt32(reader["DietFormulationnAnimalQuantity"]);
                                    dietFormulation.Food = new List<Food>();

                                    farm.DietFormulationn.Add(dietFormulation);
                                }

                                // FoodId is converted through its string form, and Convert.ToInt32
                                // parses that text.
                                var foodId = reader["FoodId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodId"].ToString());
                                // Food handling runs only when the row has a food; otherwise the
                                // row is finished.
                                if (foodId > 0)
                                {
                                    var fd = new Food();

                                    fd.Id = foodId;
                                    fd.Name = reader["FoodName"] == DBNull.Value ? null : reader["FoodName"].ToString();
                                    fd.Number = reader["FoodNumber"] == DBNull.Value ? null : reader["FoodNumber"].ToString();
                                    // IsSelected is parsed from the column's text.
                                    // Convert.ToBoolean on a string accepts only 'True' or
                                    // 'False', ignoring case and surrounding spaces, so a non-NULL
                                    // value must read that way.
                                    fd.IsSelected = reader["FoodIsSelected"] != DBNull.Value && Convert.ToBoolean(reader["FoodIsSelected"].ToString());
                                    fd.FoodCategory = new FoodCategory();
                                    // FoodCategory is a new object for each food and holds only
                                    // the type enum.
                                    fd.FoodCategory.FoodCategoryTypeEnum = (Enums.FoodCategoryTypeEnum)(reader["FoodCategoryTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodCategoryTypeId"].ToString()));

                                    // fd is a candidate built from this row. It is either added to
                                    // the formulation or replaced by the matching food already
                                    // stored there.
                                    Formulationn formulation = null;
                                    Food food = null;

                                    // A food goes into one formulation only, by precedence:
                                    // supplement, then ration, then diet. Example: a row with
                                    // supplement id 5, no ration and diet id 9 puts the food under
                                    // supplement 5, and diet 9 gets nothing from this row.
                                    if (supplementFormulation != null)
                                    {
                                        // Existing foods are compared by Unique(), so two foods
                                        // count as the same when those values are equal.
                                        food = supplementFormulation.Food.Where(f => f.Unique() == fd.Unique()).FirstOrDefault();
                                        formulation = supplementFormulation;
                                    }
                                    else if (rationFormulation != null)
                                    {
                                        food = rationFormulation.Food.Where(f => f.Unique() == fd.Unique()).FirstOrDefault();
                                        formulation = rationFormulation;
                                    }
                                    else if (dietFormulation != null)
                                    {
                                        food = dietFormulation.Food.Where(f => f.Unique() == fd.Unique()).FirstOrDefault();
                                        formulation = dietFormulation;
                                    }

                                    // For a new food, the attribute and nutrient dictionaries are
                                    // created before it is added, so the steps below can write
                                    // into them.
                                    if (food == null)
                                    {
                                        fd.FoodAttribute = new Dictionary<Enums.FoodAttributeTypeEnum, FoodAttribute>();
                                        fd.Nutrient = new Dictionary<string, FoodNutrient>();
                                        formulation.Food.Add(fd);
                                    }
                                    else
                                    {
                                        // For an existing food, the candidate is dropped and the
                                        // stored object receives this row's attribute and
                                        // nutrient. This is how one food collects all of them
                                        // across its rows.
                                        fd = food;
                                    }

                                    // Attribute type 0 stands for a row with no attribute.
                                    var foodAttributeTypeId = reader["FoodAttributeTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodAttributeTypeId"]);
                                    if (foodAttributeTypeId != 0)
                                    {
                                        var foodAttributeType = (Enums.FoodAttributeTypeEnum)foodAttributeTypeId;
                                        // Keeps one attribute per type per food. Repeats caused by
                                        // the nutrient join are skipped here, so the quantity from
                                        // the first row is the one kept.
                                        if (!fd.FoodAttribute.ContainsKey(foodAttributeType))
                                        {
                                            var foodAttribute = new FoodAttribute();

                                            foodAttribute.FoodAttributeType = foodAttributeType;
                                            // Quantity keeps its default when the column is NULL.
                                            if (reader["FoodAttributeQuantity"] != DBNull.Value)
                                            {
                                                foodAttribute.Quantity = Convert.ToDouble(reader["FoodAttributeQuantity"]);
                                            }

                                            fd.FoodAttribute.Add(foodAttributeType, foodAttribute);
                                        }
                                    }

                                    // Nutrient id 0 means the row has no nutrient.
                                    var nutrientId = reader["NutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["NutrientId"]);
                                    if (nutrientId != 0)
                                    {
                                        Nutrient nutrient = null;
                                        // The first time a nutrient id is seen, the shared
                                        // Nutrient is created. Later rows reuse that instance,
                                        // even for other foods or customers, including the Name
                                        // and ColumnName read from the first row.
                                        if (!nutrientById.ContainsKey(nutrientId))
                                        {
                                            nutrient = new Nutrient();
                                            nutrient.Id = nutrientId;
                                            nutrient.Name = reader["NutrientName"] == DBNull.Value ? null : reader["NutrientName"].ToString();
                                            nutrient.ColumnName = reader["NutrientColumnName"] == DBNull.Value ? null : reader["NutrientColumnName"].ToString();
                                            nutrientById.Add(nutrient.Id, nutrient);
                                        }
                                        else
                                        {
                                            nutrient = nutrientById[nutrientId];
                                        }

                                        // A food's nutrients are keyed by ColumnName rather than
                                        // Id. Two nutrient ids sharing a ColumnName leave only the
                                        // first on the food, and repeats caused by the attribute
                                        // join are skipped here too.
                                        if (!fd.Nutrient.ContainsKey(nutrient.ColumnName))
                                        {
                                            var foodNutrient = new FoodNutrient();

                                            foodNutrient.Food = fd;
                                            foodNutrient.Nutrient = nutrient;
                                            // A NULL quantity becomes 0.
                                            foodNutrient.Quantity = reader["FoodNutrientQuantity"] == DBNull.Value ? 0 : Convert.ToDouble(reader["FoodNutrientQuantity"]);

                                            fd.Nutrient.Add(nutrient.ColumnName, foodNutrient);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (DbException ex)
                {
                    // Only a DbException is rewrapped, keeping its message and the original
                    // exception as the inner exception. Other exceptions, such as conversion
                    // errors while mapping, propagate unchanged.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // CloseResources runs on success and on failure, before the using block
                    // disposes the connection.
                    CloseResources(connection);
                }
            }

            // Returned after the connection has been released. It is empty when the user has no
            // customers.
            return customerByCode;
        }
    }
}
