/*
 * Loads a ration formulation's header into the form's inputs and saves the inputs back through the
 * ration service. Initialize must run before a formulation is bound, and SetMainWindow before
 * Save. EditFormulationn and DuplicateFormulationn read a formulation from the repository into
 * _rationFormulationn and bind it. SetFarm only supplies the farm for a formulation that is not
 * loaded. Save builds a fresh RationFormulationn from the inputs, copies over the loaded
 * formulation's ids, foods, restrictions, mixer and status, and then creates or updates it. On a
 * failed save, the error handler uses _dicNameControll to focus the input at fault.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Formulation.Presentation.Enums;
using TELRAVIK.Formulation.Presentation.Handlers;
using TELRAVIK.Formulation.Presentation.Util;
using TELRAVIK.Infrastructure.Convert;
using TELRAVIK.Infrastructure.Enum;
using Resources.Languages;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    /// <summary>
    /// Header form of a ration formulation (category, consumption in percent of live weight,
    /// weights, days, animals, mix and bag totals, expiry), in the shape of the supplement form.
    /// </summary>
    public partial class RationFormulationnFormControl : UserControl, IWindow, IFormulationnInfoPage
    {
        /// <summary>
        /// Reads a formulation by id for EditFormulationn and DuplicateFormulationn; all writes go
        /// through the service below.
        /// </summary>
        private IRationFormulationnRepository _rationFormulationnRepository;
        /// <summary>
        /// Performs Create, Update and Delete; any exception it throws during Save is shown to the
        /// user rather than passed to the caller.
        /// </summary>
        private IRationFormulationnService _rationFormulationnService;

        /// <summary>
        /// The formulation being edited, or null for a new one. Save replaces it only after a
        /// successful save, so a failed save keeps the earlier state.
        /// </summary>
        private RationFormulationn _rationFormulationn;
        /// <summary>
        /// Farm for a new formulation. Save overwrites it with the loaded formulation's farm, even
        /// when that save then fails.
        /// </summary>
        private Farm _farm;

        /// <summary>
        /// Maps "rf.&lt;Property&gt;" keys to "rationForm.&lt;control&gt;" names, so that
        /// FocusControll focuses the offending control after a failed save.
        /// </summary>
        private readonly IDictionary<string, string> _dicNameControll;

        /// <summary>
        /// Owner of the success and error dialogs. Save's finally block sets its Opacity, so it
        /// must be set before Save is called.
        /// </summary>
        private Window _mainWindow = null;

        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        public RationFormulationnFormControl()
        {
            InitializeComponent();
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);

            _dicNameControll = new Dictionary<string, string>();
            FillDicNameControll();
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each property may appear only once.
        /// </summary>
        private void FillDicNameControll()
        {
            _dicNameControll.Add("rf.Name", "rationForm.tbx_rf_name");
            _dicNameControll.Add("rf.RationCategoryEnum", "rationForm.cbx_rf_category");
            _dicNameControll.Add("rf.Consumption", "rationForm.tbx_rf_consumption");
            _dicNameControll.Add("rf.StartWeight", "rationForm.tbx_rf_startWeight");
            _dicNameControll.Add("rf.EndWeight", "rationForm.tbx_rf_endWeight");
            _dicNameControll.Add("rf.ConfinementDay", "rationForm.tbx_rf_confinementDay");
            _dicNameControll.Add("rf.AnimalQuantity", "rationForm.tbx_rf_animalQuantity");
            _dicNameControll.Add("rf.MixTotal", "rationForm.tbx_rf_mixTotal");
            _dicNameControll.Add("rf.BagTotal", "rationForm.tbx_rf_bagTotal");
            _dicNameControll.Add("rf.ExpirationDate", "rationForm.dpk_rf_expirationDate");
        }

        public void Initialize(IRationFormulationnService rationFormulationnService, IRationFormulationnRepository rationFormulationnRepository)
        {
            _rationFormulationnService = rationFormulationnService;
            _rationFormulationnRepository = rationFormulationnRepository;
            // The category list must be filled before BindFormulationn selects from it.
            InitializeComboBox();
        }

        private void InitializeComboBox()
        {
            // KeyValuePair items: "Value" is displayed and SelectedValue returns the enum "Key".
            IDictionary<RationCategoryEnum, string> dic = new Dictionary<RationCategoryEnum, string>();
            // Only these two categories are offered. A loaded formulation with any other category
            // leaves the combo box with no selection.
            dic.Add(RationCategoryEnum.Calf, RationCategoryEnum.Calf.GetDisplayName());
            dic.Add(RationCategoryEnum.ReproductionFattening, RationCategoryEnum.ReproductionFattening.GetDisplayName());

            cbx_rf_category.ItemsSource = dic;
            cbx_rf_category.DisplayMemberPath = "Value";
            cbx_rf_category.SelectedValuePath = "Key";
        }

        /// <summary>
        /// The label shows this farm at once, and BindFormulationn later replaces it with the
        /// loaded formulation's farm when that is set.
        /// </summary>
        public void SetFarm(Farm farm)
        {
            _farm = farm;
            lbl_farm_name.Content = farm.Name;
        }

        /// <summary>
        /// Needs _rationFormulationn to be non-null. When its Farm is null, the label keeps the
        /// name set by SetFarm.
        /// </summary>
        private void BindFormulationn()
        {
            if (_rationFormulationn.Farm != null)
            {
                lbl_farm_name.Content = _rationFormulationn.Farm.Name;
            }

            tbx_rf_name.Text = _rationFormulationn.Name;
            cbx_rf_category.SelectedValue = _rationFormulationn.RationCategoryEnum;
            tbx_rf_consumption.Text = ConvertUtil.ToString(_rationFormulationn.Consumption);
            tbx_rf_startWeight.Text = ConvertUtil.ToString(_rationFormulationn.StartWeight);
            tbx_rf_endWeight.Text = ConvertUtil.ToString(_rationFormulationn.EndWeight);
            tbx_rf_confinementDay.Text = ConvertUtil.ToString(_rationFormulationn.ConfinementDay);
            tbx_rf_animalQuantity.Text = ConvertUtil.ToString(_rationFormulationn.AnimalQuantity);
            tbx_rf_mixTotal.Text = ConvertUtil.ToString(_rationFormulationn.MixTotal, true);
            tbx_rf_bagTotal.Text = ConvertUtil.ToString(_rationFormulationn.BagTotal);
            dpk_rf_expirationDate.SelectedDate = _rationFormulationn.ExpirationDate;
            tbx_rf_observation.Text = _rationFormulationn.Observation;
        }

        public void ClearForm()
        {
            tbx_rf_name.Text = string.Empty;
            cbx_rf_category.SelectedValue = null;
            tbx_rf_consumption.Text = string.Empty;
            tbx_rf_startWeight.Text = string.Empty;
            tbx_rf_endWeight.Text = string.Empty;
            tbx_rf_confinementDay.Text = string.Empty;
            tbx_rf_animalQuantity.Text = string.Empty;
            tbx_rf_mixTotal.Text = string.Empty;
            tbx_rf_bagTotal.Text = string.Empty;
            tbx_rf_observation.Text = string.Empty;
            // A cleared form defaults the expiry to today, as the supplement form does.
            dpk_rf_expirationDate.SelectedDate = DateTime.Today;

            // With no loaded formulation, the next Save creates a new record for _farm.
            _rationFormulationn = null;
        }

        /// <summary>
        /// Returns the saved RationFormulationnId, or 0 when saving fails. A new formulation starts
        /// as not optimized.
        /// </summary>
        public int Save(bool showMessage)
        {
            // Working on a new object leaves _rationFormulationn untouched if Create or Update
            // throws.
            var rf = new RationFormulationn();
            rf.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
            if (_rationFormulationn != null)
            {
                rf.Id = _rationFormulationn.Id;
                rf.RationFormulationnId = _rationFormulationn.RationFormulationnId;
                // A loaded formulation keeps its own farm, whatever SetFarm set earlier.
                _farm = _rationFormulationn.Farm;
                rf.Food = _rationFormulationn.Food;
                rf.Restriction = _rationFormulationn.Restriction;
                rf.Mixer = _rationFormulationn.Mixer;
                // Editing the header keeps the loaded status; only a new formulation starts as
                // Not_Optmized.
                rf.FormulationnStatusType = _rationFormulationn.FormulationnStatusType;
                rf.MixerIsOnReport = _rationFormulationn.MixerIsOnReport;
            }
            rf.Farm = _farm;
            rf.Name = tbx_rf_name.Text;
            // Empty inputs leave the property at the default of a new RationFormulationn.
            if (cbx_rf_category.SelectedValue != null)
            {
                rf.RationCategoryEnum = (RationCategoryEnum)cbx_rf_category.SelectedValue;
            }
            if (!string.IsNullOrWhiteSpace(tbx_rf_consumption.Text))
            {
                rf.Consumption = ConvertUtil.ToDouble(tbx_rf_consumption.Text);
            }
            if (!string.IsNullOrWhiteSpace(tbx_rf_startWeight.Text))
            {
                rf.StartWeight = ConvertUtil.ToDouble(tbx_rf_startWeight.Text);
            }
            if (!string.IsNullOrWhiteSpace(tbx_rf_endWeight.Text))
            {
                rf.EndWeight = ConvertUtil.ToDouble(tbx_rf_endWeight.Text);
            }
            if (!string.IsNullOrWhiteSpace(tbx_rf_confinementDay.Text))
            {
                rf.ConfinementDay = ConvertUtil.ToInt32(tbx_rf_confinementDay.Text);
            }
            if (!string.IsNullOrWhiteSpace(tbx_rf_animalQuantity.Text))
            {
                rf.AnimalQuantity = ConvertUtil.ToInt32(tbx_rf_animalQuantity.Text);
            }
            if (!string.IsNullOrWhiteSpace(tbx_rf_mixTotal.Text))
            {
                rf.MixTotal = ConvertUtil.ToInt32(tbx_rf_mixTotal.Text);
            }
            if (!string.IsNullOrWhiteSpace(tbx_rf_bagTotal.Text))
            {
                rf.BagTotal = ConvertUtil.ToDouble(tbx_rf_bagTotal.Text);
            }

            // Empty or unparsable picker text stores DateTime.MinValue. For example, a cleared
            // picker with no date gives MinValue, not today.
            DateTime date;
            if (!DateTime.TryParse(dpk_rf_expirationDate.Text, out date))
            {
                rf.ExpirationDate = DateTime.MinValue;
            }
            else
            {
                rf.ExpirationDate = date;
            }
            rf.Observation = tbx_rf_observation.Text;

            try
            {
                // An Id of 0 marks a formulation not yet stored. This covers new forms and
                // duplicates, because DuplicateFormulationn zeroes the Id.
                if (rf.Id == 0)
                {
                    _rationFormulationnService.Create(rf);
                }
                else
                {
                    _rationFormulationnService.Update(rf);
                }
                if (showMessage)
                {
                    var dialog = new DialogPage(DialogTypeEnum.Success, StringsWords.SuccessSaveFormulation, _mainWindow);
                    dialog.ShowDialog();
                }
                // Keeping rf means a second Save updates this record instead of starting from the
                // old copy.
                _rationFormulationn = rf;
                return rf.RationFormulationnId;
            }
            catch (Exception ex)
            {
                var exceptionAlert = new ExceptionHandler(ex, _mainWindow);
                exceptionAlert.ShowDialog();
                // Runs after the error dialog closes and moves focus to the input mapped for the
                // failing property.
                exceptionAlert.FocusControll(_dicNameControll);
                // A return of 0 tells the caller the save failed.
                return 0;
            }
            finally
            {
                // Runs on both success and failure, so the main window is restored to full opacity
                // either way.
                _mainWindow.Opacity = 1;
            }
        }

        public void Hide()
        {
            Visibility = Visibility.Hidden;
            // The next show starts with an empty form and no loaded formulation.
            ClearForm();
        }

        /// <summary>
        /// Zeroing both ids makes the next Save create a new formulation. That Save also copies the
        /// source's foods, restrictions, mixer and status.
        /// </summary>
        public void DuplicateFormulationn(int id)
        {
            _rationFormulationn = _rationFormulationnRepository.GetById(id);
            _rationFormulationn.Id = 0;
            _rationFormulationn.RationFormulationnId = 0;
            // Creating a ration with restrictions points them to the gross-protein default of its
            // customer's user profile; the customers listed are the logged-in user's.
            _rationFormulationn.Farm.Customer.User = MainWindow.User;
            BindFormulationn();
        }

        /// <summary>
        /// Only deletes the record; the inputs and _rationFormulationn stay as they are.
        /// </summary>
        public void DeleteFormulationn(int id)
        {
            _rationFormulationnService.Delete(id);
        }

        /// <summary>
        /// The ids stay as loaded, so the next Save updates this formulation.
        /// </summary>
        public void EditFormulationn(int id)
        {
            _rationFormulationn = _rationFormulationnRepository.GetById(id);
            BindFormulationn();
        }

        public void ShowForm()
        {
            // Each time the form is shown, it starts scrolled to the top.
            scroll.ScrollToHome();
            Visibility = Visibility.Visible;
        }

        public void CloseDialog()
        {
        }
    }
}
