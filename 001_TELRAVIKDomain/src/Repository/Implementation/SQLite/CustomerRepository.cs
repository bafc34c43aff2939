/*
 * Saves, updates, deletes and loads customers in a SQLite database, together with their contacts,
 * addresses, farms and farm formulations. Each public write method opens its own connection and
 * transaction, writes the customer row through its private command helpers, and hands the same
 * connection to the injected child repositories so every row is written in one unit that commits
 * or rolls back as a whole. Child rows are inserted after their parent and removed before it. Any
 * failure is rolled back and rethrown as a RepositoryException. The two read methods build fresh
 * Customer objects from a single query each and return null when nothing matches.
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
    public partial class CustomerRepository : SQLiteBaseRepository, ICustomerRepository
    {
        /// <summary>
        /// Child repositories that write their own tables; this class only passes them the open
        /// connection so their commands run inside the transaction started here.
        /// </summary>
        private readonly IContactRepository _contactRepository;
        private readonly ICustomerContactRepository _customerContactRepository;
        private readonly IAddressRepository _addressRepository;
        private readonly ICustomerAddressRepository _customerAddressRepository;
        private readonly IFarmRepository _farmRepository;
        private readonly IFarmAddressRepository _farmAddressRepository;
        private readonly IDietFormulationnRepository _dietFormulationnRepository;
        private readonly ISupplementFormulationnRepository _supplementFormulationnRepository;
        private readonly IRationFormulationnRepository _rationFormulationnRepository;

        /// <summary>
        /// Takes every child repository by injection and keeps it for the write and delete methods;
        /// nothing is checked for null here, so a missing dependency fails only when a method uses
        /// it.
        /// </summary>
        public CustomerRepository(IContactRepository contactRepository, 
                                    ICustomerContactRepository customerContactRepository, 
                                    IAddressRepository addressRepository, 
                                    ICustomerAddressRepository customerAddressRepository,
                                    IFarmRepository farmRepository,
                                    IFarmAddressRepository farmAddressRepository,
                                    IDietFormulationnRepository dietFormulationnRepository,
                                    ISupplementFormulationnRepository supplementFormulationnRepository,
                                    IRationFormulationnRepository rationFormulationnRepository)
        {
            _contactRepository = contactRepository;
            _customerContactRepository = customerContactRepository;
            _addressRepository = addressRepository;
            _customerAddressRepository = customerAddressRepository;
            _farmRepository = farmRepository;
            _farmAddressRepository = farmAddressRepository;
            _dietFormulationnRepository = dietFormulationnRepository;
            _supplementFormulationnRepository = supplementFormulationnRepository;
            _rationFormulationnRepository = rationFormulationnRepository;
        }

        /// <summary>
        /// Inserts a new customer with its contacts, its address and its farms in one transaction;
        /// on any failure nothing from this call is committed and a RepositoryException is thrown.
        /// </summary>
        public void Create(Customer customer)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    // Start a local transaction
                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // The customer row goes in first because CreateCmd fills customer.Id
                            // from the new row, and every child below gets a reference to this
                            // customer before its own insert.
                            this.CreateCmd(customer, conn);

                            ///////////////////////////////////////////
                            /////////////// CONTACT ///////////////////
                            if (customer.Contact != null)
                                foreach (KeyValuePair<int, Contact> item in customer.Contact)
                                {
                                    // The dictionary key is the contact's position, so a contact
                                    // stored under key 2 is saved with Order 2.
                                    Contact entity = item.Value;

                                    entity.Customer = customer;
                                    entity.Order = item.Key;

                                    // Only contacts marked for creation are written; contacts
                                    // carrying any other RepositoryMethod are skipped during a
                                    // create.
                                    if (entity.RepositoryMethod == RepositoryMethodEnum.Create)
                                    {
                                        // The contact row is inserted before its customer link
                                        // row, since the link insert runs second for the same
                                        // contact.
                                        _contactRepository.CreateCmd(entity, conn);
                                        _customerContactRepository.CreateCmd(entity, conn);
                                    }
                                }

                            ////////////////////////////////////////
                            /////////////// ADDRESS ///////////////
                            if (customer.Address != null)
                            {
                                // The address gets the owning customer set before its row and its
                                // customer link are inserted in that order.
                                customer.Address.Customer = customer;
                                _addressRepository.CreateCmd(customer.Address, conn);
                                _customerAddressRepository.CreateCmd(customer.Address, conn);
                            }

                            ////////////////////////////////////////
                            /////////////// FARM ///////////////
                            if (customer.Farm != null)
                            {                                
                                // Each farm is linked to the customer and inserted before its own
                                // address, so the farm exists when the farm address link is
                                // written.
                                foreach (Farm f in customer.Farm)
                                {
                                    f.Customer = customer;
                                    _farmRepository.CreateCmd(f, conn);

                                    if (f.Address != null)
                                    {
                                        f.Address.Farm = f;
                                        _addressRepository.CreateCmd(f.Address, conn);
                                        _farmAddressRepository.CreateCmd(f.Address, conn);
                                    }
                                }
                            }

                            // If we got here, our SQL statements worked. Commit the transaction.
                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            // If we got here, our SQL statements failed. Rollback the transaction.
                            tran.Rollback();
                            // Any exception inside the transaction, database or not, rolls back
                            // every insert made so far and is wrapped with its message and inner
                            // exception kept.
                            throw new RepositoryException(ex.Message, ex);
                        }
                    }
                }
                catch (DbException ex)
                {
                    // Handles database failures raised outside the inner handler, such as while
                    // opening the connection or starting the transaction.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Runs whether the call succeeded or threw, so the connection is handed to the
                    // base class cleanup on every path.
                    this.CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Updates the customer row and applies each contact's pending action in one transaction;
        /// the address row is updated but farms are not touched here.
        /// </summary>
        public void Update(Customer customer)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    // Start a local transaction
                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // The customer row is updated before its contacts; its Id must already
                            // be set because UpdateCmd matches on it.
                            this.UpdateCmd(customer, conn);

                            ///////////////////////////////////////////
                            /////////////// CONTACT ///////////////////
                            if (customer.Contact != null)
                                foreach (KeyValuePair<int, Contact> item in customer.Contact)
                                {
                                    Contact entity = item.Value;

                                    entity.Customer = customer;
                                    entity.Order = item.Key;

                                    // The contact's RepositoryMethod picks the action; any value
                                    // other than the three handled cases leaves the contact
                                    // unchanged.
                                    switch (entity.RepositoryMethod)
                                    {
                                        case RepositoryMethodEnum.Update:
                                            _contactRepository.UpdateCmd(entity, conn);
                                            break;
                                        case RepositoryMethodEnum.Create:
                                            _contactRepository.CreateCmd(entity, conn);
                                            _customerContactRepository.CreateCmd(entity, conn);
                                            break;
                                        // The customer link row is removed before the contact row
                                        // itself, the reverse of the order used for insert.
                                        case RepositoryMethodEnum.Delete:
                                            _customerContactRepository.DeleteCmd(entity.Id, customer.Id, conn);
                                            _contactRepository.DeleteCmd(entity.Id, conn);
                                            break;
                                    }
                                }
                    
                            ////////////////////////////////////////
                            /////////////// ADDRESS ///////////////                    
                            if (customer.Address != null)
                            {
                                // Only the address row is updated; no customer address link is
                                // created here, so an address that was never inserted is not added
                                // by this call.
                                customer.Address.Customer = customer;
                                _addressRepository.UpdateCmd(customer.Address, conn);
                            }                            

                            // If we got here, our SQL statements worked. Commit the transaction.
                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            // If we got here, our SQL statements failed. Rollback the transaction.
                            tran.Rollback();
                            throw new RepositoryException(ex.Message, ex);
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
        /// Inserts one Customer row on the given connection and writes the new row's Id back into
        /// the customer object.
        /// </summary>
        private void CreateCmd(Customer customer, SQLiteConnection conn)
        {
            using (SQLiteCommand command = conn.CreateCommand())
            {
                // The INSERT and the SELECT of last_insert_rowid() run as one command, so the
                // reader's first row holds the rowid just created on this connection.
                string sql = @"INSERT INTO Customer 
                                                (Name
                                                ,Code
                                                ,Representative
                                                ,Active
                                                ,UserId
                                                ,Observation
                                                ,LastUpdate)
                                            VALUES
                                                (@name
                                                ,@code
                                                ,@representative
                                                ,@active
                                                ,@userId
                                                ,@observation
                                                ,@lastUpdate);
                                            SELECT last_insert_rowid() AS Id;";

                command.CommandText = sql;
                command.Parameters.AddWithValue("name", customer.Name);
                command.Parameters.AddWithValue("code", customer.Code);
                command.Parameters.AddWithValue("representative", customer.Representative);
                // A customer with no User is stored with a NULL UserId instead of failing on the
                // missing reference.
                if (customer.User == null)
                {
                    command.Parameters.AddWithValue("userId", DBNull.Value);
                }
                else
                {
                    command.Parameters.AddWithValue("userId", customer.User.Id);
                }
                command.Parameters.AddWithValue("active", customer.Active);
                command.Parameters.AddWithValue("observation", customer.Observation);
                command.Parameters.AddWithValue("lastUpdate", customer.LastUpdate);

                // Reading the result set both executes the insert and returns the new Id; if no
                // row comes back, customer.Id keeps its previous value.
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // For example, if SQLite assigns rowid 42 to the new row, customer.Id
                        // becomes 42; a NULL result becomes 0.
                        customer.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the editable columns of the Customer row whose Id equals customer.Id; UserId
        /// is not part of the SET list, so the owning user never changes through an update.
        /// </summary>
        private void UpdateCmd(Customer customer, SQLiteConnection conn)
        {
            using (SQLiteCommand command = conn.CreateCommand())
            {
                string sql = @"UPDATE Customer 
                                    SET Name = @name
                                        ,Code = @code
                                        ,Representative = @representative
                                        ,Active = @active
                                        ,Observation = @observation
                                        ,LastUpdate = @lastUpdate
                                    WHERE Id = @id";

                command.CommandText = sql;
                command.Parameters.AddWithValue("name", customer.Name);
                command.Parameters.AddWithValue("code", customer.Code);
                command.Parameters.AddWithValue("representative", customer.Representative);
                command.Parameters.AddWithValue("active", customer.Active);
                command.Parameters.AddWithValue("observation", customer.Observation);
                command.Parameters.AddWithValue("lastUpdate", customer.LastUpdate);

                #region Where
                command.Parameters.AddWithValue("id", customer.Id);
                #endregion Where

                // The affected row count is discarded, so an Id that matches no row completes
                // without error and changes nothing.
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes the Customer row with the given Id; callers remove its dependent rows first.
        /// </summary>
        private void DeleteCmd(int id, SQLiteConnection conn)
        {
            using (SQLiteCommand command = conn.CreateCommand())
            {
                string sql = @"DELETE FROM Customer                                     
                                    WHERE Id = @id";

                command.CommandText = sql;

                #region Where
                command.Parameters.AddWithValue("id", id);
                #endregion

                command.ExecuteNonQuery();
            }
        }
        
        /// <summary>
        /// Deletes every customer in the dictionary, with all their dependents, in a single
        /// transaction, so one failing delete rolls back the whole batch.
        /// </summary>
        public void Delete(IDictionary<int, Customer> dictionary)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    // Start a local transaction
                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // Only the values are used; the dictionary keys play no part in which
                            // rows are removed.
                            foreach (Customer customer in dictionary.Values)
                            {
                                if (customer.Contact != null)
                                    foreach (KeyValuePair<int, Contact> item in customer.Contact)
                                    {
                                        Contact entity = item.Value;

                                        entity.Customer = customer;
                                        entity.Order = item.Key;

                                        // For each contact the link row is removed before the
                                        // contact row, matching the order Update uses for a
                                        // deleted contact.
                                        _customerContactRepository.DeleteCmd(entity.Id, customer.Id, conn);
                                        _contactRepository.DeleteCmd(entity.Id, conn);
                                    }

                                if (customer.Address != null)
                                {
                                    // The customer address link goes before the address row it
                                    // points to.
                                    _customerAddressRepository.DeleteCmd(customer.Address.Id, customer.Id, conn);
                                    _addressRepository.DeleteCmd(customer.Address.Id, conn);
                                }

                                if(customer.Farm != null)
                                {                                    
                                    foreach (Farm f in customer.Farm)
                                    {
                                        // For every farm, its diet, supplement and ration
                                        // formulations are removed first through their own
                                        // repositories, then its address, then the farm row.
                                        var diet = f.DietFormulationn;

                                        if(diet != null)
                                        {
                                            foreach (var dFormulation in diet)
                                            {
                                                _dietFormulationnRepository.Delete(dFormulation, conn);
                                            }
                                        }

                                        var supp = f.SupplementFormulationn;
                                        if(supp != null)
                                        {
                                            foreach (var suppFormulation in supp)
                                            {
                                                _supplementFormulationnRepository.Delete(suppFormulation, conn);
                                            }
                                        }
                                        

                                        var ration = f.RationFormulationn;
                                        if(ration != null)
                                        {
                                            foreach (var ra in ration)
                                            {
                                                _rationFormulationnRepository.Delete(ra, conn);
                                            }
                                        }

                                        // The farm address link is removed before the shared
                                        // address row it refers to.
                                        if (f.Address != null)
                                        {
                                            _farmAddressRepository.DeleteCmd(f.Address.Id, f.Id, conn);
                                            _addressRepository.DeleteCmd(f.Address.Id, conn);
                                        }

                                        // The farm row goes only after all its formulations and
                                        // its address are gone.
                                        _farmRepository.DeleteCmd(f.Id, conn);
                                    }
                                }

                                // The customer row is removed last, once its contacts, address and
                                // farms are deleted.
                                this.DeleteCmd(customer.Id, conn);
                            }

                            // If we got here, our SQL statements worked. Commit the transaction.
                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            // If we got here, our SQL statements failed. Rollback the transaction.
                            tran.Rollback();
                            // Rolls back every customer deleted so far in this batch before
                            // rethrowing as a RepositoryException.
                            throw new RepositoryException(ex.Message, ex);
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
        /// Deletes one customer with its contacts and address in one transaction; unlike the batch
        /// overload, it does not remove farms or their formulations before the customer row.
        /// </summary>
        public void Delete(Customer customer)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    // Start a local transaction
                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // Contacts go first, each link row before the contact row, as in the
                            // batch delete.
                            if (customer.Contact != null)
                                foreach (KeyValuePair<int, Contact> item in customer.Contact)
                                {
                                    Contact entity = item.Value;

                                    entity.Customer = customer;
                                    entity.Order = item.Key;

                                    _customerContactRepository.DeleteCmd(entity.Id, customer.Id, conn);
                                    _contactRepository.DeleteCmd(entity.Id, conn);
                                }

                            if (customer.Address != null)
                            {
                                _customerAddressRepository.DeleteCmd(customer.Address.Id, customer.Id, conn);
                                _addressRepository.DeleteCmd(customer.Address.Id, conn);
                            }

                            // The customer row is removed after its contacts and address.
                            this.DeleteCmd(customer.Id, conn);

                            // If we got here, our SQL statements worked. Commit the transaction.
                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            // If we got here, our SQL statements failed. Rollback the transaction.
                            tran.Rollback();
                            throw new RepositoryException(ex.Message, ex);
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
        /// Returns the first customer of the given user whose Code matches, or null when none does.
        /// </summary>
        public Customer GetByCode(int userId, string code)
        {
            Customer customer = null;

            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        // LIKE treats % and _ in the supplied code as wildcards, and the UserId
                        // condition limits the match to one user's customers.
                        string sql = @"SELECT 
                                                c.Id
                                                ,c.Name
                                                ,c.Code
                                                ,c.Representative
                                                ,c.Active
                                                ,c.Observation
                                                ,c.LastUpdate
                                            FROM
                                                Customer c
                                            WHERE 
                                                c.Code LIKE @code
                                                AND c.UserId = @userId;";

                        command.CommandText = sql;

                        #region Parameters
                        command.Parameters.AddWithValue("code", code);
                        command.Parameters.AddWithValue("userId", userId);
                        #endregion

                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            // Only the first matching row is read; further matches are ignored.
                            if (reader.Read())
                            {
                                customer = new Customer();                                
                                customer.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                                customer.Name = reader["Name"] == DBNull.Value ? null : reader["Name"].ToString();
                                customer.Code = reader["Code"] == DBNull.Value ? null : reader["Code"].ToString();
                                customer.Representative = reader["Representative"] == DBNull.Value ? null : reader["Representative"].ToString();
                                // A NULL Active column reads as false.
                                customer.Active = reader["Active"] != DBNull.Value && Convert.ToBoolean(reader["Active"]);
                                customer.Observation = reader["Observation"] == DBNull.Value ? null : reader["Observation"].ToString();

                                // A NULL LastUpdate leaves the property at whatever value a new
                                // Customer starts with.
                                if (reader["LastUpdate"] != DBNull.Value)
                                {
                                    customer.LastUpdate = Convert.ToDateTime(reader["LastUpdate"]);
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
                    this.CloseResources(conn);
                }
            }

            // Null here means no row matched the code for this user.
            return customer;
        }

        /// <summary>
        /// Loads one customer with its farms and their formulations from a single joined query,
        /// then keeps only the farms and formulations whose names contain the search text.
        /// </summary>
        public Customer GetFormulationnLevelByCustomerId(int id, string search)
        {
            Customer customer = null;
            Farm farm = null;
            IDictionary<int, Farm> dictFarm = new Dictionary<int, Farm>();
            // The search text is lowered once so every later comparison is case-insensitive; a
            // null search throws here, before any connection is opened.
            search = search.ToLower();

            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        // The LEFT JOINs return one row per customer, farm and formulation
                        // combination, with NULL farm or formulation columns when there is none,
                        // so a customer with no farms still yields one row.
                        string sql = @"SELECT 
                                                c.Id
                                                ,c.Name CustomerName
                                                ,f.Id AS FarmId
                                                ,f.Name AS FarmName
                                                ,fo.Id AS FormulationnId
                                                ,fo.Name AS FormulationnName                                    
                                                ,sf.Id AS SupplementFormulationnId
                                                ,rf.Id AS RationFormulationnId
                                                ,df.Id AS DietFormulationnId
                                                ,f.IsDefault FarmDefault
                                            FROM Customer c                                            
                                            LEFT JOIN Farm f
                                                ON f.CustomerId = c.Id                                            
                                            LEFT JOIN Formulationn fo
                                                ON fo.FarmId = f.Id
                                            LEFT JOIN SupplementFormulationn sf
                                                ON sf.FormulationnId = fo.Id
                                            LEFT JOIN DietFormulationn df
                                                ON df.FormulationnId = fo.Id
                                            LEFT JOIN RationFormulationn rf
                                                ON rf.FormulationnId = fo.Id
                                            WHERE c.Id = @id
                                            ORDER BY f.IsDefault
                                                  ,f.Name;";

                        command.CommandText = sql;

                        #region Parameters
                        command.Parameters.AddWithValue("id", id);
                        #endregion

                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The customer is built from the first row only; later rows repeat
                                // the same customer columns.
                                if (customer == null)
                                {
                                    customer = new Customer();
                                    customer.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                                    customer.Name = reader["CustomerName"] == DBNull.Value ? null : reader["CustomerName"].ToString();
                                }
                                // A NULL FarmId becomes 0, which marks a row without a farm.
                                var farmId = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);

                                // Farms are collected by Id so repeated rows for the same farm
                                // reuse one object; TryGetValue also sets farm to that existing
                                // object, which the formulation code below adds to.
                                if (farmId > 0 && !dictFarm.TryGetValue(farmId, out farm))
                                {
                                    farm = new Farm();
                                    farm.Id = farmId;
                                    farm.IsDefault = reader["FarmDefault"] != DBNull.Value && Convert.ToBoolean(reader["FarmDefault"]);

                                    // A default farm is shown under the customer's name instead of
                                    // its own stored name.
                                    if (farm.IsDefault)
                                    {
                                        farm.Name = customer.Name;
                                    }
                                    else
                                    {
                                        farm.Name = reader["FarmName"] == DBNull.Value ? null : reader["FarmName"].ToString();
                                    }

                                    dictFarm[farmId] = farm;
                                }

                                // A NULL formulation Id becomes 0, and such rows add nothing to
                                // the farm.
                                var fId = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);

                                if(fId > 0)
                                {
                                    var name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();

                                    var supplementFormulationnId = reader["SupplementFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnId"]);
                                    var rationFormulationnId = reader["RationFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnId"]);
                                    var dietFormulationnId = reader["DietFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnId"]);

                                    // The supplement, ration and diet ids are checked in that
                                    // order, so a formulation present in more than one of those
                                    // tables is filed only under the first match; the Id set is
                                    // the formulation's own Id, with the type-specific Id kept
                                    // separately.
                                    if(supplementFormulationnId > 0)
                                    {
                                        var supFormulationn = new SupplementFormulationn();
                                        supFormulationn.Id = fId;
                                        supFormulationn.Name = name;
                                        supFormulationn.SupplementFormulationnId = supplementFormulationnId;

                                        if (farm.SupplementFormulationn == null)
                                        {
                                            farm.SupplementFormulationn = new List<SupplementFormulationn>();
                                        }

                                        farm.SupplementFormulationn.Add(supFormulationn);
                                    }
                                    else if (rationFormulationnId > 0)
                                    {
                                        var rationFormulationn = new RationFormulationn();
                                        rationFormulationn.Id = fId;
                                        rationFormulationn.Name = name;
                                        rationFormulationn.RationFormulationnId = rationFormulationnId;

                                        if (farm.RationFormulationn == null)
                                        {
                                            farm.RationFormulationn = new List<RationFormulationn>();
                                        }

                                        farm.RationFormulationn.Add(rationFormulationn);
                                    }
                                    else if (dietFormulationnId > 0)
                                    {
                                        var dietFormulationn = new DietFormulationn();
                                        dietFormulationn.Id = fId;
                                        dietFormulationn.Name = name;
                                        dietFormulationn.DietFormulationnId = dietFormulationnId;

                                        if (farm.DietFormulationn == null)
                                        {
                                            farm.DietFormulationn = new List<DietFormulationn>();
                                        }

                                        farm.DietFormulationn.Add(dietFormulationn);
                                    }
                                }                    
                            }
                        }
                    }

                    // Filtering only runs when a customer was found and has at least one farm;
                    // otherwise the customer is returned with Farm as a new Customer leaves it.
                    if(customer != null && dictFarm.Count > 0)
                    {
                        dictFarm.Values.ToList().ForEach(f =>
                        {
                            // A farm whose name contains the search text keeps all its
                            // formulations; any other farm keeps only formulations whose names
                            // contain it. With search "corn", farm "North" holding "Corn mix" and
                            // "Hay" keeps only "Corn mix", while farm "Cornfield" keeps both.
                            if (!f.Name.ToLower().Contains(search))
                            {
                                if (f.DietFormulationn != null)
                                {
                                    f.DietFormulationn = f.DietFormulationn.Where(fo => fo.Name.ToLower().Contains(search)).ToList();
                                }
                                if (f.SupplementFormulationn != null)
                                {
                                    f.SupplementFormulationn = f.SupplementFormulationn.Where(fo => fo.Name.ToLower().Contains(search)).ToList();
                                }
                                if (f.RationFormulationn != null)
                                {
                                    f.RationFormulationn = f.RationFormulationn.Where(fo => fo.Name.ToLower().Contains(search)).ToList();
                                }
                            }
                        });

                        // A farm stays in the result if its name matches or if at least one
                        // formulation list is still non-empty after filtering; an empty search
                        // matches every name, so all farms are kept.
                        customer.Farm = dictFarm.Values.ToList().Where(f => 
                                                                       f.Name.ToLower().Contains(search)
                                                                       || (f.DietFormulationn != null && f.DietFormulationn.Count > 0)
                                                                       || (f.SupplementFormulationn != null && f.SupplementFormulationn.Count > 0)
                                                                       || (f.RationFormulationn != null && f.RationFormulationn.Count > 0)).ToList();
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

            // Null when no Customer row has the given Id.
            return customer;
        }
    }
}
