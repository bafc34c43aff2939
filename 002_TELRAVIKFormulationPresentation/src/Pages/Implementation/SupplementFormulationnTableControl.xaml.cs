/*
 * WPF control for editing a supplement formulation. It shows a grid of foods (price, limits,
 * share, mix amount and dry matter), a grid of nutrient results and limits, and a footer of
 * totals. Foods may be blends, and a blend's member foods can be expanded as extra rows beneath
 * it. Public methods load a formulation by id, replace its foods, apply default restrictions, run
 * the optimiser, save and export a report, while grid handlers push single edits into the model.
 * Every change goes through the same refresh steps (UpdateFoodList, UpdateTotals,
 * UpdateNutrientsList, PaintTotalRow), which read the shared _supplementFormulationn, _food and
 * _nutrient state. SetServices must run before SetFormulationn, and most other members need a
 * loaded formulation.
 */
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
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    /// <summary>
    /// Interaction logic for SupplementFormulationnTableControl.xaml
    /// </summary>
    public partial class SupplementFormulationnTableControl : UserControl, IFormulationnTable
    {
        /// <summary>
        /// Number of decimal places used to round and print the share, mix and dry-matter totals;
        /// the currency total uses 2 instead.
        /// </summary>
        private readonly int _totalDecimalQuantity = 3;
        /// <summary>
        /// Delays the single-click action on a food name so that FoodName_Click can cancel it. The
        /// timer runs at background priority on the dispatcher of the thread that builds the
        /// control, and its Tag carries the clicked element to the tick handler.
        /// </summary>
        private DispatcherTimer _myClickWaitTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher.CurrentDispatcher);

        private ISupplementFormulationnService _supplementFormulationnService;
        private ISupplementFormulationnRepository _supplementFormulationnRepository;
        private IRestrictionSupplementDefaultRepository _restrictionSupplementDefaultRepository;
        private IFoodDefaultRepository _foodDefaultRepository;
        private IFoodService _foodNutrientService;
        private INutrientService _nutrientService;
        private IOptimizationService _optimizationService;
        /// <summary>
        /// The formulation being edited. It is null after Clear, and almost every method
        /// dereferences it without a check, so they require SetFormulationn to have run first.
        /// </summary>
        private SupplementFormulationn _supplementFormulationn;
        private MainWindow _mainWindow;
        private EventUtil _eventUtil;
        private Food _foodSelected;
        /// <summary>
        /// Confirmation dialog shared by DeleteFood and its Yes/No handlers, which close it through
        /// this field.
        /// </summary>
        private DialogPage _dp;
        /// <summary>
        /// When true, the nutrient grid source is built with every nutrient; the flag is passed to
        /// the nutrient service in UpdateNutrientsList.
        /// </summary>
        private bool _showAllNutrients;
        /// <summary>
        /// Nutrients of the supplement formulation, keyed by column name. Their Result values are
        /// zeroed and refilled on each UpdateNutrientsList, and this same instance is sent to the
        /// optimiser and the report and returned by GetNutrientFormulationn.
        /// </summary>
        private IDictionary<string, Nutrient> _nutrient;
        /// <summary>
        /// Default nutrient restrictions keyed by column name, loaded by ShowRestriction. While
        /// this is null, UpdateNutrientsList skips merging results with restrictions.
        /// </summary>
        private IDictionary<string, Nutrient> _nutrientRestriction;
        private INutrientRepository _nutrientRepository;
        /// <summary>
        /// Rows of the food grid: one DTO per top-level food, plus member rows that ShowBlend
        /// inserts beneath an expanded blend.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<FoodDTO> _food;
        /// <summary>
        /// Humidity computed as 100 minus the summed dry matter in UpdateTotals, then written into
        /// the "Umidade (%)" nutrient result by both UpdateTotals and UpdateNutrientsList.
        /// </summary>
        private double _sumHumidity;
        private IFormulationnFormPage _formulationnFormPage;
        /// <summary>
        /// Maps a grid row index to the food's position in the formulation and, for a blend member,
        /// its position inside the blend (null for a top-level row); built by UpdateFoodList.
        /// </summary>
        private IDictionary<int, Tuple<int, int?>> _childrenIndex;
        /// <summary>
        /// Passed to Formulate on save. It is set by a share edit or by any optimisation run, and
        /// cleared when a formulation is loaded.
        /// </summary>
        private bool _clearMixer;

        public SupplementFormulationnTableControl()
        {
            InitializeComponent();

            _myClickWaitTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            _myClickWaitTimer.Tick += MouseWaitTimer_Tick;
            // The timer only runs once FoodBlend_Click starts it.
            _myClickWaitTimer.Stop();

            // Replaces any merged dictionaries with the shared language dictionary, so bound texts
            // follow the current language.
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(Util.LanguageUtil.ResourceDictionary);
        }

        /// <summary>
        /// Stores the services and repositories used by the load, save, optimise and
        /// nutrient-editing paths. This must run before SetFormulationn, which reads the
        /// repositories.
        /// </summary>
        public void SetServices(ISupplementFormulationnRepository supplementFormulationnRepository, ISupplementFormulationnService supplementFormulationnService, IRestrictionSupplementDefaultRepository restrictionSupplementDefaultRepository, IFoodService foodNutrientService, INutrientRepository nutrientRepository, INutrientService nutrientService, IOptimizationService optimizationService, IFormulationnFormPage formulationnFormPage, IFoodDefaultRepository foodDefaultRepository)
        {
            _restrictionSupplementDefaultRepository = restrictionSupplementDefaultRepository;
            _supplementFormulationnRepository = supplementFormulationnRepository;
            _supplementFormulationnService = supplementFormulationnService;
            _foodNutrientService = foodNutrientService;
            _nutrientRepository = nutrientRepository;
            _nutrientService = nutrientService;
            _optimizationService = optimizationService;
            _formulationnFormPage = formulationnFormPage;
            _foodDefaultRepository = foodDefaultRepository;
        }

        public Domain.Models.Formulationn SetFormulationn(int id)
        {
            _clearMixer = false;
            // The page is reused: the limits of the supplement shown before must not be merged
            // into this one's nutrients; ShowRestriction loads this supplement's own.
            _nutrientRestriction = null;

            // Neutral colours first, so the footer does not keep the previous formulation's
            // colours while loading; the final PaintTotalRow recolours it from the new state.
            PaintTotalRow(Brushes.Transparent, Brushes.Black);
            txt_formulationnEnum.Text = OptimizationStatus.Current.GetDisplayName();

            // The formulation's attributes are recomputed before the grid rows are built, so the
            // rows show derived values.
            _supplementFormulationn = _supplementFormulationnRepository.GetById(id);
            _supplementFormulationn.UpdateFoodAttributes();
            _nutrient = _nutrientRepository.GetAll(FormulationnEnum.Supplement);

            // Rows must exist before UpdateReducedCost walks _food, and the nutrient grid reads
            // this formulation's nutrient results.
            UpdateFoodList();
            UpdateNutrientsList();
            UpdateTotals();
            this.Visibility = Visibility.Visible;
            UpdateReducedCost();
            PaintTotalRow();

            return _supplementFormulationn;
        }

        /// <summary>
        /// Keeps the window used for dialogs, opacity and the unsaved-changes flag, and registers
        /// both grids with the event helper. Grid handlers need this to have run.
        /// </summary>
        public void SetDependencies(MainWindow mainWindow, EventUtil eventUtil)
        {
            _mainWindow = mainWindow;
            _eventUtil = eventUtil;
            _eventUtil.AddDataGrid(dg_food, true);
            _eventUtil.AddDataGrid(dg_nutrient, true);
        }

        /// <summary>
        /// Replaces the formulation's food collection with the given foods, giving default
        /// attributes to new ones. It then re-sorts, rebuilds the rows and marks the formulation as
        /// not optimised. Totals and nutrient results are not recomputed here.
        /// </summary>
        public void SetFoodSelected(ICollection<Food> foodSelected)
        {
            foreach (Food food in foodSelected)
            {
                // A food with no attributes yet gets a default set. The dry matter comes from the
                // food's library value when there is one; the library holds no price, so the
                // price and the limits start empty and the shares at zero.
                if (food.FoodAttribute == null || food.FoodAttribute.Count == 0)
                {
                    //criar modelo padrao
                    food.IsSelected = true;
                    food.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                    FoodAttribute FoodDefaultAttribute = null;

                    food.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterValue, new FoodAttribute());
                    food.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterMin, new FoodAttribute());
                    food.UpdateFoodAttribute(FoodAttributeTypeEnum.SupplementPercent, 0);
                    food.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterMax, new FoodAttribute());
                    food.UpdateFoodAttribute(FoodAttributeTypeEnum.MixKg, 0);
                    // The library dry matter becomes the starting dry matter, e.g. a library value
                    // of 88 gives DryMatter 88; without a library value it starts at 0.
                    if (food.FoodDefaultAttribute.TryGetValue(FoodDefaultAttributeTypeEnum.DryMatter, out FoodDefaultAttribute))
                    {
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatter, FoodDefaultAttribute.Quantity.Value);
                    }
                    else
                    {
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatter, 0);
                    }
                }
            }
            // The given collection itself becomes the formulation's food list, and FoodOrderBy
            // sorts it in the model.
            _supplementFormulationn.Food = foodSelected;
            _supplementFormulationn.FoodOrderBy();

            UpdateFoodList();

            _supplementFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
            PaintTotalRow();
        }


        /// <summary>
        /// Recomputes the footer from the model sums: value with currency and 2 decimals; share,
        /// mix and dry matter with 3. Humidity is 100 minus the summed dry matter, e.g. a
        /// dry-matter sum of 88.5 gives 11.5. That value is stored in _sumHumidity and in the
        /// humidity nutrient's result when that key exists.
        /// </summary>
        private void UpdateTotals()
        {
            footer_value_mn.Text = string.Format("{0} {1}", global::Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(_supplementFormulationn.SumNaturalMatterValue(), 2));
            // Rounded to 3 places, so a share sum of 99.9996 is shown as 100.
            var total_supplement_percent = Math.Round(_supplementFormulationn.SumSupplementPercent(), _totalDecimalQuantity);
            _sumHumidity = 100 - _supplementFormulationn.SumDryMatter();
            if (_nutrient != null && _nutrient.ContainsKey("Umidade (%)"))
            {
                _nutrient["Umidade (%)"].Result = _sumHumidity;
            }

            footer_supplement_percent.Text = string.Format("{0} %", ConvertUtil.ToString(total_supplement_percent, _totalDecimalQuantity));
            footer_mix.Text = string.Format("{0}", ConvertUtil.ToString(_supplementFormulationn.SumMixKg(), _totalDecimalQuantity));
            footer_ms.Text = string.Format("{0} %", ConvertUtil.ToString(_supplementFormulationn.SumDryMatter(), _totalDecimalQuantity));
        }

        public ICollection<Food> GetFoodList()
        {
            return _supplementFormulationn.Food;
        }

        /// <summary>
        /// Drops the formulation and grid sources, shows zero totals, blanks the previous-run
        /// totals and hides the control. Methods that read the formulation must not run again until
        /// SetFormulationn.
        /// </summary>
        public void Clear()
        {
            _supplementFormulationn = null;
            dg_food.ItemsSource = null;
            dg_nutrient.ItemsSource = null;
            _nutrient = null;
            footer_value_mn.Text = string.Format("{0} {1}", global::Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(0, 2));
            footer_supplement_percent.Text = string.Format("{0} %", ConvertUtil.ToString(0, _totalDecimalQuantity));
            footer_mix.Text = ConvertUtil.ToString(0, _totalDecimalQuantity);
            footer_ms.Text = string.Format("{0} %", ConvertUtil.ToString(0, _totalDecimalQuantity));
            txt_formulationnEnum_old.Text = string.Empty;
            footer_value_mn_old.Text = string.Empty;
            footer_supplement_percent_old.Text = string.Empty;
            footer_mix_old.Text = string.Empty;
            footer_ms_old.Text = string.Empty;
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Handler for an edited food cell. The TextBox Tag holds the attribute type as an integer,
        /// and the row is mapped through _childrenIndex to the food and optional blend-member
        /// position whose attributes are recomputed. Nothing happens unless that attribute's
        /// IsChanged flag was set by the edit.
        /// </summary>
        private void UpdateDataGrid(object sender, EventArgs e)
        {
            var foodAttributeTypeId = (FoodAttributeTypeEnum)Convert.ToInt32((sender as TextBox).Tag);

            var foodDTO = (sender as FrameworkElement).DataContext as FoodDTO;

            // Position of the DTO within _food, used as the key into _childrenIndex.
            int index = FoodDTO.RowIndexKey(_food, foodDTO);
            if (foodDTO.Food.FoodAttribute[foodAttributeTypeId].IsChanged)
            {
                int foodIndex = _childrenIndex[index].Item1;
                int? subFoodIndex = _childrenIndex[index].Item2;

                // Recomputes the derived attributes of just this food or blend member; totals and
                // nutrient results are then refreshed from the new values.
                _supplementFormulationn.UpdateFoodAttributes(foodIndex, subFoodIndex);
                UpdateTotals();
                UpdateNutrientsList();
                foodDTO.UpdateColors();

                // Clears the flag so a later call without a new edit does nothing.
                foodDTO.Food.FoodAttribute[foodAttributeTypeId].IsChanged = false;
                // Blend totals follow their members' new values.
                _supplementFormulationn.UpdateBlendAttributes(false);
                if (foodDTO.Food is Blend && foodDTO.FoodBlend != null)
                {
                    // Member rows mirror the blend's selection and are recoloured.
                    foreach (var child in foodDTO.FoodBlend)
                    {
                         child.Food.IsSelected = foodDTO.Food.IsSelected;
                        child.UpdateColors();
                    }
                }
                _supplementFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                PaintTotalRow();
                _mainWindow.IsChanged = true;
                foodDTO.UpdateColors();
                // A change to the share changes the mix amount, which removes the mixer from the
                // report and marks it to be cleared on save.
                if (foodAttributeTypeId == FoodAttributeTypeEnum.SupplementPercent) {
                    _supplementFormulationn.MixerIsOnReport = false;
                    _clearMixer = true;
                }
            }
        }

        /// <summary>
        /// Handler for a food's selection checkbox. It marks the formulation not optimised,
        /// recolours the row and copies a blend's selection to its members. When the food is
        /// unselected, it also removes the food from the blend being assembled.
        /// </summary>
        private void CheckBoxChanged(object sender, RoutedEventArgs e)
        {
            _supplementFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
            PaintTotalRow();

            // The row is taken from the checkbox's own data context.
            int index = _food.IndexOf((sender as FrameworkElement).DataContext as FoodDTO);
            var dto = _food[index];
            dto.UpdateColors();
            if (dto.Food is Blend && dto.FoodBlend != null)
            {
                foreach (var child in dto.FoodBlend)
                {
                    child.Food.IsSelected = dto.Food.IsSelected;
                    child.UpdateColors();
                }
            }

            if (!_food[index].Food.IsSelected)
            {
                // Relies on the checkbox's parent DockPanel holding the food's element at child
                // position 2; changing that XAML layout breaks this call.
                _formulationnFormPage.RemoveOfBlend((((sender as CheckBox).Parent as DockPanel).Children[2] as FrameworkElement), _food[index]);
            }

            _mainWindow.IsChanged = true;
            // Takes the mixer off the report, as a share edit does, but without setting
            // _clearMixer.
            _supplementFormulationn.MixerIsOnReport = false;
        }

        /// <summary>
        /// Runs the optimiser over the current rows and nutrients, then refreshes the view. The
        /// current footer and status are first copied into the "previous" fields so the two runs
        /// can be compared side by side.
        /// </summary>
        public void Optimize()
        {
            txt_formulationnEnum_old.Text = OptimizationStatus.Previous.GetDisplayName();
            footer_value_mn_old.Text = footer_value_mn.Text;
            footer_supplement_percent_old.Text = footer_supplement_percent.Text;
            footer_mix_old.Text = footer_mix.Text;
            footer_ms_old.Text = footer_ms.Text;

            FormUtil.SetCursor(Cursors.Wait);
            OptimizationDTO optimizationDTO = null;
            try
            {
                // Builds the optimiser input from the grid rows and nutrient dictionary. A failure
                // here or in the service is shown in a dialog, and the refresh below still runs.
                optimizationDTO = OptimizationParser.ToOptimizationDTO(_food, _nutrient, FormulationnEnum.Supplement, MainWindow.User);
                _optimizationService.Optimize(optimizationDTO, FormulationnEnum.Supplement);
                UpdateToolTip();

            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(ex, _mainWindow);
                exceptionHandler.ShowDialog();
            }
            finally
            {
                // Window opacity and cursor are restored whether or not the optimiser failed.
                _mainWindow.Opacity = 1;
                FormUtil.SetCursor(null);
            }

            // Recomputes blend totals, then the attributes of every food and blend member in
            // _childrenIndex (whose keys run from 0 to Count - 1), then recolours each row.
            if (_food != null && _supplementFormulationn != null && _supplementFormulationn.Food != null)
            {
                _supplementFormulationn.UpdateBlendAttributes(false);
                for (var foodIndex = 0; foodIndex < _childrenIndex.Count; foodIndex++)
                {
                    var index = _childrenIndex[foodIndex].Item1;
                    var subIndex = _childrenIndex[foodIndex].Item2;

                    _supplementFormulationn.UpdateFoodAttributes(index, subIndex);

                }

                for (var i = 0; i < _food.Count(); i++)
                {
                    _food[i].UpdateColors();
                }
            }

            // Without a result the status is left as it was. Otherwise Optimal and every other
            // quality map to the two optimised states.
            if (optimizationDTO != null && optimizationDTO.Result != null)
            {
                if (optimizationDTO.Result.Quality == OptimizationQualityEnum.Optimal)
                {
                    _supplementFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Optmized;
                }
                else
                {
                    _supplementFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Error;
                }
            }

            UpdateTotals();
            UpdateNutrientsList();
            PaintTotalRow();
            // Set even when the optimiser failed, so the next Save passes true to Formulate.
            _clearMixer = true;
        }

        /// <summary>
        /// Colours the footer from the share total and the status. Shares are rounded to 3 places
        /// before the test: 99.9996 counts as 100, while 99.9994 (rounded to 99.999) paints the
        /// share cell red and the row neutral whatever the status.
        /// </summary>
        public void PaintTotalRow()
        {
            if (Math.Round(_supplementFormulationn.SumSupplementPercent(), 3) != 100)
            {
                PaintTotalRow(Brushes.Transparent, Brushes.Black);
                footer_supplement_percent.Foreground = Brushes.White;
                footer_supplement_percent.Background = Brushes.Red;
            }
            else
            {
                footer_supplement_percent.Background = Brushes.Transparent;
                footer_supplement_percent.Foreground = Brushes.Black;

                // At 100 %: green when optimised, red on error, neutral when not optimised. Any
                // other status leaves the row colours as they were.
                if (_supplementFormulationn.FormulationnStatusType == FormulationnStatusTypeEnum.Optmized)
                {
                    PaintTotalRow(Brushes.Green, Brushes.White);
                }
                else if (_supplementFormulationn.FormulationnStatusType == FormulationnStatusTypeEnum.Error)
                {
                    PaintTotalRow(Brushes.Red, Brushes.White);
                }
                else if (_supplementFormulationn.FormulationnStatusType == FormulationnStatusTypeEnum.Not_Optmized)
                {
                    PaintTotalRow(Brushes.Transparent, Brushes.Black);
                }
            }
        }

        /// <summary>
        /// Refreshes totals so humidity is current, turns changed nutrient limits into
        /// restrictions, and hands the formulation to the service together with _clearMixer. The
        /// unsaved flag is cleared only after Formulate returns, so an exception from it leaves the
        /// window marked as changed.
        /// </summary>
        public void Save(bool isValidate = true)
        {
            UpdateTotals();
            this.BindRestrictionFormulation(_nutrient);

            _supplementFormulationnService.Formulate(_supplementFormulationn, _clearMixer, isValidate);

            PaintTotalRow();
            _mainWindow.IsChanged = false;
        }

        /// <summary>
        /// Relaciona na formulacao cada restricao de nutriente alterada
        /// </summary>
        /// <param name="nutrient"></param>
        private void BindRestrictionFormulation(IDictionary<string, Nutrient> nutrient)
        {            
            // Rebuilt from scratch on each save, so only limits that differ from their defaults at
            // this moment are kept.
            _supplementFormulationn.Restriction = new Dictionary<int, Restriction>();
            foreach (var pair in nutrient)
            {
                Nutrient nutrientItem = pair.Value;
                var restriction = new Restriction();
                // Nutrients without a restriction record are skipped, even when their limits were
                // edited.
                if (nutrientItem.Restriction != null)
                {
                    // Example: if only Max changed, there is one entry of type Max. If both
                    // changed, the Max branch adds the object; the Min branch then sets Min on
                    // that same object, finds the key and sets the type to MinMax, so the entry
                    // holds both limits.
                    if (nutrientItem.Max != nutrientItem.MaxDefault)
                    {
                        restriction.RestrictionValueType = RestrictionValueTypeEnum.Max;
                        restriction.Max = nutrientItem.Max;
                        if (_supplementFormulationn.Restriction.ContainsKey(nutrientItem.Restriction.Id))
                        {
                            _supplementFormulationn.Restriction[nutrientItem.Restriction.Id].RestrictionValueType = RestrictionValueTypeEnum.MinMax;
                        }
                        else
                        {
                            _supplementFormulationn.Restriction.Add(nutrientItem.Restriction.Id, restriction);
                        }
                    }
                    if (nutrientItem.Min != nutrientItem.MinDefault)
                    {
                        restriction.RestrictionValueType = RestrictionValueTypeEnum.Min;
                        restriction.Min = nutrientItem.Min;
                        if (_supplementFormulationn.Restriction.ContainsKey(nutrientItem.Restriction.Id))
                        {
                            _supplementFormulationn.Restriction[nutrientItem.Restriction.Id].RestrictionValueType = RestrictionValueTypeEnum.MinMax;
                        }
                        else
                        {
                            _supplementFormulationn.Restriction.Add(nutrientItem.Restriction.Id, restriction);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation before deleting the selected row's food. The Yes button goes to
        /// DeleteBlendYes for a blend and to DeleteFoodYes otherwise, and the food is kept in
        /// _foodSelected for that handler.
        /// </summary>
        private void DeleteFood(object sender, RoutedEventArgs e)
        {
            try
            {
                _foodSelected = (dg_food.SelectedItem as FoodDTO).Food;
                if (_foodSelected is Blend)
                {
                    _dp = new DialogPage(DialogTypeEnum.ConfirmWarning, "Tem certeza que deseja excluir este blend?", _mainWindow);
                    _dp.bt_Yes.Click += DeleteBlendYes;
                }
                else if (_foodSelected != null)
                {
                    _dp = new DialogPage(DialogTypeEnum.ConfirmWarning, "Tem certeza que deseja excluir este alimento?", _mainWindow);
                    _dp.bt_Yes.Click += DeleteFoodYes;
                }
                _dp.bt_No.Click += DeleteNo;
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
        /// Closes the dialog and leaves the blend's deletion to the form page.
        /// </summary>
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
            _formulationnFormPage.DeleteBlend(_foodSelected as Blend);
        }

        /// <summary>
        /// Removes the kept food from the formulation, rebuilds rows, totals and nutrients, and
        /// marks the formulation not optimised. It then clears any blend being assembled and shows
        /// a success dialog; any failure is shown by the exception dialog instead.
        /// </summary>
        private void DeleteFoodYes(object sender, RoutedEventArgs e)
        {
            try
            {
                _dp._dialogUtil.CloseDialog();
                PaintTotalRow(Brushes.Transparent, Brushes.Black);
                _supplementFormulationn.Food.Remove(_foodSelected);
                UpdateFoodList();
                UpdateTotals();
                UpdateNutrientsList();
                _supplementFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                PaintTotalRow();
                _formulationnFormPage.ClearBlend();
                DialogPage dp = new DialogPage(DialogTypeEnum.Success, "Alimento excluído com sucesso!", _mainWindow);
                dp.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(ex, _mainWindow);
                exceptionHandler.ShowDialog();
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Only closes the dialog; nothing in the formulation changes.
        /// </summary>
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

        /// <summary>
        /// Stores the show-all flag and redraws the nutrient grid if a formulation is loaded.
        /// </summary>
        public void ShowAllNutrients(bool value)
        {
            _showAllNutrients = value;
            if (this._supplementFormulationn != null)
            {
                UpdateNutrientsList();
            }
        }

        private void UpdateNutrientsList()
        {
            if (_nutrient != null)
            {
                // Every result starts at 0, so nutrients absent from the food mix show 0 instead
                // of a stale value.
                _nutrient.Values.ToList().ForEach(n => n.Result = 0);
                IDictionary<string, Nutrient> nutrientResult = _supplementFormulationn.GetNutrientResult();
                // Results and restrictions are merged only after ShowRestriction has loaded the
                // restrictions and the formulation returned results.
                if (_nutrientRestriction != null && nutrientResult != null)
                {
                    _nutrientService.GetNutrientList(_nutrient, _nutrientRestriction, nutrientResult);
                }
                // Humidity comes from the food totals rather than the nutrient results, so it is
                // written after the merge and takes precedence.
                if (_nutrient != null && _nutrient.ContainsKey("Umidade (%)"))
                {
                    _nutrient["Umidade (%)"].Result = _sumHumidity;
                }
                
                dg_nutrient.ItemsSource = _nutrientService.GetItemSource(_nutrient, _showAllNutrients, MainWindow.User, _supplementFormulationn);
            }
        }

        /// <summary>
        /// Rebuilds the food rows from the model, which drops any expanded member rows, and
        /// recomputes the row-to-food map.
        /// </summary>
        public void UpdateFoodList()
        {
            _food = new System.Collections.ObjectModel.ObservableCollection<FoodDTO>(FoodDTOParser.Parse(_supplementFormulationn.Food, MainWindow.User.Profile, FormulationnEnum.Supplement));
            dg_food.ItemsSource = _food;

            //Relacionar o indice do datagrid com o indice do array de alimentos.
            _childrenIndex = new Dictionary<int, Tuple<int, int?>>();
            int dtoIndex = 0;
            int foodIndex = 0;
            // Example: foods A, blend B with members B1 and B2, then C give 0→(0,null),
            // 1→(1,null), 2→(1,0), 3→(1,1), 4→(2,null). Member rows take the indices right after
            // their blend.
            foreach (var food in _food) // first-level foods
            {
                _childrenIndex.Add(dtoIndex, new Tuple<int, int?>(foodIndex, null));
                dtoIndex++;

                if (food.FoodIsBlend) // foods blend
                {
                    int? subFoodIndex = 0;
                    foreach (var subItem in food.FoodBlend) // foods not blends of second level
                    {
                        _childrenIndex.Add(dtoIndex, new Tuple<int, int?>(foodIndex, subFoodIndex));

                        subFoodIndex = subFoodIndex + 1;
                        dtoIndex++;
                    }
                }
                foodIndex++;
            }

            // Tooltips are reapplied to the rebuilt rows.
            UpdateToolTip();
        }

        /// <summary>
        /// Shows the reduced-cost marker on each row whose ReduceCost quantity is above 0. Rows at
        /// 0 or without a value keep their current visibility.
        /// </summary>
        public void UpdateReducedCost()
        {
            foreach (var dto in _food)
            {
                if (dto.Food != null && dto.Food.FoodAttribute != null && dto.Food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.ReduceCost))
                {
                    if (dto.Food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].Quantity != null && dto.Food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].Quantity > 0)
                    {
                        dto.VisibilityReduceCost = true;
                        dto.UpdateVisibilityReduceCost();
                    }
                }
            }
        }

        /// <summary>
        /// Manual formulation only hides the reduced-cost markers.
        /// </summary>
        private void ManualFormulation()
        {
            RemoveReducedCost();
        }

        /// <summary>
        /// Hides the marker on every row that has a ReduceCost attribute, whatever its value.
        /// </summary>
        private void RemoveReducedCost()
        {
            foreach (var food in _food)
            {
                if (food.Food != null && food.Food.FoodAttribute != null && food.Food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.ReduceCost))
                {
                    food.VisibilityReduceCost = false;
                    food.UpdateVisibilityReduceCost();
                }
            }
        }

        /// <summary>
        /// Atualiza a lista de restricoes a partir da formulacao selecionada na tela
        /// </summary>
        public void ShowRestriction()
        {
            // Nutritionist users get the Coordinator profile's default restrictions.
            var profileId = (MainWindow.User.Profile == ProfileEnum.Nutritionist ? ProfileEnum.Coordinator : MainWindow.User.Profile);
            // Each restriction for the profile and this formulation becomes a Nutrient keyed by
            // its column name; Dictionary.Add throws if two share a name.
            var restrictionList = _restrictionSupplementDefaultRepository.List(profileId, _supplementFormulationn);

            _nutrientRestriction = new Dictionary<string, Nutrient>();
            foreach (var restriction in restrictionList)
            {
                Nutrient nutrient = restriction.Value.ToNutrient();
                _nutrientRestriction.Add(nutrient.ColumnName, nutrient);
            }

            // Redraws so the new limits are merged with the current results.
            UpdateNutrientsList();
        }

        /// <summary>
        /// Copies edited values from a food onto the formulation's matching instance, found by Id,
        /// then recalculates everything. If no Id matches, the index stays 0 and the first food
        /// receives the values.
        /// </summary>
        public void UpdateFoodNutrient(Food food)
        {
            // Any blend being assembled is cleared first.
            _formulationnFormPage.ClearBlend();
            int foodIndex = 0;
            for (int i = 0; i < _supplementFormulationn.Food.Count; i++)
            {
                if (_supplementFormulationn.Food.ElementAt(i).Id == food.Id)
                {
                    foodIndex = i;
                    break;
                }
            }
            // Price, dry matter, nutrients and display name are copied onto the formulation's own instance.
            // The list is then re-sorted and everything recalculated.
            var tmp = _supplementFormulationn.Food.ElementAt(foodIndex);
            tmp.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterValue, food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue]);
            tmp.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatter, food.FoodAttribute[FoodAttributeTypeEnum.DryMatter]);
            tmp.Nutrient = food.Nutrient;
            tmp.ViewerName = food.ViewerName;
            _supplementFormulationn.FoodOrderBy();

            // Attributes are recomputed after sorting, then the rows are rebuilt in the new order.
            _supplementFormulationn.UpdateFoodAttributes();
            UpdateFoodList();
            UpdateTotals();
            UpdateNutrientsList();

            _supplementFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
            PaintTotalRow();
        }

        /// <summary>
        /// Works out the product type from the period, category and consumption (cast to int) and
        /// stores it on the formulation. It then builds the PDF report data from the formulation,
        /// the live nutrient dictionary and the current user.
        /// </summary>
        public Domain.DTO.BasePDFReportDTO ExportReport()
        {
            _supplementFormulationn.SupplementProductType = _supplementFormulationnService.GetProductType(_supplementFormulationn.PeriodFormulationn, _supplementFormulationn.SupplementCategory, (int)_supplementFormulationn.Consumption);
            return new SupplementFormulationnPDFReportDTO(_supplementFormulationn, _nutrient, MainWindow.User);
        }

        /// <summary>
        /// Returns the same dictionary instance this control keeps updating, not a copy.
        /// </summary>
        public IDictionary<string, Nutrient> GetNutrientFormulationn()
        {
            return _nutrient;
        }

        #region total pnl_total
        /// <summary>
        /// Sets the foreground of every TextBlock in the total panel's logical tree, plus the
        /// panel's background.
        /// </summary>
        private void PaintTotalRow(Brush background, Brush foreground)
        {
            PageUtil.GetLogicalChildCollection<TextBlock>(pnl_total).ToList().ForEach(f => f.Foreground = foreground);
            pnl_total.Background = background;
        }
        #endregion

        #region Double click in food name
        /// <summary>
        /// Starts the 300 ms timer and remembers the clicked element. The tick handler performs the
        /// single-click action unless FoodName_Click stops the timer first.
        /// </summary>
        private void FoodBlend_Click(object sender, RoutedEventArgs e)
        {
            _myClickWaitTimer.Start();
            _myClickWaitTimer.Tag = sender;
        }
        /// <summary>
        /// Cancels the pending single-click action and opens the nutrient editor for the selected
        /// food; member rows of a blend do not open it.
        /// </summary>
        private void FoodName_Click(object sender, MouseButtonEventArgs e)
        {
            _myClickWaitTimer.Stop();
            e.Handled = true;

            int index = dg_food.SelectedIndex;

            // The grid's selected index is used as the _food index, which holds because _food is
            // the grid source.
            if (!_food[index].FoodBelongToBlend())
            {
                INutrientFormPage nutrientFormPage = new NutrientFormPage(this, _supplementFormulationn);
                nutrientFormPage.SetServices(_foodNutrientService, _nutrientRepository, _foodDefaultRepository, _nutrientService);
                ((IWindow)nutrientFormPage).SetMainWindow(_mainWindow);
                // The formulation's own food is found by its Unique value, so the editor works on
                // that instance. SingleOrDefault gives null if none matches and throws if several
                // match.
                nutrientFormPage.SetFood(_supplementFormulationn.Food.Where(f => f.Unique() == _food[index].Food.Unique()).SingleOrDefault(), _nutrientRestriction);
                nutrientFormPage.ShowDialog();
            }
        }
        #endregion

        #region Show/hide blend

        /// <summary>
        /// Runs 300 ms after a single click that was not cancelled. A blend row toggles its member
        /// rows; any other food is passed to the blend being assembled.
        /// </summary>
        private void MouseWaitTimer_Tick(object sender, EventArgs e)
        {
            _myClickWaitTimer.Stop();
            FrameworkElement fe = (sender as DispatcherTimer).Tag as FrameworkElement;

            //Blend
            var dto = fe.DataContext as FoodDTO;
            if (dto.Food is Blend)
            {
                ShowBlend();
            }
            else
            {
                _formulationnFormPage.SetFoodToBlend(fe, dto);
            }

        }

        /// <summary>
        /// Replaces the member foods in the formulation with the new blend, recomputes attributes,
        /// re-sorts and redraws.
        /// </summary>
        public void BlendSaved(Domain.Models.Blend blend)
        {
            foreach (var food in blend.Food.Values)
            {
                _supplementFormulationn.Food.Remove(food);
            }
            _supplementFormulationn.Food.Add(blend);
            _supplementFormulationn.UpdateFoodAttributes();
            _supplementFormulationn.FoodOrderBy();

            UpdateFoodList();
            UpdateNutrientsList();
            UpdateTotals();
        }

        /// <summary>
        /// Reverses BlendSaved: the member foods are put back as separate foods and the blend is
        /// removed.
        /// </summary>
        public void BlendRemoved(Domain.Models.Blend blend)
        {
            foreach (var food in blend.Food.Values)
            {
                _supplementFormulationn.Food.Add(food);
            }
            _supplementFormulationn.Food.Remove(blend);
            // Recomputes the attributes of the last N positions, N being the member count, which
            // are taken to be the re-added members. For example, with 2 members and 6 foods left,
            // positions 5 and 4 are recomputed.
            for (int i = 1; i <= blend.Food.Values.Count; i++)
            {
                _supplementFormulationn.UpdateFoodAttributes(_supplementFormulationn.Food.Count - i, null);
            }
            _supplementFormulationn.FoodOrderBy();


            UpdateFoodList();
            UpdateNutrientsList();
            UpdateTotals();
        }

        /// <summary>
        /// Expands or collapses the member rows of the clicked blend, using the element stored in
        /// the timer's Tag.
        /// </summary>
        private void ShowBlend()
        {
            int index = _food.IndexOf(((FrameworkElement)_myClickWaitTimer.Tag).DataContext as FoodDTO);

            var blend = _food[index].Food as Blend;
            if (blend != null)
            {
                // Members are sorted descending and each is moved to just below the blend, so the
                // last one moved ends on top. Names C, B, A are inserted as C, then B above it,
                // then A, which shows A, B, C.
                var foods = _food[index].FoodBlend.OrderByDescending(f => f.Food.ViewerName).ToList();

                if (!_food[index].IsShow)
                {
                    foreach (var item in foods)
                    {
                        _food.Add(item);
                        _food.Move(_food.Count - 1, index + 1);
                    }
                    _food[index].IsShow = true;
                }
                else
                {
                    // Removes rows from the bottom up, from index + member count down to index +
                    // 1, so earlier removals do not shift the rows still to be removed. The member
                    // rows must directly follow the blend.
                    for (int i = blend.Food.Count + index; i > index; i--)
                    {
                        _food.RemoveAt(i);
                    }
                    _food[index].IsShow = false;
                }
            }
        }
        #endregion
        

        #region Events in food's datagrid

        /// <summary>
        /// Return or Tab raises LostFocus on the focused element so that its lost-focus handler
        /// commits the value. Any other key marks the row's text as changed and the formulation as
        /// not optimised. Totals are refreshed after every key.
        /// </summary>
        public void DataGridTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                IInputElement focused = Keyboard.FocusedElement;
                focused.RaiseEvent(new RoutedEventArgs(LostFocusEvent, focused));
            }
            else
            {
                var foodDTO = (sender as FrameworkElement).DataContext as FoodDTO;
                for (int i = 0; i < dg_food.Items.Count; i++)
                {
                    if (dg_food.Items[i] == foodDTO)
                    {
                        break;
                    }
                }
                if (foodDTO != null)
                {
                    foodDTO.TextChanged = true;
                }
                _supplementFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                PaintTotalRow();
            }
            UpdateTotals();

            if (e.Key == Key.Return)
            {
                // Return moves focus to the cell below unless the box accepts line breaks.
                if (!(sender as TextBox).AcceptsReturn)
                {
                    PageUtil.MoveToNextUIElement(e, FocusNavigationDirection.Down);
                }
            }
        }

        /// <summary>
        /// When a nutrient restriction cell really changed, marks the formulation not optimised and
        /// the window changed, then clears the change flag.
        /// </summary>
        private void nutrientRestriction_LostFocus(object sender, RoutedEventArgs e)
        {
            var dto = (sender as FrameworkElement).DataContext as NutrientDTO;
            if (dto.IsChanged)
            {
                _supplementFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                PaintTotalRow();
                dto.IsChanged = false;
                _mainWindow.IsChanged = true;
            }
        }


        /// <summary>
        /// Validates the food's minimum through the form page. If the attribute named by the Tag
        /// changed, it then marks the formulation not optimised and the window changed.
        /// </summary>
        private void TextBox_MinLostFocus(object sender, RoutedEventArgs e)
        {
            _formulationnFormPage.ValidMin(sender as TextBox, "12", FoodAttributeTypeEnum.NaturalMatterMin);

            var foodDTO = (sender as FrameworkElement).DataContext as FoodDTO;
            var foodAttributeTypeId = (FoodAttributeTypeEnum)Convert.ToInt32((sender as FrameworkElement).Tag);
            if (foodDTO.Food.FoodAttribute[foodAttributeTypeId].IsChanged)
            {
                _supplementFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                _mainWindow.IsChanged = true;
                PaintTotalRow();
            }
        }

        /// <summary>
        /// Same steps as TextBox_MinLostFocus, for the maximum.
        /// </summary>
        private void TextBox_MaxLostFocus(object sender, RoutedEventArgs e)
        {
            _formulationnFormPage.ValidMax(sender as TextBox, "11", FoodAttributeTypeEnum.NaturalMatterMax);

            var foodDTO = (sender as FrameworkElement).DataContext as FoodDTO;
            var foodAttributeTypeId = (FoodAttributeTypeEnum)Convert.ToInt32((sender as FrameworkElement).Tag);
            if (foodDTO.Food.FoodAttribute[foodAttributeTypeId].IsChanged)
            {
                _supplementFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                _mainWindow.IsChanged = true;
                PaintTotalRow();
            }
        }

        /// <summary>
        /// Validates a nutrient minimum through the form page. On a real change it marks the
        /// formulation not optimised and clears the flag so this happens once per edit.
        /// </summary>
        private void TextBox_NutrientMinLostFocus(object sender, RoutedEventArgs e)
        {
            _formulationnFormPage.ValidMin(sender as TextBox, "2");
            var dto = (sender as FrameworkElement).DataContext as NutrientDTO;
            if (dto.IsChanged)
            {
                _supplementFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                PaintTotalRow();
                _mainWindow.IsChanged = true;
                dto.IsChanged = false;
            }
        }

        /// <summary>
        /// Same steps as the nutrient minimum handler, for the maximum.
        /// </summary>
        private void TextBox_NutrientMaxLostFocus(object sender, RoutedEventArgs e)
        {
            _formulationnFormPage.ValidMax(sender as TextBox, "1");
            var dto = (sender as FrameworkElement).DataContext as NutrientDTO;
            if (dto.IsChanged)
            {
                _supplementFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                PaintTotalRow();
                _mainWindow.IsChanged = true;
                dto.IsChanged = false;
            }
        }

        /// <summary>
        /// Sets each food row's column-1 tooltip to its ReduceCost text, or clears it when there is
        /// none.
        /// </summary>
        public void UpdateToolTip()
        {
            for (var index = 0; index < dg_food.Items.Count; index++)
            {
                DataGridRow datagridRow = (DataGridRow)dg_food.ItemContainerGenerator.ContainerFromIndex(index);
                // A virtualised grid has no container for off-screen rows, so layout is updated
                // and the row is scrolled into view to create one. If it is still null, the row is
                // skipped.
                if (datagridRow == null)
                {
                    dg_food.UpdateLayout();
                    dg_food.ScrollIntoView(dg_food.Items[index]);
                    datagridRow = (DataGridRow)dg_food.ItemContainerGenerator.ContainerFromIndex(index);
                }
                if (datagridRow != null)
                {
                    FrameworkElement element = dg_food.Columns[1].GetCellContent(datagridRow);
                    if (element != null)
                    {
                        var dataContext = (FoodDTO)element.DataContext;
                        if (dataContext != null && dataContext.Food != null && dataContext.Food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.ReduceCost) && !String.IsNullOrEmpty(dataContext.Food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].QuantityText))
                        {
                            element.ToolTip = dataContext.Food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].QuantityText;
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
        /// Selecting all the text on focus or mouse capture lets a typed value replace the old one.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        private void TextBox_GotMouseCapture(object sender, MouseEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }
        #endregion

        /// <summary>
        /// Keeps three scroll viewers aligned: scrolling sv3 moves sv1 and sv2, and scrolling
        /// either of the others moves sv3.
        /// </summary>
        private void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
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
    }
}
