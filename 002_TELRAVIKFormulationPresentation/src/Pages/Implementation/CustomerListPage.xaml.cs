/*
 * Lists the current user's customers in a paged, searchable grid and runs the actions on them:
 * create, edit, duplicate and delete, export of selected customers to a compressed .nie file,
 * import of such a file, and backup or restore of all customers through a remote backup service.
 * BindDataGrid queries the service and hands the results to TableUtil, whose callbacks re-page the
 * grid. A row's menu button stores _selectedCustomer, which the edit, delete, duplicate and
 * formulation handlers then read. Long steps run inside Task.Run and send progress back through
 * the UI dispatcher.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Formulation.Presentation.Enums;
using TELRAVIK.Formulation.Presentation.Handlers;
using TELRAVIK.Formulation.Presentation.NIBackupWebService;
using TELRAVIK.Formulation.Presentation.Util;
using TELRAVIK.Infrastructure.IO;
using TELRAVIK.Infrastructure.Serialize;
using Resources.Languages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    /// <summary>
    /// Interaction logic for CustomerListPage.xaml
    /// </summary>
    public partial class CustomerListPage : Page, ICustomerListPage, IWindow, IListPage
    {
        /// <summary>
        /// Customer operations used throughout: listing, export, import validation and creation,
        /// deletion, backup and the lock check before deleting.
        /// </summary>
        private readonly ICustomerService _customerService;
        /// <summary>
        /// Repository used directly where the service is bypassed: the full customer list for
        /// backup and the set of existing customer codes checked during import.
        /// </summary>
        private readonly ICustomerRepository _customerRepository;
        /// <summary>
        /// Used only by ValidateLifeTimeClock to read the user's decrypted license clock before
        /// export, import, backup and restore.
        /// </summary>
        private readonly ILicenseService _licenseService;
        private readonly ICustomerFormPage _customerFormPage;

        /// <summary>
        /// Created on the first BindDataGrid call and kept afterwards; it holds the search result,
        /// the last search text and the pagination state shared by the grid handlers.
        /// </summary>
        private TableUtil<Customer> _tableUtil;
        /// <summary>
        /// Holds the current page of customers that is bound to the grid; each UpdataDataGrid call
        /// replaces it.
        /// </summary>
        private ObservableCollection<Customer> list;
        private MainWindow _mainWindow;
        /// <summary>
        /// The confirmation dialog currently open for the delete or restore flow; the Yes and No
        /// handlers close the dialog through this field, so it must be assigned before they run.
        /// </summary>
        private DialogPage _dp;
        /// <summary>
        /// Set by Menu_Click or a double-click on a row; edit, delete, duplicate and the
        /// formulation list all act on this customer, so those handlers depend on one of the
        /// setters running first.
        /// </summary>
        private Customer _selectedCustomer;

        private EventUtil _eventUtil;
        /// <summary>
        /// Holds the backup client only while a restore is downloading; it is disposed when its
        /// using block ends.
        /// </summary>
        private BackupContractClient _client;

        /// <summary>
        /// Checked before each customer in the backup loop and after a failed restore; when it is
        /// false the error shown is replaced by the internet-connection message.
        /// </summary>
        private bool _internetAvaiable;
        private bool _backupStarted;

        /// <summary>
        /// Threshold compared against the license clock's TotalMinutes in ValidateLifeTimeClock, so
        /// the check fails once 2 or fewer minutes remain.
        /// </summary>
        const int LIMIT_REMAINING_DAY = 2;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="mainWindow"></param>
        public void SetMainWindow(MainWindow mainWindow)
        {
            // Must be called before any handler that opens dialogs or switches content, since all
            // of them use _mainWindow. It also wires the grid into a new EventUtil together with
            // the main window.
            _mainWindow = mainWindow;
            menu.SetMainWindow(mainWindow);
            //--------------
            _eventUtil = new EventUtil(grid_main, _mainWindow, 150, true);
            _eventUtil.AddDataGrid(dataGrid, true);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="customerService"></param>
        /// <param name="customerRepository"></param>
        /// <param name="customerFormPage"></param>
        /// <param name="licenseService"></param>
        public CustomerListPage(ICustomerService customerService, ICustomerRepository customerRepository, ICustomerFormPage customerFormPage, ILicenseService licenseService)
        {
            _customerService = customerService;
            _customerFormPage = customerFormPage;
            _customerRepository = customerRepository;
            _licenseService = licenseService;
            // The dependencies are stored before InitializeComponent so they exist before any
            // XAML-triggered code runs; the language dictionary is then replaced, not added to.
            InitializeComponent();
            //Carregar arquivo do idioma
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
            //---
            menu.SetMenuSelect(menu.btn_customer);
            // The EventUtil created for the search box is not kept in a field; only the
            // construction call is needed here.
            new EventUtil(tbx_search, StringsWords.Search);
        }

        /// <summary>
        /// 
        /// </summary>
        public void BindDataGrid()
        {
            // TableUtil is created lazily because it needs the named controls and these two
            // methods as callbacks. Later paging and search events call back into BindDataGrid and
            // UpdataDataGrid.
            if (_tableUtil == null)
            {
                _tableUtil = new TableUtil<Customer>(cbx_pageLength, BindDataGrid, UpdataDataGrid, tbx_search, CheckBox);
            }

            //Pesquisa a partir do service      
            ICollection<Customer> list = _customerService.List(MainWindow.User, _tableUtil.LastSearch);
            _tableUtil.List = list;
            //--
            UpdataDataGrid();
            // Clears the header checkbox after every reload so it never stays ticked over rows
            // whose selection was reset.
            CheckBox.IsChecked = false;
        }

        /// <summary>
        /// 
        /// </summary>
        public void UpdataDataGrid()
        {
            //Aplica os dados da paginacao
            list = _tableUtil.GetObservableCollection();
            //Atualiza o DataGrid
            dataGrid.ItemsSource = list;
            //Redimensiona o DataGrid
            PageUtil.SmartResizeDataGrid(dataGrid);
            //Atualiza os dados da paginacao
            ic_pagination.ItemsSource = _tableUtil.PaginationUtil.GetPagination();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btn_export_Click(object sender, RoutedEventArgs e)
        {
            DialogPage dialogProgress = null;
            try
            {
                // The license clock is checked before anything else; on failure the error is shown
                // and the export stops before the file dialog opens.
                ValidateLifeTimeClock();
            }
            catch (Exception ex)
            {
                ExceptionHandler exc = new ExceptionHandler(ex, _mainWindow);
                exc.ShowDialog();
                return;
            }
            
            try
            {
                

                // Selection is read from the full result set assigned in BindDataGrid, so
                // customers ticked on other pages are exported as well.
                var list = _tableUtil.List.Where(c => c.IsSelected).ToList();

                if (list == null || list.Count == 0)
                    throw new ValidationException(string.Format(StringsWords.RegisterExport, Environment.NewLine));

                var ids = list.Select(c => c.Id).ToArray();

                try
                {
                    var listResult = list.Where(c => string.IsNullOrEmpty(c.Code) && c.IsSelected).ToList();
                    if (listResult != null)
                    {
                        // Stops when every selected customer lacks a code and only warns when some
                        // do. Example: 3 selected with 3 codeless gives 3 - 3 = 0, so it throws; 3
                        // selected with 1 codeless gives 2, so a warning is shown and the export
                        // goes on.
                        if (list.Count() - listResult.Count() <= 0)
                            throw new ValidationException(StringsWords.CodeExportationRequired);
                        else if (listResult.Count() > 0)
                        {
                            DialogPage dg = new DialogPage(DialogTypeEnum.Warning, string.Format(StringsWords.CodeExportationRequiredWithItems), _mainWindow);
                            dg.ShowDialog();
                        } 
                    }

                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Filter = "NI File|*.nie";
                    saveFileDialog.FileName = "Clientes.nie";
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        var msg = string.Format(StringsWords.ExportCustomers, Environment.NewLine);
                        dialogProgress = new DialogPage(DialogTypeEnum.ProgressBar, msg, _mainWindow);
                        dialogProgress.Show();
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                        });

                        // Any existing target file is removed first so that the compression step
                        // writes its output starting from no file.
                        if (File.Exists(saveFileDialog.FileName))
                        {
                            File.Delete(saveFileDialog.FileName);
                        }

                        // Buttons on the main window are disabled for the length of the export and
                        // enabled again in the inner finally, on success or failure.
                        PageUtil.SetButtonEnable(false, _mainWindow);
                        double prog = 0;
                        double unit = 0;

                        if (ids != null)
                        {
                            double total = 1;
                            if (ids.Length > 0)
                            {
                                total = ids.Length;
                            }
                            // Spreads 90 progress points evenly over the customers, leaving the
                            // last 10 for compression. Example: 3 ids give 30 per customer, so
                            // progress reads 30, 60 and 90, then 100 when compression ends. The
                            // check at the top of the export means ids is never empty here.
                            unit = 90 / total;
                        }

                        var tempfile = CompressionUtil.GetTempFileName(null);
                        await Task.Run(() =>
                        {
                            for (var i = 0; i < ids.Length; i++)
                            {
                                int[] idsTmp = { ids[i] };
                                // Customers are exported one id at a time, and each serialized
                                // dictionary is appended to the same temp file. Import reads the
                                // file back as a sequence of separate JSON values in this order.
                                IDictionary<string, Customer> dic = _customerService.Export(idsTmp);
                                using (StreamWriter output = new StreamWriter(tempfile, true, Encoding.UTF8, 4096))
                                {
                                    output.Write(SerializeUtil.Serialize(dic));
                                }
                                prog += unit;
                                // The loop runs on a worker thread, so the progress bar is updated
                                // through its dispatcher.
                                dialogProgress.pg_progress.Dispatcher.Invoke(()=> dialogProgress.pg_progress.Value=prog, System.Windows.Threading.DispatcherPriority.Background);
                            }
                            CompressionUtil.CompressionFile(tempfile, saveFileDialog.FileName);
                            // After compressing, the output file goes through ChangeByteOfFile
                            // with these arguments; import makes the same call on the file before
                            // decompressing it.
                            CompressionUtil.ChangeByteOfFile(saveFileDialog.FileName, 0, 2);
                            dialogProgress.pg_progress.Dispatcher.Invoke(()=> dialogProgress.pg_progress.Value = 100, System.Windows.Threading.DispatcherPriority.Background);
                        });
                        if (dialogProgress != null)
                        {
                            dialogProgress.CloseDialog();
                        }
                        DialogPage dialog = new DialogPage(DialogTypeEnum.Success, StringsWords.ExportCustomerSuccess, _mainWindow);
                        dialog.ShowDialog();
                        // Selections are cleared on every customer in the full list so the next
                        // export starts with nothing ticked; BindDataGrid then reloads the grid
                        // and clears the header box.
                        if (_tableUtil.List != null)
                        {
                            foreach (var customer in _tableUtil.List)
                            {
                                if (customer != null)
                                    customer.IsSelected = false;
                            }
                        }
                        BindDataGrid();
                    }
                }
                catch (IOException ex)
                {
                    // Two specific HResult values get the disc-related message and any other
                    // IOException gets the general write-error message. The new
                    // ValidationException escapes this inner try, so the inner finally runs first
                    // and the outer catch then shows the error.
                    if (ex.HResult == -2147024784 || ex.HResult == -2147024857)
                        throw new ValidationException(string.Format(StringsWords.ErrorRecordFileDisc, Environment.NewLine));
                    else
                        throw new ValidationException(StringsWords.ErrorRecordFile);
                }
                catch (Exception ex)
                {
                    ExceptionHandler exc = new ExceptionHandler(ex, _mainWindow);
                    exc.ShowDialog();
                }
                finally
                {
                    // Cleanup runs whatever the outcome: the opacity reset, the cursor reset on
                    // the dispatcher, the progress dialog closed if it was opened, and the buttons
                    // enabled again.
                    _mainWindow.Opacity = 1;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        System.Windows.Input.Mouse.OverrideCursor = null;
                    });

                    if (dialogProgress != null)
                    {
                        dialogProgress.CloseDialog();
                    }
                    PageUtil.SetButtonEnable(true, _mainWindow);
                }
            }
            catch (AggregateException ex)
            {
                // An AggregateException is unwrapped to its base exception so the user sees the
                // underlying error, not the wrapper.
                ExceptionHandler exc = new ExceptionHandler(ex.GetBaseException(), _mainWindow);
                exc.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionHandler exc = new ExceptionHandler(ex, _mainWindow);
                exc.ShowDialog();
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_new_customer_Click(object sender, RoutedEventArgs e)
        {
            // Switches the main window to the customer form and clears it, so no data from an
            // earlier edit remains, before setting the add subtitle.
            ICustomerFormPage customerFormPage = _mainWindow.SetContentFormPage<ICustomerFormPage>();
            customerFormPage.ClearCustomer();
            customerFormPage.SetSubTitleAdd();
        }

        /// <summary>
        /// Clicar nos botoes de paginacao
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonPagination_Click(object sender, RoutedEventArgs e)
        {
            // Paging buttons are handled by TableUtil's pagination helper, which uses the
            // callbacks passed at construction to refresh the grid.
            _tableUtil.PaginationUtil.ButtonClick((Button)sender);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // The row's data context gives the customer that the context-menu items will act on;
            // opening the menu from code ties its items to this stored customer.
            _selectedCustomer = (sender as FrameworkElement).DataContext as Customer;
            (sender as Button).ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditClick(object sender, RoutedEventArgs e)
        {
            ICustomerFormPage customerFormPage = _mainWindow.SetContentFormPage<ICustomerFormPage>();
            // The form loads the customer by id and does not use the row object, so it shows the
            // stored record.
            customerFormPage.GetCustomer(_selectedCustomer.Id);
            customerFormPage.SetSubTitleUpdate();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first confirmation only asks for intent; DeleteYes then decides whether a
                // second, stronger confirmation is needed.
                _dp = new DialogPage(DialogTypeEnum.ConfirmWarning, StringsWords.ConfirmDeleteCustomer, _mainWindow);
                _dp.bt_No.Click += DeleteNo;
                _dp.bt_Yes.Click += DeleteYes;
                _dp.ShowDialog();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteNo(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes the confirmation held in _dp; the same handler serves both the first and
                // the second delete confirmation.
                _dp._dialogUtil.CloseDialog();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteYes(object sender, RoutedEventArgs e)
        {
            try
            {
                _dp._dialogUtil.CloseDialog();
                // A locked customer gets a second confirmation whose Yes leads to
                // DeleteYesWithFormulation; an unlocked one is deleted at once by calling that
                // method directly.
                if (_customerService.IsCustomerLocked(_selectedCustomer.Id))
                {
                    _dp = new DialogPage(DialogTypeEnum.ConfirmWarning, StringsWords.ConfirmSureDeleteCustomer, _mainWindow);
                    _dp.bt_No.Click += DeleteNo;
                    _dp.bt_Yes.Click += DeleteYesWithFormulation;
                    _dp.ShowDialog();
                }
                else
                {
                    // The direct call passes nulls because the handler ignores sender and event
                    // data.
                    DeleteYesWithFormulation(null, null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler exc = new ExceptionHandler(ex, _mainWindow);
                exc.ShowDialog();
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteYesWithFormulation(object sender, RoutedEventArgs e)
        {
            try
            {
                // In the direct path _dp still refers to the first confirmation, which DeleteYes
                // has already closed, so CloseDialog is called on it a second time.
                _dp._dialogUtil.CloseDialog();
                _customerService.Delete(_selectedCustomer);

                DialogPage dialog = new DialogPage(DialogTypeEnum.Success, StringsWords.CustomerDeletedSuccess, _mainWindow);
                dialog.ShowDialog();
                // Rebinding after deletion removes the customer from the grid and re-pages the
                // remaining result set.
                BindDataGrid();
            }
            catch (Exception ex)
            {
                ExceptionHandler exc = new ExceptionHandler(ex, _mainWindow);
                exc.ShowDialog();
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DuplicateClick(object sender, RoutedEventArgs e)
        {
            ICustomerFormPage customerFormPage = _mainWindow.SetContentFormPage<ICustomerFormPage>();
            // The form is filled from the selected customer's stored data but given the add
            // subtitle, so saving it creates a new customer.
            customerFormPage.DuplicateCustomer(_selectedCustomer.Id);
            customerFormPage.SetSubTitleAdd();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBoxItem_Click(object sender, RoutedEventArgs e)
        {
            // Row checkboxes update selection through TableUtil, which keeps IsSelected on the
            // customer objects that export later reads.
            _tableUtil.CheckboxIsChecked((System.Windows.Controls.CheckBox)sender);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonPagination_Loaded(object sender, RoutedEventArgs e)
        {
            // Each pagination button is registered with the helper as it loads so the helper can
            // style and track it.
            _tableUtil.PaginationUtil.ButtonLoaded((Button)sender);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btn_import_Click(object sender, RoutedEventArgs e)
        {
            DialogPage dialogProgress = null;
            try
            {
                // As with export, a failed license clock check stops the import before any file is
                // chosen.
                ValidateLifeTimeClock();
            }
            catch (Exception ex)
            {
                ExceptionHandler exc = new ExceptionHandler(ex, _mainWindow);
                exc.ShowDialog();
                return;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "NI File|*.nie";
            openFileDialog.DefaultExt = "*.nie";
            var msg = string.Format(StringsWords.ImportingCustomers, Environment.NewLine);
            if (openFileDialog.ShowDialog() == true)
            {
                string filename = openFileDialog.FileName;
                
                try
                {
                    FormUtil.SetCursor(Cursors.Wait);
                    dialogProgress = new DialogPage(DialogTypeEnum.ProgressBar, msg, _mainWindow);
                    dialogProgress.Show();
                    // The path and extension are checked on the UI thread before the worker
                    // starts, so a wrong file is rejected without touching its bytes.
                    _customerService.ValidatePathImport(filename, ".nie");

                    CustomerImportReportDTO report = new CustomerImportReportDTO();
                    await Task.Run(() =>
                    {
                        try
                        {
                            FormUtil.SetCursor(Cursors.Wait);
                            // Runs ChangeByteOfFile on the user's chosen file in place before
                            // decompressing, matching the call made after compression on export.
                            CompressionUtil.ChangeByteOfFile(filename, 0, 2);
                            var dec = CompressionUtil.DescompressionFile(filename);
                            // Existing customer codes are loaded once before the loop; each
                            // imported key is checked against this fixed set.
                            var customerCodeList = _customerRepository.GetAllCodeOfCustomerByUser(MainWindow.User);
                            IDictionary<string, Customer> dic = null;
                            using (StreamReader reader = new StreamReader(dec, Encoding.UTF8, false, 4096))
                            {
                                long stremlen = reader.BaseStream.Length;
                                using (JsonTextReader jsonReader = new JsonTextReader(reader))
                                {
                                    jsonReader.SupportMultipleContent = true;
                                    JsonSerializer serializer = new JsonSerializer();
                                    serializer.TypeNameHandling = TypeNameHandling.All;
                                    while (jsonReader.Read())
                                    {
                                        // Read moves to the start of the next top-level JSON
                                        // value, and Deserialize consumes exactly one dictionary.
                                        // Type names embedded in the JSON decide which concrete
                                        // types are created.
                                        dic = serializer.Deserialize<IDictionary<string, Customer>>(jsonReader);
                                        var position = jsonReader.LinePosition;
                                        Customer parsedObject = null;
                                        string key = string.Empty;
                                        // Only the first entry of each dictionary is used, and its
                                        // key is treated as the customer code. An empty dictionary
                                        // is skipped and no progress is reported for it.
                                        if (dic.Count > 0)
                                        {
                                            parsedObject = dic.ElementAt(0).Value;
                                            key = dic.ElementAt(0).Key;
                                        }

                                        if (parsedObject != null)
                                        {
                                            //Se existe o codigo na lista, discarta e inclui na parte dos existentes
                                            if (customerCodeList.Contains(key))
                                            {
                                                // Customers whose code already exists are only
                                                // reported, never created. Farm is cleared on every
                                                // object placed in the report, whichever list it
                                                // goes into.
                                                parsedObject.Farm = null;
                                                report.Existing.Add(key, parsedObject);
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    // A validation or creation failure affects only this
                                                    // customer; it goes to the Error list and the loop
                                                    // moves on to the next one.
                                                    _customerService.ValidateImport(parsedObject);
                                                    _customerService.Create(MainWindow.User, parsedObject);
                                                    parsedObject.Farm = null;
                                                    report.Success.Add(key, parsedObject);
                                                }
                                                catch (Exception)
                                                {
                                                    parsedObject.Farm = null;
                                                    report.Error.Add(key, parsedObject);
                                                }
                                            }
                                            //Importacao feita
                                            double currentProgress = 100 * ((double)position / (double)stremlen);
                                            // Progress is the reader's line position as a share of
                                            // the decompressed stream length. Example: position
                                            // 500 in a 2000-byte stream gives 25. The bar is
                                            // updated through its dispatcher because this code
                                            // runs on the worker.
                                            dialogProgress.pg_progress.Dispatcher.Invoke(() => dialogProgress.pg_progress.Value = currentProgress, System.Windows.Threading.DispatcherPriority.Background);
                                        }
                                    }
                                    dialogProgress.pg_progress.Dispatcher.Invoke(() => dialogProgress.pg_progress.Value = 100, System.Windows.Threading.DispatcherPriority.Background);
                                }
                            }
                        }
                        catch (InvalidDataException)
                        {
                            // An InvalidDataException from decompression or reading becomes a
                            // user-facing corrupt-file validation error.
                            throw new ValidationException(StringsWords.ErrorReadFileCorrupt);
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                        finally
                        {
                            try
                            {
                                // The in-place byte change is applied to the chosen file a second
                                // time, whether the import succeeded or not. Errors from this call
                                // are swallowed so the cursor reset after it still runs.
                                CompressionUtil.ChangeByteOfFile(filename, 0, 2);
                            }
                            catch { }
                            FormUtil.SetCursor(null);
                        }
                    });
                    // The grid is rebound before the report is shown, so customers created during
                    // the import are already listed.
                    BindDataGrid();

                    //Montando relatorio
                    var dialogType = DialogTypeEnum.Success;
                    StringBuilder sb = new StringBuilder();

                    // The report dialog becomes a warning as soon as any customer already existed
                    // or failed; otherwise it stays a success.
                    if (report.Error != null && report.Existing != null)
                    {
                        if (report.Error.Count > 0 || report.Existing.Count > 0)
                        {
                            dialogType = DialogTypeEnum.Warning;
                        }
                    }

                    // The three report sections are appended in a fixed order: success, then
                    // existing, then error.
                    _customerService.ImportAppendReport(sb, report.Success, StringsWords.CustomerImportSuccess);
                    _customerService.ImportAppendReport(sb, report.Existing, StringsWords.CustomerExist);
                    _customerService.ImportAppendReport(sb, report.Error, StringsWords.ErrorImportCustomers);

                    if (dialogProgress != null)
                    {
                        dialogProgress.CloseDialog();
                    }
                    DialogPage dialog = new DialogPage(dialogType, sb.ToString(), _mainWindow);
                    dialog.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionHandler exc = new ExceptionHandler(ex, _mainWindow);
                    exc.ShowDialog();
                }
                finally
                {
                    _mainWindow.Opacity = 1;
                    FormUtil.SetCursor(null);
                    if (dialogProgress != null)
                    {
                        dialogProgress.CloseDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Static wrapper so code without an instance of this page can enable or disable the main
        /// window's buttons.
        /// </summary>
        public static void PageEnable(bool enable, object mainWindow)
        {
            PageUtil.SetButtonEnable(enable, mainWindow);
        }

        /// <summary>
        /// Abre a pagina de Formulations de acordo com o Customer selecionado
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormulationnListClick(object sender, RoutedEventArgs e)
        {
            if (_selectedCustomer != null)
            { 
                // Only acts when a customer was stored by the row menu. The main window's content
                // is then cast to the concrete formulation list page to pass the customer on.
                _mainWindow.SetContent<IFormulationnListPage>();
                ((FormulationnListPage)_mainWindow.Content).SetCustomer(_selectedCustomer);   
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btn_backup_Click(object sender, RoutedEventArgs e)
        {
            DialogPage dialogProgress = null;
        string backupPath = null;
        try
            {
                // Network availability is checked before the license check and before any dialog
                // opens, so an offline user gets the connection message at once.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    throw new InternetException(StringsWords.ErrorDoBackupVerify + StringsWords.VerifyInternetConnection);
                }
                ValidateLifeTimeClock();
                var msg = string.Format(StringsWords.SendingBackup, Environment.NewLine);
                dialogProgress = new DialogPage(DialogTypeEnum.ProgressBar, msg, _mainWindow);
                dialogProgress.Show();
                FormUtil.SetCursor(Cursors.Wait);

                PageUtil.SetButtonEnable(false, _mainWindow);

                // All of the user's customers are backed up with no search term, independent of
                // the grid's filter or selection; an empty result stops the backup.
                var list = _customerRepository.List(MainWindow.User, null);
                if (list.Count <= 0)
                {
                    throw new ValidationException(StringsWords.DontHaveDataBackup);
                }

                int[] ids = list.Select(c => c.Id).ToArray();

                double prog = 0;
                // Backup gives 70 progress points to reading customers and leaves the rest to
                // compression and upload. See GetUnit for the split.
                double unit = GetUnit(ids);

                if (list != null && list.Count > 0)
                {
                    var tempfile = CompressionUtil.GetTempFileName("backup");
                    _internetAvaiable = true;
                    _backupStarted = true;
                    await Task.Run(() =>
                    {
                        for (var i = 0; i < ids.Length; i++)
                        {
                            // The flag is checked before each customer, so clearing it aborts the
                            // loop with the internet message at the next iteration.
                            if (!_internetAvaiable)
                            {
                                throw new InternetException(StringsWords.ErrorDoBackupVerify + StringsWords.VerifyInternetConnection);
                            }
                            //Backup nao exporta codigo, logo a chave nao importa
                            int[] idsTmp = { ids[i] };
                            // Backup dictionaries are keyed by int and, as with export, appended
                            // one customer at a time to the temp file.
                            IDictionary<int, Customer> dic = _customerService.Backup(idsTmp);
                            prog += unit;
                            using (StreamWriter output = new StreamWriter(tempfile, true, Encoding.UTF8, 4096))
                            {
                                output.Write(SerializeUtil.Serialize(dic));
                            }
                            ImproveProgress(dialogProgress, prog);
                        }
                        _backupStarted = false;
                        // backupPath is set only after the loop finishes, so the finally block
                        // deletes the NI temp folder only when that folder may have been created.
                        backupPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "NI");
                        var fileToSave = System.IO.Path.Combine(backupPath, "backupNI.nie");
                        Directory.CreateDirectory(backupPath);
                        CompressionUtil.CompressionFile(tempfile, fileToSave);
                        Backup backup = new Backup();
                        backup.User = MainWindow.User;
                        backup.BackupTypeEnum = BackupTypeEnum.Customer;
                        if (!_internetAvaiable)
                        {
                            _internetAvaiable = true;
                        }

                        using (BackupContractClient client = new BackupContractClient())
                        {
                            client.ClientCredentials.UserName.UserName = MainWindow.User.Username;
                            client.ClientCredentials.UserName.Password = MainWindow.User.Password;
                            // All four binding timeouts are set to three hours so a large upload
                            // is not cut off by the binding's shorter defaults.
                            client.Endpoint.Binding.OpenTimeout = TimeSpan.FromHours(3);
                            client.Endpoint.Binding.CloseTimeout = TimeSpan.FromHours(3);
                            client.Endpoint.Binding.ReceiveTimeout = TimeSpan.FromHours(3);
                            client.Endpoint.Binding.SendTimeout = TimeSpan.FromHours(3);
                            using (Stream stream = new FileStream(fileToSave, FileMode.Open, FileAccess.Read))
                            {
                                // The compressed file is streamed to the service with the user's
                                // credentials; the using blocks close the stream and dispose the
                                // client after the upload returns.
                                client.UploadBackup(backup, stream);
                            }
                        }

                        ImproveProgress(dialogProgress, 100);
                    });
                    // The progress dialog is closed before the success message is shown; the
                    // finally block calls the null-safe close again.
                    CloseDialog(dialogProgress);
                    DialogPage dialog = new DialogPage(DialogTypeEnum.Success, StringsWords.SuccessBackup, _mainWindow);
                    dialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler exc = new ExceptionHandler(ex, _mainWindow);
                exc.ShowDialog();
            }
            finally
            {
                _mainWindow.Opacity = 1;
                FormUtil.SetCursor(null);
                CloseDialog(dialogProgress);
                if(backupPath!=null && Directory.Exists(backupPath))
                {
                    // The whole NI folder under the temp path is deleted recursively, so the
                    // compressed backup file does not stay on disk after a success or a failed
                    // upload.
                    Directory.Delete(backupPath, true);
                }
            }
        }

        /// <summary>
        /// Null-safe close, used where the progress dialog may never have been created.
        /// </summary>
        private void CloseDialog(DialogPage dialogProgress)
        {
            if (dialogProgress != null)
            {
                dialogProgress.CloseDialog();
            }
        }

        private void ImproveProgress(DialogPage dialogProgress, double prog)
        {
            // Marshals the progress value to the bar's UI thread at Background priority, so it can
            // be called from the worker threads of backup and restore.
            dialogProgress.pg_progress.Dispatcher.Invoke(() =>
                dialogProgress.pg_progress.Value = prog
            , System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Returns the progress step per customer from a budget of 70 points. Example: 4 ids give
        /// 70 / 4 = 17.5, so progress reads 17.5, 35, 52.5 and 70. An empty array is divided by 1
        /// and gives 70; a null array gives 0.
        /// </summary>
        private static double GetUnit(int[] ids)
        {
            double unit = 0;
            if (ids != null)
            {
                double total = 1;
                if (ids.Length > 0)
                {
                    total = ids.Length;
                }

                unit = 70 / total;
            }

            return unit;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackupRestoreNo(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes the restore confirmation without any other action.
                _dp._dialogUtil.CloseDialog();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BackupRestoreYes(object sender, RoutedEventArgs e)
        {
            // The confirmation is closed before the wait cursor and the progress dialog appear, so
            // the two dialogs are not shown together.
            _dp._dialogUtil.CloseDialog();
            DialogPage dialogProgress = null;

            string msg = string.Format(StringsWords.RestoringBackup, Environment.NewLine);
            FormUtil.SetCursor(Cursors.Wait);

            dialogProgress = new DialogPage(DialogTypeEnum.ProgressBar, msg, _mainWindow);
            dialogProgress.Show();
            var tmpFileName = string.Empty;
            System.IO.Stream stream = null;
            try
            {
                // Connectivity is checked before the worker starts; failure lands in the generic
                // catch, which shows the internet error.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    throw new InternetException(StringsWords.ErrorDoBackupVerify + StringsWords.VerifyInternetConnection);
                }
                await Task.Run(() =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                    // The opacity change is marshalled to the UI thread because this block runs on
                    // a worker.
                    _mainWindow.Opacity = 0.1;
                    });
                    _internetAvaiable = true;
                    using (_client = new BackupContractClient())
                    {
                        _client.ClientCredentials.UserName.UserName = MainWindow.User.Username;
                        _client.ClientCredentials.UserName.Password = MainWindow.User.Password;
                        // Downloads the user's customer backup as a stream and copies it into a
                        // randomly named temp file, so the download finishes before decompression
                        // begins.
                        stream = _client.GetByUserId(MainWindow.User, BackupTypeEnum.Customer);
                        tmpFileName = System.IO.Path.GetTempPath() + System.IO.Path.GetRandomFileName();
                        if (File.Exists(tmpFileName))
                        {
                            File.Delete(tmpFileName);
                        }

                        using (var fileStream = File.Create(tmpFileName))
                        {
                            stream.CopyTo(fileStream);
                        }
                    }

                    long len = 0;
                    if (File.Exists(tmpFileName))
                    {
                        len = new FileInfo(tmpFileName).Length;
                    }

                    // A missing or zero-length download means no backup exists, and the restore
                    // stops before anything is read or changed.
                    if (len <= 0)
                    {
                        throw new ValidationException(StringsWords.NotExistBackupToRestore);
                    }

                    // The file is decompressed and every record is read and validated before
                    // anything is deleted, so a missing, empty, corrupt or invalid backup leaves
                    // the current data in place.
                    string dec = CompressionUtil.DescompressionFile(tmpFileName);
                    var restored = new List<Customer>();

                IDictionary<int, Customer> dic = null;
                    using (StreamReader reader = new StreamReader(dec, Encoding.UTF8, false, 4096))
                    {
                        long stremlen = reader.BaseStream.Length;
                        using (JsonTextReader jsonReader = new JsonTextReader(reader))
                        {
                            jsonReader.SupportMultipleContent = true;
                            JsonSerializer serializer = new JsonSerializer();
                            serializer.TypeNameHandling = TypeNameHandling.All;
                            while (jsonReader.Read())
                            {
                                // Keys are int and are ignored here; only the first value of each
                                // dictionary is taken.
                                dic = serializer.Deserialize<IDictionary<int, Customer>>(jsonReader);
                                var position = jsonReader.LinePosition;
                                Customer parsedObject = null;
                                if (dic.Count > 0)
                                {
                                    parsedObject = dic.ElementAt(0).Value;
                                }

                                if (parsedObject != null)
                                {
                                    _customerService.ValidateImport(parsedObject);
                                    restored.Add(parsedObject);

                                //Importacao feita

                                double currentProgress = 100 * ((double)position / (double)stremlen);
                                    // Same progress rule as import. Example: line position 300 in
                                    // a 1200-byte stream gives 25.
                                    ImproveProgress(dialogProgress, currentProgress);
                                }
                            }
                            ImproveProgress(dialogProgress, 100);
                        }
                    }

                    // All of the user's customers are deleted only after the whole backup has
                    // been read and validated.
                    _customerService.DeleteByUser(MainWindow.User);
                    foreach (var restoredCustomer in restored)
                    {
                        // Customers are recreated in the order they appear in the backup file.
                        _customerService.Create(MainWindow.User, restoredCustomer);
                    }
                });

                // Rebinding runs back on the UI thread after the worker completes, so the grid
                // shows the restored customers.
                BindDataGrid();
                string sb = StringsWords.SuccessBackupRestore;
                DialogPage dialog = new DialogPage(DialogTypeEnum.Success, sb, _mainWindow);
                dialog.ShowDialog();
            }
            catch (InvalidDataException)
            {
                // Corrupt content is shown as a validation message instead of the raw exception.
                if (dialogProgress != null)
                {
                    dialogProgress.CloseDialog();
                }
                ExceptionHandler exc = new ExceptionHandler(new ValidationException(StringsWords.ErrorReadContentCorrupt), _mainWindow);
                exc.ShowDialog();
            }
            catch (Exception ex)
            {
                if (dialogProgress != null)
                {
                    dialogProgress.CloseDialog();
                }
                // If the flag is false at this point, whatever failed is reported as a connection
                // problem.
                if (!_internetAvaiable)
                {
                    ex = new InternetException(StringsWords.ErrorDoBackupVerify + StringsWords.VerifyInternetConnection);
                }
                ExceptionHandler exc = new ExceptionHandler(ex, _mainWindow);
                exc.ShowDialog();
            }
            finally
            {
                // The confirmation is closed again here even though it was closed at the start.
                // The temp download is then removed whether or not the restore worked.
                _dp._dialogUtil.CloseDialog();
                if (dialogProgress != null)
                {
                    dialogProgress.CloseDialog();
                }
                if (File.Exists(tmpFileName))
                {
                    File.Delete(tmpFileName);
                }
                _mainWindow.Opacity = 1;
                FormUtil.SetCursor(null);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_backupRestore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The license clock is checked before the confirmation appears. Its
                // ValidationException becomes an error dialog, while any other exception is
                // rethrown to the caller.
                ValidateLifeTimeClock();
                string msg = string.Format(StringsWords.ConfirmRestoreBackupWarning, Environment.NewLine);
                _dp = new DialogPage(DialogTypeEnum.ConfirmWarning, msg, _mainWindow);
                _dp.bt_No.Click += BackupRestoreNo;
                _dp.bt_Yes.Click += BackupRestoreYes;
                _dp.ShowDialog();
            }
            catch (ValidationException ex)
            {
                DialogPage dl = new DialogPage(DialogTypeEnum.Error, ex.Message, _mainWindow);
                dl.ShowDialog();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // CurrentItem gives the row under the double-click; when it is not a customer, nothing
            // happens and _selectedCustomer is left null.
            _selectedCustomer = (sender as DataGrid).CurrentItem as Customer;
            if (_selectedCustomer != null)
            {
                _mainWindow.SetContent<IFormulationnListPage>();
                ((FormulationnListPage)_mainWindow.Content).SetCustomer(_selectedCustomer);
            }
        }

        private void ValidateLifeTimeClock()
        {
            // The check is skipped when no user is logged in or the user's Id is 0.
            if (MainWindow.User != null && MainWindow.User.Id != 0)
            {
                var licenseUserId = MainWindow.User.Id;
                var license = _licenseService.DecryptLifeTimeClock(licenseUserId);
                // The license clock is parsed as an invariant-culture TimeSpan and compared in
                // minutes. Example: "01:30:00" is 90 minutes, above 2, so the check passes;
                // "00:01:00" is 1 minute, so it throws. A malformed value makes Parse throw, and
                // the caller's catch shows that error.
                var lifeTimeClock = TimeSpan.Parse(license.LifeTimeClock, System.Globalization.CultureInfo.InvariantCulture);

                if (lifeTimeClock.TotalMinutes <= LIMIT_REMAINING_DAY)
                {
                    throw new ValidationException(StringsWords.DoLoginBeforeAction);
                }
            }
        }

        #region Page
        public void CloseDialog()
        {
        }
        #endregion Page
    }
}
