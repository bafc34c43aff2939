/*
 * Stores and reads farms in SQLite, together with each farm's single address and, on insert, its
 * supplement, ration and diet formulations. Create, Update and Delete each open a connection and
 * one transaction, and hand the row work to the *Cmd methods of this repository and the injected
 * ones over that connection. They also stamp the owning customer's LastUpdate, so the farm change
 * and the stamp commit or roll back together. The read methods open their own connection, build
 * one Farm per id from the first row seen for it, and the two list methods then filter by a
 * lowercased search text in memory. The customer batch insert also calls CreateCmd inside its own
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public class FarmRepository : SQLiteBaseRepository, IFarmRepository
    {
        private readonly IAddressRepository _addressRepository;
        private readonly ISupplementFormulationnRepository _supplementFormulationnRepository;
        private readonly IDietFormulationnRepository _dietFormulationnRepository;
        private readonly IRationFormulationnRepository _rationFormulationnRepository;
        private readonly IFormulationnRepository _formulationnRepository;
        private readonly IFarmAddressRepository _farmAddressRepository;
        /// <summary>
        /// The customer repository is created only when Create, Update or Delete first reads Value,
        /// not when FarmRepository is constructed.
        /// </summary>
        private readonly Lazy<ICustomerRepository> _customerRepository;

        public FarmRepository(
            IAddressRepository addressRepository, 
            IFarmAddressRepository farmAddressRepository,
            IRationFormulationnRepository rationFormulationnRepository, 
            IDietFormulationnRepository dietFormulationnRepository,
            ISupplementFormulationnRepository supplementFormulationnRepository, 
            IFormulationnRepository formulationnRepository,
            Lazy<ICustomerRepository> customerRepository)
        {
            _addressRepository = addressRepository;
            _farmAddressRepository = farmAddressRepository;
            _dietFormulationnRepository = dietFormulationnRepository;
            _rationFormulationnRepository = rationFormulationnRepository;
            _supplementFormulationnRepository = supplementFormulationnRepository;
            _formulationnRepository = formulationnRepository;
            _customerRepository = customerRepository;
        }

        /// <summary>
        /// Cria um registro da fazenda
        /// </summary>
        /// <param name="farm"></param>
        public void Create(Farm farm)
        {
            // ConnectionString
            var connectionString = GetConnectionString(_connectionName);

            using (var conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    // Open new connection
                    conn.Open();

                    using (var transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            // INSERT
                            CreateCmd(farm, conn);

                            // The address row is inserted and then linked to the farm, whose Id
                            // CreateCmd has just set. A null Address inserts only the farm and its
                            // formulations.
                            if (farm.Address != null)
                            {
                                // Create Address
                                farm.Address.Farm = farm;
                                _addressRepository.CreateCmd(farm.Address, conn);
                                _farmAddressRepository.CreateCmd(farm.Address, conn);
                            }

                            // farm.Customer must be non-null here. The stamp runs on this
                            // connection, so it commits or rolls back with the insert.
                            _customerRepository.Value.SetLastUpdate(DateTime.Now, farm.Customer.Id, conn);

                            //Commit TRANSACTION
                            transaction.Commit();
                        }
                        catch (Exception)
                        {
                            //ROLLBACK
                            transaction.Rollback();
                            // Rethrown unchanged. A DbException goes on to the outer catch and is
                            // mapped there; any other exception, such as a NullReferenceException
                            // from a missing Customer, leaves the method unwrapped after the
                            // rollback.
                            throw;
                        }
                    }
                }
                catch (DbException ex)
                {
                    // A DbException with ErrorCode 19 becomes DuplicateKeyRepositoryException.
                    // Every other DbException, including one from opening the connection, becomes
                    // RepositoryException.
                    if (ex.ErrorCode == 19)
                    {
                        throw new DuplicateKeyRepositoryException(ex.Message, ex);
                    }

                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Atualiza um registro de uma fazenda
        /// </summary>
        /// <param name="farm"></param>
        public void Update(Farm farm)
        {
            // ConnectionString
            var connectionString = GetConnectionString(_connectionName);

            using (var conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    // Open new connection
                    conn.Open();

                    using (var transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            // Update
                            UpdateCmd(farm, conn);

                            // A null Address leaves the stored address and its FarmAddress link
                            // untouched.
                            if (farm.Address != null)
                            {
                                // Update Address
                                farm.Address.Farm = farm;
                                // An address without an id (a farm saved without one) is inserted
                                // and linked; an existing one only has its row updated.
                                if (farm.Address.Id == 0)
                                {
                                    _addressRepository.CreateCmd(farm.Address, conn);
                                    _farmAddressRepository.CreateCmd(farm.Address, conn);
                                }
                                else
                                {
                                    // For an existing address only its Address row is rewritten;
                                    // the FarmAddress link is left as it is.
                                    _addressRepository.UpdateCmd(farm.Address, conn);
                                }
                            }

                            // The stamp is written in the same transaction as the update, so a
                            // rollback also undoes the stamp.
                            _customerRepository.Value.SetLastUpdate(DateTime.Now, farm.Customer.Id, conn);

                            //Commit TRANSACTION
                            transaction.Commit();
                        }
                        catch (Exception)
                        {
                            //ROLLBACK
                            transaction.Rollback();
                            // As in Create, the exception is rethrown as is, so only a DbException
                            // is mapped by the catch below.
                            throw;
                        }
                    }
                }
                catch (DbException ex)
                {
                    // Same mapping as in Create: ErrorCode 19 gives
                    // DuplicateKeyRepositoryException, anything else RepositoryException.
                    if (ex.ErrorCode == 19)
                    {
                        throw new DuplicateKeyRepositoryException(ex.Message, ex);
                    }

                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Deleta um registro de uma fazenda
        /// </summary>
        /// <param name="farm"></param>
        public void Delete(Farm farm)
        {
            // ConnectionString
            var connectionString = GetConnectionString(_connectionName);

            using (var conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    // Open new connection
                    conn.Open();

                    using (var transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            // The FarmAddress link is deleted before its Address row, and both
                            // before the Farm row. A null Address deletes only the Farm row and
                            // leaves any stored address and link in place.
                            if (farm.Address != null)
                            {
                                _farmAddressRepository.DeleteCmd(farm.Address.Id, farm.Id, conn);
                                _addressRepository.DeleteCmd(farm.Address.Id, conn);
                            }

                            // The stamp is written before the delete, and both commit together. A
                            // null farm.Customer throws here, and the catch below rolls back and
                            // wraps the exception.
                            _customerRepository.Value.SetLastUpdate(DateTime.Now, farm.Customer.Id, conn);

                            // DELETE
                            DeleteCmd(farm.Id, conn);

                            //Commit TRANSACTION
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            //ROLLBACK
                            transaction.Rollback();
                            // Unlike Create and Update, every failure here, DbException included,
                            // is wrapped. The outer catch therefore sees only failures from
                            // opening the connection or starting the transaction, and no
                            // DuplicateKeyRepositoryException comes from Delete.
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
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Busca apenas um registro de uma fazenda
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Farm GetById(int id)
        {

            // Stays null when no row matches the id, and the caller then receives null.
            Farm farm = null;

            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var command = conn.CreateCommand())
                    {
                        // The LEFT JOINs keep a farm that has no customer or no address. A farm
                        // linked through several FarmAddress rows comes back on several rows.
                        // FormulationnCount counts the Formulationn rows that reference the farm.
                        string commandText = @"SELECT 
                                                f.Id
                                                ,f.Name
                                                ,f.LastUpdate
                                                ,f.IsDefault
                                                ,a.Id AS AddressId
                                                ,a.Street AS AddressStreet
                                                ,a.Complement AS AddressComplement
                                                ,a.City AS AddressCity
                                                ,a.State AS AddressState
                                                ,a.Country AS AddressCountry
                                                ,a.Orderr AS AddressOrderr
                                                ,c.Name CustomerName
                                                ,c.Id CustomerId
                                                ,(SELECT COUNT(*) FROM Formulationn WHERE FarmId = f.Id) as FormulationnCount
                                            FROM Farm f                                            
                                            LEFT JOIN Customer c
                                                ON f.CustomerId = c.Id    
                                            LEFT JOIN FarmAddress fa
                                                ON fa.FarmId = f.Id
                                            LEFT JOIN Address a
                                                ON fa.AddressId = a.Id
                                            WHERE f.Id = @id";

                        command.CommandText = commandText;
                        command.Parameters.AddWithValue("id", id);

                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // Farm and customer fields are taken from the first row only;
                                // later rows can only supply the address.
                                if (farm == null)
                                {
                                    farm = new Farm();
                                    farm.Id = dr["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Id"]);
                                    farm.Name = dr["Name"] == DBNull.Value ? null : dr["Name"].ToString();

                                    if (dr["LastUpdate"] != DBNull.Value)
                                    {
                                        farm.LastUpdate = Convert.ToDateTime(dr["LastUpdate"]);
                                    }

                                    farm.IsDefault = (dr["IsDefault"] != DBNull.Value && Convert.ToBoolean(dr["IsDefault"]));

                                    var customer = new Customer();
                                    customer.Name = dr["CustomerName"] == DBNull.Value ? null : dr["CustomerName"].ToString();
                                    customer.Id = dr["CustomerId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["CustomerId"]);
                                    farm.Customer = customer;

                                    // A default farm takes its customer's name in place of its
                                    // own. For example, IsDefault with CustomerName "A" gives Name
                                    // "A". If no customer row joined, the name becomes null.
                                    if (farm.IsDefault)
                                    {
                                        farm.Name = customer.Name;
                                    }
                                    else
                                    {
                                        farm.Name = dr["Name"] == DBNull.Value ? null : dr["Name"].ToString();
                                    }
                                    
                                    var formulationnCount = dr["FormulationnCount"] == DBNull.Value ? 0 : Convert.ToInt32(dr["FormulationnCount"].ToString());
                                    // Any referencing formulation locks the farm: a count of 3
                                    // gives Locked true, and 0 gives false.
                                    farm.Locked = (formulationnCount > 0);
                                }

                                var addressId = dr["AddressId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["AddressId"]);
                                // The first row with a non-zero AddressId supplies the address,
                                // and addresses on later rows are ignored. A row where the address
                                // join found nothing reads AddressId as 0 and is skipped.
                                if (farm.Address == null && addressId != 0)
                                {
                                    var address = new Address();
                                    address.Id = addressId;
                                    address.Street = dr["AddressStreet"] == DBNull.Value ? null : dr["AddressStreet"].ToString();
                                    address.Complement = dr["AddressComplement"] == DBNull.Value ? null : dr["AddressComplement"].ToString();
                                    address.City = dr["AddressCity"] == DBNull.Value ? null : dr["AddressCity"].ToString();
                                    address.State = dr["AddressState"] == DBNull.Value ? null : dr["AddressState"].ToString();
                                    address.Country = dr["AddressCountry"] == DBNull.Value ? null : dr["AddressCountry"].ToString();
                                    // The Orderr column fills Address.Order, and NULL becomes 0.
                                    address.Order = dr["AddressOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(dr["AddressOrderr"]);

                                    farm.Address = address;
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

            return farm;
        }

        /// <summary>
        /// Lista todos os registros de fazenda
        /// </summary>
        /// <returns></returns>
        public ICollection<Farm> List(string search)
        {

            // Keyed by farm id, so each farm is built once even if it appears on more than one
            // row.
            var dic = new Dictionary<int, Models.Farm>();

            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var command = conn.CreateCommand())
                    {
                        // Reads every farm. The search text is not part of the SQL and is applied
                        // after all rows have been read.
                        string commandText = @"SELECT 
                                                f.Id
                                                ,f.Name
                                                ,f.LastUpdate
                                                ,c.Id as CustomerId
                                                ,c.Name as CustomerName
                                                ,c.Code as CustomerCode
                                                ,(SELECT COUNT(*) FROM Formulationn WHERE FarmId = f.Id) as FormulationnCount
                                            FROM Farm f 
                                            LEFT JOIN Customer c
                                                ON f.CustomerId = c.Id
                                            ORDER BY f.Name";

                        command.CommandText = commandText;

                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var id = dr["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Id"]);

                                // Rows whose Id is NULL read as 0 and are skipped.
                                if (id != 0)
                                {
                                    // Caso ainda não tenha o carregado a entidade, carrega
                                    if (!dic.ContainsKey(id))
                                    {
                                        var farm = new Models.Farm();
                                        farm.Id = id;
                                        farm.Name = dr["Name"] == DBNull.Value ? null : dr["Name"].ToString();
                                        if (dr["LastUpdate"] != DBNull.Value)
                                        {
                                            farm.LastUpdate = Convert.ToDateTime(dr["LastUpdate"]);
                                        }
                                        var formulationnCount = dr["FormulationnCount"] == DBNull.Value ? 0 : Convert.ToInt32(dr["FormulationnCount"].ToString());
                                        farm.Locked = (formulationnCount > 0);

                                        var customerId = dr["CustomerId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["CustomerId"]);
                                        // A farm with no joined customer keeps Customer null, and
                                        // the filter below checks for that.
                                        if (customerId != 0)
                                        {
                                            var customer = new Customer();
                                            customer.Id = customerId;
                                            customer.Code = dr["CustomerCode"] == DBNull.Value ? null : dr["CustomerCode"].ToString();
                                            customer.Name = dr["CustomerName"] == DBNull.Value ? null : dr["CustomerName"].ToString();

                                            farm.Customer = customer;
                                        }

                                        dic.Add(farm.Id, farm);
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

            // search must be non-null, or ToLower throws. The match is a case-insensitive
            // substring test on the farm name or the customer name. For example, "sul" keeps a
            // farm named "Fazenda Sul" and also any farm whose customer name contains "SUL". An
            // empty search keeps every farm, because Contains("") is true.
            search = search.ToLower();

            var list = dic.Values
                .Where(x =>
                    x.Name.ToLower().Contains(search)
                    || ((x.Customer != null) && (x.Customer.Name != null) && (x.Customer.Name.ToLower().Contains(search)))
                )
                .OrderBy(x => x.Name);

            return (list.ToList());
        }

        public ICollection<Farm> GetByCustomerId(int customerId, string search)
        {

            var dic = new Dictionary<int, Models.Farm>();

            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var command = conn.CreateCommand())
                    {
                        // Returns only this customer's non-default farms; its IsDefault farm is
                        // excluded in SQL.
                        string commandText = @"SELECT 
                                                f.Id
                                                ,f.Name
                                                ,f.LastUpdate
                                                ,f.CustomerId
                                            FROM Farm f 
                                            WHERE 
                                                f.CustomerId = @Id
                                                AND f.IsDefault = 0
                                            ORDER BY f.Name";

                        command.CommandText = commandText;
                        command.Parameters.AddWithValue("Id", customerId);

                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var id = dr["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Id"]);

                                if (id != 0)
                                {
                                    // Caso ainda não tenha o carregado a entidade, carrega
                                    if (!dic.ContainsKey(id))
                                    {
                                        var farm = new Models.Farm();
                                        farm.Id = id;
                                        farm.Name = dr["Name"] == DBNull.Value ? null : dr["Name"].ToString();
                                        if (dr["LastUpdate"] != DBNull.Value)
                                        {
                                            farm.LastUpdate = Convert.ToDateTime(dr["LastUpdate"]);
                                        }

                                        // The Customer carries only the id passed in, not its name
                                        // or code.
                                        var customer = new Customer();
                                        customer.Id = customerId;
                                        farm.Customer = customer;

                                        dic.Add(farm.Id, farm);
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

            // search must be non-null. Only the farm name is matched, case-insensitively, and an
            // empty search keeps every farm.
            search = search.ToLower();

            var list = dic.Values
                .Where(x => x.Name.ToLower().Contains(search))
                .OrderBy(x => x.Name);

            return (list.ToList());
        }

        public IDictionary<int, Farm> GetByCustomerId(int customerId)
        {

            var dic = new Dictionary<int, Models.Farm>();

            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var command = conn.CreateCommand())
                    {
                        // Unlike the overload that takes a search text, this query includes the
                        // customer's default farm and reads IsDefault.
                        string commandText = @"SELECT 
                                                f.Id
                                                ,f.Name
                                                ,f.LastUpdate
                                                ,f.CustomerId
                                                ,f.IsDefault
                                            FROM Farm f 
                                            WHERE 
                                                f.CustomerId = @Id
                                            ORDER BY f.Name";

                        command.CommandText = commandText;
                        command.Parameters.AddWithValue("Id", customerId);

                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var id = dr["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Id"]);

                                if (id != 0)
                                {
                                    // Caso ainda não tenha o carregado a entidade, carrega
                                    if (!dic.ContainsKey(id))
                                    {
                                        var farm = new Farm();
                                        farm.Id = id;
                                        farm.Name = dr["Name"] == DBNull.Value ? null : dr["Name"].ToString();
                                        if (dr["LastUpdate"] != DBNull.Value)
                                        {
                                            farm.LastUpdate = Convert.ToDateTime(dr["LastUpdate"]);
                                        }
                                        farm.IsDefault = (dr["IsDefault"] != DBNull.Value && Convert.ToBoolean(dr["IsDefault"]));

                                        var customer = new Customer();
                                        customer.Id = customerId;
                                        farm.Customer = customer;

                                        dic.Add(farm.Id, farm);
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

            // Every farm of the customer is returned, keyed by farm Id, with no text filtering.
            return (dic);
        }

        /// <summary>
        /// Inserts the farm row and then its formulations over the caller's connection, inside
        /// whatever transaction it holds, without opening, committing or closing it. farm.Address
        /// is not written here; callers insert and link it themselves. On return farm.Id holds the
        /// new row id.
        /// </summary>
        public void CreateCmd(Farm farm, SQLiteConnection conn)
        {
            using (var command = conn.CreateCommand())
            {
                // The INSERT and SELECT last_insert_rowid() run as one command. ExecuteReader
                // returns the SELECT's single row, which holds the rowid of this connection's most
                // recent insert, that is, the new farm.
                string commandText =
                    @"INSERT INTO Farm 
                                                (Name
                                                ,CustomerId
                                                ,LastUpdate
                                                ,IsDefault)
                                            VALUES
                                                (@name
                                                ,@customerId
                                                ,@lastUpdate
                                                ,@isDefault);
                                            SELECT last_insert_rowid() AS Id;";

                command.CommandText = commandText;

                command.Parameters.AddWithValue("name", farm.Name);
                command.Parameters.AddWithValue("lastUpdate", farm.LastUpdate);
                command.Parameters.AddWithValue("isDefault", farm.IsDefault);

                // A missing customer, or one with Id at or below zero, is stored as CustomerId 0;
                // for example, Customer.Id = -1 writes 0.
                if (farm.Customer == null || farm.Customer.Id <= 0)
                {
                    command.Parameters.AddWithValue("customerId", 0);
                }
                else
                {
                    command.Parameters.AddWithValue("customerId", farm.Customer.Id);
                }

                using (var dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        // farm.Id is set before the formulations below are written, and each of
                        // them is given this farm as its Farm.
                        farm.Id = dr["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Id"]);
                    }
                }
            }

            // For each supplement, the common Formulationn row is inserted first, then the
            // supplement row, and then FormulateCmd runs on it.
            if (farm.SupplementFormulationn != null)
            {
                //
                // Create Supplement
                //
                foreach (var supplementFormulation in farm.SupplementFormulationn)
                {
                    supplementFormulation.Farm = farm;
                    _formulationnRepository.CreateCmd(supplementFormulation, conn);
                    _supplementFormulationnRepository.CreateCmd(supplementFormulation, conn);
                    _supplementFormulationnRepository.FormulateCmd(supplementFormulation, conn);
                }
            }

            if (farm.RationFormulationn != null)
            {
                //
                // Create ration formulationn
                //
                foreach (var rationFormulation in farm.RationFormulationn)
                {
                    rationFormulation.Farm = farm;

                    //
                    // Create
                    //
                    _formulationnRepository.CreateCmd(rationFormulation, conn);
                    _rationFormulationnRepository.CreateCmd(rationFormulation, conn);

                    //
                    // Formulate
                    //
                    _rationFormulationnRepository.FormulateCmd(rationFormulation, conn);
                    // Ration formulations get one extra step after formulation: UpdateGrossProtein
                    // runs after FormulateCmd for each item.
                    _rationFormulationnRepository.UpdateGrossProtein(rationFormulation, conn);
                }
            }

            if (farm.DietFormulationn != null)
            {
                //
                // Create animal formulationn
                //
                foreach (var dietFormulation in farm.DietFormulationn)
                {
                    // Diet formulations follow the same insert order, common row first then diet
                    // row, and FormulateCmd runs last.
                    dietFormulation.Farm = farm;

                    //
                    // Create
                    //
                    _formulationnRepository.CreateCmd(dietFormulation, conn);
                    _dietFormulationnRepository.CreateCmd(dietFormulation, conn);

                    //
                    // Formulate
                    //
                    _dietFormulationnRepository.FormulateCmd(dietFormulation, conn);
                }
            }
        }


        /// <summary>
        /// Used by Update. It overwrites Name, CustomerId, LastUpdate and IsDefault from the
        /// object, so LastUpdate takes the value farm.LastUpdate holds, not the current time. An Id
        /// that matches no row updates nothing.
        /// </summary>
        private void UpdateCmd(Farm farm, SQLiteConnection conn)
        {
            using (var command = conn.CreateCommand())
            {
                string commandText =
                    @"UPDATE farm 
                                    SET Name = @name
                                        ,CustomerId = @customerId
                                        ,LastUpdate = @lastUpdate
                                        ,IsDefault = @isDefault
                                    WHERE Id = @id";

                command.CommandText = commandText;

                command.Parameters.AddWithValue("name", farm.Name);
                command.Parameters.AddWithValue("lastUpdate", farm.LastUpdate);
                command.Parameters.AddWithValue("id", farm.Id);
                command.Parameters.AddWithValue("isDefault", farm.IsDefault);

                // Same customer rule as CreateCmd: a missing customer or an Id at or below zero is
                // written as 0.
                if (farm.Customer == null || farm.Customer.Id <= 0)
                {
                    command.Parameters.AddWithValue("customerId", 0);
                }
                else
                {
                    command.Parameters.AddWithValue("customerId", farm.Customer.Id);
                }

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes only the Farm row and runs on the caller's connection and transaction. An id
        /// with no row deletes nothing and raises no error.
        /// </summary>
        public void DeleteCmd(int id, SQLiteConnection conn)
        {
            using (var command = conn.CreateCommand())
            {
                string commandText =
                    @"DELETE FROM Farm                                     
                                    WHERE Id = @id";

                command.CommandText = commandText;
                command.Parameters.AddWithValue("id", id);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns null when the customer has no default farm. If several default rows match, each
        /// one read replaces the previous, so the last row returned wins.
        /// </summary>
        public Farm GetDefaultByCustomerId(int id)
        {
            Farm farm = null;

            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var command = conn.CreateCommand())
                    {
                        string commandText = @"SELECT 
                                                f.Id
                                                ,f.Name
                                                ,f.LastUpdate
                                                ,f.CustomerId
                                            FROM Farm f 
                                            WHERE 
                                                f.CustomerId = @Id
                                                AND f.IsDefault = 1;";

                        command.CommandText = commandText;
                        command.Parameters.AddWithValue("Id", id);

                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                farm = new Farm();
                                farm.Id = dr["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Id"]);
                                farm.Name = dr["Name"] == DBNull.Value ? null : dr["Name"].ToString();
                                if (dr["LastUpdate"] != DBNull.Value)
                                {
                                    farm.LastUpdate = Convert.ToDateTime(dr["LastUpdate"]);
                                }

                                var customer = new Customer();
                                customer.Id = id;
                                // The Customer carries only the id passed in, not its name or
                                // code.
                                farm.Customer = customer;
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

            return farm;
        }
    }
}
