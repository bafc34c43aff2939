/*
 * Drives a WPF form for creating, editing and duplicating a diet formulation for a farm, moving
 * values between text boxes and combo boxes and a DietFormulationn object. A host wires it up with
 * Initialize, SetMainWindow and SetFarm, then loads a record through EditFormulationn or
 * DuplicateFormulationn, or leaves the form empty for a new one. Save builds a fresh object from
 * the controls, carrying over the loaded record's identity and linked data, and sends it to the
 * service's Create or Update. Dry matter consumption is held in a field shared by the calculation
 * handlers and the text box's TextChanged handler, and Save reads that field rather than the box.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Formulation.Presentation.Handlers;
using TELRAVIK.Formulation.Presentation.Util;
using TELRAVIK.Infrastructure.Convert;
using TELRAVIK.Infrastructure.Enum;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    public partial class DietFormulationnFormControl : UserControl, IWindow, IFormulationnInfoPage
    {
        /// <summary>
        /// Used only to load records by id in EditFormulationn and DuplicateFormulationn; all
        /// writes go through _dietFormulationnService.
        /// </summary>
        IDietFormulationnRepository _dietFormulationnRepository;
        IDietFormulationnService _dietFormulationnService;
        /// <summary>
        /// The record currently loaded into the form, or null for a new one; Save uses it to decide
        /// between Create and Update.
        /// </summary>
        DietFormulationn _dietFormulationn;
        /// <summary>
        /// Set by SetFarm, but Save replaces it with the loaded record's farm whenever
        /// _dietFormulationn is not null.
        /// </summary>
        private Farm _farm;
        /// <summary>
        /// Maps "df."-prefixed keys to "dietForm." control names; it is handed to the exception
        /// handler after a failed save.
        /// </summary>
        private readonly IDictionary<string, string> _dicNameControll;
        Window _mainWindow;
        /// <summary>
        /// Set just before CalcDryMatterConsumption writes its result into the text box, so the
        /// TextChanged handler that this write raises skips re-parsing that result.
        /// </summary>
        bool _dryMatterConsumptionCalc;
        /// <summary>
        /// Dry matter consumption as last computed or typed; this value, not the text box, is what
        /// Save stores.
        /// </summary>
        double? _dryMatterConsumption;

        public void SetMainWindow(MainWindow mainWindow)
        {
            // Must be called before Save, because Save uses this window for its dialogs and sets
            // its Opacity in the finally block.
            _mainWindow = mainWindow;
        }


        public DietFormulationnFormControl()
        {
            InitializeComponent();
            // The form's language resource is reset to the single dictionary from LanguageUtil so
            // that localized strings come from the current language.
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
            _dicNameControll = new Dictionary<string, string>();
            // The map is filled once here; calling InitializeDicNameControll again would throw,
            // because Dictionary.Add rejects duplicate keys.
            InitializeDicNameControll();
        }

        private void InitializeDicNameControll()
        {
            _dicNameControll.Add("df.AnimalQuantity", "dietForm.tbx_df_animalQuantity");
            _dicNameControll.Add("df.AverageDailyGain", "dietForm.tbx_df_averageDailyGain");
            _dicNameControll.Add("df.ConfinementDay", "dietForm.tbx_df_confinementDay");
            _dicNameControll.Add("df.DryMatterConsumption", "dietForm.tbx_df_dryMatterConsumption");
            _dicNameControll.Add("df.EndWeight", "dietForm.tbx_df_endWeight");
            _dicNameControll.Add("df.InputYield", "dietForm.tbx_df_inputYield");
            _dicNameControll.Add("df.Name", "dietForm.tbx_df_name");
            _dicNameControll.Add("df.OperationalCost", "dietForm.tbx_df_operationalCost");
            _dicNameControll.Add("df.OtherCost", "dietForm.tbx_df_otherCost");
            _dicNameControll.Add("df.OutYield", "dietForm.tbx_df_outYield");
            _dicNameControll.Add("df.Purchase", "dietForm.tbx_df_purchase");
            _dicNameControll.Add("df.Sale", "dietForm.tbx_df_sale");
            _dicNameControll.Add("df.StartWeight", "dietForm.tbx_df_startWeight");
            _dicNameControll.Add("df.Breed", "dietForm.cbx_df_breed");
            _dicNameControll.Add("df.GenderEnum", "dietForm.cbx_df_gender");
            _dicNameControll.Add("df.PhaseEnum", "dietForm.cbx_df_phase");
            _dicNameControll.Add("df.Observation", "dietForm.tbx_df_observation");
        }
        private void InitializeComboBox()
        {
            // Each combo box is filled only while its ItemsSource is null, so repeated calls from
            // SetFarm and BindFormulationn leave existing items and selections alone. Items are
            // KeyValuePair entries: the box shows the display name ("Value") and SelectedValue
            // returns the enum ("Key"), which Save casts back to the enum type.
            if (cbx_df_gender.ItemsSource == null)
            {
                IDictionary<GenderEnum, string> _listGender = new Dictionary<GenderEnum, string>();
                _listGender.Add(GenderEnum.Female, GenderEnum.Female.GetDisplayName());
                _listGender.Add(GenderEnum.Full, GenderEnum.Full.GetDisplayName());
                _listGender.Add(GenderEnum.Castrated, GenderEnum.Castrated.GetDisplayName());
                cbx_df_gender.ItemsSource = _listGender;
                cbx_df_gender.DisplayMemberPath = "Value";
                cbx_df_gender.SelectedValuePath = "Key";
            }
            if (cbx_df_phase.ItemsSource == null)
            {
                IDictionary<PhaseEnum, string> _listPhase = new Dictionary<PhaseEnum, string>();
                _listPhase.Add(PhaseEnum.Termination, PhaseEnum.Termination.GetDisplayName());
                _listPhase.Add(PhaseEnum.Adaptation, PhaseEnum.Adaptation.GetDisplayName());
                _listPhase.Add(PhaseEnum.Growth, PhaseEnum.Growth.GetDisplayName());
                cbx_df_phase.ItemsSource = _listPhase;
                cbx_df_phase.DisplayMemberPath = "Value";
                cbx_df_phase.SelectedValuePath = "Key";
            }

            if (cbx_df_breed.ItemsSource == null)
            {
                IDictionary<BreedTypeEnum, string> _listPhase = new Dictionary<BreedTypeEnum, string>();
                _listPhase.Add(BreedTypeEnum.Dutch, BreedTypeEnum.Dutch.GetDisplayName());
                _listPhase.Add(BreedTypeEnum.Dairy_Crossing, BreedTypeEnum.Dairy_Crossing.GetDisplayName());
                _listPhase.Add(BreedTypeEnum.Bos_Indicus, BreedTypeEnum.Bos_Indicus.GetDisplayName());
                _listPhase.Add(BreedTypeEnum.Bos_Taurus, BreedTypeEnum.Bos_Taurus.GetDisplayName());
                _listPhase.Add(BreedTypeEnum.Industrial_Crossing, BreedTypeEnum.Industrial_Crossing.GetDisplayName());
                cbx_df_breed.ItemsSource = _listPhase;
                cbx_df_breed.DisplayMemberPath = "Value";
                cbx_df_breed.SelectedValuePath = "Key";
            }
        }
        /// <summary>
        /// Has to run before Save, Delete, Edit or Duplicate, since those use the service and
        /// repository set here.
        /// </summary>
        public void Initialize(IDietFormulationnService dietFormulationnService, IDietFormulationnRepository dietFormulationnRepository)
        {
            _dietFormulationnService = dietFormulationnService;
            _dietFormulationnRepository = dietFormulationnRepository;
        }

        public void SetFarm(Farm farm)
        {
            // Combo boxes are filled before the form is used, because Save reads their
            // SelectedValue.
            InitializeComboBox();
            _farm = farm;
            lbl_farm_name.Content = farm.Name;
        }

        private void BindFormulationn()
        {
            // Requires _dietFormulationn to be non-null; only EditFormulationn and
            // DuplicateFormulationn call it, each just after loading a record.
            InitializeComboBox();
            if (_dietFormulationn.Farm != null)
            {
                lbl_farm_name.Content = _dietFormulationn.Farm.Name;
            }
            tbx_df_animalQuantity.Text = ConvertUtil.ToString(_dietFormulationn.AnimalQuantity);
            tbx_df_averageDailyGain.Text = ConvertUtil.ToString(_dietFormulationn.AverageDailyGain);
            // Confinement days are not read from a stored field but recomputed by the model from
            // its current values.
            tbx_df_confinementDay.Text = ConvertUtil.ToString(_dietFormulationn.CalcConfinementDay());
            // Setting this text raises TextChanged while _dryMatterConsumptionCalc is false, so
            // the handler parses the loaded value into _dryMatterConsumption, the value Save will
            // store.
            tbx_df_dryMatterConsumption.Text = ConvertUtil.ToString(_dietFormulationn.DryMatterConsumption);
            tbx_df_endWeight.Text = ConvertUtil.ToString(_dietFormulationn.EndWeight);
            tbx_df_inputYield.Text = ConvertUtil.ToString(_dietFormulationn.InputYield);
            tbx_df_name.Text = _dietFormulationn.Name;
            tbx_df_operationalCost.Text = ConvertUtil.ToString(_dietFormulationn.OperationalCost);
            tbx_df_otherCost.Text = ConvertUtil.ToString(_dietFormulationn.OtherCost);
            tbx_df_outYield.Text = ConvertUtil.ToString(_dietFormulationn.OutYield);
            tbx_df_purchase.Text = ConvertUtil.ToString(_dietFormulationn.Purchase);
            tbx_df_sale.Text = ConvertUtil.ToString(_dietFormulationn.Sale);
            tbx_df_startWeight.Text = ConvertUtil.ToString(_dietFormulationn.StartWeight);
            // Breed is selected by its enum key, while gender and phase are matched by their
            // display text, which has to equal the Value strings built in InitializeComboBox.
            cbx_df_breed.SelectedValue = _dietFormulationn.BreedTypeEnum;
            cbx_df_gender.Text = _dietFormulationn.GenderEnum.GetDisplayName();
            cbx_df_phase.Text = _dietFormulationn.PhaseEnum.GetDisplayName();
            tbx_df_observation.Text = _dietFormulationn.Observation;
        }

        public void ClearForm()
        {
            tbx_df_animalQuantity.Text = string.Empty;
            tbx_df_averageDailyGain.Text = string.Empty;
            tbx_df_confinementDay.Text = string.Empty;
            // Emptying this box also goes through the TextChanged handler, which re-parses
            // _dryMatterConsumption from the empty text.
            tbx_df_dryMatterConsumption.Text = string.Empty;
            tbx_df_endWeight.Text = string.Empty;
            tbx_df_inputYield.Text = string.Empty;
            tbx_df_name.Text = string.Empty;
            tbx_df_operationalCost.Text = string.Empty;
            tbx_df_otherCost.Text = string.Empty;
            tbx_df_outYield.Text = string.Empty;
            tbx_df_purchase.Text = string.Empty;
            tbx_df_sale.Text = string.Empty;
            tbx_df_startWeight.Text = string.Empty;
            cbx_df_breed.Text = string.Empty;
            cbx_df_gender.Text = string.Empty;
            cbx_df_phase.Text = string.Empty;
            tbx_df_observation.Text = string.Empty;
            // With no loaded record, the next Save takes the Create path with Id 0.
            _dietFormulationn = null;
        }
        public int Save(bool showMessage)
        {
            // A new object is built every time, so values typed into the controls overwrite the
            // loaded record's values and are never merged into it.
            DietFormulationn dietFormulationn = new DietFormulationn();

            // New plans start Not_Optmized. A loaded plan keeps its own status through the copy
            // below.
            dietFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;

            // The loaded record's identity and linked data (food, restriction, mixer, report flag,
            // status) are copied across, because the form has no controls for them and they would
            // otherwise be lost on Update.
            if (_dietFormulationn != null)
            {
                dietFormulationn.Id = _dietFormulationn.Id;
                dietFormulationn.DietFormulationnId = _dietFormulationn.DietFormulationnId;
                _farm = _dietFormulationn.Farm;
                dietFormulationn.Food = _dietFormulationn.Food;
                dietFormulationn.Restriction = _dietFormulationn.Restriction;
                dietFormulationn.Mixer = _dietFormulationn.Mixer;
                dietFormulationn.MixerIsOnReport = _dietFormulationn.MixerIsOnReport;
                dietFormulationn.FormulationnStatusType = _dietFormulationn.FormulationnStatusType;
            }

            // An empty quantity becomes 1 and is written back to the box. For example, a blank box
            // saves AnimalQuantity = 1 and then shows "1".
            if (tbx_df_animalQuantity.Text == string.Empty)
            {
                dietFormulationn.AnimalQuantity = 1;
                tbx_df_animalQuantity.Text = "1";
            }
            else
            {
                dietFormulationn.AnimalQuantity = ConvertUtil.ToInt32(tbx_df_animalQuantity.Text);
            }
            dietFormulationn.AverageDailyGain = ConvertUtil.ToDouble(tbx_df_averageDailyGain.Text);
            // Taken from the shared field, so the value is whatever the calculation or the
            // TextChanged handler last stored, not a fresh parse of the box.
            dietFormulationn.DryMatterConsumption = _dryMatterConsumption;
            dietFormulationn.EndWeight = ConvertUtil.ToDouble(tbx_df_endWeight.Text);
            dietFormulationn.InputYield = ConvertUtil.ToDouble(tbx_df_inputYield.Text);
            dietFormulationn.OperationalCost = ConvertUtil.ToDouble(tbx_df_operationalCost.Text);
            dietFormulationn.OtherCost = ConvertUtil.ToDouble(tbx_df_otherCost.Text);
            dietFormulationn.OutYield = ConvertUtil.ToDouble(tbx_df_outYield.Text);
            dietFormulationn.Purchase = ConvertUtil.ToDouble(tbx_df_purchase.Text);
            dietFormulationn.Sale = ConvertUtil.ToDouble(tbx_df_sale.Text);
            dietFormulationn.StartWeight = ConvertUtil.ToDouble(tbx_df_startWeight.Text);
            dietFormulationn.Name = tbx_df_name.Text;
            // When nothing is selected the enum keeps the new object's default value instead of
            // throwing on the cast.
            if (cbx_df_breed.SelectedValue != null)
            {
                dietFormulationn.BreedTypeEnum = (BreedTypeEnum)cbx_df_breed.SelectedValue;
            }
            if (cbx_df_gender.SelectedValue != null)
            {
                dietFormulationn.GenderEnum = (GenderEnum)cbx_df_gender.SelectedValue;
            }
            if (cbx_df_phase.SelectedValue != null)
            {
                dietFormulationn.PhaseEnum = (PhaseEnum)cbx_df_phase.SelectedValue;
            }

            dietFormulationn.Observation = tbx_df_observation.Text;
            dietFormulationn.Farm = _farm;
            try
            {
                string message=null;
                // Id 0 means a new record, either because no record was loaded or because
                // DuplicateFormulationn reset the ids. For example, Edit of id 7 keeps Id 7 and
                // calls Update, while Duplicate of id 7 sets Id 0 and calls Create.
                if (dietFormulationn.Id == 0)
                {
                    _dietFormulationnService.Create(dietFormulationn);
                    message = global::Resources.Languages.StringsWords.SuccessSaveDiet;
                }
                else
                {
                    _dietFormulationnService.Update(dietFormulationn);
                    message = global::Resources.Languages.StringsWords.SuccessUpdateDiet;
                }
                if (showMessage)
                {
                    DialogPage dialogPage = new DialogPage(Enums.DialogTypeEnum.Success, message, _mainWindow);
                    dialogPage.ShowDialog();
                }
                // The saved object becomes the form's current record only on success, so a later
                // Save updates it instead of creating it again.
                _dietFormulationn = dietFormulationn;
                return dietFormulationn.DietFormulationnId;
            }
            catch (Exception ex)
            {
                // On failure the error is shown, the key-to-control map is handed to the handler,
                // and 0 is returned; the previous _dietFormulationn is kept.
                ExceptionHandler exceptionHandler = new ExceptionHandler(ex, _mainWindow);
                exceptionHandler.ShowDialog();
                exceptionHandler.FocusControll(_dicNameControll);
                return 0;
            }
            finally
            {
                // Runs on success and on failure alike, restoring the main window's opacity.
                _mainWindow.Opacity = 1;
            }

        }

        public void ShowForm()
        {
            // The scroll position is reset before the form is shown, so it always opens at the
            // top.
            scroll.ScrollToHome();
            this.Visibility = Visibility.Visible;
        }

        public void Hide()
        {
            this.Visibility = Visibility.Hidden;
            // Hiding also clears the form and drops the loaded record, so the next ShowForm starts
            // with a new one.
            this.ClearForm();
        }

        public void DuplicateFormulationn(int id)
        {
            // The loaded copy keeps food, restriction, mixer and status, but both ids are set to
            // 0, so Save creates a new record instead of overwriting the source.
            _dietFormulationn = _dietFormulationnRepository.GetById(id);
            _dietFormulationn.Id = 0;
            _dietFormulationn.DietFormulationnId = 0;
            BindFormulationn();
        }

        public void DeleteFormulationn(int id)
        {
            // Only the stored record is deleted; the form's fields and _dietFormulationn are not
            // changed here.
            _dietFormulationnService.Delete(id);
        }

        public void EditFormulationn(int id)
        {
            // The ids are kept, so a following Save updates this record.
            _dietFormulationn = _dietFormulationnRepository.GetById(id);
            BindFormulationn();
        }

        /// <summary>
        /// Works on a throwaway model built from the gain and weight boxes; a blank box leaves that
        /// property at the new object's default. It also refreshes the percent label using the
        /// shared _dryMatterConsumption, because the percentage depends on the weights that may
        /// just have changed.
        /// </summary>
        private void CalcConfinementDay(object sender, EventArgs e)
        {
            DietFormulationn dietFormulationn = new DietFormulationn();
            if (!string.IsNullOrWhiteSpace(tbx_df_averageDailyGain.Text))
            {
                dietFormulationn.AverageDailyGain = ConvertUtil.ToDouble(tbx_df_averageDailyGain.Text);
            }
            if (!string.IsNullOrWhiteSpace(tbx_df_endWeight.Text))
            {
                dietFormulationn.EndWeight = ConvertUtil.ToDouble(tbx_df_endWeight.Text);
            }
            if (!string.IsNullOrWhiteSpace(tbx_df_startWeight.Text))
            {
                dietFormulationn.StartWeight = ConvertUtil.ToDouble(tbx_df_startWeight.Text);
            }
            tbx_df_confinementDay.Text = ConvertUtil.ToString(dietFormulationn.CalcConfinementDay());
            dietFormulationn.DryMatterConsumption = _dryMatterConsumption;
            lbl_dryMatterConsumptionPercent.Content = string.Format("{0} % PV", ConvertUtil.ToString(dietFormulationn.CalcDryMatterConsumptionPercent()));
        }

        /// <summary>
        /// Computes consumption from gain and weights, stores it in the shared field, then shows it
        /// in the text box and the percent label.
        /// </summary>
        private void CalcDryMatterConsumption(object sender, RoutedEventArgs e)
        {
            DietFormulationn dietFormulationn = new DietFormulationn();
            if (!string.IsNullOrWhiteSpace(tbx_df_averageDailyGain.Text))
            {
                dietFormulationn.AverageDailyGain = ConvertUtil.ToDouble(tbx_df_averageDailyGain.Text);
            }
            if (!string.IsNullOrWhiteSpace(tbx_df_endWeight.Text))
            {
                dietFormulationn.EndWeight = ConvertUtil.ToDouble(tbx_df_endWeight.Text);
            }
            if (!string.IsNullOrWhiteSpace(tbx_df_startWeight.Text))
            {
                dietFormulationn.StartWeight = ConvertUtil.ToDouble(tbx_df_startWeight.Text);
            }
            _dryMatterConsumption = dietFormulationn.CalcDryMatterConsumption();
            // Must be set before the text box is written on the next line, so that the TextChanged
            // handler raised by that write does not overwrite the computed value with a parse of
            // the formatted text.
            _dryMatterConsumptionCalc = true;
            dietFormulationn.DryMatterConsumption = _dryMatterConsumption;
            tbx_df_dryMatterConsumption.Text = ConvertUtil.ToString(_dryMatterConsumption);
            lbl_dryMatterConsumptionPercent.Content = string.Format("{0} % PV", ConvertUtil.ToString(dietFormulationn.CalcDryMatterConsumptionPercent()));
        }

        /// <summary>
        /// Handles typed-in consumption: the text is parsed into the shared field and the percent
        /// label is recomputed from the current gain and weight boxes.
        /// </summary>
        private void tbx_df_dryMatterConsumption_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_dryMatterConsumptionCalc)
            {
                _dryMatterConsumption = ConvertUtil.ToDouble(tbx_df_dryMatterConsumption.Text);
                DietFormulationn dietFormulationn = new DietFormulationn();
                if (!string.IsNullOrWhiteSpace(tbx_df_averageDailyGain.Text))
                {
                    dietFormulationn.AverageDailyGain = ConvertUtil.ToDouble(tbx_df_averageDailyGain.Text);
                }
                if (!string.IsNullOrWhiteSpace(tbx_df_endWeight.Text))
                {
                    dietFormulationn.EndWeight = ConvertUtil.ToDouble(tbx_df_endWeight.Text);
                }
                if (!string.IsNullOrWhiteSpace(tbx_df_startWeight.Text))
                {
                    dietFormulationn.StartWeight = ConvertUtil.ToDouble(tbx_df_startWeight.Text);
                }
                dietFormulationn.DryMatterConsumption = _dryMatterConsumption;
                lbl_dryMatterConsumptionPercent.Content = string.Format("{0} % PV", ConvertUtil.ToString(dietFormulationn.CalcDryMatterConsumptionPercent()));
            }
            else
            {
                // This change came from CalcDryMatterConsumption, so the computed value is kept
                // and the flag is cleared so that later edits are parsed again.
                _dryMatterConsumptionCalc = false;
            }
        }


        /// <summary>
        /// Has an empty body, so closing has no effect on this control.
        /// </summary>
        public void CloseDialog()
        {
        }
    }
}
