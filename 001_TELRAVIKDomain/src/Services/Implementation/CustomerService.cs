using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resources.Languages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Infrastructure.IO;

namespace TELRAVIK.Domain.Services.Implementation
{
    /// <summary>
    /// Customers of the logged user: validation, the contact actions the repository expects, the
    /// default farm of a new customer, and the export/backup files (JSON values, one customer per
    /// value, compressed) with their import.
    /// </summary>
    public class CustomerService : ServiceBase, ICustomerService
    {
        private readonly ICustomerRepository _customerRepository;
        private readonly IFormulationnRepository _formulationnRepository;

        public CustomerService(ICustomerRepository customerRepository, IFormulationnRepository formulationnRepository)
        {
            _customerRepository = customerRepository;
            _formulationnRepository = formulationnRepository;
        }

        #region -> CRUD <-

        /// <summary>
        /// The customer is created for the given user (an imported customer keeps no link to the
        /// user who exported it). A customer always gets one default farm, which stands for the
        /// customer itself in the formulation pages; an imported customer brings its own.
        /// </summary>
        public void Create(User user, Customer customer)
        {
            if (customer != null)
            {
                customer.User = user;
            }
            ValidateSave(customer);

            try
            {
                ValidateCode(customer);

                customer.LastUpdate = DateTime.Now;
                SetContactMethod(customer);

                if (customer.Farm == null)
                {
                    customer.Farm = new List<Farm>();
                }
                foreach (var farm in customer.Farm)
                {
                    farm.LastUpdate = customer.LastUpdate;
                }
                if (!customer.Farm.Any(f => f.IsDefault))
                {
                    customer.Farm.Add(new Farm() { Name = customer.Name, IsDefault = true, LastUpdate = customer.LastUpdate });
                }

                _customerRepository.Create(customer);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        public void Update(Customer customer)
        {
            ValidateSave(customer);

            try
            {
                ValidateCode(customer);

                customer.LastUpdate = DateTime.Now;
                SetContactMethod(customer);

                _customerRepository.Update(customer);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Deletes the customer with its contacts, address, farms and every formulation of its
        /// farms (the list page asks for a second confirmation when the customer is locked).
        /// </summary>
        public void Delete(Customer customer)
        {
            try
            {
                Customer entity = _customerRepository.GetAllLevelById(customer.Id);

                // A customer already gone is not an error, as in the formulation services.
                if (entity == null)
                {
                    return;
                }

                foreach (var farm in entity.Farm)
                {
                    farm.Customer = entity;
                    farm.DietFormulationn = new List<DietFormulationn>();
                    farm.RationFormulationn = new List<RationFormulationn>();
                    farm.SupplementFormulationn = new List<SupplementFormulationn>();

                    foreach (var formulationnByEnum in _formulationnRepository.GetAllLevelByFarmId(farm.Id))
                    {
                        foreach (var formulationn in formulationnByEnum.Value.Values)
                        {
                            formulationn.Farm = farm;
                            if (formulationn is DietFormulationn)
                                farm.DietFormulationn.Add(formulationn as DietFormulationn);
                            else if (formulationn is RationFormulationn)
                                farm.RationFormulationn.Add(formulationn as RationFormulationn);
                            else if (formulationn is SupplementFormulationn)
                                farm.SupplementFormulationn.Add(formulationn as SupplementFormulationn);
                        }
                    }
                }

                _customerRepository.Delete(new Dictionary<int, Customer>() { { entity.Id, entity } });
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// A customer is locked while any of its farms has formulations.
        /// </summary>
        public bool IsCustomerLocked(int id)
        {
            try
            {
                Customer customer = _customerRepository.GetById(id);
                return customer != null && customer.Locked;
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        public ICollection<Customer> List(User user, string search)
        {
            try
            {
                return _customerRepository.List(user, search ?? string.Empty);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Removes every customer of the user with all its levels; the backup restore does this
        /// before it creates the customers it downloaded.
        /// </summary>
        public void DeleteByUser(User user)
        {
            try
            {
                IDictionary<int, Customer> customers = _customerRepository.GetAllLevelById(user);
                if (customers.Count > 0)
                {
                    _customerRepository.Delete(customers);
                }
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        #endregion

        #region -> Export / Backup / Import <-

        /// <summary>
        /// Full customers keyed by code, the key the import uses to find customers that already
        /// exist. A customer without a code is left out (the list page has warned about it).
        /// </summary>
        public IDictionary<string, Customer> Export(int[] id)
        {
            try
            {
                return _customerRepository.GetById(id);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Full customers keyed by id; the backup restore does not use the key.
        /// </summary>
        public IDictionary<int, Customer> Backup(int[] id)
        {
            try
            {
                return _customerRepository.GetByIds(id);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        public void ValidatePathImport(string filename, string extension)
        {
            if (string.IsNullOrWhiteSpace(filename) || !File.Exists(filename))
            {
                throw new ValidationException(StringsWords.Notfile);
            }

            if (!string.Equals(Path.GetExtension(filename), extension, StringComparison.OrdinalIgnoreCase))
            {
                throw new ValidationException(StringsWords.ErrorReadFile);
            }
        }

        /// <summary>
        /// Checks a customer read from a file before it is created: the same rules as a save.
        /// Ids from the other machine are dropped, since the rows are created again here.
        /// </summary>
        public void ValidateImport(Customer customer)
        {
            ValidateSave(customer);

            customer.Id = 0;
            if (customer.Address != null)
            {
                customer.Address.Id = 0;
            }
            if (customer.Contact != null)
            {
                foreach (var contact in customer.Contact.Values)
                {
                    contact.Id = 0;
                }
            }
        }

        /// <summary>
        /// Reads the text of an export or backup file: one JSON value per customer, written one
        /// after another. The entries are numbered in file order.
        /// </summary>
        public IDictionary<int, Customer> ParserText(string text)
        {
            IDictionary<int, Customer> customers = new Dictionary<int, Customer>();
            try
            {
                using (JsonTextReader jsonReader = new JsonTextReader(new StringReader(text)))
                {
                    jsonReader.SupportMultipleContent = true;
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.TypeNameHandling = TypeNameHandling.All;

                    while (jsonReader.Read())
                    {
                        // Export values are dictionaries keyed by code and backup values by id;
                        // only the customers matter here. A value written without type names is
                        // read as a dictionary keyed by text.
                        object value = serializer.Deserialize(jsonReader);
                        if (value is JToken)
                        {
                            value = ((JToken)value).ToObject<IDictionary<string, Customer>>(serializer);
                        }
                        var dic = value as IDictionary;
                        if (dic != null)
                        {
                            foreach (var customer in dic.Values.OfType<Customer>())
                            {
                                customers.Add(customers.Count + 1, customer);
                            }
                        }
                    }
                }
            }
            catch (JsonException e)
            {
                throw new ValidationException(StringsWords.ErrorReadContentCorrupt, e);
            }
            return customers;
        }

        /// <summary>
        /// Imports the customers of an export file for the user: customers whose code the user
        /// already has are reported as existing, the others are validated and created one by one.
        /// The delegates are the page's: progressbarShow(message, mainWindow),
        /// progressbarIncrement(percent), progressbarClose(), delegatePageEnable(enable,
        /// mainWindow), delegateSucessShow(message, mainWindow) and delegateReportSucessShow(report,
        /// mainWindow); any of them may be null. Returns true when every customer was created.
        /// </summary>
        public async Task<bool> Import(string filename, User user, bool openReport, bool openProgress, Delegate progressbarShow, Delegate progressbarClose, Delegate progressbarIncrement, Delegate delegatePageEnable, Delegate delegateSucessShow, Delegate delegateReportSucessShow, string successMsg, string dialogMsg, object mainWindow)
        {
            ValidatePathImport(filename, ".nie");

            var report = new CustomerImportReportDTO();

            if (openProgress && progressbarShow != null)
            {
                progressbarShow.DynamicInvoke(dialogMsg, mainWindow);
            }
            if (delegatePageEnable != null)
            {
                delegatePageEnable.DynamicInvoke(false, mainWindow);
            }

            try
            {
                await Task.Run(() =>
                {
                    string text;
                    try
                    {
                        // The export reverses these bytes after compressing; they are put back
                        // before reading and reversed again afterwards, so the file is left as
                        // it was.
                        CompressionUtil.ChangeByteOfFile(filename, 0, 2);
                        text = File.ReadAllText(CompressionUtil.DescompressionFile(filename), Encoding.UTF8);
                    }
                    catch (InvalidDataException)
                    {
                        throw new ValidationException(StringsWords.ErrorReadFileCorrupt);
                    }
                    finally
                    {
                        CompressionUtil.ChangeByteOfFile(filename, 0, 2);
                    }

                    IDictionary<int, Customer> customers = ParserText(text);
                    ICollection<string> codes = _customerRepository.GetAllCodeOfCustomerByUser(user);

                    double progress = 0;
                    foreach (Customer customer in customers.Values)
                    {
                        string key = customer.Code ?? string.Empty;

                        if (codes.Contains(key))
                        {
                            customer.Farm = null;
                            report.Existing[key] = customer;
                        }
                        else
                        {
                            try
                            {
                                ValidateImport(customer);
                                Create(user, customer);
                                codes.Add(key);
                                customer.Farm = null;
                                report.Success[key] = customer;
                            }
                            catch (Exception)
                            {
                                customer.Farm = null;
                                report.Error[key] = customer;
                            }
                        }

                        progress += 100.0 / customers.Count;
                        if (openProgress && progressbarIncrement != null)
                        {
                            progressbarIncrement.DynamicInvoke(progress);
                        }
                    }
                });
            }
            finally
            {
                if (openProgress && progressbarClose != null)
                {
                    progressbarClose.DynamicInvoke();
                }
                if (delegatePageEnable != null)
                {
                    delegatePageEnable.DynamicInvoke(true, mainWindow);
                }
            }

            bool imported = report.Error.Count == 0 && report.Existing.Count == 0;

            if (openReport && delegateReportSucessShow != null)
            {
                StringBuilder sb = new StringBuilder();
                ImportAppendReport(sb, report.Success, StringsWords.CustomerImportSuccess);
                ImportAppendReport(sb, report.Existing, StringsWords.CustomerExist);
                ImportAppendReport(sb, report.Error, StringsWords.ErrorImportCustomers);
                delegateReportSucessShow.DynamicInvoke(sb.ToString(), mainWindow);
            }
            else if (delegateSucessShow != null)
            {
                delegateSucessShow.DynamicInvoke(successMsg, mainWindow);
            }

            return imported;
        }

        /// <summary>
        /// Appends the title and one "code - name" line per customer; an empty group adds nothing.
        /// </summary>
        public void ImportAppendReport(StringBuilder sb, IDictionary<string, Customer> report, string title)
        {
            if (report != null && report.Count > 0)
            {
                sb.Append(title);
                sb.Append(Environment.NewLine);

                foreach (var item in report)
                {
                    sb.Append(string.Format("{0} - {1}", item.Key, item.Value.Name));
                    sb.Append(Environment.NewLine);
                }

                sb.Append(Environment.NewLine);
            }
        }

        #endregion

        #region -> Validadores <-

        /// <summary>
        /// Checks run in order and stop at the first failure; the second argument names the form
        /// field, as the customer form's focus map knows it.
        /// </summary>
        private void ValidateSave(Customer customer)
        {
            if (customer == null || string.IsNullOrWhiteSpace(customer.Name))
            {
                throw new ValidationException(StringsWords.RequiredNameField, "customer.Name");
            }

            customer.Name = customer.Name.Trim();

            if (customer.Name.Length > 100)
            {
                throw new ValidationException(StringsWords.MustMaxCharaterName, "customer.Name");
            }

            // The code is optional: it is the key of exported customers, and the list page leaves
            // customers without one out of an export.
            if (customer.Code != null)
            {
                customer.Code = customer.Code.Trim();
            }

            if (!string.IsNullOrEmpty(customer.Observation))
            {
                customer.Observation = customer.Observation.Trim();

                if (customer.Observation.Length > 500)
                {
                    throw new ValidationException(StringsWords.ObservationFieldMenor, "customer.Address.Observation");
                }
            }
        }

        /// <summary>
        /// A code is unique among the customers of one user; the customer's own row is skipped so
        /// an update keeps its code.
        /// </summary>
        private void ValidateCode(Customer customer)
        {
            if (customer.User == null)
            {
                throw new ValidationException(StringsWords.NotSaveCustomer);
            }

            Customer sameCode = string.IsNullOrEmpty(customer.Code) ? null : _customerRepository.GetByCode(customer.User.Id, customer.Code);
            if (sameCode != null && sameCode.Id != customer.Id)
            {
                throw new ValidationException(StringsWords.CustomerExist, "customer.Code");
            }
        }

        /// <summary>
        /// The repository writes a contact only by its RepositoryMethod: a stored contact is
        /// updated and a new one created, even when left empty, since the formulation
        /// repositories read a customer's formulations only together with its first contact.
        /// </summary>
        private void SetContactMethod(Customer customer)
        {
            if (customer.Contact == null)
            {
                return;
            }

            foreach (var contact in customer.Contact.Values)
            {
                contact.RepositoryMethod = contact.Id > 0 ? RepositoryMethodEnum.Update : RepositoryMethodEnum.Create;
            }
        }

        #endregion
    }
}
