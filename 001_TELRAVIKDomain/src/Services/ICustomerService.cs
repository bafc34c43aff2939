/*
 * Declares customer management for a User: create, update, delete, a lock check and search. It
 * also covers export and backup by id array, text parsing, validation and asynchronous file
 * import.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface ICustomerService
    {
        void Create(User user, Customer customer);

        void Update(Customer customer);

        void Delete(Customer customer);

        bool IsCustomerLocked(int id);

        ICollection<Customer> List(User user, string search);

        IDictionary<string, Customer> Export(int[] id);

        IDictionary<int, Customer> Backup(int[] id);

        void ValidateImport(Customer customer);

        void ValidatePathImport(string filename, string extension);

        void DeleteByUser(User user);

        IDictionary<int, Customer> ParserText(string text);

        /// <summary>
        /// Takes UI callbacks as untyped Delegate values for the progress bar, page enabling and
        /// success messages, plus message strings and a main window object. Returns a Task of bool.
        /// </summary>
        Task<bool> Import(string filename, User user, bool openReport, bool openProgress, System.Delegate progressbarShow, System.Delegate progressbarClose, System.Delegate progressbarIncrement, System.Delegate delegatePageEnable, System.Delegate delegateSucessShow, System.Delegate delegateReportSucessShow, string successMsg, string dialogMsg, object mainWindow);

        void ImportAppendReport(System.Text.StringBuilder sb, IDictionary<string, Customer> report, string title);
    }
}
