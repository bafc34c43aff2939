/*
 * Shows one ration formulation in a WPF user control, as a food grid, a nutrient grid and a totals
 * footer, and keeps all three in step with the RationFormulationn object loaded by id. SetServices
 * and SetDependencies must run before SetFormulationn, which loads the ration, builds the food
 * rows and nutrient results, and paints the footer. Cell edits, checkboxes, deletes and blend
 * actions change the ration object and then re-run UpdateFoodList, UpdateTotals,
 * UpdateNutrientsList and PaintTotalRow as needed. Optimize sends the displayed rows and nutrients
 * to the optimization service and sets the status from the result quality. Save turns edited
 * nutrient limits into restrictions and passes the ration, with the _clearMixer flag, to the
 * formulation service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TELRAVIK.Domain;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Parsers;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Formulation.Presentation.Enums;
using TELRAVIK.Formulation.Presentation.Handlers;
using TELRAVIK.Formulation.Presentation.Util;
using TELRAVIK.Infrastructure.Convert;
using TELRAVIK.Infrastructure.Enum;
using Resources.Languages;
using Convert = System.Convert;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    /// <summary>
    /// Interaction logic for RationFormulationnTableControl.xaml
    /// </summary>
    public partial class RationFormulationnTableControl : UserControl, IFormulationnTable
    {
        #region Private attributes

        private IRationFormulationnService _rationFormulationnService;
        private IRationFormulationnRepository _rationFormulationnRepository;
        private IRestrictionRationDefaultRepository _restrictionRationDefaultRepository;
        private IFoodDefaultRepository _foodDefaultRepository;
        private IFoodService _foodNutrientService;       
        private INutrientService _nutrientService;
        private IOptimizationService _optimizationService;
        private RationFormulationn _rationFormulationn;
        private MainWindow _mainWindow;
        /// <summary>
        /// Decimal places for the ration percent, mix and dry matter footers; the ration percent
        /// sum is also rounded to this before display.
        /// </summary>
        private readonly int _totalDecimalQuantity = 3;
        /// <summary>
        /// Separates a single click on a food cell from a double click on its name: FoodBlend_Click
        /// starts it, and FoodName_Click stops it before the 300 ms tick, so the single-click
        /// action never runs.
        /// </summary>
        private readonly DispatcherTimer _myClickWaitTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher.CurrentDispatcher);
        private EventUtil _eventUtil;
        /// <summary>
        /// Food picked by DeleteFood and read later by the confirm handlers, so it must stay set
        /// until the dialog closes.
        /// </summary>
        private Food _foodSelected;
        /// <summary>
        /// Confirm dialog shared by DeleteFood and its Yes and No handlers, which close it through
        /// its _dialogUtil.
        /// </summary>
        private DialogPage _dp;
        /// <summary>
        /// Passed to GetItemSource on every nutrient list rebuild, so toggling it needs only a
        /// rebuild, not a reload.
        /// </summary>
        private bool _showAllNutrients;
        /// <summary>
        /// Ration nutrients keyed by column name, reloaded from the repository in SetFormulationn.
        /// UpdateNutrientsList recomputes their Result values, and Save turns their changed limits
        /// into restrictions.
        /// </summary>
        private IDictionary<string, Nutrient> _nutrient;
        /// <summary>
        /// Restriction defaults keyed by column name, filled by ShowRestriction. While null,
        /// UpdateNutrientsList skips GetNutrientList and only ration-independent results are shown.
        /// </summary>
        private IDictionary<string, Nutrient> _nutrientRestriction;
        private INutrientRepository _nutrientRepository;
        /// <summary>
        /// Rows bound to dg_food. UpdateFoodList replaces it as a whole, while ShowBlend inserts
        /// and removes blend part rows in place.
        /// </summary>
        private ObservableCollection<FoodDTO> _food;
        /// <summary>
        /// Kept so UpdateNutrientsList can put the "Umidade (%)" result back after it zeroes every
        /// result.
        /// </summary>
        private double _sumHumidity;
        private IFormulationnFormPage _formulationnFormPage;
        /// <summary>
        /// Maps a flat position to (index of the top-level food, index inside its blend or null).
        /// Positions count each blend followed by its parts, so foods A, blend B with two parts and
        /// C give 0→(0,null), 1→(1,null), 2→(1,0), 3→(1,1), 4→(2,null).
        /// </summary>
        private IDictionary<int, Tuple<int, int?>> _childrenIndex;
        /// <summary>
        /// Passed to Formulate by Save. It is false after SetFormulationn and becomes true after
        /// Optimize or after an edit of a ration share.
        /// </summary>
        private bool _clearMixer;
        
        #endregion

        #region Constructor
        /// <summary>
        /// RationFormulationn Table Constructor
        /// </summary>
        public RationFormulationnTableControl()
        {           
            InitializeComponent();
            // 300 ms is the window in which a second click cancels the pending single-click
            // action.
            _myClickWaitTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            _myClickWaitTimer.Tick += new EventHandler(MouseWaitTimer_Tick);
            // Kept stopped so a tick only follows a FoodBlend_Click.
            _myClickWaitTimer.Stop();
            // The control's language resources are replaced with the current language dictionary,
            // so the bound texts follow LanguageUtil.
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
        }
        #endregion

        /// <summary>
        /// Only stores the references; every method that touches a repository or service depends on
        /// this having run first.
        /// </summary>
        public void SetServices(IRationFormulationnRepository rationFormulationnRepository
            , IRationFormulationnService rationFormulationnService
            , IRestrictionRationDefaultRepository restrictionRationDefaultRepository
            , IFoodService foodNutrientService
            , INutrientRepository nutrientRepository
            , INutrientService nutrientService
            , IOptimizationService optimizationService
            , IFormulationnFormPage formulationnFormPage
            , IFoodDefaultRepository foodDefaultRepository
            )
        {          
            _restrictionRationDefaultRepository = restrictionRationDefaultRepository;
            _rationFormulationnRepository = rationFormulationnRepository;
            _rationFormulationnService = rationFormulationnService;            
            _foodNutrientService = foodNutrientService;
            _nutrientRepository = nutrientRepository;
            _nutrientService = nutrientService;
            _optimizationService = optimizationService;
            _formulationnFormPage = formulationnFormPage;
            _foodDefaultRepository = foodDefaultRepository;
        }

        /// <summary>
        /// Set rationFormulationn if exists
        /// </summary>
        /// <param name="id">RationFormulationn selected</param>
        public Formulationn SetFormulationn(int id)
        {
            // Each loaded ration starts without a pending mixer clear.
            _clearMixer = false;
            // The page is reused: the limits of the ration shown before must not be merged into
            // this one's nutrients; ShowRestriction loads this ration's own.
            _nutrientRestriction = null;
            // The footer is reset to neutral first; PaintTotalRow repaints it by status once the
            // ration is loaded.
            PaintTotalRow(Brushes.Transparent, Brushes.Black);
            txt_formulationnEnum.Text = OptimizationStatus.Default.GetDescription();

            _rationFormulationn = _rationFormulationnRepository.GetById(id);
            // Derived food attributes are recomputed before any row is built, so the grid shows
            // current values.
            _rationFormulationn.UpdateFoodAttributes();
            // Taken fresh for each ration, so no results or limits carry over from the ration
            // shown before.
            _nutrient = _nutrientRepository.GetAll(FormulationnEnum.Ration);

            // Must come before UpdateReducedCost, which walks the rows this builds.
            UpdateFoodList();

            // UpdateNutrientsList restores the humidity result from the previous _sumHumidity;
            // UpdateTotals then writes the current value straight into the "Umidade (%)" entry.
            UpdateNutrientsList();
            UpdateTotals();
            // Clear hides the control; loading a ration shows it again.
            this.Visibility = Visibility.Visible;
            UpdateReducedCost();
            PaintTotalRow();
            return _rationFormulationn;
        }
        /// <summary>
        /// Set controls events
        /// </summary>
        /// <param name="mainWindow">MainWindow</param>
        public void SetDependencies(MainWindow mainWindow
            , EventUtil eventUtil
            )
        {
            _mainWindow = mainWindow;
            _eventUtil = eventUtil;
            // Both grids are registered with EventUtil here, so this must run before the grids are
            // used.
            _eventUtil.AddDataGrid(dg_food, true);
            _eventUtil.AddDataGrid(dg_nutrient, true);
        }

        /// <summary>
        /// Set all food selected to view in formulationn
        /// </summary>
        /// <param name="foodSelected">List of food selected</param>
        public void SetFoodSelected(ICollection<Food> foodSelected)
        {
            foreach (var food in foodSelected)
            {
                // Only foods with no attributes yet are initialised; foods already in the ration
                // keep their edited values.
                if (food.FoodAttribute == null || food.FoodAttribute.Count == 0)
                {
                    // A newly added food starts selected for formulation.
                    food.IsSelected = true;

                    food.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();

                    // The library holds no price, so the price starts empty for the user to type.
                    food.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterValue, new FoodAttribute());

                    FoodAttribute dryMatter = null;
                    // Dry matter comes from the library default when there is one; otherwise it is
                    // left empty.
                    if (food.FoodDefaultAttribute.TryGetValue(FoodDefaultAttributeTypeEnum.DryMatter, out dryMatter))
                    {
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatter, dryMatter.Quantity.Value);
                    }
                    else
                    {
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatter, new FoodAttribute());
                    }

                    // The library limits are given for a ration eaten at 2% of live weight: the
                    // food's limits are scaled to this ration's consumption, and the library values
                    // are kept as the defaults, which SetFoodRestrictionDefaultFood scales again
                    // when the limits go back to them.
                    FoodAttribute consummationKg = null;
                    if (food.FoodDefaultAttribute.TryGetValue(FoodDefaultAttributeTypeEnum.RationMin, out consummationKg))
                    {
                        //Mn
                        //Quantidade x2/consumo 
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterMinDefault, consummationKg.Quantity.Value);
                        // Example: a library minimum of 10 with a ration Consumption of 2.5 gives
                        // 10 × 2 / 2.5 = 8. Consumption must have a value, since .Value on an
                        // empty nullable throws.
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterMin, (consummationKg.Quantity.Value * 2) / _rationFormulationn.Consumption.Value);
                    }
                    else
                    {
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterMin, new FoodAttribute());
                    }

                    FoodAttribute consumoMsKg = null;
                    if (food.FoodDefaultAttribute.TryGetValue(FoodDefaultAttributeTypeEnum.RationMax, out consumoMsKg))
                    {
                        //Quantidade x2/consumomn
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterMaxDefault, consumoMsKg.Quantity.Value);
                        // Same scaling as the minimum: a library maximum of 30 with Consumption
                        // 2.5 gives 30 × 2 / 2.5 = 24.
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterMax, (consumoMsKg.Quantity.Value * 2) / _rationFormulationn.Consumption.Value);
                    }
                    else
                    {
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterMax, new FoodAttribute());
                    }

                    // New foods start at a 0 ration share and nothing in the mix.
                    food.UpdateFoodAttribute(FoodAttributeTypeEnum.RationPercent, 0d);
                    food.UpdateFoodAttribute(FoodAttributeTypeEnum.MixKg, 0d);
                    food.UpdateFoodAttribute(FoodAttributeTypeEnum.MixKgDryMatter, 0d);
                }
            }

            // The collection is replaced as a whole, so any ration food missing from foodSelected
            // leaves the ration. It is then sorted before the rows are rebuilt.
            _rationFormulationn.Food = foodSelected;
            _rationFormulationn.FoodOrderBy();
            UpdateFoodList();
            // Any change to the food list marks the ration as not optimized, and the footer is
            // repainted to match.
            _rationFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
            PaintTotalRow();
        }

        private void UpdateTotals()
        {
            // The summed price is shown with 2 decimals after the currency word.
            footer_value_mn.Text = String.Format(string.Format("{0} {1}",StringsWords.Reais, ConvertUtil.ToString(_rationFormulationn.SumNaturalMatterValue(), 2)));
            var footerVarPercentRation = Math.Round(_rationFormulationn.SumRationPercent(), _totalDecimalQuantity);
            // Example: a SumDryMatter of 60 stores 40.
            _sumHumidity = 100 - _rationFormulationn.SumDryMatter();
            // The entry exists only when the loaded nutrient list has that column, and is skipped
            // after Clear, which nulls _nutrient.
            if (_nutrient != null && _nutrient.ContainsKey("Umidade (%)"))
            {
                _nutrient["Umidade (%)"].Result = _sumHumidity;
            }
            footer_ration_percent.Text = String.Format("{0}{1}", ConvertUtil.ToString(footerVarPercentRation, _totalDecimalQuantity), StringsWords.Porcent);
            footer_mix.Text = String.Format("{0}", ConvertUtil.ToString(_rationFormulationn.SumMixKg(), _totalDecimalQuantity));
            footer_ms.Text = String.Format("{0}{1}", ConvertUtil.ToString(_rationFormulationn.SumDryMatter(), _totalDecimalQuantity), StringsWords.Porcent);
        }

        public ICollection<Food> GetFoodList()
        {
            return _rationFormulationn.Food;
        }

        public void Clear()
        {
            // Clear leaves no ration loaded. SetFormulationn must run again before anything that
            // reads _rationFormulationn, such as PaintTotalRow or UpdateTotals.
            _rationFormulationn = null;
            dg_food.ItemsSource = null;
            dg_nutrient.ItemsSource = null;
            _nutrient = null;

            footer_value_mn.Text = string.Format("{0} {1}", StringsWords.Reais, ConvertUtil.ToString(0d, 2));
            footer_ration_percent.Text = String.Format("{0}{1}", ConvertUtil.ToString(0d, _totalDecimalQuantity), StringsWords.Porcent);
            footer_mix.Text = ConvertUtil.ToString(0d, _totalDecimalQuantity);
            footer_ms.Text = String.Format("{0}{1}", ConvertUtil.ToString(0d, _totalDecimalQuantity), StringsWords.Porcent);

            // The footers copied from the last optimization are emptied as well, so no comparison
            // carries over.
            txt_formulationnEnum_old.Text = string.Empty;
            footer_value_mn_old.Text = string.Empty;
            footer_ration_percent_old.Text = string.Empty;
            footer_mix_old.Text = string.Empty;
            footer_ms_old.Text = string.Empty;

            this.Visibility = Visibility.Hidden;
        }

        private void UpdateDataGrid(object sender, EventArgs e)
        {
            // Each editable TextBox carries in its Tag the numeric FoodAttributeTypeEnum value of
            // the column it edits.
            FoodAttributeTypeEnum foodAttributeFormulateEnum = (FoodAttributeTypeEnum)Convert.ToInt32((sender as TextBox).Tag);
            FoodDTO foodMultiple = (sender as FrameworkElement).DataContext as FoodDTO;

            // RowIndexKey gives the row's flat position, which is the key into _childrenIndex.
            int rowParent = FoodDTO.RowIndexKey(_food, foodMultiple);

            // Work is done only when the attribute's IsChanged is set. The flag is cleared below,
            // so a second event without a new edit does nothing.
            if (foodMultiple.Food.FoodAttribute[foodAttributeFormulateEnum].IsChanged)
            {
                int foodIndex = _childrenIndex[rowParent].Item1;
                int? blendIndex = _childrenIndex[rowParent].Item2;
                // Only the edited food, or the edited part of a blend, is recomputed, using the
                // indices from _childrenIndex.
                _rationFormulationn.UpdateFoodAttributes(foodIndex, blendIndex);

                UpdateTotals();
                UpdateNutrientsList();

                foodMultiple.UpdateColors();
                foodMultiple.Food.FoodAttribute[foodAttributeFormulateEnum].IsChanged = false;

                // Blend totals are rebuilt from their parts after the part was recomputed.
                _rationFormulationn.UpdateBlendAttributes(false);

                // A blend row's selection is copied to its part rows, and their colours are
                // refreshed.
                if (foodMultiple.Food is Blend && foodMultiple.FoodBlend != null)
                {
                    foreach (var food in foodMultiple.FoodBlend)
                    {
                        food.Food.IsSelected = foodMultiple.Food.IsSelected; ;
                        food.UpdateColors();
                    }
                }

                _rationFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;

                PaintTotalRow();
                // Marks unsaved changes on the main window.
                _mainWindow.IsChanged = true;

                foodMultiple.UpdateColors();


                // Changing the ration share changes the kg per batch, which drops the mixer from
                // the report and makes the next Save pass clearMixer = true.
                if (foodAttributeFormulateEnum==FoodAttributeTypeEnum.RationPercent)
                {
                    _rationFormulationn.MixerIsOnReport = false;
                    _clearMixer = true;
                }                               

            }
        }

        

        private void CheckBoxChanged(object sender, RoutedEventArgs e)
        {
            // Any change of selection invalidates the last optimization result.
            _rationFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
            PaintTotalRow();
            // The row is taken from the checkbox's own data context.
            var var = _food.IndexOf((sender as FrameworkElement).DataContext as FoodDTO);
            // Taken from _food so the same row object is the one recoloured and propagated below.
            FoodDTO foodMultiple = _food[var];
            foodMultiple.UpdateColors();

            // Selecting or deselecting a blend does the same to all of its parts.
            if (foodMultiple.Food is Blend && foodMultiple.FoodBlend != null)
            {
                foreach (var food in foodMultiple.FoodBlend)
                {
                    food.Food.IsSelected = foodMultiple.Food.IsSelected;
                    food.UpdateColors();
                }
            }


            //Verificar se item é da parte do blend criado, para deselecionar
            if (!_food[var].Food.IsSelected)
            {
                // The element at child index 2 of the checkbox's parent DockPanel is handed, with
                // the row, to the form page's RemoveOfBlend.
                var item = ((((((((sender as CheckBox).Parent) as DockPanel).Children[2])))) as FrameworkElement);
                _formulationnFormPage.RemoveOfBlend(item, _food[var]);
            }

            _mainWindow.IsChanged = true;
            // A selection change also takes the mixer off the report.
            _rationFormulationn.MixerIsOnReport = false;

        }
        public void Optimize()
        {

            //Fix optimize text and clear

            txt_formulationnEnum_old.Text = OptimizationStatus.Previous.GetDisplayName();
            // The current footer is copied to the "_old" fields before optimizing, so the previous
            // totals stay visible next to the new ones.
            footer_value_mn_old.Text = footer_value_mn.Text;
            footer_ration_percent_old.Text = footer_ration_percent.Text;
            footer_mix_old.Text = footer_mix.Text;
            footer_ms_old.Text = footer_ms.Text;


            FormUtil.SetCursor(System.Windows.Input.Cursors.Wait);
            OptimizationDTO optimizationDTO = null;
            try
            {
                // The optimization input is built from the displayed rows in _food, the nutrient
                // list and the current user.
                optimizationDTO = OptimizationParser.ToOptimizationDTO(_food, _nutrient, FormulationnEnum.Ration, MainWindow.User);

                _optimizationService.Optimize(optimizationDTO, FormulationnEnum.Ration);

                UpdateToolTip();

            }
            catch (Exception e)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(e, _mainWindow);
                exceptionHandler.ShowDialog();
            }
            finally
            {
                FormUtil.SetCursor(null);
                // The cursor and window opacity are restored whether or not the run succeeded.
                _mainWindow.Opacity = 1;
            }

            // After the run, blend totals are refreshed, every mapped food or blend part is
            // recomputed, and every row is recoloured.
            if (_food != null && _rationFormulationn != null && _rationFormulationn.Food != null)
            {
                _rationFormulationn.UpdateBlendAttributes(false);
                // Keys run 0..Count-1 because UpdateFoodList assigns them consecutively.
                for (int i = 0; i < _childrenIndex.Count; i++)
                {
                    int foodIndex = _childrenIndex[i].Item1;
                    int? blendIndex = _childrenIndex[i].Item2;
                    _rationFormulationn.UpdateFoodAttributes(foodIndex, blendIndex);
                }

                for (int i = 0; i < _food.Count; i++)
                {
                    _food[i].UpdateColors();
                }
            }

            // Status changes only when a result came back, so a failed run keeps the old status.
            if (optimizationDTO != null && optimizationDTO.Result != null)
            {
                // Only Optimal counts as success; any other quality is recorded as an error.
                if (optimizationDTO.Result.Quality == OptimizationQualityEnum.Optimal)
                {
                    _rationFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Optmized;
                }
                else
                {
                    _rationFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Error;
                }
            }
            UpdateTotals();

            UpdateNutrientsList();
            PaintTotalRow();
            // After optimizing, the next Save passes clearMixer = true.
            _clearMixer = true;
        }

        public void PaintTotalRow()
        {
            // The sum must round to exactly 100 at 3 decimals: 99.9996 rounds to 100.000 and
            // passes, 99.9994 rounds to 99.999 and fails.
            if (Math.Round(_rationFormulationn.SumRationPercent(), 3) != 100)
            {
                // On a bad sum the whole footer is neutral and only the percent cell turns red.
                PaintTotalRow(Brushes.Transparent, Brushes.Black);
                //Paint Sum field for error
                footer_ration_percent.Foreground = Brushes.White;
                footer_ration_percent.Background = Brushes.Red;
            }
            else
            {
                footer_ration_percent.Background = Brushes.Transparent;
                footer_ration_percent.Foreground = Brushes.Black;
                // When the sum is right, the status sets the colour of the whole footer. A status
                // other than these three leaves the footer as last painted.
                if (_rationFormulationn.FormulationnStatusType == FormulationnStatusTypeEnum.Optmized)
                {
                    PaintTotalRow(Brushes.Green, Brushes.White);
                }
                else if (_rationFormulationn.FormulationnStatusType == FormulationnStatusTypeEnum.Error)
                {
                    PaintTotalRow(Brushes.Red, Brushes.White);
                }
                else if (_rationFormulationn.FormulationnStatusType == FormulationnStatusTypeEnum.Not_Optmized)
                {
                    PaintTotalRow(Brushes.Transparent, Brushes.Black);
                }
            }
        }



        public void Save(bool isValidate = true)
        {
            // Totals run first so the humidity result in _nutrient is current when the
            // restrictions are built.
            UpdateTotals();
            // Restrictions are rebuilt from the nutrient limits before Formulate, so only current
            // edits are saved.
            BindRestrictionFormulation(_nutrient);
            _rationFormulationnService.Formulate(_rationFormulationn, _clearMixer, isValidate);

            PaintTotalRow();
            // Clears the main window's unsaved-changes flag after formulating.
            _mainWindow.IsChanged = false;
        }

        private void BindRestrictionFormulation(IDictionary<string, Nutrient> nutrient)
        {
            // The restriction map is rebuilt on every save. Only nutrients that have a Restriction
            // and a Min or Max differing from its default add an entry, keyed by restriction id.
            _rationFormulationn.Restriction = new Dictionary<int, Restriction>();
            foreach (var item in nutrient)
            {
                var nut = item.Value;

                Restriction rs = new Restriction();
                if (nut.Restriction != null)
                {
                    // A changed Max adds the entry with type Max.
                    if (nut.Max != nut.MaxDefault)
                    {
                        rs.RestrictionValueType = RestrictionValueTypeEnum.Max;
                        rs.Max = nut.Max;
                        if (_rationFormulationn.Restriction.ContainsKey((int)nut.Restriction.Id))
                        {
                            _rationFormulationn.Restriction[(nut.Restriction.Id)].RestrictionValueType = RestrictionValueTypeEnum.MinMax;
                        }
                        else
                        {
                            _rationFormulationn.Restriction.Add(nut.Restriction.Id, rs);
                        }

                    }

                    // If Max was changed too, the entry added above is this same rs object: Min is
                    // set on it and its type becomes MinMax, so one entry holds both limits. With
                    // only Min changed, the entry is added with type Min.
                    if (nut.Min != nut.MinDefault)
                    {
                        rs.RestrictionValueType = RestrictionValueTypeEnum.Min;
                        rs.Min = nut.Min;
                        if (_rationFormulationn.Restriction.ContainsKey((int)nut.Restriction.Id))
                        {
                            _rationFormulationn.Restriction[(nut.Restriction.Id)].RestrictionValueType = RestrictionValueTypeEnum.MinMax;
                        }
                        else
                        {
                            _rationFormulationn.Restriction.Add(nut.Restriction.Id, rs);
                        }
                    }
                }
            }
        }

        private void DeleteFood(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selected grid item must be a FoodDTO; its Food is kept for the confirm
                // handler.
                _foodSelected = (dg_food.SelectedItem as FoodDTO).Food;

                // Blends get their own confirmation, and their deletion is handed to the form
                // page.
                if (_foodSelected is Blend)
                {
                    _dp = new DialogPage(DialogTypeEnum.ConfirmWarning, StringsWords.ConfirmDeleteBlend, _mainWindow);
                    _dp.bt_Yes.Click += DeleteBlendYes;
                }
                else if (_foodSelected != null)
                {
                    _dp = new DialogPage(DialogTypeEnum.ConfirmWarning, StringsWords.ConfirmDeleteFood, _mainWindow);
                    _dp.bt_Yes.Click += DeleteFoodYes;
                }
                // No is wired for both kinds of confirmation.
                _dp.bt_No.Click += DeleteNo;
                _dp.ShowDialog();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The window opacity is restored once the dialog returns.
                _mainWindow.Opacity = 1;
            }
        }

        private void DeleteBlendYes(object sender, RoutedEventArgs e)
        {
            try
            {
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
            // Runs after the dialog closes; the form page does the blend deletion.
            _formulationnFormPage.DeleteBlend(_foodSelected as Blend);
        }

        private void DeleteFoodYes(object sender, RoutedEventArgs e)
        {
            try
            {
                _dp._dialogUtil.CloseDialog();

                PaintTotalRow(Brushes.Transparent, Brushes.Black);
                // The food is removed from the ration and the rows are rebuilt from it, so no
                // stale row remains.
                _rationFormulationn.Food.Remove(_foodSelected);
                UpdateFoodList();
                _rationFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                PaintTotalRow();
                // Any blend being built on the form page is cleared, since it may refer to the
                // removed food.
                _formulationnFormPage.ClearBlend();
                DialogPage dpl = new DialogPage(DialogTypeEnum.Success, StringsWords.SuccessFoodDelete, _mainWindow);
                dpl.ShowDialog();
            }
            catch (Exception exception)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(exception, _mainWindow);
                exceptionHandler.ShowDialog();
            }
            finally
            {

                _mainWindow.Opacity = 1;
            }

        }

        private void DeleteNo(object sender, RoutedEventArgs e)
        {
            try
            {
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


        public void ShowAllNutrients(bool value)
        {
            _showAllNutrients = value;
            // Without a loaded ration only the flag is stored, and the next load uses it.
            if (_rationFormulationn != null)
            {
                UpdateNutrientsList();
            }
        }

        private void UpdateNutrientsList()
        {
            if (_nutrient != null)
            {
                // Every result is zeroed first, so a nutrient absent from the ration's results
                // shows 0 and not an older value.
                _nutrient.Values.ToList().ForEach(n => n.Result = 0);
                var nRation = _rationFormulationn.GetNutrientResult();
                // Restriction limits and ration results are merged only after ShowRestriction has
                // filled _nutrientRestriction.
                if (_nutrientRestriction != null && nRation != null)
                {
                    _nutrientService.GetNutrientList(_nutrient, _nutrientRestriction, nRation);
                }
                // Humidity is not part of the ration's results, so it is put back after the
                // zeroing above.
                if (_nutrient != null && _nutrient.ContainsKey("Umidade (%)"))
                {
                    _nutrient["Umidade (%)"].Result = _sumHumidity;
                }
                dg_nutrient.ItemsSource = _nutrientService.GetItemSource(_nutrient, _showAllNutrients, MainWindow.User, _rationFormulationn); ;
            }
        }

        public void UpdateFoodList()
        {
            // Rows are parsed from the ration foods for the user's profile and the ration
            // Consumption; a blend row carries its parts in FoodBlend.
            _food = new ObservableCollection<FoodDTO>(FoodDTOParser.Parse(_rationFormulationn.Food, MainWindow.User.Profile, FormulationnEnum.Ration, _rationFormulationn.Consumption));
            dg_food.ItemsSource = _food;

            // The index map is rebuilt with every row list, so it always matches the current
            // ration order.
            _childrenIndex = new Dictionary<int, Tuple<int, int?>>();
            int i = 0;
            int foodParentIndex = 0;
            foreach (var f in _food)
            {
                _childrenIndex.Add(i, new Tuple<int, int?>(foodParentIndex, null));
                i++;
                if (f.FoodIsBlend)
                {
                    int? blendIndex = 0;
                    foreach (var b in f.FoodBlend)
                    {
                        _childrenIndex.Add(i, new Tuple<int, int?>(foodParentIndex, blendIndex));
                        // Each part takes the next blend index, 0, 1, 2, while all parts share
                        // their blend's top-level index.
                        blendIndex = blendIndex != null ? blendIndex + 1 : null;
                        i++;
                    }
                }

                // Only top-level foods advance this, so it matches positions in the ration Food
                // collection.
                foodParentIndex++;
            }

            // Tooltips are refreshed against the new rows.
            UpdateToolTip();
        }

        public void UpdateReducedCost()
        {
            foreach (var food in _food)
            {
                if (food.Food != null && food.Food.FoodAttribute != null && food.Food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.ReduceCost))
                {
                    var quantity = food.Food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].Quantity;
                    // Only a positive reduced cost shows its marker; zero or an empty value leaves
                    // the marker as it is.
                    if (quantity.HasValue && food.Food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].Quantity > 0)
                    {
                        food.VisibilityReduceCost = true;
                        food.UpdateVisibilityReduceCost();
                    }
                }
            }
        }
        private void ManualFormulation()
        {
            // Manual formulation hides the reduced cost markers.
            RemoveReducedCost();
        }

        private void RemoveReducedCost()
        {
            foreach (var food in _food)
            {
                // Every row that has a ReduceCost attribute is hidden, whatever its value.
                if (food.Food != null && food.Food.FoodAttribute != null && food.Food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.ReduceCost))
                {
                    food.VisibilityReduceCost = false;
                    food.UpdateVisibilityReduceCost();
                }
            }
        }

        public void ShowRestriction()
        {
            // The Nutritionist profile reads the Coordinator profile's restriction defaults.
            var profile = MainWindow.User.Profile == ProfileEnum.Nutritionist ? ProfileEnum.Coordinator : MainWindow.User.Profile;
            // Defaults are listed for the chosen profile and this ration, keyed by restriction id.
            IDictionary<int, Restriction> restrictionList = _restrictionRationDefaultRepository.List(profile, _rationFormulationn);
            _nutrientRestriction = new Dictionary<string, Nutrient>();
            foreach (var item in restrictionList)
            {
                Nutrient nut = item.Value.ToNutrient();
                // When two restrictions map to the same column name, the later one replaces the
                // earlier one.
                if (_nutrientRestriction.ContainsKey(nut.ColumnName))
                {
                    _nutrientRestriction.Remove(nut.ColumnName);
                }
                _nutrientRestriction.Add(nut.ColumnName, nut);
            }

            // The list is rebuilt at once so the new limits show.
            UpdateNutrientsList();
        }

        /// <summary>
        /// Update the additional nutrients of formulationn food list with a new food list
        /// </summary>
        /// <param name="food">Food list</param>
        public void UpdateFoodNutrient(Food food)
        {
            // Any blend in progress is cleared before the food changes.
            _formulationnFormPage.ClearBlend();
            int count = 0;
            // The ration food with the same Id as the edited food is located.
            for (int i = 0; i < _rationFormulationn.Food.Count; i++)
            {
                if (_rationFormulationn.Food.ElementAt(i).Id == food.Id)
                {
                    count = i;
                    break;
                }
            }
            var foodFormulationn = _rationFormulationn.Food.ElementAt(count);
            // Price, dry matter, nutrients and display name are copied from the edited food onto
            // the ration's own instance.
            foodFormulationn.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterValue, food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue]);
            foodFormulationn.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatter, food.FoodAttribute[FoodAttributeTypeEnum.DryMatter]);
            foodFormulationn.Nutrient = food.Nutrient;
            foodFormulationn.ViewerName = food.ViewerName;
            // The new name may change the order, so the ration is re-sorted and recomputed before
            // the rows are rebuilt.
            _rationFormulationn.FoodOrderBy();
            _rationFormulationn.UpdateFoodAttributes();
            UpdateFoodList();
            UpdateTotals();
            UpdateNutrientsList();
            _rationFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
            PaintTotalRow();
        }

        public BasePDFReportDTO ExportReport()
        {
            // The report is built from the live ration, nutrient list and user.
            return new RationFormulationnPDFReportDTO(_rationFormulationn, _nutrient, MainWindow.User);
        }

        public IDictionary<string, Nutrient> GetNutrientFormulationn()
        {
            // Returns the control's own dictionary, so changes made by a caller show up here too.
            return _nutrient;
        }

        #region Private methods

        private void PaintTotalRow(Brush background, Brush foreground)
        {
            // Every TextBlock under pnl_total gets the colour, not just the top-level ones.
            var listAllFooterTextBlock = PageUtil.GetLogicalChildCollection<TextBlock>(pnl_total).ToList();

            listAllFooterTextBlock.ForEach(f => f.Foreground = foreground);
            pnl_total.Background = background;
        }

        private void FoodBlend_Click(object sender, RoutedEventArgs e)
        {
            _myClickWaitTimer.Start();
            // The clicked element is stored for MouseWaitTimer_Tick to read.
            _myClickWaitTimer.Tag = sender;
        }

        private void FoodName_Click(object sender, MouseButtonEventArgs e)
        {
            // Cancels the pending single-click action, so a double click only opens the nutrient
            // form.
            _myClickWaitTimer.Stop();
            e.Handled = true;
            int index = dg_food.SelectedIndex;
            // Rows of blend parts do not open the nutrient form.
            if (!_food[index].FoodBelongToBlend())
            {
                INutrientFormPage nutrientFormPage = new NutrientFormPage(this, _rationFormulationn);
                nutrientFormPage.SetServices(_foodNutrientService, _nutrientRepository, _foodDefaultRepository, _nutrientService);
                nutrientFormPage.SetMainWindow(_mainWindow);

                // The ration food is matched by Unique(); SingleOrDefault throws if more than one
                // food matches.
                nutrientFormPage.SetFood(_rationFormulationn.Food.Where(f => f.Unique() == _food[index].Food.Unique()).SingleOrDefault(), _nutrientRestriction);
                nutrientFormPage.ShowDialog();
            }
        }

        private void MouseWaitTimer_Tick(object sender, EventArgs e)
        {
            _myClickWaitTimer.Stop();
            // Tag holds the element stored by FoodBlend_Click.
            var tb = (_myClickWaitTimer.Tag as FrameworkElement);
            var fooddto = tb.DataContext as FoodDTO;

            // A single click on a blend expands or collapses it; on any other food it hands the
            // food to the form page for blending.
            if (fooddto.Food is Blend)
            {
                ShowBlend();
            }
            else
            {
                _formulationnFormPage.SetFoodToBlend(tb, fooddto);
            }
        }

        private void GridResizeTimer_Tick(object sender, EventArgs e)
        {

        }

        public void BlendSaved(Blend blend)
        {
            // The parts leave the top-level list and the blend takes their place, then the list is
            // recomputed, sorted and redisplayed.
            foreach (var food in blend.Food.Values)
            {
                _rationFormulationn.Food.Remove(food);
            }

            _rationFormulationn.Food.Add(blend);
            _rationFormulationn.UpdateFoodAttributes();
            _rationFormulationn.FoodOrderBy();
            UpdateFoodList();
            UpdateNutrientsList();
            UpdateTotals();
        }

        public void BlendRemoved(Blend blend)
        {
            foreach (var food in blend.Food.Values)
            {
                // The parts are appended at the end of the collection before the blend is removed.
                _rationFormulationn.Food.Add(food);
            }

            _rationFormulationn.Food.Remove(blend);

            // i = 1..N touches positions Count-1 down to Count-N, which are the appended parts
            // before FoodOrderBy re-sorts. Example: 5 foods after removal and 2 parts give
            // positions 4 and 3.
            for (int i = 1; i <= blend.Food.Values.Count; i++)
            {
                _rationFormulationn.UpdateFoodAttributes(_rationFormulationn.Food.Count - i, null);
            }

            _rationFormulationn.FoodOrderBy();
            UpdateFoodList();
            UpdateNutrientsList();
            UpdateTotals();
        }

        private void ShowBlend()
        {
            var index = _food.IndexOf((_myClickWaitTimer.Tag as FrameworkElement).DataContext as FoodDTO);
            var blend = _food[index].Food as Blend;
            if (blend != null)
            {
                // Parts are sorted by name, descending, and each is inserted at index + 1, so the
                // last one inserted lands first. Parts Z and A therefore show as A, Z under the
                // blend.
                ICollection<FoodDTO> foodBlend = _food[index].FoodBlend.OrderByDescending(f => f.Food.ViewerName).ToList();
                if (!_food[index].IsShow)
                {
                    foreach (var food in foodBlend)
                    {
                        _food.Add(food);
                        _food.Move(_food.Count - 1, index + 1);
                    }
                    _food[index].IsShow = true;
                }
                else
                {
                    // Collapsing removes positions index + N down to index + 1, working from the
                    // end so the remaining positions stay valid. Example: a blend at 2 with 3
                    // parts removes 5, 4 and 3.
                    for (int i = blend.Food.Count + index; i > index; i--)
                    {
                        _food.RemoveAt(i);
                    }

                    _food[index].IsShow = false;
                }
            }
        }

        public void DataGridTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // Return or Tab raises LostFocus on the focused element, so its validation and
                // recalculation handlers run before focus moves.
                IInputElement focusedControl = Keyboard.FocusedElement;
                focusedControl.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent, focusedControl));
            }
            else
            {
                FoodDTO food = (sender as FrameworkElement).DataContext as FoodDTO;

                if (food != null)
                {
                    // Any other key marks the row as edited and the ration as not optimized.
                    food.TextChanged = true;
                }
                _rationFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                PaintTotalRow();
            }
            // The footer totals are refreshed on every key.
            UpdateTotals();

            // In a single-line box, Return moves focus down to the next row.
            if (e.Key == Key.Return && !(sender as TextBox).AcceptsReturn)
            {
                PageUtil.MoveToNextUIElement(e, FocusNavigationDirection.Down);
            }
        }

        private void nutrientRestriction_LostFocus(object sender, RoutedEventArgs e)
        {
            var nutrientDTO = (sender as FrameworkElement).DataContext as NutrientDTO;
            // The restriction cell only counts as a change when its DTO flags one; the flag is
            // then cleared so it is not counted twice.
            if (nutrientDTO.IsChanged)
            {
                _rationFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                PaintTotalRow();
                _mainWindow.IsChanged = true;
                nutrientDTO.IsChanged = false;
            }
        }

        private void TextBox_MinLostFocus(object sender, RoutedEventArgs e)
        {
            // The form page validates the value before the change flag is read.
            _formulationnFormPage.ValidMin(sender as TextBox, "12", FoodAttributeTypeEnum.NaturalMatterMin);
            var foodDTO = (sender as FrameworkElement).DataContext as FoodDTO;
            FoodAttributeTypeEnum foodAttributeFormulateEnum = (FoodAttributeTypeEnum)Convert.ToInt32((sender as FrameworkElement).Tag);

            // The edited column comes from the Tag, as in UpdateDataGrid.
            if (foodDTO.Food.FoodAttribute[foodAttributeFormulateEnum].IsChanged)
            {
                _rationFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                _mainWindow.IsChanged = true;
                PaintTotalRow();
            }
        }

        private void TextBox_MaxLostFocus(object sender, RoutedEventArgs e)
        {
            // The same check as the minimum, against the maximum column.
            _formulationnFormPage.ValidMax(sender as TextBox, "11", FoodAttributeTypeEnum.NaturalMatterMax);
            var foodDTO = (sender as FrameworkElement).DataContext as FoodDTO;
            FoodAttributeTypeEnum foodAttributeFormulateEnum = (FoodAttributeTypeEnum)Convert.ToInt32((sender as FrameworkElement).Tag);

            if (foodDTO.Food.FoodAttribute[foodAttributeFormulateEnum].IsChanged)
            {
                _rationFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                _mainWindow.IsChanged = true;
                PaintTotalRow();
            }
        }

        private void TextBox_NutrientMinLostFocus(object sender, RoutedEventArgs e)
        {
            // The nutrient limit is validated first; a flagged change marks the ration not
            // optimized and is then cleared.
            _formulationnFormPage.ValidMin(sender as TextBox, "2");
            var nutrientDTO = (sender as FrameworkElement).DataContext as NutrientDTO;
            if (nutrientDTO.IsChanged)
            {
                _rationFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                PaintTotalRow();
                _mainWindow.IsChanged = true;
                nutrientDTO.IsChanged = false;
            }
        }

        private void TextBox_NutrientMaxLostFocus(object sender, RoutedEventArgs e)
        {
            // Same as the nutrient minimum, for the maximum limit.
            _formulationnFormPage.ValidMax(sender as TextBox, "1");
            var nutrientDTO = (sender as FrameworkElement).DataContext as NutrientDTO;
            if (nutrientDTO.IsChanged)
            {
                _rationFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                PaintTotalRow();
                _mainWindow.IsChanged = true;
                nutrientDTO.IsChanged = false;
            }
        }

        public void UpdateToolTip()
        {
            for (int i = 0; i < dg_food.Items.Count; i++)
            {
                // With virtualization a row may have no container yet; UpdateLayout and
                // ScrollIntoView create it so its cell can be reached.
                DataGridRow row = (DataGridRow)dg_food.ItemContainerGenerator.ContainerFromIndex(i);
                if (row == null)
                {
                    dg_food.UpdateLayout();
                    dg_food.ScrollIntoView(dg_food.Items[i]);
                    row = (DataGridRow)dg_food.ItemContainerGenerator.ContainerFromIndex(i);
                }
                if (row != null)
                {
                    // The cell in column 1 shows the reduced cost text as its tooltip, and the
                    // tooltip is removed when there is no text.
                    FrameworkElement element = dg_food.Columns[1].GetCellContent(row);
                    if (element != null)
                    {
                        FoodDTO food = (FoodDTO)element.DataContext;
                        if (food != null && food.Food != null && food.Food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.ReduceCost) && !String.IsNullOrEmpty(food.Food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].QuantityText))
                        {
                            element.ToolTip = food.Food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].QuantityText;
                        }
                        else
                        {
                            element.ToolTip = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Select all text in TextBox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// Select all text in TextBox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_GotMouseCapture(object sender, MouseEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// Scroll changed to update the other grids scroll bars
        /// </summary>
        /// <param name="sender">ScrollViewer changed</param>
        /// <param name="e">Event arguments</param>
        private void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // sv3 drives sv1 and sv2. Scrolling either of the others moves sv3, and if its offset
            // changes, this handler runs again with sv3 as sender and brings the remaining viewer
            // along.
            if (sender == sv3)
            {
                sv2.ScrollToVerticalOffset(e.VerticalOffset);
                sv2.ScrollToHorizontalOffset(e.HorizontalOffset);

                sv1.ScrollToVerticalOffset(e.VerticalOffset);
                sv1.ScrollToHorizontalOffset(e.HorizontalOffset);
            }
            else
            {
                sv3.ScrollToVerticalOffset(e.VerticalOffset);
                sv3.ScrollToHorizontalOffset(e.HorizontalOffset);
            }
        }


        #endregion
    }
}
