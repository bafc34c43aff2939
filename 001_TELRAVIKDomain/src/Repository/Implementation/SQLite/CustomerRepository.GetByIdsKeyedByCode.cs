/*
 * Loads the customers whose ids are given from SQLite and returns them keyed by customer code.
 * Each customer comes with its contacts, one address, its farms and farm addresses, and each
 * farm's supplement, ration and diet formulations, along with their restrictions, foods, blends,
 * mixers, food attributes and nutrients. One parameterized query joins all these tables, so each
 * result row is one combination of child records and the same parent repeats across many rows. The
 * reading loop rebuilds the object graph by looking up every parent before creating it. Local
 * dictionaries carry foods per formulation and a shared nutrient cache from row to row. A
 * DbException is rethrown as RepositoryException, and CloseResources runs in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
	public partial class CustomerRepository : SQLiteBaseRepository, ICustomerRepository
	{
	
		/// <summary>
		/// Returns an empty dictionary when no row matches. The result is indexed by Code, not by
		/// the ids passed in, so callers look customers up by their code. Each customer object is
		/// built from many rows, one per join combination, and is complete only once the reader is
		/// exhausted.
		/// </summary>
		public IDictionary<string, Customer> GetById(int[] id)
		{
			
			// Customers built so far, keyed by Code; the same lookup tells whether a row belongs
			// to a customer already started. The WHERE clause drops rows whose Code is NULL or
			// empty, because NULL <> '' is not true in SQL, so every key is a non-empty string.
			var result = new Dictionary<string, Customer>();
            // Nutrient objects by nutrient id, shared across every customer, formulation and food
            // in this call, so foods that report the same nutrient id point at one Nutrient
            // instance.
            var nutrients = new Dictionary<int, Nutrient>();
            // For each parent formulation id (fo.Id), the foods already built for it keyed by food
            // id. It keeps a food from being created twice across repeated rows. It also lets a
            // member food find its blend by FoodBlendId within the same formulation.
            var hash = new Dictionary<int, IDictionary<int, Food>>();
            var formulations = new Dictionary<int, Formulationn>();

            // The connection string comes from GetConnectionString with the repository's
            // _connectionName. The using block disposes the connection after the inner finally has
            // passed it to CloseResources.
            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
			{
				try
				{
					// Open is inside the try, so a DbException raised while opening is also
					// wrapped as RepositoryException.
					conn.Open();
					using (var command = conn.CreateCommand())
					{
						// Fallback list content for a null or empty id array. The query then runs
						// with IN (0), so only a customer with Id 0 and a non-empty Code could
						// come back.
						var where = "0";
						if (id != null && id.Count() > 0)
						{
							// Each id gets its own named parameter, so only placeholder names,
							// never id values, are formatted into the SQL text. Example: id = {4,
							// 9} gives @id0 bound to 4 and @id1 bound to 9, and the list
							// "@id0,@id1", making the filter c.Id IN (@id0,@id1).
							var idParameters = new string[id.Count()];
							for (var i = 0; i < id.Count(); i++)
							{
								idParameters[i] = string.Format("@id{0}", i);
								// Duplicate ids just produce duplicate parameters with the same
								// value; IN matches the customer once, so its rows are not
								// repeated.
								command.Parameters.AddWithValue(idParameters[i], id[i]);
							}
							where = string.Join(",", idParameters);
						}
                        // Every child table is LEFT JOINed, so a customer with no children still
                        // yields one row with NULL child columns, and each NULL id is read below
                        // as 0, meaning "nothing on this row". Because the joins multiply, a
                        // customer with 2 contacts, 1 address, and 3 foods of 4 nutrients each
                        // returns at least 2 × 1 × 3 × 4 = 24 rows, and the reader must
                        // deduplicate at every level. The column aliases are the names the reader
                        // indexes below, so renaming one means changing both places.
                        var cmd = string.Format(@"SELECT 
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
	                                                            ,sf.StartWeight AS SupplementFormulationnStartWeight
	                                                            ,sf.EndWeight AS SupplementFormulationnEndWeight
	                                                            ,sf.ConfinementDay AS SupplementFormulationnConfinementDay
	                                                            ,sf.AnimalQuantity AS SupplementFormulationnAnimalQuantity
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
	                                                            ,food.Number AS FoodNumber
	                                                            ,food.FoodCategoryTypeId AS FoodCategoryTypeId
                                                                ,food.FoodCategoryDefaultTypeId as FoodCategoryDefaultTypeId
                                                                ,m.Id as MixerId
                                                                ,m.Orderr as MixerOrder
                                                                ,ma.MixerAttributeTypeId 
                                                                ,ma.Quantity as MixerAttributeQuantity 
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
                                                            LEFT JOIN Mixer m
                                                                ON m.Id = food.MixerId
                                                            LEFT JOIN MixerAttribute ma
                                                                ON m.Id = ma.MixerId
                                                            LEFT JOIN FoodBlend fb
								                                ON food.Id = fb.FoodAssociateId
                                                            LEFT JOIN FoodAttribute foa
	                                                            ON foa.FoodId = food.Id 
                                                            LEFT JOIN FoodNutrient fn 
	                                                            ON fn.FoodId = food.Id
                                                            LEFT JOIN Nutrient n
	                                                            ON n.Id = fn.NutrientId
                                                    WHERE c.Id IN ({0}) AND c.Code <> ''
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
	                                                    ,re.RestrictionDefaultId",
							where);
						// ORDER BY c.Id keeps each customer's rows contiguous, and the later keys
						// fix which row is read first for each child. Within one formulation,
						// fb.FoodBlendId sorts before food.Id, and SQLite places NULLs first in
						// ascending order. Foods with no FoodBlend link, blends among them, are
						// therefore read before the foods that belong to a blend. The blend-member
						// step relies on this order to find the blend already built.
						command.CommandText = cmd;
						// Columns are read by alias through the reader's indexer. Each DBNull
						// check comes before its conversion because Convert throws on
						// DBNull.Value.
						using (var reader = (SQLiteDataReader)command.ExecuteReader())
						{
							// Each pass handles one joined row from the top down: customer,
							// contact, customer address, farm, farm address, the three formulation
							// kinds, then restriction and food details. At every level the code
							// either finds the object built on an earlier row or creates it, and
							// the variables set at each level feed the levels below.
							while (reader.Read())
							{
								Customer customer;

								// Code is the dictionary key. It cannot be null here because the
								// WHERE clause excludes NULL and empty codes, so TryGetValue never
								// receives a null key.
								var code = (reader["Code"] == DBNull.Value) ? null : reader["Code"].ToString();

								// A customer is built only on the first row with its code, and
								// later rows reuse it. If two customer rows share a Code, the rows
								// of the second merge into the object built from the first, which
								// keeps the first customer's Id, Name and other scalar values.
								if (result.TryGetValue(code, out customer) == false)
								{
									customer = new Customer();
									// Missing scalar columns fall back to 0, null or false instead
									// of throwing. Convert.ToBoolean treats any nonzero number as
									// true, so an Active value of 1 becomes true.
									customer.Id = (reader["Id"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["Id"]);
									customer.Name = (reader["Name"] == DBNull.Value) ? null : reader["Name"].ToString();
									customer.Code = (reader["Code"] == DBNull.Value) ? null : reader["Code"].ToString();
									customer.Representative = (reader["Representative"] == DBNull.Value) ? null : reader["Representative"].ToString();
									customer.Active = (reader["Active"] == DBNull.Value) ? false : Convert.ToBoolean(reader["Active"]);
									customer.Observation = (reader["Observation"] == DBNull.Value) ? null : reader["Observation"].ToString();

									// LastUpdate is assigned only when present, so a NULL leaves
									// whatever default Customer gives it.
									if (reader["LastUpdate"] != DBNull.Value)
									{
										customer.LastUpdate = Convert.ToDateTime(reader["LastUpdate"]);
									}

									// The child collections are created here so later checks on
									// customer.Contact and customer.Farm never see null. Address
									// stays null until a row with an AddressId arrives, and that
									// null is what the address step tests.
									customer.Contact = new Dictionary<int, Contact>();
									customer.Farm = new List<Farm>();

									if (result.ContainsKey(customer.Code) == false)
									{
										result.Add(customer.Code, customer);
									}
								}

								// A contact id of 0 stands for NULL from the LEFT JOIN, so rows
								// without a contact add nothing.
								var contactId = (reader["ContactId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["ContactId"]);

								if (contactId != 0)
								{
									// Contacts are deduplicated by Id but stored keyed by their
									// Order. A second contact whose Order equals an existing key
									// is dropped. Example: contacts 5 and 8 both with Order 1
									// leave only contact 5, since ct.Id sorts 5 first.
									if (customer.Contact.Values.Any(x => x.Id == contactId) == false)
									{
										Contact contact = new Contact();
										contact.Id = contactId;
										contact.Name = (reader["ContactName"] == DBNull.Value) ? null : reader["ContactName"].ToString();
										contact.PhoneNumber = (reader["ContactPhoneNumber"] == DBNull.Value) ? null : reader["ContactPhoneNumber"].ToString();
										contact.Email = (reader["ContactEmail"] == DBNull.Value) ? null : reader["ContactEmail"].ToString();
										// A NULL Order becomes 0, so at most one contact without
										// an order survives.
										contact.Order = (reader["ContactOrderr"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["ContactOrderr"]);
										// Each contact keeps a back reference to the customer
										// object, as do both kinds of address built below.
										contact.Customer = customer;

										if (customer.Contact.ContainsKey(contact.Order) == false)
										{
											customer.Contact.Add(contact.Order, contact);
										}
									}
								}

								// Only one customer address is kept: the first non-zero AddressId
								// in row order, which, given the ORDER BY, is the lowest address
								// id. Once customer.Address is set, rows carrying other addresses
								// are ignored.
								var addressId = (reader["AddressId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["AddressId"]);
								if (customer.Address == null && addressId != 0)
								{
									Address address = new Address();
									address.Id = addressId;
									address.Street = (reader["AddressStreet"] == DBNull.Value) ? null : reader["AddressStreet"].ToString();
									address.Neighborhood = (reader["AddressNeighborhood"] == DBNull.Value) ? null : reader["AddressNeighborhood"].ToString();
									address.Complement = (reader["AddressComplement"] == DBNull.Value) ? null : reader["AddressComplement"].ToString();
									address.City = (reader["AddressCity"] == DBNull.Value) ? null : reader["AddressCity"].ToString();
									address.State = (reader["AddressState"] == DBNull.Value) ? null : reader["AddressState"].ToString();
									address.Country = (reader["AddressCountry"] == DBNull.Value) ? null : reader["AddressCountry"].ToString();
									address.Order = (reader["AddressOrderr"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["AddressOrderr"]);
									address.Customer = customer;
									customer.Address = address;
								}

								// Farms are matched by Id in the customer's list. A row with
								// FarmId 0 leaves farm null, and the formulation steps below then
								// find nothing, because formulations are joined only through a
								// farm.
								var farmId = (reader["FarmId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["FarmId"]);
								Farm farm = customer.Farm.Where(f => f.Id == farmId).FirstOrDefault();
								if (farm == null && farmId != 0)
								{
									farm = new Farm();
									farm.Id = farmId;
									// IsDefault and Name come from the first row that carries this
									// farm; later rows for it do not overwrite them.
									farm.IsDefault = (reader["FarmDefault"] == DBNull.Value) ? false : Convert.ToBoolean(reader["FarmDefault"]);
									farm.Name = (reader["FarmName"] == DBNull.Value) ? null : reader["FarmName"].ToString();
									// The three formulation lists start empty so the lookups below
									// can search them without null checks.
									farm.SupplementFormulationn = new List<SupplementFormulationn>();
									farm.RationFormulationn = new List<RationFormulationn>();
									farm.DietFormulationn = new List<DietFormulationn>();

									customer.Farm.Add(farm);
								}

								// As with the customer address, only the first farm address read
								// is kept. Its Customer points at the customer, not at the farm.
								var farmAddressId = (reader["FarmAddressId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["FarmAddressId"]);
								if (farm != null && farmAddressId != 0 && farm.Address == null)
								{
									Address address = new Address();
									address.Id = farmAddressId;
									address.Street = (reader["FarmAddressStreet"] == DBNull.Value) ? null : reader["FarmAddressStreet"].ToString();
									address.Neighborhood = (reader["FarmAddressNeighborhood"] == DBNull.Value) ? null : reader["FarmAddressNeighborhood"].ToString();
									address.Complement = (reader["FarmAddressComplement"] == DBNull.Value) ? null : reader["FarmAddressComplement"].ToString();
									address.City = (reader["FarmAddressCity"] == DBNull.Value) ? null : reader["FarmAddressCity"].ToString();
									address.State = (reader["FarmAddressState"] == DBNull.Value) ? null : reader["FarmAddressState"].ToString();
									address.Country = (reader["FarmAddressCountry"] == DBNull.Value) ? null : reader["FarmAddressCountry"].ToString();
									address.Order = (reader["FarmAddressOrderr"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["FarmAddressOrderr"]);
									address.Customer = customer;

									farm.Address = address;
								}

								// Supplement formulations are matched by the subtype id sf.Id,
								// stored as SupplementFormulationnId, while Id below holds the
								// parent Formulationn id fo.Id; the two are different numbers. A
								// null farm yields no match, and the > 0 test means a row without
								// a supplement row creates nothing.
								var supplementFormulationnId = (reader["SupplementFormulationnId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["SupplementFormulationnId"]);
								SupplementFormulationn supplementFormulationn = (farm == null) ? null : farm.SupplementFormulationn.Where(s => s.SupplementFormulationnId == supplementFormulationnId).FirstOrDefault();
								if (supplementFormulationn == null && supplementFormulationnId > 0)
								{
									supplementFormulationn = new SupplementFormulationn();
									// Name, status and the mixer-on-report flag come from the
									// shared Formulationn columns, which the ration and diet
									// branches read the same way.
									supplementFormulationn.Id = (reader["FormulationnId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["FormulationnId"]);
									supplementFormulationn.Name = (reader["FormulationnName"] == DBNull.Value) ? null : reader["FormulationnName"].ToString();
									// The status value is turned into text and parsed, so a stored
									// 2 becomes FormulationnStatusTypeEnum value 2, and NULL gives
									// enum value 0.
									supplementFormulationn.FormulationnStatusType = (reader["FormulationnStatusTypeId"] == DBNull.Value) ? 0 : (FormulationnStatusTypeEnum)Convert.ToInt32(reader["FormulationnStatusTypeId"].ToString());
                                    supplementFormulationn.MixerIsOnReport = (reader["FormulationnMixerIsOnReport"] == DBNull.Value) ? false : Convert.ToBoolean(reader["FormulationnMixerIsOnReport"].ToString());
                                    
                                    // This Farm is a fresh object carrying only the farm id, not
                                    // the Farm the formulation is added to, so it has no name,
                                    // address or formulation lists. The ration and diet branches
                                    // do the same.
                                    supplementFormulationn.Farm = new Farm();
                                    supplementFormulationn.Farm.Id = (reader["FarmId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["FarmId"]);
									// NULL weights, days, counts and totals are stored as 0 rather
									// than left null, so a missing value reads the same as a zero.
									supplementFormulationn.StartWeight = (reader["SupplementFormulationnStartWeight"] == DBNull.Value) ? (double?)0 : Convert.ToDouble(reader["SupplementFormulationnStartWeight"]);
									supplementFormulationn.EndWeight = (reader["SupplementFormulationnEndWeight"] == DBNull.Value) ? (double?)0 : Convert.ToDouble(reader["SupplementFormulationnEndWeight"]);
									supplementFormulationn.ConfinementDay = (reader["SupplementFormulationnConfinementDay"] == DBNull.Value) ? (int?)0 : Convert.ToInt32(reader["SupplementFormulationnConfinementDay"]);
									supplementFormulationn.AnimalQuantity = (reader["SupplementFormulationnAnimalQuantity"] == DBNull.Value) ? (int?)0 : Convert.ToInt32(reader["SupplementFormulationnAnimalQuantity"]);
									supplementFormulationn.SupplementFormulationnId = supplementFormulationnId;
									supplementFormulationn.BagTotal = (reader["SupplementFormulationnBagTotal"] == DBNull.Value) ? 0 : Convert.ToDouble(reader["SupplementFormulationnBagTotal"]);
									supplementFormulationn.MixTotal = (reader["SupplementFormulationnMixTotal"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["SupplementFormulationnMixTotal"]);
									// The period and category ids are cast straight to their
									// enums, and NULL gives enum value 0.
									supplementFormulationn.PeriodFormulationn = (reader["SupplementFormulationnPeriodFormulationnId"] == DBNull.Value) ? 0 : (PeriodFormulationnEnum)Convert.ToInt32(reader["SupplementFormulationnPeriodFormulationnId"]);
									supplementFormulationn.SupplementCategory = (reader["SupplementFormulationnCategoryId"] == DBNull.Value) ? 0 : (SupplementCategoryEnum)Convert.ToInt32(reader["SupplementFormulationnCategoryId"]);
									
									// The Mixer, Food and Restriction containers are created
									// before the formulation is added, so the restriction and food
									// steps on this row and later rows can add into them. Mixer is
									// keyed by mixer order.
									supplementFormulationn.Mixer = new Dictionary<int, Mixer>();

									// ExpirationDate is assigned only when present.
									if (reader["SupplementFormulationnExpirationDate"] != DBNull.Value)
									{
										supplementFormulationn.ExpirationDate = Convert.ToDateTime(reader["SupplementFormulationnExpirationDate"]);
									}

									supplementFormulationn.Consumption = (reader["SupplementFormulationnConsumption"] == DBNull.Value) ? 0 : Convert.ToDouble(reader["SupplementFormulationnConsumption"]);

									supplementFormulationn.Observation = (reader["SupplementFormulationnObservation"] == DBNull.Value) ? null : reader["SupplementFormulationnObservation"].ToString();

									supplementFormulationn.Food = new List<Food>();
									supplementFormulationn.Restriction = new Dictionary<int, Restriction>();

									// The formulation is added to the real farm's list, which is
									// where the lookup above finds it on later rows.
									farm.SupplementFormulationn.Add(supplementFormulationn);
								}


								// Ration formulations follow the supplement pattern: they are
								// matched by rf.Id through RationFormulationnId, take Id from
								// fo.Id, and default missing numbers to 0.
								var rationFormulationnId = (reader["RationFormulationnId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["RationFormulationnId"]);
								RationFormulationn rationFormulationn = (farm == null) ? null : farm.RationFormulationn.Where(r => r.RationFormulationnId == rationFormulationnId).FirstOrDefault();
								if (rationFormulationn == null && rationFormulationnId > 0)
								{
									rationFormulationn = new RationFormulationn();
									rationFormulationn.Id = (reader["FormulationnId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["FormulationnId"]);
									rationFormulationn.Name = (reader["FormulationnName"] == DBNull.Value) ? null : reader["FormulationnName"].ToString();
									rationFormulationn.FormulationnStatusType = (reader["FormulationnStatusTypeId"] == DBNull.Value) ? 0 : (FormulationnStatusTypeEnum)Convert.ToInt32(reader["FormulationnStatusTypeId"].ToString());
                                    rationFormulationn.MixerIsOnReport = (reader["FormulationnMixerIsOnReport"] == DBNull.Value) ? false : Convert.ToBoolean(reader["FormulationnMixerIsOnReport"].ToString());
                                    
                                    rationFormulationn.Farm = new Farm();
                                    rationFormulationn.Farm.Id = (reader["FarmId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["FarmId"]);
									rationFormulationn.StartWeight = (reader["RationFormulationnStartWeight"] == DBNull.Value) ? (double?)0 : Convert.ToDouble(reader["RationFormulationnStartWeight"]);
									rationFormulationn.EndWeight = (reader["RationFormulationnEndWeight"] == DBNull.Value) ? (double?)0 : Convert.ToDouble(reader["RationFormulationnEndWeight"]);
									rationFormulationn.ConfinementDay = (reader["RationFormulationnConfinementDay"] == DBNull.Value) ? (int?)0 : Convert.ToInt32(reader["RationFormulationnConfinementDay"]);
									rationFormulationn.AnimalQuantity = (reader["RationFormulationnAnimalQuantity"] == DBNull.Value) ? (int?)0 : Convert.ToInt32(reader["RationFormulationnAnimalQuantity"]);
									rationFormulationn.RationFormulationnId = rationFormulationnId;
									rationFormulationn.BagTotal = (reader["RationFormulationnBagTotal"] == DBNull.Value) ? (double?)0 : Convert.ToDouble(reader["RationFormulationnBagTotal"]);
									rationFormulationn.MixTotal = (reader["RationFormulationnMixTotal"] == DBNull.Value) ? (int?)0 : Convert.ToInt32(reader["RationFormulationnMixTotal"]);
									// RationCategoryEnum is a direct cast of the stored integer;
									// NULL gives enum value 0.
									rationFormulationn.RationCategoryEnum = (reader["RationFormulationnRationCategoryEnum"] == DBNull.Value) ? 0 : (RationCategoryEnum)Convert.ToInt32(reader["RationFormulationnRationCategoryEnum"]);

									rationFormulationn.Mixer = new Dictionary<int, Mixer>();

									if (reader["RationFormulationnExpirationDate"] != DBNull.Value)
									{
										rationFormulationn.ExpirationDate = Convert.ToDateTime(reader["RationFormulationnExpirationDate"]);
									}

									rationFormulationn.Consumption = (reader["RationFormulationnConsumption"] == DBNull.Value) ? 0 : Convert.ToDouble(reader["RationFormulationnConsumption"]);

									rationFormulationn.Observation = (reader["RationFormulationnObservation"] == DBNull.Value) ? null : reader["RationFormulationnObservation"].ToString();

									rationFormulationn.Food = new List<Food>();
									rationFormulationn.Restriction = new Dictionary<int, Restriction>();

									farm.RationFormulationn.Add(rationFormulationn);
								}



								// Diet formulations are matched by df.Id through
								// DietFormulationnId, with the same handling of the shared
								// Formulationn columns.
								var dietFormulationnId = (reader["DietFormulationnId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["DietFormulationnId"]);
								DietFormulationn dietFormulationn = (farm == null) ? null : farm.DietFormulationn.Where(r => r.DietFormulationnId == dietFormulationnId).FirstOrDefault();
								if (dietFormulationn == null && dietFormulationnId > 0)
								{
									dietFormulationn = new DietFormulationn();
									dietFormulationn.Id = (reader["FormulationnId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["FormulationnId"]);
									dietFormulationn.Name = (reader["FormulationnName"] == DBNull.Value) ? null : reader["FormulationnName"].ToString();
									dietFormulationn.FormulationnStatusType = (reader["FormulationnStatusTypeId"] == DBNull.Value) ? 0 : (FormulationnStatusTypeEnum)Convert.ToInt32(reader["FormulationnStatusTypeId"].ToString());
                                    dietFormulationn.MixerIsOnReport = (reader["FormulationnMixerIsOnReport"] == DBNull.Value) ? false : Convert.ToBoolean(reader["FormulationnMixerIsOnReport"].ToString());
                                    
                                    dietFormulationn.Farm = new Farm();
                                    dietFormulationn.Farm.Id = (reader["FarmId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["FarmId"]);
									dietFormulationn.DietFormulationnId = dietFormulationnId;
									// Breed, phase and gender are direct casts of stored integers,
									// and NULL gives enum value 0.
									dietFormulationn.BreedTypeEnum = (reader["BreedTypeId"] == DBNull.Value) ? 0 : (BreedTypeEnum)Convert.ToInt32(reader["BreedTypeId"]);
									dietFormulationn.PhaseEnum = (reader["DietFormulationnPhaseEnum"] == DBNull.Value) ? 0 : (PhaseEnum)Convert.ToInt32(reader["DietFormulationnPhaseEnum"]);
									dietFormulationn.GenderEnum = (reader["DietFormulationnGenderEnum"] == DBNull.Value) ? 0 : (GenderEnum)Convert.ToInt32(reader["DietFormulationnGenderEnum"]);
									dietFormulationn.StartWeight = (reader["DietFormulationnStartWeight"] == DBNull.Value) ? (double?)0 : Convert.ToDouble(reader["DietFormulationnStartWeight"]);
									dietFormulationn.AverageDailyGain = (reader["DietFormulationnAverageDailyGain"] == DBNull.Value) ? (double?)0 : Convert.ToDouble(reader["DietFormulationnAverageDailyGain"]);
									dietFormulationn.DryMatterConsumption = (reader["DietFormulationnDryMatterConsumption"] == DBNull.Value) ? (double?)0 : Convert.ToDouble(reader["DietFormulationnDryMatterConsumption"]);
									dietFormulationn.EndWeight = (reader["DietFormulationnEndWeight"] == DBNull.Value) ? (double?)0 : Convert.ToDouble(reader["DietFormulationnEndWeight"]);
									// Unlike weights and gain, yields, prices and costs stay null
									// when missing, so these fields can tell unknown apart from
									// zero.
									dietFormulationn.InputYield = (reader["DietFormulationnInputYield"] == DBNull.Value) ? (double?)null : Convert.ToDouble(reader["DietFormulationnInputYield"]);
									dietFormulationn.OutYield = (reader["DietFormulationnOutYield"] == DBNull.Value) ? (double?)null : Convert.ToDouble(reader["DietFormulationnOutYield"]);
									dietFormulationn.Purchase = (reader["DietFormulationnPurchase"] == DBNull.Value) ? (double?)null : Convert.ToDouble(reader["DietFormulationnPurchase"]);
									dietFormulationn.Sale = (reader["DietFormulationnSale"] == DBNull.Value) ? (double?)null : Convert.ToDouble(reader["DietFormulationnSale"]);
									dietFormulationn.OperationalCost = (reader["DietFormulationnOperationalCost"] == DBNull.Value) ? (double?)null : Convert.ToDouble(reader["DietFormulationnOperationalCost"]);
									dietFormulationn.OtherCost = (reader["DietFormulationnOtherCost"] == DBNull.Value) ? (double?)null : Convert.ToDouble(reader["DietFormulationnOtherCost"]);
									dietFormulationn.Observation = (reader["DietFormulationnObservation"] == DBNull.Value) ? null : reader["DietFormulationnObservation"].ToString();
									dietFormulationn.AnimalQuantity = (reader["DietFormulationnAnimalQuantity"] == DBNull.Value) ? (int?)0 : Convert.ToInt32(reader["DietFormulationnAnimalQuantity"]);

									dietFormulationn.Food = new List<Food>();
                                    dietFormulationn.Restriction = new Dictionary<int, Restriction>();
                                    // A diet gets the same three containers as the other kinds, so
                                    // the food, mixer and restriction steps treat every kind
                                    // alike.
                                    dietFormulationn.Mixer = new Dictionary<int, Mixer>();

                                    farm.DietFormulationn.Add(dietFormulationn);
								}



                                // formId is fo.Id, the parent id shared by whichever subtype row
                                // the formulation has. A food dictionary is opened for it on the
                                // first row that carries it, so the food step always finds an
                                // entry for any formulation with foods.
                                var formId = (reader["FormulationnId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                if (formId > 0 && hash.ContainsKey(formId) == false)
                                {
                                    hash.Add(formId, new Dictionary<int, Food>());
                                }

                                // The object that receives this row's restriction, mixer and food
                                // data is picked by subtype: supplement first, then ration, then
                                // diet. If one Formulationn row had both a supplement and a ration
                                // row, these details would go to the supplement object. With none
                                // of the three, formulationn stays null.
                                Formulationn formulationn = null;
                                if (supplementFormulationnId > 0)
                                {
                                    formulationn = supplementFormulationn;
                                }
                                else if (rationFormulationnId > 0)
                                {
                                    formulationn = rationFormulationn;
                                }
                                else if (dietFormulationnId > 0)
                                {
                                    formulationn = dietFormulationn;
                                }

                                if (formId > 0 && formulations.ContainsKey(formId) == false)
                                {
                                    formulations.Add(formId, formulationn);
                                }

                                // The join matches FoodBlend on FoodAssociateId = food.Id, so a
                                // non-zero foodAssociateId means this food is a member of the
                                // blend food whose id is foodBlendId. Zero means it is linked to
                                // no blend.
                                var foodId = (reader["FoodId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["FoodId"].ToString());
                                var foodAssociateId = (reader["FoodAssociateId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["FoodAssociateId"].ToString());
                                var foodBlendId = (reader["FoodBlendId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["FoodBlendId"].ToString());

                                // A NULL category becomes 0, and the cast below turns it into enum
                                // value 0 rather than Blend.
                                var foodCategoryTypeId = (reader["FoodCategoryTypeId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["FoodCategoryTypeId"].ToString());

                                //FOOD RESTRICTION
                                var restrictionDefaultId = (reader["RestrictionDefaultId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["RestrictionDefaultId"].ToString());
                                // Restrictions go on the chosen formulation, keyed by
                                // RestrictionDefaultId, and one Restriction object collects every
                                // row with that id. Each of the three default joins requires its
                                // own subtype id to be non-null, so default nutrients come only
                                // from the table matching the formulation's kind. The Nutrient
                                // join takes a match from any of the three.
                                if (restrictionDefaultId != 0 && formulationn != null && formulationn.Restriction != null)
                                {
                                    Restriction restrictionItem = null;
                                    if (formulationn.Restriction.ContainsKey(restrictionDefaultId))
                                    {
                                        restrictionItem = formulationn.Restriction[restrictionDefaultId];
                                    }
                                    else
                                    {
                                        restrictionItem = new Restriction();
                                        formulationn.Restriction.Add(restrictionDefaultId, restrictionItem);
                                    }

                                    // Id holds the default restriction id, the same key the
                                    // dictionary uses.
                                    restrictionItem.Id = restrictionDefaultId;

                                    // RestrictionValueType is overwritten on each row, and the
                                    // value goes to Max or Min according to it; a NULL value is
                                    // stored as 0. A row whose type is neither Max nor Min sets no
                                    // bound.
                                    restrictionItem.RestrictionValueType = ((reader["RestrictionValueTypeId"] == DBNull.Value) ? 0 : (RestrictionValueTypeEnum)Convert.ToInt32(reader["RestrictionValueTypeId"].ToString()));
                                    if (restrictionItem.RestrictionValueType == RestrictionValueTypeEnum.Max)
                                    {
                                        restrictionItem.Max = (reader["RestrictionValue"] == DBNull.Value) ? (double?)0 : Convert.ToDouble(reader["RestrictionValue"].ToString());
                                    }
                                    else if (restrictionItem.RestrictionValueType == RestrictionValueTypeEnum.Min)
                                    {
                                        restrictionItem.Min = (reader["RestrictionValue"] == DBNull.Value) ? (double?)0 : Convert.ToDouble(reader["RestrictionValue"].ToString());
                                    }

                                    // Once rows have supplied both bounds, the type becomes
                                    // MinMax. Example: a row (Max, 12) sets Max = 12, then a row
                                    // (Min, 3) sets Min = 3; both now have values, so the type
                                    // becomes MinMax. Any later row overwrites the type first, and
                                    // this check sets MinMax back.
                                    if (restrictionItem.Min.HasValue && restrictionItem.Max.HasValue)
                                    {
                                        restrictionItem.RestrictionValueType = RestrictionValueTypeEnum.MinMax;
                                    }

                                    if (restrictionItem.Nutrient == null)
                                    {
                                        restrictionItem.Nutrient = new Dictionary<string, Nutrient>();
                                    }
                                    // Restriction nutrients are keyed by nutrient name, and the
                                    // first entry per name is kept. These Nutrient objects are
                                    // separate from the nutrients cache and carry only Id and
                                    // type, with the name appearing only as the key.
                                    var iN = (reader["RestrictionNutrientName"] == DBNull.Value) ? null : reader["RestrictionNutrientName"].ToString();
                                    if (iN != null && restrictionItem.Nutrient.ContainsKey(iN) == false)
                                    {
                                        Nutrient nutrient1 = new Nutrient();
                                        nutrient1.Id = ((reader["RestrictionNutrientId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["RestrictionNutrientId"].ToString()));
                                        nutrient1.NutrientTypeEnum = ((reader["RestrictionTypeNutrientId"] == DBNull.Value) ? 0 : (NutrientTypeEnum)Convert.ToInt32(reader["RestrictionTypeNutrientId"]));
                                        restrictionItem.Nutrient[iN] = nutrient1;
                                    }
                                }
                                // A positive food id implies a Formulationn row, because Food
                                // joins on fo.Id, so formId > 0 and hash already holds an entry
                                // for it.
                                if (foodId > 0)
                                {
                                    Food food = null;
                                    // A food already built for this formulation is reused, so
                                    // attribute and nutrient rows read later merge into one
                                    // object. The same food id under another formulation becomes a
                                    // separate object.
                                    if (hash[formId] != null && hash[formId].ContainsKey(foodId))
                                    {
                                        food = hash[formId][foodId];
                                    }

                                    if (food == null)
                                    {
                                        // The category fixes the runtime type: category Blend
                                        // creates a Blend, which owns a dictionary of member
                                        // foods.
                                        if ((FoodCategoryTypeEnum)foodCategoryTypeId == FoodCategoryTypeEnum.Blend)
                                        {
                                            food = new Blend();
                                        }
                                        else
                                        {
                                            food = new Food();
                                        }
                                        food.Id = foodId;
                                        food.Name = (reader["FoodName"] == DBNull.Value) ? null : reader["FoodName"].ToString();
                                        food.Number = (reader["FoodNumber"] == DBNull.Value) ? null : reader["FoodNumber"].ToString();
                                        food.IsSelected = (reader["FoodIsSelected"] == DBNull.Value) ? false : Convert.ToBoolean(reader["FoodIsSelected"].ToString());


                                        Mixer mix = null;
                                        // A MixerOrder of 0 or NULL means the food has no mixer.
                                        // Mixers are shared per formulation and keyed by Order, so
                                        // two foods with the same order share one Mixer and its
                                        // attributes. The Mixer Id kept is the one from the first
                                        // food read with that order.
                                        var mixOrder = (reader["MixerOrder"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["MixerOrder"]);
                                        if (mixOrder > 0)
                                        {
                                            if (formulationn.Mixer.TryGetValue(mixOrder, out mix) == false)
                                            {
                                                mix = new Mixer();
                                                mix.Id = (reader["MixerId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["MixerId"]);
                                                mix.Order = mixOrder;
                                                formulationn.Mixer[mixOrder] = mix;
                                                // MixerAttribute is created together with the mixer,
                                                // so the mixer-attribute step can add to it without
                                                // a null check.
                                                mix.MixerAttribute = new Dictionary<MixerAttributeTypeEnum, MixerAttribute>();
                                            }

                                        }

                                        food.FoodCategory = new FoodCategory();
                                        food.FoodCategory.FoodCategoryTypeEnum = (FoodCategoryTypeEnum)foodCategoryTypeId;
                                        // The default category id is cast to FoodCategoryTypeEnum
                                        // as well, and NULL gives enum value 0.
                                        food.FoodCategory.FoodCategoryDefaultTypeEnum = (reader["FoodCategoryDefaultTypeId"] == DBNull.Value) ? 0 : (FoodCategoryTypeEnum)Convert.ToInt32(reader["FoodCategoryDefaultTypeId"].ToString()); 

                                        // Both dictionaries start empty here; this row and later
                                        // rows of the same food fill them in the steps below.
                                        food.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                                        food.Nutrient = new Dictionary<string, FoodNutrient>();

                                        // A blend goes into the formulation's Food list with an
                                        // empty member dictionary. A food linked to a blend goes
                                        // into that blend's Food dictionary, keyed by
                                        // food.Unique(), instead of the formulation list. Any
                                        // other food goes straight into the formulation list.
                                        if (food.FoodCategory.FoodCategoryTypeEnum != FoodCategoryTypeEnum.Blend)
                                        {
                                            if (foodAssociateId != 0)
                                            {
                                                Blend blendCalc = null;
                                                // The blend is looked up by FoodBlendId among the
                                                // foods already built for this formulation, which
                                                // the row order set by ORDER BY normally ensures. If
                                                // the blend has not been read yet, the member is
                                                // still registered in hash below but placed in no
                                                // list.
                                                if (hash[formId] != null && hash[formId].ContainsKey(foodBlendId))
                                                {
                                                    blendCalc = (Blend)hash[formId][foodBlendId];
                                                }
                                                if (blendCalc != null)
                                                {
                                                    blendCalc.Food.Add(food.Unique(), food);
                                                }
                                            }
                                            else
                                            {
                                                formulationn.Food.Add(food);
                                            }
                                        }
                                        else
                                        {
                                            ((Blend)food).Food = new Dictionary<string, Food>();
                                            formulationn.Food.Add(food);
                                        }


                                        // The food gets its own Mixer carrying only Id and Order.
                                        // Attributes live on the formulation's shared mixer, which
                                        // the mixer-attribute step finds through this Order.
                                        if (mix != null)
                                        {
                                            if (food.Mixer == null)
                                            {
                                                food.Mixer = new Mixer();
                                                food.Mixer.Id = mix.Id;
                                                food.Mixer.Order = mix.Order;
                                            }
                                        }

                                        // Registering under foodId makes later rows of this food
                                        // take the reuse path above instead of building it again.
                                        hash[formId].Add(foodId, food);
                                    }

                                    //MIXER ATTRIBUTE
                                    Mixer foodMix = null;
                                    // Mixer attributes are read on every row of the food, and
                                    // the first quantity read for each attribute type is kept.
                                    if (food.Mixer != null && formulationn.Mixer.TryGetValue(food.Mixer.Order, out foodMix))
                                    {
                                        // A NULL attribute type becomes enum value 0 and is stored
                                        // under that key like any other type. Because the mixer is
                                        // shared by order, attributes read through any food on
                                        // that mixer land in the same dictionary.
                                        MixerAttributeTypeEnum mixerAttributeType = (reader["MixerAttributeTypeId"] == DBNull.Value) ? 0 : (MixerAttributeTypeEnum)Convert.ToInt32(reader["MixerAttributeTypeId"]);
                                        if (!foodMix.MixerAttribute.ContainsKey(mixerAttributeType))
                                        {
                                            MixerAttribute mixerAttribute = new MixerAttribute();
                                            mixerAttribute.MixerAttributeType = mixerAttributeType;
                                            mixerAttribute.Quantity = (reader["MixerAttributeQuantity"] == DBNull.Value) ? (double?)0 : Convert.ToDouble(reader["MixerAttributeQuantity"]);
                                            foodMix.MixerAttribute[mixerAttributeType] = mixerAttribute;
                                        }
                                    }

                                    //FOOD ATTRIBUTE
                                    var foodAttributeTypeId = (reader["FoodAttributeTypeId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["FoodAttributeTypeId"]);
                                    // A type id of 0, from NULL, means this row has no food
                                    // attribute. Otherwise the first row for each type wins, and a
                                    // NULL quantity leaves Quantity at FoodAttribute's default.
                                    if (foodAttributeTypeId != 0)
                                    {
                                        FoodAttributeTypeEnum foodAttributeType = (FoodAttributeTypeEnum)foodAttributeTypeId;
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

                                    //NUTRIENT
                                    var nutrientId = (reader["NutrientId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["NutrientId"]);
                                    // A nutrient id of 0, from NULL, means this row has no
                                    // FoodNutrient entry.
                                    if (nutrientId != 0)
                                    {
                                        Nutrient nutrient = null;
                                        // The nutrient cache is filled on first sight with Name
                                        // and ColumnName from that row and reused afterward,
                                        // including by foods of other customers.
                                        if (!nutrients.ContainsKey(nutrientId))
                                        {

                                            nutrient = new Nutrient();
                                            nutrient.Id = nutrientId;
                                            nutrient.Name = (reader["NutrientName"] == DBNull.Value) ? null : reader["NutrientName"].ToString();
                                            nutrient.ColumnName = (reader["NutrientColumnName"] == DBNull.Value) ? null : reader["NutrientColumnName"].ToString();
                                            nutrients.Add(nutrient.Id, nutrient);
                                        }
                                        else
                                        {
                                            nutrient = nutrients[nutrientId];
                                        }

                                        // Food nutrients are keyed by ColumnName, not by id, and
                                        // the first quantity per column is kept; a NULL quantity
                                        // becomes 0. Every FoodNutrient points back at its food
                                        // and at the shared cached Nutrient.
                                        if (!food.Nutrient.ContainsKey(nutrient.ColumnName))
                                        {
                                            FoodNutrient foodNutrient = new FoodNutrient();
                                            foodNutrient.Food = food;
                                            foodNutrient.Nutrient = nutrient;
                                            foodNutrient.Quantity = (reader["FoodNutrientQuantity"] == DBNull.Value) ? 0 : Convert.ToDouble(reader["FoodNutrientQuantity"]);
                                            food.Nutrient.Add(nutrient.ColumnName, foodNutrient);
                                        }
                                    }
                                }
                            }
						}
					}
				}
				catch(DbException exc)
				{
					// Only DbException is wrapped, keeping its message and the original as inner
					// exception. Other exceptions, such as cast or format errors while mapping,
					// pass through unchanged.
					throw new RepositoryException(exc.Message, exc);
				}
				finally
				{
					// CloseResources receives the connection whether reading succeeded or threw.
					CloseResources(conn);
				}
			}
			// The dictionary is returned only after the reader and connection blocks have
			// finished, so every customer's graph is fully built.
			return result;
		}
        
	}
}
