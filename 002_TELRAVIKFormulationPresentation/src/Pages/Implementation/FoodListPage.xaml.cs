/*
 * Shows the food categories visible to the current user and moves two data sets, the food library
 * and the nutritional restrictions, between local files, the local store and two remote update
 * services. The host must call SetMainWindow after construction: it wires the menu and events and
 * fills the two version labels, and every handler dereferences _mainWindow. BindDataGrid reloads
 * the list through a TableUtil that calls it back when the search text changes. File import and
 * export handlers first check the license clock with ValidateLifeTimeClock. Each handler ends by
 * resetting the main window opacity, and most send failures to ExceptionHandler. The two upload
 * buttons share _dp, so their Yes and No handlers can close the confirmation dialog they opened.
 */
using Microsoft.Win32;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Formulation.Presentation.Enums;
using TELRAVIK.Formulation.Presentation.Handlers;
using TELRAVIK.Formulation.Presentation.NIFoodUpdateWebService;
using TELRAVIK.Formulation.Presentation.NINutritionalRestrictionsUpdateWebService;
using TELRAVIK.Formulation.Presentation.Util;
using TELRAVIK.Infrastructure.CSV;
using TELRAVIK.Infrastructure.Email;
using TELRAVIK.Infrastructure.Serialize;
using Resources.Languages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    /// <summary>
    /// Interaction logic for FoodListPage.xaml
    /// </summary>
    public partial class FoodListPage : Page, IFoodListPage, IWindow, IListPage
    {
        private readonly IFoodCategoryService _foodCategoryService;
        private readonly IFoodDefaultService _foodDefaultService;
        private readonly IFoodUpdateRepository _foodUpdateRepository;
        private readonly IFoodUpdateService _foodUpdateService;
        private readonly ILicenseService _licenseService;
        private readonly IRestrictionDefaultService _restrictionDefaultService;
        private readonly INutritionalRestrictionsUpdateRepositorySQLite _nutritionalRestrictionsUpdateRepositorySQLite;
        private IFoodService _foodNutrientService;
        private INutrientService _nutrientService;
        private INutrientRepository _nutrientRepository;
        /// <summary>
        /// ValidateLifeTimeClock compares this value with the TotalMinutes of the decrypted license
        /// clock, and blocks the action when the clock is at or below it.
        /// </summary>
        private const int LIMIT_REMAINING_DAY = 2;
        /// <summary>
        /// Created on the first BindDataGrid call and reused afterwards. It holds the last search
        /// text used to filter the list.
        /// </summary>
        private TableUtil<FoodCategory> _tableUtil;
        /// <summary>
        /// Null until SetMainWindow runs. Handlers pass it to every dialog and reset its Opacity
        /// afterwards.
        /// </summary>
        private MainWindow _mainWindow;

        /// <summary>
        /// Holds the most recent upload confirmation dialog. Each upload button replaces it, so the
        /// Yes and No handlers always act on the dialog opened last.
        /// </summary>
        private DialogPage _dp;

        /// <summary>
        /// Finishes setup that needs the host window: the menu reference, the events on grid_main,
        /// and the two version labels read from the local repositories.
        /// </summary>
        public void SetMainWindow(MainWindow mainWindow)
        {
            this._mainWindow = mainWindow;
            this.menu.SetMainWindow(mainWindow);
            // The EventUtil reference is not stored; only the handlers it attaches to grid_main
            // matter here.
            new EventUtil(grid_main, this._mainWindow, 150);

            // Both label refreshes work here because the repositories were already assigned in the
            // constructor.
            GetVersionFoodUpdate();
            GetVersionRestrictionsUpdate();
        }

        /// <summary>
        /// Stores the injected services, builds the XAML tree, loads the current language strings
        /// and removes or hides controls according to the logged-in user's profile.
        /// </summary>
        public FoodListPage(IFoodCategoryService foodCategoryService, IFoodDefaultService foodDefaultService, IFoodUpdateRepository foodUpdateRepository, IFoodUpdateService foodUpdateService, ILicenseService licenseService, IFoodService foodNutrientService, INutrientService nutrientService, IRestrictionDefaultService restrictionDefaultService, INutritionalRestrictionsUpdateRepositorySQLite nutritionalRestrictionsUpdateRepositorySQLite, INutrientRepository nutrientRepository)
        {
            this._foodCategoryService = foodCategoryService;
            this._foodDefaultService = foodDefaultService;
            this._foodUpdateRepository = foodUpdateRepository;
            this._foodUpdateService = foodUpdateService;
            this._licenseService = licenseService;
            this._foodNutrientService = foodNutrientService;
            this._nutrientService = nutrientService;
            this._nutrientRepository = nutrientRepository;
            this._restrictionDefaultService = restrictionDefaultService;
            this._nutritionalRestrictionsUpdateRepositorySQLite = nutritionalRestrictionsUpdateRepositorySQLite;

            // Must run before any named control (menu, tbx_search, dkp_menu and so on) is used
            // below.
            InitializeComponent();
            // Clearing first leaves only the dictionary that LanguageUtil currently supplies, with
            // no earlier one merged alongside it.
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);

            this.menu.SetMenuSelect(this.menu.btn_food);
            new EventUtil(this.tbx_search, StringsWords.Search);

            // Users who are not administrators lose the CSV import, export and upload buttons from
            // dkp_menu, and the whole restrictions panel is collapsed.
            if (MainWindow.User.Profile != ProfileEnum.ADMINISTRATOR)
            {
                this.dkp_menu.Children.Remove(this.btn_export);
                this.dkp_menu.Children.Remove(this.btn_import);
                this.dkp_menu.Children.Remove(this.btn_upload);

                this.NutritionalRestrictionPanel.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Only the Nutritionist profile can add special competitor products.
            if (MainWindow.User.Profile != ProfileEnum.Nutritionist)
            {
                this.btn_food_add.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Rebinds the food list to the categories returned for the last search text and the
        /// current user.
        /// </summary>
        public void BindDataGrid()
        {
            // The TableUtil receives this method as its callback, so a search typed in tbx_search
            // triggers a rebind through here.
            if (_tableUtil == null)
            {
                _tableUtil = new TableUtil<FoodCategory>(this.BindDataGrid, this.tbx_search);
            }

            this.foodItemsControl.ItemsSource = this._foodCategoryService.List(_tableUtil.LastSearch, MainWindow.User);
        }

        /// <summary>
        /// Imports the food library from a CSV file. A valid license is required first, then the
        /// whole file is parsed, every row is validated on a background thread, and the data is
        /// written only if no row failed. The report from validation or from the import decides
        /// whether the final dialog shows success or errors.
        /// </summary>
        private async void btn_import_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the license check fails, the error is shown and the method returns before the
                // file picker opens.
                this.ValidateLifeTimeClock();
            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(ex, this._mainWindow);
                handler.ShowDialog();
                return;
            }


            DialogPage dialogProgress = null;
            IDictionary<int, Food> dicFoodDefault;
            FoodDefaultImportReportDTO report = new FoodDefaultImportReportDTO();
            var OPF_Dialog = new OpenFileDialog();
            OPF_Dialog.Filter = "CSV File|*.csv";
            OPF_Dialog.DefaultExt = "*.csv";
            // ShowDialog returns true only when the user picks a file. Cancel gives false, and the
            // method then does nothing more.
            bool? result = OPF_Dialog.ShowDialog();
            string messageImport = string.Format(StringsWords.ImportingFoodBanc, Environment.NewLine);

            if (result == true)
            {
                string filename = OPF_Dialog.FileName;

                try
                {
                    this._foodDefaultService.ValidatePathImport(filename, ".csv");

                    try
                    {
                        // The list, group and decimal separators come from CSVUtil, so the parser
                        // reads the file using the same separators the export writes.
                        dicFoodDefault = this._foodDefaultService.ParserFile(filename, CSVUtil.GetListSeparatorCSV(), CSVUtil.GetGroupSeparatorCSV(), CSVUtil.GetDecimalSeparatorCSV());
                    }
                    catch (ParseCSVException<Food> ex)
                    {
                        // A parse failure carries per-row errors. They are turned into a report
                        // message and thrown again as a ValidationException, which the outer catch
                        // shows like any other error.
                        FoodDefaultImportReportDTO reportParse = new FoodDefaultImportReportDTO() { Error = (IDictionary<int, ErrorReportDTO<Food>>)ex.Error };
                        throw new ValidationException(reportParse.ShowMessage());
                    }

                    // The progress dialog opens only after parsing succeeds, so a parse error
                    // never leaves it on screen.
                    dialogProgress = new DialogPage(DialogTypeEnum.ProgressBar, messageImport, this._mainWindow);
                    dialogProgress.Show();
                    // Buttons stay disabled until the finally block below, which prevents a second
                    // import while the background task runs.
                    PageUtil.SetButtonEnable(false, this._mainWindow);
                    double progress = 0;
                    double unit = 0;
                    // Validation fills 70 percent of the bar. With 40 rows, unit = (100 / 40) *
                    // 0.7 = 1.75 per row, and the bar ends at 70. An empty dictionary keeps total
                    // at 1 to avoid dividing by zero, and the loop then never runs.
                    if (dicFoodDefault != null)
                    {
                        double total = 1;
                        if (dicFoodDefault.Count > 0)
                        {
                            total = (double)dicFoodDefault.Count;
                        }
                        unit = (100.0 / total) * 0.7;
                    }

                    // Validation and the import run off the UI thread. The await returns here, on
                    // the UI context, before the finally block runs.
                    await Task.Run(() =>
                    {
                        // Categories are loaded once and shared by every row's validation. The
                        // full row dictionary and the row key are passed along too.
                        IDictionary<string, FoodCategory> dicFoodCategory = this._foodCategoryService.GetAll();

                        foreach (var row in dicFoodDefault)
                        {
                            Food foodDefault = row.Value;
                            int index = row.Key;
                            progress += unit;

                            try
                            {
                                this._foodDefaultService.ValidateImport(foodDefault, dicFoodCategory, dicFoodDefault, index);
                            }
                            catch (Exception ex)
                            {
                                ErrorReportDTO<Food> error = new ErrorReportDTO<Food>();
                                // Validation messages are shown as they are. Any other exception
                                // is reported as the generic internal error, with no details.
                                error.ExceptionMessage = ex is ValidationException ? ex.Message : StringsWords.ErrorInternal;
                                error.Model = foodDefault;

                                // Keyed by the row's index from the parsed dictionary, so each
                                // failed row appears once in the report.
                                report.Error.Add((int)index, error);
                            }


                            // The loop runs on a worker thread, so the bar is updated through its
                            // own Dispatcher at background priority.
                            dialogProgress.pg_progress.Dispatcher.Invoke(() => dialogProgress.pg_progress.Value = progress, System.Windows.Threading.DispatcherPriority.Background);

                        }

                        // All or nothing: ImportAllCSV is called only when every row passed, and
                        // its report replaces the validation report.
                        if (report.Error.Count == 0)
                        {
                            report = this._foodDefaultService.ImportAllCSV(dicFoodDefault, null);
                        }
                    }); 


                }
                catch (Exception ex)
                {
                    // This catch also receives exceptions thrown inside the awaited task.
                    // Returning here skips the grid refresh and the result dialog.
                    ExceptionHandler handler = new ExceptionHandler(ex, this._mainWindow);
                    handler.ShowDialog();
                    return;
                }
                finally
                {
                    // Runs on success and on failure: restores opacity, closes the progress dialog
                    // if it was opened, and enables the buttons again.
                    this._mainWindow.Opacity = 1;
                    if (dialogProgress != null)
                    {
                        dialogProgress.CloseDialog();
                    }
                    PageUtil.SetButtonEnable(true, this._mainWindow);
                }

                this.BindDataGrid();

                DialogTypeEnum dialogType = DialogTypeEnum.Success;

                // Any row error turns the result dialog into an error dialog that lists the failed
                // rows.
                if (report.Error.Count > 0)
                {
                    dialogType = DialogTypeEnum.Error;
                }

                try
                {
                    DialogPage dialog = new DialogPage(dialogType, report.ShowMessage(), this._mainWindow);
                    dialog.ShowDialog();

                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    this._mainWindow.Opacity = 1;
                }

                // The version label is refreshed after the import, because ImportAllCSV may have
                // changed the local version record.
                this.GetVersionFoodUpdate();
            }
        }

        /// <summary>
        /// Exports the whole food library as CSV lines to a file the user chooses, after the
        /// license check.
        /// </summary>
        private void btn_export_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ValidateLifeTimeClock();
            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(ex, this._mainWindow);
                handler.ShowDialog();
                return;
            }

            var SFD_Dialog = new SaveFileDialog();
            SFD_Dialog.Filter = "CSV File|*.csv";
            SFD_Dialog.FileName = "Alimentos.csv";
            try
            {
                // The lines are built before the save dialog opens, so a failure here is shown
                // without asking for a path.
                ICollection<string> allFoodToExport = this._foodDefaultService.ExportAllCSV(CSVUtil.GetListSeparatorCSV());

                try
                {
                    bool? result = SFD_Dialog.ShowDialog();

                    if (result == true)
                    {
                        // FileMode.Create overwrites an existing file. Lines are written with code
                        // page 1252 encoding.
                        using (var sw = new StreamWriter(File.Open(SFD_Dialog.FileName, FileMode.Create), Encoding.GetEncoding(1252)))
                        {
                            foreach (var foodExportLine in allFoodToExport)
                            {
                                sw.WriteLine(foodExportLine);
                            }
                        }

                        DialogPage dialog = new DialogPage(DialogTypeEnum.Success, StringsWords.SuccessExportedFile, this._mainWindow);
                        dialog.ShowDialog();
                    } 
                }
                catch (IOException ex)
                {
                    // Two specific HResult values get the ErrorRecordFileDisc message. Any other
                    // IOException gets the general ErrorRecordFile message. Both are thrown as
                    // ValidationException and shown by the outer catch.
                    if (ex.HResult == -2147024784 || ex.HResult == -2147024857)
                    {
                        throw new ValidationException(string.Format(StringsWords.ErrorRecordFileDisc, Environment.NewLine));
                    }
                    else { throw new ValidationException(string.Format(StringsWords.ErrorRecordFile)); }
                }
                finally
                {
                    this._mainWindow.Opacity = 1;
                }


            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(ex, this._mainWindow);
                handler.ShowDialog();
                return;
            }
            finally
            {
                // Opacity is reset both here and in the inner finally, so it is restored whichever
                // block the error passes through.
                this._mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Exports the nutritional restrictions to an XLSX file the user chooses. The restriction
        /// service writes the file itself from the given path.
        /// </summary>
        private void btn_export_restrictions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ValidateLifeTimeClock();
            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(ex, this._mainWindow);
                handler.ShowDialog();
                return;
            }

            var SFD_Dialog = new SaveFileDialog();
            SFD_Dialog.Filter = "XLSX File|*.xlsx";
            SFD_Dialog.FileName = "RestricoesNutricionais.xlsx";
            
            try
            {
                try
                {
                    bool? result = SFD_Dialog.ShowDialog();

                    if (result == true)
                    {
                        String pathExport = SFD_Dialog.FileName;
                        // IOExceptions from Export go through the same HResult mapping as the CSV
                        // export.
                        this._restrictionDefaultService.Export(pathExport);
                        DialogPage dialog = new DialogPage(DialogTypeEnum.Success, StringsWords.SuccessExportedFile, this._mainWindow);
                        dialog.ShowDialog();
                    }

                }
                catch (IOException ex)
                {
                    if (ex.HResult == -2147024784 || ex.HResult == -2147024857)
                    {
                        throw new ValidationException(string.Format(StringsWords.ErrorRecordFileDisc, Environment.NewLine));
                    }
                    else { throw new ValidationException(string.Format(StringsWords.ErrorRecordFile)); }
                }
                finally
                {
                    this._mainWindow.Opacity = 1;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(ex, this._mainWindow);
                handler.ShowDialog();
                return;
            }
            finally
            {
                this._mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Imports the nutritional restrictions from an XLSX file. The restriction service reads
        /// and applies the file on a background thread, while a progress dialog stays open and the
        /// buttons stay disabled.
        /// </summary>
        private async void btn_import_restrictions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ValidateLifeTimeClock();
            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(ex, this._mainWindow);
                handler.ShowDialog();
                return;
            }


            DialogPage dialogProgress = null;
            // Only this report's Error count and message are used further down, to choose the
            // final dialog type and text.
            FoodDefaultImportReportDTO report = new FoodDefaultImportReportDTO();
            var OPF_Dialog = new OpenFileDialog();
            OPF_Dialog.Filter = "XLSX File|*.xlsx";
            OPF_Dialog.DefaultExt = "*.xlsx";
            bool? result = OPF_Dialog.ShowDialog();
            string messageImport = string.Format(StringsWords.ImportingNutritionalRestrictions, Environment.NewLine);

            if (result == true)
            {
                string filename = OPF_Dialog.FileName;

                try
                {
                    
                    // No progress value is set for this import; the dialog opens before the task
                    // starts and closes in the finally block.
                    dialogProgress = new DialogPage(DialogTypeEnum.ProgressBar, messageImport, this._mainWindow);
                    dialogProgress.Show();
                    PageUtil.SetButtonEnable(false, this._mainWindow);
                    
                    /*Async tasks*/
                    await Task.Run(() =>
                    {
                        // The filename is captured by the lambda. Any exception from Import
                        // surfaces at the await and reaches the catch below.
                        this._restrictionDefaultService.Import(filename);
                    }); 


                }
                catch (Exception ex)
                {
                    ExceptionHandler handler = new ExceptionHandler(ex, this._mainWindow);
                    handler.ShowDialog();
                    return;
                }
                finally
                {
                    this._mainWindow.Opacity = 1;
                    if (dialogProgress != null)
                    {
                        dialogProgress.CloseDialog();
                    }
                    PageUtil.SetButtonEnable(true, this._mainWindow);
                }

                // The food list is rebound after a successful restrictions import.
                this.BindDataGrid();

                DialogTypeEnum dialogType = DialogTypeEnum.Success;

                if (report.Error.Count > 0)
                {
                    dialogType = DialogTypeEnum.Error;
                }

                try
                {
                    // The food report is only used for its error rows: a restrictions import that
                    // went through is reported as the restrictions update.
                    DialogPage dialog = new DialogPage(dialogType, report.Error.Count > 0 ? report.ShowMessage() : StringsWords.UpdatedVersionRestrictionBackup, this._mainWindow);
                    dialog.ShowDialog();

                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    this._mainWindow.Opacity = 1;
                }

                // Refreshes the restrictions version label from the local repository.
                this.GetVersionRestrictionsUpdate();
            }
        }

        /// <summary>
        /// Asks for confirmation before sending the food library. The dialog is kept in _dp so
        /// upload_Yes or upload_No can close it.
        /// </summary>
        private void btn_upload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this._dp = new DialogPage(DialogTypeEnum.ConfirmWarning, StringsWords.ConfirmGenerarFoodBanc, this._mainWindow);

                // A new DialogPage is created on every click, so each dialog gets its own pair of
                // handlers.
                this._dp.bt_No.Click += upload_No;
                this._dp.bt_Yes.Click += upload_Yes;

                this._dp.ShowDialog();

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                this._mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Same confirmation flow as btn_upload_Click, but Yes triggers the restrictions backup.
        /// </summary>
        private void btn_upload_restrictions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this._dp = new DialogPage(DialogTypeEnum.ConfirmWarning, StringsWords.ConfirmGenerateRestrictionsBackup, this._mainWindow);

                this._dp.bt_No.Click += upload_No;
                this._dp.bt_Yes.Click += upload_restrictions_Yes;

                this._dp.ShowDialog();

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                this._mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Closes the confirmation dialog, sends every restriction to the restrictions update
        /// service, then stores locally the latest version the service reports back.
        /// </summary>
        private void upload_restrictions_Yes(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closed before the upload starts, so the confirmation does not stay open during
                // the service calls.
                if (this._dp != null && this._dp._dialogUtil != null)
                {
                    this._dp._dialogUtil.CloseDialog();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                this._mainWindow.Opacity = 1;
            }

            // All restrictions are sent as one JSON text marked as a nutritional-restrictions backup.
            var allData = this._restrictionDefaultService.GetAll();
            var allDataJson = SerializeUtil.Serialize(allData);

            NutritionalRestrictionsUpdate data = new NutritionalRestrictionsUpdate
            {
                BackupTypeEnum = BackupTypeEnum.NutritionalRestrictions,
                User = MainWindow.User,
                Text = allDataJson
            };

            try
            {
                // The service is called with the logged-in user's name and password as client
                // credentials.
                using (NutritionalRestrictionsUpdateContractClient client = new NutritionalRestrictionsUpdateContractClient())
                {
                    client.ClientCredentials.UserName.UserName = MainWindow.User.Username;
                    client.ClientCredentials.UserName.Password = MainWindow.User.Password;

                    client.DoBackup(data);
                    // The local record is the version returned by GetLastVersion, not the object
                    // just sent. It gets the current UTC time as its download date.
                    data = client.GetLastVersion();
                    data.DownloadDate = DateTime.UtcNow;
                }

            

                // The local backup is written only after both service calls succeed. No success
                // dialog is shown afterwards.
                this._nutritionalRestrictionsUpdateRepositorySQLite.DoBackup(data);
            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(ex, this._mainWindow);
                handler.ShowDialog();
            }
            finally
            {
                this._mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Closes the confirmation dialog. Unlike the Yes handlers, it calls CloseDialog without
        /// checking _dp or its _dialogUtil for null.
        /// </summary>
        private void upload_No(object sender, RoutedEventArgs e)
        {
            try
            {
                this._dp._dialogUtil.CloseDialog();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                this._mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Closes the confirmation, then sends the food library (the same CSV lines the file export
        /// writes, serialized as JSON) to the food update service. It stores the returned
        /// FoodUpdate locally and refreshes the version label.
        /// </summary>
        private void upload_Yes(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this._dp != null && this._dp._dialogUtil != null)
                {
                    this._dp._dialogUtil.CloseDialog();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                this._mainWindow.Opacity = 1;
            }

            ICollection<string> allFoodToExport = this._foodDefaultService.ExportAllCSV(CSVUtil.GetListSeparatorCSV());

            // A null or empty export makes the method do nothing more, with no message.
            if (allFoodToExport != null && allFoodToExport.Count > 0)
            {
                string allFoodJson = SerializeUtil.Serialize(allFoodToExport);
                FoodUpdate received = null;
                try
                {
                    // A missing network connection throws an InternetException before any service
                    // call. The catch below shows it.
                    if (!NetworkInterface.GetIsNetworkAvailable())
                        throw new InternetException(
                            StringsWords.ErrorUpload +
                            StringsWords.VerifyInternetConnection);

                    FormUtil.SetCursor(Cursors.Wait);

                    // The list, decimal and group separators used to build the lines are recorded
                    // in the backup next to the JSON text.
                    FoodUpdate backup = new FoodUpdate
                    {
                        User = MainWindow.User,
                        Text = allFoodJson,
                        BackupTypeEnum = BackupTypeEnum.Food,
                        ListSeparator = CSVUtil.GetListSeparatorCSV(),
                        DecimalSeparator = CSVUtil.GetDecimalSeparatorCSV(),
                        GroupSeparator = CSVUtil.GetGroupSeparatorCSV()
                    };

                    // The local NutrientVersion and MatrizVersion are copied into the backup. When
                    // there is no local version, the backup keeps the defaults of a new
                    // FoodUpdate.
                    var lastVersion = this._foodUpdateRepository.GetLastVersion();
                    if (lastVersion == null)
                    {
                        lastVersion = new FoodUpdate()
                        {
                            NutrientVersion = 0,
                            MatrizVersion = 0
                        };
                    }
                    else
                    {
                        backup.NutrientVersion = lastVersion.NutrientVersion;
                        backup.MatrizVersion = lastVersion.MatrizVersion;
                    }


                    using (FoodUpdateContractClient client = new FoodUpdateContractClient())
                    {
                        client.ClientCredentials.UserName.UserName = MainWindow.User.Username;
                        client.ClientCredentials.UserName.Password = MainWindow.User.Password;

                        received = client.DoBackup(backup);

                    }

                    // What is stored locally is the server's response to DoBackup, not the backup
                    // that was sent.
                    this._foodUpdateService.Create(received);

                    this.GetVersionFoodUpdate();

                    DialogPage dialog = new DialogPage(DialogTypeEnum.Success, StringsWords.SuccessSendedFoodBanc, this._mainWindow);
                    dialog.ShowDialog();

                }
                catch (Exception ex)
                {
                    ExceptionHandler handler = new ExceptionHandler(ex, this._mainWindow);
                    handler.ShowDialog();
                }
                finally
                {
                    // Restores opacity and the cursor, and closes the confirmation dialog again if
                    // it still has a dialog util.
                    this._mainWindow.Opacity = 1;
                    FormUtil.SetCursor(null);

                    if (this._dp != null && this._dp._dialogUtil != null)
                    {
                        this._dp._dialogUtil.CloseDialog();
                    }
                }
            }

        }

        /// <summary>
        /// Opens the nutrient list for the food bound to the clicked label. The sender's
        /// DataContext is read as a Food.
        /// </summary>
        private void FoodClick(object sender, MouseButtonEventArgs e)
        {
            INutrientListPage page = new NutrientListPage();
            page.SetServices(_foodDefaultService);
            page.SetMainWindow(this._mainWindow);

            var tag = sender as System.Windows.Controls.Label;
            var food = tag.DataContext as Food;

            page.SetFood(food);

            page.ShowDialog();
        }

        /// <summary>
        /// Downloads the food library from the food update service and applies it locally. Its Text
        /// is JSON for a list of CSV lines, the same shape upload_Yes sends.
        /// </summary>
        private void btn_download_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!NetworkInterface.GetIsNetworkAvailable())
                    throw new InternetException(
                        StringsWords.ErrorDownload +
                        StringsWords.VerifyInternetConnection);

                // The wait cursor is set through the application dispatcher and is cleared the
                // same way in the finally block.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                });

                FoodUpdate food = null;
                using (FoodUpdateContractClient client = new FoodUpdateContractClient())
                {
                    client.ClientCredentials.UserName.UserName = MainWindow.User.Username;
                    client.ClientCredentials.UserName.Password = MainWindow.User.Password;
                    
                    food = client.Get();
                }

                // A null response, blank Text, or a list with no lines each throws the
                // DoesntHasLibraryFood validation error, and nothing is changed locally.
                if (food != null && !String.IsNullOrWhiteSpace(food.Text))
                {
                    var allValue = SerializeUtil.Deserialize<ICollection<string>>(food.Text);
                    food.Lines = allValue;

                    if (food.Lines != null && food.Lines.Count > 0)
                    {
                        // The deserialized lines are attached to the FoodUpdate as Lines before
                        // UpdateFoodDefault receives it.
                        this._foodDefaultService.UpdateFoodDefault(food);

                        this.BindDataGrid();
                    }else{
                        throw new ValidationException(StringsWords.DoesntHasLibraryFood);
                    }

                }else{
                    throw new ValidationException(StringsWords.DoesntHasLibraryFood);
                }

                // The label is refreshed only after a successful update; errors skip straight to
                // the catch.
                this.GetVersionFoodUpdate();

                DialogPage dialog = new DialogPage(DialogTypeEnum.Success, StringsWords.UpdatedVersionFoodBanc, this._mainWindow);
                dialog.ShowDialog();


            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(ex, this._mainWindow);
                handler.ShowDialog();
            }
            finally
            {
                this._mainWindow.Opacity = 1;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = null;
                });
            }
        }

        /// <summary>
        /// Downloads the latest restrictions version from the restrictions update service. Its JSON
        /// Text is turned into import DTOs and applied with UpdateRestrictions.
        /// </summary>
        private void btn_download_restrictions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!NetworkInterface.GetIsNetworkAvailable())
                    throw new InternetException(
                        StringsWords.ErrorDownload +
                        StringsWords.VerifyInternetConnection);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                });

                NutritionalRestrictionsUpdate restrictions = null;
                using (NutritionalRestrictionsUpdateContractClient client = new NutritionalRestrictionsUpdateContractClient())
                {
                    client.ClientCredentials.UserName.UserName = MainWindow.User.Username;
                    client.ClientCredentials.UserName.Password = MainWindow.User.Password;

                    // The latest version is requested with the logged-in user's credentials.
                    restrictions = client.GetLastVersion();
                }

                // A null response or blank Text throws a ValidationException with the
                // DoesntHasLibraryFood message.
                if (restrictions != null && !String.IsNullOrWhiteSpace(restrictions.Text))
                {
                    var allValue = SerializeUtil.Deserialize<ICollection<RestrictionDefaultImportDTO>>(restrictions.Text);
                    // The version gets the current UTC time as its download date before
                    // UpdateRestrictions receives it with the DTO list.
                    restrictions.DownloadDate = DateTime.UtcNow;
                    this._restrictionDefaultService.UpdateRestrictions(allValue.ToList(), restrictions);
                }
                else{
                    throw new ValidationException(StringsWords.DoesntHasLibraryFood);
                }

                this.GetVersionRestrictionsUpdate();

                DialogPage dialog = new DialogPage(DialogTypeEnum.Success, StringsWords.UpdatedVersionRestrictionBackup, this._mainWindow);
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(ex, this._mainWindow);
                handler.ShowDialog();
            }
            finally
            {
                this._mainWindow.Opacity = 1;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = null;
                });
            }
        }

        private void btn_add_concurrent_product(object sender, RoutedEventArgs e)
        {
            // A new special product starts with a dry matter attribute of quantity 0.1, the
            // special-products category (Default) and no nutrients.
            IDictionary<FoodAttributeTypeEnum, FoodAttribute> foodAttributesComplement = new Dictionary<FoodAttributeTypeEnum, FoodAttribute> {
                { FoodAttributeTypeEnum.DryMatter, new FoodAttribute() { FoodAttributeType = FoodAttributeTypeEnum.DryMatter, Quantity=0.1 } }
             };
            // Passed to the form together with the new food, starting with no entries.
            Dictionary<string, Nutrient> nutrient = new Dictionary<string, Nutrient>();
            // The form receives the food, nutrient and default-food services and the nutrient
            // repository it needs.
            ISpecialFoodFormPage page = new SpecialFoodFormPage();
            page.SetServices(this._foodNutrientService, this._nutrientRepository, this._foodDefaultService, this._nutrientService);
            page.SetMainWindow(this._mainWindow);

                page.SetFood(new Food
            {
                FoodCategory = new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Default },
                Nutrient = new Dictionary<string, FoodNutrient>(),
                FoodAttribute = foodAttributesComplement
            }, nutrient);

            // The form opens modally with the blank food set above.
            page.ShowDialog();
        }

        #region Private

        /// <summary>
        /// Shows the name of the latest local food library version in lbl_database, or leaves it
        /// empty when there is none.
        /// </summary>
        private void GetVersionFoodUpdate()
        {
            var lastVersion = this._foodUpdateRepository.GetLastVersion();

            lbl_database.Text = string.Empty;
            if (lastVersion != null)
            {
                lbl_database.Text = lastVersion.GetName();
            }
            else
            {
                lbl_database.Text = String.Empty;
            }
        }

        /// <summary>
        /// Shows the name of the latest local restrictions version in lbl_database_1, or leaves it
        /// empty when there is none.
        /// </summary>
        private void GetVersionRestrictionsUpdate()
        {
            var lastVersion = this._nutritionalRestrictionsUpdateRepositorySQLite.GetLastVersion();

            lbl_database_1.Text = string.Empty;
            if (lastVersion != null)
            {
                lbl_database_1.Text = lastVersion.GetName();
            }
            else
            {
                lbl_database_1.Text = String.Empty;
            }
        }

        /// <summary>
        /// Blocks an action when the license clock of the logged-in user is nearly used up. No
        /// user, or a user with Id 0, skips the check.
        /// </summary>
        private void ValidateLifeTimeClock()
        {
            if (MainWindow.User != null && MainWindow.User.Id != 0)
            {
                int userId = MainWindow.User.Id;

                // The license is decrypted for the user's Id. Its LifeTimeClock text is read as a
                // TimeSpan using the invariant culture.
                License license = this._licenseService.DecryptLifeTimeClock(userId);
                // For example, "1.02:00:00" is 1560 minutes and passes, while "00:01:30" is 1.5
                // minutes, which is at or below 2, and throws. A text that cannot be parsed throws
                // from TimeSpan.Parse, and the caller's catch shows that error too.
                if (TimeSpan.Parse(license.LifeTimeClock, System.Globalization.CultureInfo.InvariantCulture).TotalMinutes <= LIMIT_REMAINING_DAY)
                {
                    throw new ValidationException(StringsWords.DoLoginBeforeAction);
                }
            }
        }

        #endregion Private

        /// <summary>
        /// The body is empty, so calling CloseDialog on this page has no effect.
        /// </summary>
        public void CloseDialog()
        {
        }
    }
}
