/*
 * A WPF page that lists one customer's formulations and drives what is done to them. It creates,
 * edits, duplicates and deletes diet, ration and supplement formulations through one of three
 * embedded forms, and it exports and imports .nif files. It also builds a consolidated PDF report
 * from chosen diets and deletes formulations in bulk. The list view gets this page as its callback
 * target and calls its public methods with an id and a FormulationnEnum. Those calls pick the
 * active form, store it in _formulationnInfoPage and show the footer. HideAll resets that state
 * and the selections. SetMainWindow and SetCustomer must run before any action. Export, import and
 * the consolidated report first pass ValidateLifeTimeClock.
 */
using Microsoft.Win32;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Formulation.Presentation.Enums;
using TELRAVIK.Formulation.Presentation.Handlers;
using TELRAVIK.Formulation.Presentation.Util;
using TELRAVIK.Infrastructure.Enum;
using TELRAVIK.Infrastructure.IO;
using TELRAVIK.Infrastructure.Serialize;
using Resources.Languages;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using TELRAVIK.Domain.DTO;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using System.Text;
using System.Globalization;
using System.Linq;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    /// <summary>
    /// Interación lógica para FormulationnListPage.xam
    /// </summary>
    public partial class FormulationnListPage : Page, IFormulationnListPage, IWindow, IFormulationnTreeView
    {
        /// <summary>
        /// Dependencies come from the constructor. The delete services are chosen per formulation
        /// kind when deleting, and the repositories feed the farm lookup, import and consolidated
        /// report.
        /// </summary>
        private readonly ICustomerRepository _customerRepository;
        private readonly IRationFormulationnRepository _rationFormulationnRepository;
        private readonly IRationFormulationnService _rationFormulationnService;
        private readonly INutrientRepository _nutrientRepository;
        private readonly INutrientService _nutrientService;
        private readonly IRestrictionDietDefaultRepository _restrictionDietRespository;
        private readonly IDietFormulationnRepository _dietFormulationnRepository;
        private readonly IPDFService _pdfService;
        private readonly IFormulationnRepository _formulationnRepository;
        private IFarmRepository _farmRepository;
        private readonly IDietFormulationnService _dietFormulationnService;
        private readonly ISupplementFormulationnRepository _supplementFormulationnRepository;
        private readonly ISupplementFormulationnService _supplementFormulationnService;
        private readonly IFormulationnService _formulationnService;

        /// <summary>
        /// Kind of formulation currently handled. Set in SetFormulationnInfoPage and read later by
        /// Formulate and the delete success message.
        /// </summary>
        private FormulationnEnum _formulationnEnum;
        /// <summary>
        /// The embedded form currently in use: dietForm, rationForm or supplementForm. It stays
        /// null until the first SetFormulationnInfoPage call with a known kind, and save buttons
        /// dereference it.
        /// </summary>
        private IFormulationnInfoPage _formulationnInfoPage;
        private ILicenseService _licenseService;
        /// <summary>
        /// Diet ids feeding the consolidated report. It is replaced by SetDietsIds, reset to an
        /// empty list by HideAll, and overwritten with the ids confirmed in the report menu.
        /// </summary>
        private ICollection<int> _idDietSelected;
        /// <summary>
        /// Ids to delete in bulk, grouped by formulation kind. It is set by SetFormulationsSelected
        /// and reset to empty by Initialize and HideAll.
        /// </summary>
        private IDictionary<FormulationnEnum, List<int>> _formulationsSelectedToDelete;
        /// <summary>
        /// Confirmation dialog of the bulk delete, kept in a field so the DeleteNo and DeleteYes
        /// handlers can close it.
        /// </summary>
        private DialogPage dialogPage;

        /// <summary>
        /// Threshold compared with the license clock's TotalMinutes in ValidateLifeTimeClock.
        /// </summary>
        private const int LIMIT_REMAINING_DAY = 3;

        private MainWindow _mainWindow;
        private Customer _customer;

        /// <summary>
        /// Stores every injected dependency before InitializeComponent, because Initialize passes
        /// several of them to the embedded forms.
        /// </summary>
        public FormulationnListPage(
            ICustomerRepository customerRepository,
            IRationFormulationnRepository rationFormulationnRepository,
            IRationFormulationnService rationFormulationnService,
            IDietFormulationnRepository dietFormulationnRepository,
            INutrientRepository nutrientRepository,
            INutrientService nutrientService,
            IRestrictionDietDefaultRepository restrictionDietRespository,
            IFormulationnRepository formulationnRepository,
            IPDFService pdfService,
            IDietFormulationnService dietFormulationnService,
            ISupplementFormulationnRepository supplementFormulationnRepository,
            ISupplementFormulationnService supplementFormulationnService,
            IFarmRepository farmRepository,
            IFormulationnService formulationnService,
            ILicenseService licenseService
        )
        {
            _customerRepository = customerRepository;
            _rationFormulationnRepository = rationFormulationnRepository;
            _rationFormulationnService = rationFormulationnService;
            _nutrientRepository = nutrientRepository;
            _nutrientService = nutrientService;
            _restrictionDietRespository = restrictionDietRespository;
            _dietFormulationnRepository = dietFormulationnRepository;
            _pdfService = pdfService;
            _formulationnRepository = formulationnRepository;
            _dietFormulationnService = dietFormulationnService;
            _supplementFormulationnRepository = supplementFormulationnRepository;
            _supplementFormulationnService = supplementFormulationnService;
            _farmRepository = farmRepository;
            _formulationnService = formulationnService;
            _licenseService = licenseService;

            // InitializeComponent creates the named XAML elements (rationForm, dietForm, menu and
            // others), so it must run before Initialize touches them.
            InitializeComponent();
            Initialize();
            // Replaces any merged language dictionaries with the current one, so localized strings
            // on this page follow LanguageUtil.
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
            menu.SetMenuSelect(menu.btn_customer);
        }

        /// <summary>
        /// Hands services to the embedded forms and puts the page in its idle state: all forms, the
        /// footer and both selection buttons hidden, and the delete map empty.
        /// </summary>
        private void Initialize()
        {
            // The list view receives this page as its callback target, which is how edit, delete,
            // duplicate and selection events come back here.
            formulationnView.SetServices(_customerRepository, this);
            rationForm.Initialize(_rationFormulationnService, _rationFormulationnRepository);
            dietForm.Initialize(_dietFormulationnService, _dietFormulationnRepository);
            supplementForm.Initialize(_supplementFormulationnRepository, _supplementFormulationnService);

            rationForm.Visibility = Visibility.Hidden;
            dietForm.Visibility = Visibility.Hidden;
            supplementForm.Visibility = Visibility.Hidden;

            footer_form.Visibility = Visibility.Hidden;
            SetBtnConsolidatedVisibility(false);
            SetBtnDeleteFormulationsVisibility(false);
            _formulationsSelectedToDelete = new Dictionary<FormulationnEnum, List<int>>();
        }

        /// <summary>
        /// Must run before any action that shows a dialog or navigates, since those pass or use
        /// _mainWindow. It also forwards the window to the menu, the three forms and the list view.
        /// </summary>
        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            menu.SetMainWindow(mainWindow);
            EventUtil eventUtil = new EventUtil(grid_main, _mainWindow, 150, true);
            rationForm.SetMainWindow(_mainWindow);
            dietForm.SetMainWindow(_mainWindow);
            supplementForm.SetMainWindow(_mainWindow);
            formulationnView.SetMainWindow(_mainWindow);
        }

        /// <summary>
        /// Resets forms and selections first so nothing from a previous customer stays visible.
        /// Then it stores the customer and reloads the grid for them.
        /// </summary>
        public void SetCustomer(Customer customer)
        {
            HideAll();
            _customer = customer;
            // The trailing slash reads as a breadcrumb separator beside the header label.
            lbl_customer_name.Content = $"{customer.Name} /";
            formulationnView.BindDataGrid(_customer);
        }

        #region Cancel function
        /// <summary>
        /// Navigates back to the customer list, then clears the list view's search and hides any
        /// open form, so a later return starts clean.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow.SetContentListPage<ICustomerListPage>();
            formulationnView.ClearSearch();
            HideAll();
        }
        #endregion

        #region Save function
        /// <summary>
        /// Save(true) shows the form's own message. A positive return is taken as success, and only
        /// then is the form closed and the grid refreshed. Otherwise the form stays open with its
        /// input.
        /// </summary>
        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            if (_formulationnInfoPage.Save(true) > 0)
            {
                HideAll();
                formulationnView.BindDataGrid(_customer);
            }
        }
        #endregion

        #region Cancel function
        private void btn_cancel_form_Click(object sender, RoutedEventArgs e)
        {
            HideAll();
        }
        #endregion

        #region Save and go to formulate
        /// <summary>
        /// Saves without a message. A positive id means success, so the grid is refreshed and the
        /// formulation page opens for that id. With zero or less the form stays open.
        /// </summary>
        private void btn_save_manager_Click(object sender, RoutedEventArgs e)
        {
            var id = _formulationnInfoPage.Save(showMessage: false);
            if (id > 0)
            {
                formulationnView.BindDataGrid(_customer);
                Formulate(id);
            }
        }
        #endregion

        #region Farm List
        /// <summary>
        /// Loads the farm by id and gives it to all three forms before the formulation type menu
        /// opens, so whichever form is chosen next already has its farm.
        /// </summary>
        public void SetFarmIdClicked(int id)
        {
            var farm = _farmRepository.GetById(id);
            rationForm.SetFarm(farm);
            supplementForm.SetFarm(farm);
            dietForm.SetFarm(farm);
            IFormulationnMenuPage menuPage = new FormulationnMenuPage();
            menuPage.SetMainWindow(_mainWindow);
            menuPage.ShowDialog();
        }
        #endregion

        #region New Formulationn
        /// <summary>
        /// Entry point for a new formulation. It selects the form for the kind, clears it and shows
        /// it with the footer.
        /// </summary>
        public void SetFormulationnEnum(FormulationnEnum formulationnEnum)
        {
            SetFormulationnInfoPage(formulationnEnum);
            _formulationnInfoPage.ClearForm();
            ShowForm();
        }

        /// <summary>
        /// Clears and hides the previous form before switching. For an enum value other than Diet,
        /// Ration or Supplement, _formulationnEnum still changes but _formulationnInfoPage keeps
        /// the previous form, or stays null.
        /// </summary>
        private void SetFormulationnInfoPage(FormulationnEnum formulationnEnum)
        {
            _formulationnEnum = formulationnEnum;
            if (_formulationnInfoPage != null)
            {
                _formulationnInfoPage.ClearForm();
                _formulationnInfoPage.Hide();
            }
            switch (_formulationnEnum)
            {
                case FormulationnEnum.Diet:
                    _formulationnInfoPage = dietForm;
                    break;
                case FormulationnEnum.Ration:
                    _formulationnInfoPage = rationForm;
                    break;
                case FormulationnEnum.Supplement:
                    _formulationnInfoPage = supplementForm;
                    break;
            }
        }
        #endregion

        #region Edit Formulationn
        /// <summary>
        /// Loads the formulation into the matching form for editing and shows it. Saving happens
        /// only through the footer buttons.
        /// </summary>
        public void EditFomulationn(int id, FormulationnEnum formulationnEnum)
        {
            SetFormulationnInfoPage(formulationnEnum);
            _formulationnInfoPage.EditFormulationn(id);
            ShowForm();
        }
        #endregion

        #region Delete Formulationn
        /// <summary>
        /// Deletes through the matching form. The display name is read before the delete so the
        /// success message can name the kind, e.g. "Diet" in the SuccessDeleted format. On failure
        /// the handler dialog appears and the grid is not rebound.
        /// </summary>
        public void DeleteFomulationn(int id, FormulationnEnum formulationnEnum)
        {
            SetFormulationnInfoPage(formulationnEnum);
            try
            {
                var formulationnName = _formulationnEnum.GetDisplayName();
                _formulationnInfoPage.DeleteFormulationn(id);
                HideAll();
                var dialog = new DialogPage(
                    DialogTypeEnum.Success,
                    string.Format(StringsWords.SuccessDeleted, formulationnName),
                    _mainWindow
                );
                dialog.ShowDialog();
                formulationnView.BindDataGrid(_customer);
            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(ex, _mainWindow);
                handler.ShowDialog();
            }
            finally
            {
                // Runs after either dialog path and resets the main window opacity to 1.
                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Shared reset used after save, cancel, delete and customer change. It hides the active
        /// form and footer, empties both selection collections and collapses the consolidated and
        /// bulk delete buttons.
        /// </summary>
        private void HideAll()
        {
            if (_formulationnInfoPage != null)
            {
                _formulationnInfoPage.Hide();
            }
            // New instances are created rather than cleared, so a collection handed in earlier
            // through SetDietsIds or SetFormulationsSelected is left untouched.
            _idDietSelected = new List<int>();
            _formulationsSelectedToDelete = new Dictionary<FormulationnEnum, List<int>>();
            SetBtnConsolidatedVisibility(false);
            SetBtnDeleteFormulationsVisibility(false);
            footer_form.Visibility = Visibility.Hidden;
        }
        #endregion

        #region Duplicate Formulationn
        /// <summary>
        /// Loads a copy of the formulation into the form and shows it. Nothing is stored until the
        /// user saves.
        /// </summary>
        public void DuplicateFomulationn(int id, FormulationnEnum formulationnEnum)
        {
            SetFormulationnInfoPage(formulationnEnum);
            _formulationnInfoPage.DuplicateFormulationn(id);
            ShowForm();
        }
        #endregion

        #region Show Form
        /// <summary>
        /// Precondition: _formulationnInfoPage is set, which every caller ensures by calling
        /// SetFormulationnInfoPage first.
        /// </summary>
        private void ShowForm()
        {
            _formulationnInfoPage.ShowForm();
            footer_form.Visibility = Visibility.Visible;
        }
        #endregion

		#region Formulationn
		/// <summary>
		/// Opens the form in edit mode and then goes straight to the formulation page for the same
		/// id, without saving the form.
		/// </summary>
		public void FormulationnClick(int id, FormulationnEnum formulationnEnum)
        {
            SetFormulationnInfoPage(formulationnEnum);
            _formulationnInfoPage.EditFormulationn(id);
            ShowForm();
            Formulate(id);
        }
        #endregion

        /// <summary>
        /// Sets the wait cursor now. The page switch is queued with InvokeAsync and runs later on
        /// the UI thread, where the cursor is cleared after SetFormulationn. It reads
        /// _formulationnEnum when the queued delegate runs.
        /// </summary>
        private void Formulate(int id)
        {
            FormUtil.SetCursor(Cursors.Wait);
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                _mainWindow.SetContentFormPage<IFormulationnFormPage>().SetFormulationn(id, _formulationnEnum);
                
                FormUtil.SetCursor(null);
            });
        }

        #region Export Formulattionn
        /// <summary>
        /// Export flow: license check, serialize the selected formulations, ask for a target, write
        /// a temp JSON file, compress it to the target and alter the saved file through
        /// ChangeByteOfFile(…, 0, 2). A failed license check shows its error and stops before any
        /// file work.
        /// </summary>
        private void btn_export_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ValidateLifeTimeClock();
            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(ex, _mainWindow);
                handler.ShowDialog();
                return;
            }

            try
            {
                // Serialization happens before the save dialog, so a failure in Export or
                // Serialize is shown by the outer handler without a dialog ever opening.
                var ids = formulationnView.GetIdSelected();
                var jsonSerialize = SerializeUtil.Serialize(_formulationnService.Export(ids));

                // Only the .nif filter is offered, and the suggested name is the fixed file name
                // shown.
                var dialog = new SaveFileDialog
                {
                    Filter = "TELRAVIK File|*.nif",
                    FileName = "Formulação.nif"
                };

                try
                {
                    if (dialog.ShowDialog() == true)
                    {
                        // The JSON goes to a temp file first because CompressionFile works from
                        // one file path to another.
                        var tempFile = CompressionUtil.GetTempFileName(null);
                        System.IO.File.WriteAllText(tempFile, jsonSerialize);
                        // Deletes any existing target so compression writes a fresh file.
                        // File.Delete does not throw when the file is absent.
                        File.Delete(dialog.FileName);
                        CompressionUtil.CompressionFile(tempFile, dialog.FileName);
                        // The import path applies ChangeByteOfFile with the same arguments before
                        // decompressing, so both sides have to keep these arguments in step.
                        CompressionUtil.ChangeByteOfFile(dialog.FileName, 0, 2);
                        formulationnView.UpdateDatagrid();

                        var successDialog = new DialogPage(
                            DialogTypeEnum.Success, StringsWords.SuccessExportedFile,
                            _mainWindow
                        );
                        successDialog.ShowDialog();
                    }
                }
                catch (IOException ex)
                {
                    // Two named HResult values get a message formatted with a line break. Every
                    // other IOException gets the generic ErrorRecordFile message. Both are
                    // rethrown as ValidationException and shown by the outer catch.
                    const int ERROR_NETWORK_UNACCESSIBLE = -2147024784;
                    const int ERROR_NETWORK_BUSY = -2147024857;

                    if (ex.HResult == ERROR_NETWORK_UNACCESSIBLE || ex.HResult == ERROR_NETWORK_BUSY)
                    {
                        throw new ValidationException(string.Format(StringsWords.ErrorRecordFileDisc, Environment.NewLine));
                    }
                    else
                    {
                        throw new ValidationException(StringsWords.ErrorRecordFile);
                    }

                }
                finally
                {
                    _mainWindow.Opacity = 1;
                }
            }
            catch (Exception ex)
            {
                // Catches everything from serialization, export and the remapped IO errors, and
                // shows it in the exception dialog.
                ExceptionHandler handler = new ExceptionHandler(ex, _mainWindow);
                handler.ShowDialog();
                return;
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }            
        }
        #endregion

        #region Import Formulattionn
        /// <summary>
        /// Import flow: license check, farm choice, file choice, decode and parse. Then each
        /// formulation is created on a worker thread while a progress bar advances, and a per-kind
        /// summary of successes and errors follows. Cancelling the farm or file dialog ends the
        /// method silently.
        /// </summary>
        private async void btn_import_Click(object sender, RoutedEventArgs e)
        {
            FormulationnImportDTO formulationnImportDTO;
            DialogPage dialogProgress = null;
            double unit;
            var report = new FormulationnImportReportDTO();
            StringBuilder sb = new StringBuilder();
            DialogTypeEnum dialogType = DialogTypeEnum.Success;
            double i;
            // Names of the farm's existing formulations, grouped by kind, used to rename incoming
            // duplicates.
            IDictionary<FormulationnEnum, IDictionary<string, Formulationn>> dicFormulationnData;

            try
            {
                ValidateLifeTimeClock();
            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(ex, _mainWindow);
                handler.ShowDialog();
                return;
            }

            // BindFarm failures are shown and end the import before the farm dialog opens.
            IFarmMenuPage farmMenuPage = new FarmMenuPage(_farmRepository);
            farmMenuPage.SetMainWindow(_mainWindow);

            try
            {
                farmMenuPage.BindFarm(_customer);
            }
            catch (Exception ex)
            {
                var exceptionHandler = new ExceptionHandler(ex, _mainWindow);
                exceptionHandler.ShowDialog();
                return;
            }

            farmMenuPage.ShowDialog();
            var selectedFarm = farmMenuPage.GetSelectedFarm();
            // No farm selected means the user closed the farm menu, so the import stops without
            // any message.
            if (selectedFarm == null) return;

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "TELRAVIK File|*.nif";
            dialog.DefaultExt = "*.nif";

            var result = dialog.ShowDialog();

            // The progress message is formatted with a line break in the localized text.
            string message = string.Format(StringsWords.ImportingFormulations, Environment.NewLine);

            if (result == true)
            {
                var fileName = dialog.FileName;                
                var bytesChanged = false;

                try
                {
                     // Path validation runs before any change to the file, so a rejected path
                     // never reaches the finally block with bytesChanged set.
                     _formulationnService.ValidatePathImport(fileName, ".nif");
                    
                    string json = string.Empty;
                    try
                    {
                        // bytesChanged is set only after ChangeByteOfFile returns. If that call
                        // throws, the finally block leaves the file alone.
                        CompressionUtil.ChangeByteOfFile(fileName, 0, 2);
                        bytesChanged = true;
                        json = CompressionUtil.DescompressionFile(fileName);
                    }
                    catch (InvalidDataException)
                    {
                        throw new ValidationException(StringsWords.ErrorReadFileCorrupt);
                    }
                    // InvalidDataException from decompression is remapped to ErrorReadFileCorrupt.
                    // Errors from parsing flow to the outer catch unchanged.
                    formulationnImportDTO = _formulationnService.ParserFile(json);

                    // Loaded once before the loop. Names created during this import are not added
                    // to it.
                    dicFormulationnData = _formulationnRepository.GetAllLevelByFarmId(selectedFarm.Id);

                    // The progress dialog is shown modeless with Show, so this method can
                    // continue, and the main window's buttons are disabled until the finally
                    // block.
                    dialogProgress = new DialogPage(DialogTypeEnum.ProgressBar, message, _mainWindow);
                    dialogProgress.Show();
                    PageUtil.SetButtonEnable(false, _mainWindow);                    
                                        
                    // unit is 100 divided by Count(), so i climbs by one share per entry. With 4
                    // formulations each adds 25, ending at 100. A Count() of 0 leaves the divisor
                    // at 1.
                    i = 0;
                    unit = 0; 
                    if (formulationnImportDTO != null)
                    {
                        double count = 1;
                        if (formulationnImportDTO.Count() > 0)
                        {
                            count = formulationnImportDTO.Count();
                        }
                        unit = 100 / count;
                    }
                                            
                    // The loop runs on a pool thread so the UI stays responsive. Closures update
                    // report, dialogType, sb and i, which are read again after the await.
                    await Task.Run(() =>
                    {
                        foreach (var formulationnByEnum in formulationnImportDTO.GetFormulationn())
                        {
                            // A fresh report per kind, so each kind's section in the summary lists
                            // only its own results.
                            report = new FormulationnImportReportDTO();
                            var formulationEnum = formulationnByEnum.Key;

                            foreach (KeyValuePair<string, Formulationn> formulationnData in formulationnByEnum.Value)
                            {
                                i += unit;
                                var formulationn = formulationnData.Value;
                                var nameJSON = formulationnData.Key;

                                // Renaming applies only when the farm already has formulations of
                                // this kind. For a name already taken it tries "Name (1)", "Name
                                // (2)" and so on. With "Mix" and "Mix (1)" existing, x=1 gives
                                // "Mix (1)" (taken), then x=2 gives "Mix (2)", which is used.
                                if (dicFormulationnData.ContainsKey(formulationEnum))
                                {
                                    int x = 1;
                                    while (dicFormulationnData[formulationEnum].ContainsKey(nameJSON))
                                    {
                                        nameJSON = $"{formulationn.Name} ({x})";
                                        x++;
                                    }
                                    formulationn.Name = nameJSON;
                                }
                                // A failure in validation or creation of one formulation is
                                // recorded under Error by its name, and the loop goes on with the
                                // next.
                                try
                                {
                                    _formulationnService.ValidateImport(formulationn, selectedFarm);
                                    _formulationnService.Create(formulationn, MainWindow.User);

                                    report.Success.Add(formulationn.Name, formulationn);
                                }
                                catch(Exception)
                                {
                                    report.Error.Add(formulationn.Name, formulationn);
                                }
                                // The progress bar belongs to the UI thread, so its value is set
                                // through its Dispatcher. Background priority keeps the update
                                // behind input handling.
                                dialogProgress.pg_progress.Dispatcher.Invoke(
                                    () => dialogProgress.pg_progress.Value = i,
                                    System.Windows.Threading.DispatcherPriority.Background
                                );
                                
                            }

                            // Once any kind reports errors or existing entries the summary dialog
                            // becomes a warning. Later kinds never reset it to Success.
                            if (report.Error != null && report.Existing != null)
                            {
                                if (report.Error.Count > 0 || report.Existing.Count > 0)
                                {
                                    dialogType = DialogTypeEnum.Warning;
                                }
                            }

                            // Each kind gets a heading line of its display name, followed by up to
                            // three sections. Empty sections are omitted by ImportAppendReport.
                            sb.Append(Environment.NewLine);
                            sb.Append(formulationEnum.GetDisplayName());
                            sb.Append(Environment.NewLine);

                            ImportAppendReport(sb, report.Success, StringsWords.SuccessImportedFormulations);
                            ImportAppendReport(sb, report.Existing, StringsWords.ExistFormulations);
                            ImportAppendReport(sb, report.Error, StringsWords.ErrorImportingFormulations);
                        }
                    });                   
                }
                catch (Exception ex)
                {
                    ExceptionHandler handler = new ExceptionHandler(ex, _mainWindow);
                    handler.ShowDialog();
                    return;
                }
                finally
                {
                    try
                    {
                        // The same call runs again on every exit from the import once the bytes
                        // were changed. A failure here is ignored, so the progress dialog is still
                        // closed and the buttons are re-enabled.
                        if (bytesChanged)
                            CompressionUtil.ChangeByteOfFile(fileName, 0, 2);
                    }
                    catch { }

                    _mainWindow.Opacity = 1;
                    if (dialogProgress != null)
                    {
                        dialogProgress.CloseDialog();
                    }
                    PageUtil.SetButtonEnable(true, _mainWindow);
                }
                // Reached only when the import did not throw, since the catch returns. The grid
                // reloads before the summary so the new formulations are already listed.
                formulationnView.BindDataGrid(_customer);
                try
                {
                    // Shows the accumulated per-kind summary with Success or Warning depending on
                    // dialogType.
                    var dialog2 = new DialogPage(dialogType, sb.ToString(), _mainWindow);
                    dialog2.ShowDialog();
                }
                catch(Exception)
                {
                    throw;
                }
                finally
                {
                    _mainWindow.Opacity = 1;
                }                    
            }
        }
        #endregion

        #region Consolidated
        /// <summary>
        /// Sets visibility on both the button and its parent, so the enclosing container collapses
        /// too and leaves no empty space.
        /// </summary>
        public void SetBtnConsolidatedVisibility(bool visible)
        {
            if (visible)
            {
                btn_consolidated.Visibility = Visibility.Visible;
                btn_consolidated.Parent.SetValue(UIElement.VisibilityProperty, Visibility.Visible);
            }
            else
            {
                btn_consolidated.Visibility = Visibility.Collapsed;
                btn_consolidated.Parent.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
            }
        }

        public void SetBtnDeleteFormulationsVisibility(bool visible)
        {
            if (visible)
            {
                btn_delete_formulations.Visibility = Visibility.Visible;
                btn_delete_formulations.Parent.SetValue(UIElement.VisibilityProperty, Visibility.Visible);
            }
            else
            {
                btn_delete_formulations.Visibility = Visibility.Collapsed;
                btn_delete_formulations.Parent.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Stores the caller's collection by reference. The consolidated click later clears and
        /// refills that same object.
        /// </summary>
        public void SetDietsIds(ICollection<int> idDietSelected)
        {
            _idDietSelected = idDietSelected;
        }

        /// <summary>
        /// Stores the caller's dictionary by reference. It is iterated by DeleteYes and replaced by
        /// HideAll.
        /// </summary>
        public void SetFormulationsSelected(IDictionary<FormulationnEnum, List<int>> formulationsSelectedToDelete)
        {
            _formulationsSelectedToDelete = formulationsSelectedToDelete;
        }

        /// <summary>
        /// Builds a consolidated diet report. It confirms the diets in a menu, recomputes each
        /// diet's nutrients, checks each diet, averages the nutrients weighted by confinement days,
        /// consolidates and opens a PDF viewer. It relies on _idDietSelected having been set by
        /// HideAll or SetDietsIds.
        /// </summary>
        private void btn_consolidated_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ValidateLifeTimeClock();
            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(ex, _mainWindow);
                handler.ShowDialog();
                return;
            }
            // Every selected id must resolve to a diet, since diet.Name is read without a null
            // check. Duplicate ids would make Add throw.
            IDictionary<int, string> diets = new Dictionary<int, string>();
            foreach (var dietId in _idDietSelected)
            {
                var diet = _dietFormulationnRepository.GetById(dietId);
                diets.Add(dietId, diet.Name);
            }

            IConsolidatedReportMenuPage consolidatedReportPage = new ConsolidatedReportMenuPage(diets);
            consolidatedReportPage.SetMainWindow(_mainWindow);
            consolidatedReportPage.ShowDialog();

            // A null result means the menu was closed without confirming, so nothing is computed.
            var dietIds = consolidatedReportPage.GetDietIds();
            if ( dietIds == null)  return;

            _idDietSelected.Clear();
            foreach (var dietId in dietIds)
            {
                _idDietSelected.Add(dietId.Key);
            }

            // Weighted average: each nutrient result is multiplied by the diet's confinement days,
            // summed and divided by the total days. For diets of 100 and 50 days with results 10
            // and 16: (10·100 + 16·50) / 150 = 1800 / 150 = 12.
            var consolidatedFormulationn = new ConsolidatedDietFormulationn();
            List<DietFormulationn> dietFormulationnList = new List<DietFormulationn>();
            IDictionary<string, Nutrient> consolidatedNutrients = new Dictionary<string, Nutrient>();
            int sumConffinamentDay = 0;
            // One nutrient dictionary is fetched once and reused for every diet. Its results are
            // zeroed at the start of each diet's pass.
            var nutrients = _nutrientRepository.GetAll(FormulationnEnum.Diet);

            try
            {
                foreach(var idDiet in _idDietSelected)
                {
                    var dcs = _dietFormulationnRepository.GetById(idDiet);
                    dcs.UpdateFoodAttributes();
                    dcs.UpdateTotals();
                    // Built per diet from the restriction set for the chosen profile, keyed by
                    // ColumnName. A repeated ColumnName would make Add throw.
                    IDictionary<string, Nutrient> restrictionDiet = new Dictionary<string, Nutrient>();
                    // The Nutritionist profile reads the Coordinator restriction set. Every
                    // other profile uses its own.
                    var profile = MainWindow.User.Profile == ProfileEnum.Nutritionist ? ProfileEnum.Coordinator : MainWindow.User.Profile;
                    foreach (var item in _restrictionDietRespository.List(profile, dcs))
                    {
                        Nutrient nutrient = item.Value.ToNutrient();
                        restrictionDiet.Add(nutrient.ColumnName, nutrient);
                    }

                    if (nutrients != null)
                    {
                        // Zeroing first keeps the previous diet's values out of this diet's
                        // calculation.
                        nutrients.Values.ToList().ForEach(n => n.Result = 0);

                        var nutrientResult = dcs.GetNutrientResult();
                        if (restrictionDiet != null && nutrientResult != null)
                        {
                            // Fills nutrient results from the restrictions and this diet's
                            // nutrient result.
                            _nutrientService.GetNutrientList(nutrients, restrictionDiet, nutrientResult);
                        }

                        // The nutrient under this exact key is overwritten with the diet's dry
                        // matter sum rounded to a whole number.
                        if (nutrients !=null && nutrients.ContainsKey("Matéria Seca (%)"))
                        {
                            nutrients["Matéria Seca (%)"].Result = Math.Round(dcs.SumDryMatter());
                        }                        

                        _nutrientService.GetItemSource(nutrients, true, MainWindow.User, dcs);
                    }                    
                    // A ValidationException is rethrown with the diet's name and the original
                    // message, so the user sees which diet failed. Any other exception propagates
                    // unchanged. Either way the whole report is abandoned in the outer catch.
                    try
                    {
                        dcs.FormulationnIsOk(nutrients, FormulationnEnum.Diet);
                    }
                    catch (ValidationException ex)
                    {
                        throw new ValidationException(String.Format("{0} '{1}': '{2}'", StringsWords.ErrorDiet, dcs.Name, ex.Message));
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    dietFormulationnList.Add(dcs);

                    var conffinamentDay = dcs.CalcConfinementDay();

                    // Iterates the shared dictionary after it was filled for this diet. The first
                    // diet creates the consolidated entries and later diets add to them.
                    foreach (var nutrient in nutrients)
                    {
                        if (consolidatedNutrients.ContainsKey(nutrient.Key))
                        {
                            consolidatedNutrients[nutrient.Key].Result += nutrient.Value.Result * conffinamentDay;
                        }
                        else
                        {
                            // The stored entry is a new Nutrient constructed from the current one
                            // and scaled by days, so the consolidated dictionary holds its own
                            // objects.
                            Nutrient n = new Nutrient(nutrient.Value);
                            n.Result = n.Result * conffinamentDay;
                            consolidatedNutrients.Add(n.ColumnName, n);
                        }
                    }

                    sumConffinamentDay += conffinamentDay;
                }

                // Turns the day-weighted sums into averages by dividing by the total confinement
                // days of all diets.
                foreach (var item in consolidatedNutrients)
                {
                    item.Value.Result /= sumConffinamentDay;
                }
                // Consolidation and its check use the averaged nutrients. A validation failure
                // here is shown by the catch, and no PDF opens.
                consolidatedFormulationn.Consolidate(dietFormulationnList, MainWindow.User, _restrictionDietRespository, consolidatedNutrients, _nutrientService);
                consolidatedFormulationn.FormulationnIsOk(consolidatedNutrients, FormulationnEnum.Diet);

                var data = new ConsolidatedDietFormulationnPDFReportDTO(consolidatedFormulationn, consolidatedNutrients, MainWindow.User);
                IPDFViewerPage pdfViewerPage = new PDFViewerPage(_pdfService);
                pdfViewerPage.SetMainWindow(_mainWindow);
                pdfViewerPage.SetData(data, consolidatedFormulationn);
                pdfViewerPage.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(ex, _mainWindow);
                handler.ShowDialog();
                return;
            } finally
            {
                _mainWindow.Opacity = 1;
            }
        }
		#endregion

		/// <summary>
		/// Appends a titled section listing each key, the formulation name, on its own line,
		/// followed by two blank lines. A null or empty dictionary appends nothing, not even the
		/// title.
		/// </summary>
		private void ImportAppendReport(StringBuilder sb, IDictionary<string, Formulationn> report, string title)
        {
            if (report != null && report.Count > 0)
            {
                sb.Append(title);
                sb.Append(Environment.NewLine);

                foreach (var item in report)
                {
                    sb.Append(item.Key);
                    sb.Append(Environment.NewLine);
                }

                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
            }
        }

        #region Validate lifeTimeClock
        /// <summary>
        /// Blocks the guarded actions when the decrypted license clock has LIMIT_REMAINING_DAY
        /// minutes or fewer left. A value of "00:02:00" (2 minutes) throws, "00:10:00" passes.
        /// </summary>
        private void ValidateLifeTimeClock()
        {
            // With no user, or a user with Id 0, the check is skipped entirely.
            if (MainWindow.User != null && MainWindow.User.Id != 0)
            {
                int userId = MainWindow.User.Id;
                // The clock string is parsed with the invariant culture, so its format does not
                // depend on the machine's regional settings. A string that does not parse throws,
                // which callers show as an error.
                var timeSpan = TimeSpan.Parse(_licenseService.DecryptLifeTimeClock(userId).LifeTimeClock, CultureInfo.InvariantCulture);
                if (timeSpan.TotalMinutes <= LIMIT_REMAINING_DAY)
                {
                    throw new ValidationException(StringsWords.DoLoginBeforeAction);
                }
            }
        }
        #endregion
        
        public void CloseDialog()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Subscribes the Yes and No handlers to a fresh confirmation dialog on each click and
        /// stores the dialog in dialogPage so the handlers can close it.
        /// </summary>
        private void btn_delete_formulations_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                dialogPage = new DialogPage(DialogTypeEnum.ConfirmWarning, StringsWords.ConfirmDeleteFormulations, _mainWindow);
                dialogPage.bt_No.Click += DeleteNo;
                dialogPage.bt_Yes.Click += DeleteYes;
                dialogPage.ShowDialog();
            }            
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Closes the confirmation without deleting. The selection stays intact.
        /// </summary>
        private void DeleteNo(object sender, RoutedEventArgs e)
        {
            try
            {
                dialogPage._dialogUtil.CloseDialog();
            }            
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Closes the confirmation first, then deletes every selected id through the service for
        /// its kind. Deletion stops at the first exception, and deletes done before it are not
        /// undone here.
        /// </summary>
        private void DeleteYes(object sender, RoutedEventArgs e)
        {
            try
            {
                dialogPage._dialogUtil.CloseDialog();
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }

            try
            {
                // Kinds other than Diet, Ration and Supplement match no case, and their ids are
                // skipped.
                foreach (var formulationnByEnum in _formulationsSelectedToDelete)
                {
                    var formulationEnum = formulationnByEnum.Key;

                    switch (formulationEnum)
                    {
                        case FormulationnEnum.Diet:
                            foreach (var idDiet in formulationnByEnum.Value)
                            {
                                _dietFormulationnService.Delete(idDiet);
                            }
                            break;
                        case FormulationnEnum.Ration:
                            foreach (var idDiet in formulationnByEnum.Value)
                            {
                                _rationFormulationnService.Delete(idDiet);
                            }
                            break;
                        case FormulationnEnum.Supplement:
                            foreach (var idDiet in formulationnByEnum.Value)
                            {
                                _supplementFormulationnService.Delete(idDiet);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // After a failure the error is shown, and the selection is reset and the grid
                // reloaded, so rows already deleted disappear from the list.
                ExceptionHandler handler = new ExceptionHandler(ex, _mainWindow);
                handler.ShowDialog();
                HideAll();
                formulationnView.BindDataGrid(_customer);
                return;
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
            // After all deletions succeed the selection and buttons are reset, then the success
            // dialog shows and the grid reloads.
            HideAll();
            var successDialog = new DialogPage(
                DialogTypeEnum.Success,
                StringsWords.SuccessDeletedFormulations,
                _mainWindow
            );
            successDialog.ShowDialog();
            formulationnView.BindDataGrid(_customer);
        }
    }
}
