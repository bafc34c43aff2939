/*
 * Edits a supplement formulation record through a form. Callers inject a repository and a service
 * through Initialize, then load an existing record for editing, load a copy with its ids zeroed
 * for duplication, or start from a cleared form with a farm set. Save builds a new model from the
 * controls and carries over the fields the form does not show from the loaded record. It then
 * creates or updates through the service, depending on whether the Id is zero. Consumption options
 * and the displayed product type are recalculated by the service from the category, period and
 * consumption selections. Save failures appear in an exception dialog that uses a field-to-control
 * map to move focus.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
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
using Formulationn = TELRAVIK.Domain.Models.Formulationn;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    public partial class SupplementFormulationnFormControl : IFormulationnInfoPage
    {
        private ISupplementFormulationnRepository _supplementFormulationnRepository;
        private ISupplementFormulationnService _supplementFormulationnService;

        private SupplementFormulationn _supplementFormulationn;
        private Farm _farm;

        /// <summary>
        /// Maps model field keys to control paths; on a failed save it is passed to the exception
        /// dialog's FocusControll. Category and period each have two keys that point at the same
        /// combo box.
        /// </summary>
        private readonly IDictionary<string, string> _dicNameControll;
        
        private Window _mainWindow = null;

        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        public SupplementFormulationnFormControl()
        {
            InitializeComponent();
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);

            // The map is filled once here; Dictionary.Add throws on a repeated key, so
            // FillDicNameControll must not run twice on the same instance.
            _dicNameControll = new Dictionary<string, string>();
            FillDicNameControll();
        }
        
        private void FillDicNameControll()
        {
            _dicNameControll.Add("sf.Name", "supplementForm.tbx_sf_name");
            _dicNameControll.Add("sf.SupplementCategoryEnum", "supplementForm.cbx_sf_category");
            _dicNameControll.Add("sf.Consumption", "supplementForm.cbx_sf_consumption");
            _dicNameControll.Add("sf.ProductType", "supplementForm.tbx_sf_product_type");
            _dicNameControll.Add("sf.SupplementCategory", "supplementForm.cbx_sf_category");
            _dicNameControll.Add("sf.StartWeight", "supplementForm.tbx_sf_startWeight");
            _dicNameControll.Add("sf.EndWeight", "supplementForm.tbx_sf_endWeight");
            _dicNameControll.Add("sf.ConfinementDay", "supplementForm.tbx_sf_confinementDay");
            _dicNameControll.Add("sf.AnimalQuantity", "supplementForm.tbx_sf_animalQuantity");
            _dicNameControll.Add("sf.BagTotal", "supplementForm.tbx_sf_bagTotal");
            _dicNameControll.Add("sf.PeriodFormulationn", "supplementForm.cbx_sf_period");
            _dicNameControll.Add("sf.MixTotal", "supplementForm.tbx_sf_mixTotal");
            _dicNameControll.Add("sf.ExpirationDate", "supplementForm.dpk_sf_expirationDate");
            _dicNameControll.Add("sf.PeriodFormulationnEnum", "supplementForm.cbx_sf_period");
            _dicNameControll.Add("sf.Observation", "supplementForm.tbx_sf_observation");
        }
        /// <summary>
        /// Must run before Save, Edit, Duplicate, Delete or any consumption or product-type lookup,
        /// since all of these use the injected dependencies. It also fills the category and period
        /// combo boxes.
        /// </summary>
        public void Initialize(ISupplementFormulationnRepository supplementFormulationnRepository, ISupplementFormulationnService supplementFormulationnService)
        {
            _supplementFormulationnRepository = supplementFormulationnRepository;
            _supplementFormulationnService = supplementFormulationnService;
            InitializeComboBox();
        }

        /// <summary>
        /// Each combo box is bound to a dictionary so that the display name is shown while
        /// SelectedValue yields the enum key. Save, LoadConsumption and GetProductType cast that
        /// SelectedValue back to the enum.
        /// </summary>
        public void InitializeComboBox()
        {
            IDictionary<SupplementCategoryEnum, string> dic1 = new Dictionary<SupplementCategoryEnum, string>();
            dic1.Add(SupplementCategoryEnum.Calf, SupplementCategoryEnum.Calf.GetDisplayName());
            dic1.Add(SupplementCategoryEnum.Production, SupplementCategoryEnum.Production.GetDisplayName());
            dic1.Add(SupplementCategoryEnum.Reproduction, SupplementCategoryEnum.Reproduction.GetDisplayName());
            dic1.Add(SupplementCategoryEnum.Fattening, SupplementCategoryEnum.Fattening.GetDisplayName());

            cbx_sf_category.ItemsSource = dic1;
            cbx_sf_category.DisplayMemberPath = "Value";
            cbx_sf_category.SelectedValuePath = "Key";

            IDictionary<PeriodFormulationnEnum, string> dic2 = new Dictionary<PeriodFormulationnEnum, string>();
            dic2.Add(PeriodFormulationnEnum.Dry, PeriodFormulationnEnum.Dry.GetDisplayName());
            dic2.Add(PeriodFormulationnEnum.Water, PeriodFormulationnEnum.Water.GetDisplayName());

            cbx_sf_period.ItemsSource = dic2;
            cbx_sf_period.DisplayMemberPath = "Value";
            cbx_sf_period.SelectedValuePath = "Key";
        }

        /// <summary>
        /// Sets the farm for a new formulation. When a record is loaded, Save replaces this farm
        /// with the record's own farm.
        /// </summary>
        public void SetFarm(Farm farm)
        {
            _farm = farm;
            lbl_farm_name.Content = farm.Name;
        }
        /// <summary>
        /// Copies the loaded record into the controls. Category and period receive their display
        /// names through Text, while consumption is set through SelectedValue against whatever
        /// consumption list is currently bound. The product type box is recalculated at the end
        /// rather than read from the record.
        /// </summary>
        private void BindFormulationn()
        {
            if (_supplementFormulationn.Farm != null)
            {
                lbl_farm_name.Content = _supplementFormulationn.Farm.Name;
            }

            tbx_sf_name.Text = _supplementFormulationn.Name;
            cbx_sf_category.Text = _supplementFormulationn.SupplementCategory.GetDisplayName();
            cbx_sf_period.Text = _supplementFormulationn.PeriodFormulationn.GetDisplayName();
            tbx_sf_startWeight.Text = ConvertUtil.ToString(_supplementFormulationn.StartWeight);
            tbx_sf_endWeight.Text = ConvertUtil.ToString(_supplementFormulationn.EndWeight);
            tbx_sf_confinementDay.Text = ConvertUtil.ToString(_supplementFormulationn.ConfinementDay);
            tbx_sf_animalQuantity.Text = ConvertUtil.ToString(_supplementFormulationn.AnimalQuantity);
            tbx_sf_mixTotal.Text = ConvertUtil.ToString(_supplementFormulationn.MixTotal, true);
            tbx_sf_bagTotal.Text = ConvertUtil.ToString(_supplementFormulationn.BagTotal);
            cbx_sf_consumption.SelectedValue = _supplementFormulationn.Consumption;
            dpk_sf_expirationDate.SelectedDate = _supplementFormulationn.ExpirationDate;
            tbx_sf_observation.Text = _supplementFormulationn.Observation;
            
            LoadProductType(null, null);
        }

        /// <summary>
        /// Resets every control and drops the loaded record, so the next Save starts from Id 0 and
        /// creates a new formulation. The expiration date resets to today rather than to blank.
        /// </summary>
        public void ClearForm()
        {
            tbx_sf_name.Text = string.Empty;
            cbx_sf_category.Text =  string.Empty;
            tbx_sf_observation.Text = string.Empty;
            tbx_sf_startWeight.Text = string.Empty;
            tbx_sf_endWeight.Text = string.Empty;
            tbx_sf_confinementDay.Text = string.Empty;
            tbx_sf_animalQuantity.Text = string.Empty;
            tbx_sf_mixTotal.Text = string.Empty;
            tbx_sf_bagTotal.Text = string.Empty;
            cbx_sf_consumption.Text = string.Empty;
            cbx_sf_period.Text = string.Empty;
            tbx_sf_product_type.Text = string.Empty;
            dpk_sf_expirationDate.SelectedDate = DateTime.Today;

            _supplementFormulationn = null;
        }

        /// <summary>
        /// Returns the saved SupplementFormulationnId, or 0 when saving fails. A new formulation
        /// starts as Not_Optmized.
        /// </summary>
        public int Save(bool showMessage)
        {
            // When a record is loaded, its status replaces this default, so editing never resets
            // an optimized formulation's status.
            var sf = new SupplementFormulationn();
            sf.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
            // Both ids and the fields the form does not show (Food, Restriction, Mixer,
            // MixerIsOnReport) come from the loaded record. A duplicated record arrives with ids
            // of 0, so it is still created rather than updated.
            if (_supplementFormulationn != null)
            {
                sf.Id = _supplementFormulationn.Id;
                sf.SupplementFormulationnId = _supplementFormulationn.SupplementFormulationnId;
                _farm = _supplementFormulationn.Farm;
                sf.Food = _supplementFormulationn.Food;
                sf.Restriction = _supplementFormulationn.Restriction;
                sf.Mixer = _supplementFormulationn.Mixer;
                sf.FormulationnStatusType = _supplementFormulationn.FormulationnStatusType;
                sf.MixerIsOnReport = _supplementFormulationn.MixerIsOnReport;
            }
            sf.Farm = _farm;
            sf.Name = tbx_sf_name.Text;
            if (cbx_sf_category.SelectedValue != null)
            {
                sf.SupplementCategory = (SupplementCategoryEnum)cbx_sf_category.SelectedValue;
            }
            // The text is checked, but the stored value comes from the selected key converted to a
            // double.
            if (!string.IsNullOrWhiteSpace(cbx_sf_consumption.Text))
            {
                sf.Consumption = (double)ConvertUtil.ToDouble(cbx_sf_consumption.SelectedValue.ToString());
            }
            // A blank box leaves the new model's default for that property instead of the loaded
            // record's value.
            if (!string.IsNullOrWhiteSpace(tbx_sf_startWeight.Text))
            {
                sf.StartWeight = (double)ConvertUtil.ToDouble(tbx_sf_startWeight.Text);
            }
            if (!string.IsNullOrWhiteSpace(tbx_sf_endWeight.Text))
            {
                sf.EndWeight = (double)ConvertUtil.ToDouble(tbx_sf_endWeight.Text);
            }
            if (!string.IsNullOrWhiteSpace(tbx_sf_confinementDay.Text))
            {
                sf.ConfinementDay = ConvertUtil.ToInt32(tbx_sf_confinementDay.Text);
            }
            if (!string.IsNullOrWhiteSpace(tbx_sf_animalQuantity.Text))
            {
                sf.AnimalQuantity = ConvertUtil.ToInt32(tbx_sf_animalQuantity.Text);
            }
            if (!string.IsNullOrWhiteSpace(tbx_sf_bagTotal.Text))
            {
                sf.BagTotal = (double)ConvertUtil.ToDouble(tbx_sf_bagTotal.Text);
            }

            DateTime date;
            // Empty or unparseable date text stores DateTime.MinValue instead of failing.
            if (!DateTime.TryParse(dpk_sf_expirationDate.Text, out date))
            {
                sf.ExpirationDate = DateTime.MinValue;
            }
            else
            {
                sf.ExpirationDate = date;
            }
            sf.Observation = tbx_sf_observation.Text;
            if (!string.IsNullOrWhiteSpace(tbx_sf_mixTotal.Text))
            {
                sf.MixTotal = ConvertUtil.ToInt32(tbx_sf_mixTotal.Text);
            }
            if (cbx_sf_period.SelectedValue != null)
            {
                sf.PeriodFormulationn = (PeriodFormulationnEnum)cbx_sf_period.SelectedValue;
            }
            // Empty product type maps to Default; otherwise it is recomputed from the combo boxes
            // rather than read from the read-only box.
            if (string.IsNullOrWhiteSpace(tbx_sf_product_type.Text))
            {
                sf.SupplementProductType = SupplementProductTypeEnum.Default;
            }
            else
            {
                sf.SupplementProductType = GetProductType();
            }

            // Only the service call and the success dialog are inside this try, so any exception
            // from the conversions above is not caught here.
            try
            {
                string message = null;
                // Id 0 (a fresh form or a duplicate) goes to Create; any other Id goes to Update.
                if (sf.Id == 0)
                {
                    _supplementFormulationnService.Create(sf);
                    message = StringsWords.SuccessSuplementSaved;

                }
                else
                {
                    _supplementFormulationnService.Update(sf);
                    message =  StringsWords.SuccessSuplementUpdated;
                }
                if (showMessage)
                {
                    var dialog = new DialogPage(DialogTypeEnum.Success, message, _mainWindow);
                    dialog.ShowDialog();
                }
                // sf becomes the loaded record, so a later Save reuses its Id, its
                // SupplementFormulationnId and its hidden fields.
                _supplementFormulationn = sf;
                return sf.SupplementFormulationnId;
            }
            catch (Exception ex)
            {
                var exceptionAlert = new ExceptionHandler(ex, _mainWindow);
                exceptionAlert.ShowDialog();
                // After the error dialog closes, the map lets it focus the control for the failing
                // field. Returning 0 tells the caller that nothing was saved.
                exceptionAlert.FocusControll(_dicNameControll);
                return 0;
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Hiding also clears the form and the loaded record, so reopening it does not resume the
        /// previous edit.
        /// </summary>
        public void Hide()
        {
            Visibility = Visibility.Hidden;
            ClearForm();
        }

        /// <summary>
        /// Zeroing both ids makes the next Save create a new formulation with the copied values,
        /// including Food, Restriction and Mixer, which are not shown on the form.
        /// </summary>
        public void DuplicateFormulationn(int id)
        {
            _supplementFormulationn = _supplementFormulationnRepository.GetById(id);
            _supplementFormulationn.Id = 0;
            _supplementFormulationn.SupplementFormulationnId = 0;
            BindFormulationn();
        }

        public void DeleteFormulationn(int id)
        {
            _supplementFormulationnService.Delete(id);
        }

        /// <summary>
        /// The record keeps its ids, so the next Save updates it.
        /// </summary>
        public void EditFormulationn(int id)
        {
            _supplementFormulationn = _supplementFormulationnRepository.GetById(id);
            BindFormulationn();
        }

        /// <summary>
        /// An unselected category or period falls back to enum value 0 before the service is asked
        /// for options. The result is bound with Key as the selected value, which Save and
        /// GetProductType read.
        /// </summary>
        private void LoadConsumption(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SupplementCategoryEnum supplementCategoryEnum = 0;
            PeriodFormulationnEnum periodFormulationnEnum = 0;
            if (cbx_sf_category.SelectedValue != null)
            {
                supplementCategoryEnum = (SupplementCategoryEnum)cbx_sf_category.SelectedValue;
            }
            if (cbx_sf_period.SelectedValue != null)
            {
                periodFormulationnEnum = (PeriodFormulationnEnum)cbx_sf_period.SelectedValue;
            }

            var dic = _supplementFormulationnService.GetConsumption(supplementCategoryEnum, periodFormulationnEnum);

            cbx_sf_consumption.ItemsSource = dic;
            cbx_sf_consumption.DisplayMemberPath = "Value";
            cbx_sf_consumption.SelectedValuePath = "Key";
        }

        /// <summary>
        /// Shows the product type computed from the current selections and leaves the box empty for
        /// Default, which makes Save store Default. BindFormulationn calls this with null
        /// arguments, which it does not use.
        /// </summary>
        private void LoadProductType(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var supplementProductType = GetProductType();
            var productType = supplementProductType.GetDisplayName();
            if (supplementProductType == SupplementProductTypeEnum.Default)
            {
                productType = string.Empty;
            }
            tbx_sf_product_type.Text = productType;
        }

        /// <summary>
        /// An unselected category or period becomes 0, and an unselected consumption leaves a null
        /// key that Convert.ToInt32 turns into 0. A key of "3" becomes 3, and a non-numeric key
        /// would throw FormatException.
        /// </summary>
        private SupplementProductTypeEnum GetProductType()
        {
            SupplementCategoryEnum supplementCategoryEnum = 0;
            PeriodFormulationnEnum periodFormulationnEnum = 0;
            string consumptionKey = null;

            if (cbx_sf_category.SelectedValue != null)
            {
                supplementCategoryEnum = (SupplementCategoryEnum)cbx_sf_category.SelectedValue;
            }
            if (cbx_sf_period.SelectedValue != null)
            {
                periodFormulationnEnum = (PeriodFormulationnEnum)cbx_sf_period.SelectedValue;
            }
            if (cbx_sf_consumption.SelectedValue != null)
            {
                consumptionKey = cbx_sf_consumption.SelectedValue.ToString();
            }

            return _supplementFormulationnService.GetProductType(periodFormulationnEnum, supplementCategoryEnum, Convert.ToInt32(consumptionKey));
        }

        /// <summary>
        /// Scrolls back to the top before making the form visible, so a reused form does not open
        /// mid-scroll.
        /// </summary>
        public void ShowForm()
        {
            scroll.ScrollToHome();
            Visibility = Visibility.Visible;
        }

        public void CloseDialog()
        {
        }
    }
}
