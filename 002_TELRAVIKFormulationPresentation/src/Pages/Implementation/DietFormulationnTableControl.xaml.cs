/*
 * Shows one diet formulation in a WPF control made of a food grid, where blend entries can expand
 * to list their items, and a nutrient grid, with footer totals for price, dry matter and share of
 * the diet. SetServices and SetDependencies have to run before SetFormulationn loads a formulation
 * by id into the shared _dietFormulationn. After that, grid handlers change that object and then
 * rebuild the food rows, the totals, the nutrient results and the footer colours, in that order or
 * close to it. The _food rows and the _childrenIndex map are rebuilt together by UpdateFoodList
 * and tie each grid row back to a position in the formulation's food list. Optimize sends the rows
 * and nutrients to the optimization service and refreshes every food from that map, while Save
 * builds restrictions from changed nutrient limits and hands the formulation to the diet service.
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
using Resources.Languages;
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
    /// Interação lógica para FormulationnTableControl.xam
    /// </summary>
    public partial class DietFormulationnTableControl : UserControl, IFormulationnTable
    {
        /// <summary>
        /// Number of decimal places used for the percentage footers, for the diet-share rounding in
        /// UpdateTotals and for zeroing the footers in Clear.
        /// </summary>
        private readonly int _totalDecimalQuantity = 3;

        /// <summary>
        /// The services and repositories below are only stored by SetServices, and the load,
        /// optimize, restriction and save paths read them without checks, so SetServices must come
        /// before SetFormulationn.
        /// </summary>
        private IDietFormulationnService _dietFormulationnService;
        private IDietFormulationnRepository _dietFormulationnRepository;
        private IFoodService _foodNutrientService;
        private INutrientRepository _nutrientRepository;
        private IRestrictionDietDefaultRepository _restrictionDietRespository;
        private INutrientService _nutrientService;
        private IFoodDefaultRepository _foodDefaultRepository;
        /// <summary>
        /// The formulation being edited. SetFormulationn sets it and Clear sets it to null, and
        /// most handlers dereference it directly, so they only work between those two calls.
        /// </summary>
        private DietFormulationn _dietFormulationn;
        /// <summary>
        /// Its IsChanged flag is raised after user edits and cleared by Save, and its Opacity is
        /// set back to 1 when the delete dialogs close.
        /// </summary>
        private MainWindow _mainWindow;
        private EventUtil _eventUtil;
        /// <summary>
        /// Food chosen in DeleteFood and read later by DeleteBlendYes or DeleteFoodYes, once the
        /// user confirms.
        /// </summary>
        private Food _foodSelected;
        /// <summary>
        /// Confirmation dialog opened by DeleteFood; the Yes and No handlers close it through its
        /// _dialogUtil.
        /// </summary>
        private DialogPage _dp;
        private bool _showAllNutrients;
        /// <summary>
        /// Nutrients for the Diet formulation keyed by name, loaded in SetFormulationn; the
        /// "Matéria Seca (%)" entry gets the dry matter sum as its result instead of a computed
        /// value.
        /// </summary>
        private IDictionary<string, Nutrient> _nutrient;
        /// <summary>
        /// Restriction defaults built by ShowRestriction and keyed by ColumnName; while this is
        /// null, UpdateNutrientsList does not pass the formulation's nutrient results to the
        /// service.
        /// </summary>
        private IDictionary<string, Nutrient> _nutrientRestriction;
        /// <summary>
        /// Rows bound to dg_food: one per top-level entry, plus the items of an expanded blend,
        /// which ShowBlend inserts right below it.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<FoodDTO> _food;
        private IOptimizationService _optimizationService;
        /// <summary>
        /// Dry matter total from the last UpdateTotals call, rounded to 8 decimals;
        /// UpdateNutrientsList copies it into the dry matter nutrient row.
        /// </summary>
        private double _sumDryMatter;
        private IFormulationnFormPage _formulationnFormPage;
        /// <summary>
        /// Maps a running row number to a pair: the position in the formulation's food list, and
        /// the item index inside a blend, or null for the entry itself. For foods A, blend B with
        /// two items, and C, the map is 0→(0,null), 1→(1,null), 2→(1,0), 3→(1,1), 4→(2,null).
        /// </summary>
        private IDictionary<int, Tuple<int, int?>> _childrenIndex;
        /// <summary>
        /// Tells a single click from a double click on the blend/name cell: FoodBlend_Click starts
        /// it, FoodName_Click stops it, and only a tick that survives runs the single-click action.
        /// </summary>
        private DispatcherTimer _myClickWaitTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher.CurrentDispatcher);
        /// <summary>
        /// Passed to Formulate by Save. SetFormulationn resets it to false; Optimize, and edits to
        /// price or maximum in UpdateDataGrid, set it to true.
        /// </summary>
        private bool _clearMixer;

        /// <summary>
        /// Método construtor do UserControl DietFormulationnTableControl para Formulação
        /// Inicializa componentes.
        /// </summary>
        public DietFormulationnTableControl()
        {
            InitializeComponent();

            // Replaces any merged dictionaries with the current language dictionary, so the
            // control's strings come from that one language.
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);

            // The window a second click has to arrive in for FoodName_Click to cancel the pending
            // single-click action in MouseWaitTimer_Tick.
            _myClickWaitTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);//300 milliseconds wait timer
            _myClickWaitTimer.Tick += new EventHandler(MouseWaitTimer_Tick);
            _myClickWaitTimer.Stop();
        }

        /// <summary>
        /// Método para inicializar os serviços que a página utilizará.
        /// </summary>
        /// <param name="foodNutrientService">IFoodNutrientService foodNutrientService é serviço que gerencia alimentos.</param>
        /// <param name="nutrientRepository">INutrientRepository nutrientRepository</param>
        /// <param name="dietFormulationnService">IDietFormulationService dietFormulationnService é o serviço que gerencia as dietas.</param>
        public void SetServices(IDietFormulationnRepository dietFormulationnRepository, IDietFormulationnService dietFormulationnService,
                IRestrictionDietDefaultRepository restrictionDietRespository, IFoodService foodNutrientService,
                INutrientRepository nutrientRepository, INutrientService nutrientService, IOptimizationService optimizationService,
                IFormulationnFormPage formulationnFormPage, IFoodDefaultRepository foodDefaultRepository)
        {
            this._foodNutrientService = foodNutrientService;
            this._dietFormulationnRepository = dietFormulationnRepository;
            this._dietFormulationnService = dietFormulationnService;
            this._restrictionDietRespository = restrictionDietRespository;
            this._nutrientRepository = nutrientRepository;
            this._nutrientService = nutrientService;
            this._optimizationService = optimizationService;
            this._formulationnFormPage = formulationnFormPage;
            this._foodDefaultRepository = foodDefaultRepository;
        }

        /// <summary>
        /// Método utilizado para inicializar a página e efetuar o carregamento das informações no grid de alimentos
        /// e nutriente sconforme a formulação passada como parâmetro.
        /// </summary>
        /// <param name="id">int id no parâmetro indica a formulação a ser carregada na grid.</param>
        /// <returns>Yes retorna a formulação que foi atualizada.</returns>
        public Formulationn SetFormulationn(int id)
        {
            // A freshly loaded formulation starts with no pending mixer clear.
            _clearMixer = false;

            // Resets the footer to neutral colours before anything is loaded, so no colour from
            // the previous formulation remains.
            PaintTotalRow(Brushes.Transparent, Brushes.Black);
            txt_formulationnEnum.Text = OptimizationStatus.Current.GetDisplayName();
            
            // Attributes are computed before the rows are built, because UpdateFoodList reads
            // consumption values from the formulation.
            _dietFormulationn = _dietFormulationnRepository.GetById(id);
            _dietFormulationn.UpdateFoodAttributes();
            _nutrient = _nutrientRepository.GetAll(FormulationnEnum.Diet);
            // Rows and _childrenIndex come first; UpdateReducedCost below walks _food, and
            // PaintTotalRow reads the diet share computed by UpdateTotals.
            UpdateFoodList();
            UpdateNutrientsList();
            UpdateTotals();
            // The control becomes visible here and is collapsed again by Clear.
            Visibility = Visibility.Visible;
            UpdateReducedCost();
            PaintTotalRow();
            return _dietFormulationn;
        }

        /// <summary>
        /// Set Dependences
        /// </summary>
        public void SetDependencies(MainWindow mainWindow, EventUtil eventUtil)
        {
            _mainWindow = mainWindow;
            _eventUtil = eventUtil;
            // Both grids are registered with the shared event helper once, when the dependencies
            // are set.
            _eventUtil.AddDataGrid(dg_food, true);
            _eventUtil.AddDataGrid(dg_nutrient, true);
        }

        /// <summary>
        /// Método que serve para inicializar lista de alimentos que foram selecionados. 
        /// </summary>
        /// <param name="foodSelected">ICollection foodSelected é coleção de alimentos.</param>
        public void SetFoodSelected(ICollection<Food> foodSelected)
        {
            // Foods that already carry attributes, such as those already in the formulation, are
            // kept as they are; only foods with no attributes get defaults.
            foreach (var food in foodSelected)
            {
                if (food.FoodAttribute == null || food.FoodAttribute.Count == 0)
                {
                    // A newly added food starts checked, so it takes part in the formulation.
                    food.IsSelected = true;
                    food.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                    // The library holds no price, so the price starts empty for the user to type.
                    food.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterValue, new FoodAttribute());
                    // The share in the diet starts at 0 for a newly added food.
                    food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatterFormulationn, 0d);

                    FoodAttribute dryMatter;
                    // The library's dry matter default becomes the food's dry matter. If the
                    // default exists but its Quantity is null, .Value throws
                    // InvalidOperationException; a food with no default gets an empty attribute.
                    if (food.FoodDefaultAttribute.TryGetValue(FoodDefaultAttributeTypeEnum.DryMatter, out dryMatter))
                    {
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatter, (double)dryMatter.Quantity.Value);
                    }
                    else
                    {
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatter, new FoodAttribute());
                    }

                    // The library's diet limits become the food's limits and are also kept as the
                    // defaults the limits go back to; a food without one has no limit.
                    FoodAttribute dietMin;
                    if (food.FoodDefaultAttribute.TryGetValue(FoodDefaultAttributeTypeEnum.DietMin, out dietMin))
                    {
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatterMin, (double)dietMin.Quantity.Value);
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatterMinDefault, (double)dietMin.Quantity.Value);
                    }
                    else
                    {
                        // With no library minimum, the food gets an empty minimum and no
                        // DryMatterMinDefault is stored; the maximum below works the same way.
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatterMin, new FoodAttribute());
                    }

                    FoodAttribute dietMax;
                    if (food.FoodDefaultAttribute.TryGetValue(FoodDefaultAttributeTypeEnum.DietMax, out dietMax))
                    {
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatterMax, (double)dietMax.Quantity.Value);
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatterMaxDefault, (double)dietMax.Quantity.Value);
                    }
                    else
                    {
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatterMax, new FoodAttribute());
                    }

                    // Runs after price and dry matter are set, because the dry matter value is
                    // derived from both.
                    food.UpdateDryMatterValue();
                }
            }
            // The passed collection replaces the whole food list, so any food left out of it is
            // dropped from the formulation.
            _dietFormulationn.Food = foodSelected;
            // Sorted before the rows are rebuilt, so the positions in _childrenIndex follow the
            // sorted order.
            _dietFormulationn.FoodOrderBy();
            UpdateFoodList();
            // Changing the foods invalidates any earlier optimization.
            _dietFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
            PaintTotalRow();
        }

        /// <summary>
        /// Método que traz lista de alimentos.
        /// </summary>
        /// <returns>Yes retorna um ICollection[Food] com a lista de alimentos.</returns>
        public ICollection<Food> GetFoodList()
        {
            // Returns the formulation's own collection, so changes made by the caller change the
            // formulation directly.
            return _dietFormulationn.Food;
        }

        /// <summary>
        /// Método chamado pelo Item Formulação quando a página está no DrawerHost para ser fechado.
        /// </summary>
        public void Clear()
        {
            // After this, handlers that use _dietFormulationn fail until SetFormulationn runs
            // again.
            _dietFormulationn = null;
            dg_food.ItemsSource = null;
            dg_nutrient.ItemsSource = null;
            _nutrient = null;
            // Footers go back to zero, and the "_old" copies that Optimize fills are blanked.
            footer_value_mn.Text = string.Format("{0} {1}", StringsWords.Reais, ConvertUtil.ToString(0, 2));
            footer_value_ms.Text = string.Format("{0} {1}", StringsWords.Reais, ConvertUtil.ToString(0, 2));
            footer_ms.Text = string.Format("{0}{1}", ConvertUtil.ToString(0, _totalDecimalQuantity), StringsWords.Porcent);
            footer_ms_diet.Text = string.Format("{0}{1}", ConvertUtil.ToString(0, _totalDecimalQuantity), StringsWords.Porcent);
            footer_mn_diet.Text = string.Format("{0}{1}", ConvertUtil.ToString(0, _totalDecimalQuantity), StringsWords.Porcent);
            txt_formulationnEnum_old.Text = string.Empty;
            footer_value_mn_old.Text = string.Empty;
            footer_value_ms_old.Text = string.Empty;
            footer_ms_old.Text = string.Empty;
            footer_ms_diet_old.Text = string.Empty;
            footer_mn_diet_old.Text = string.Empty;
            Visibility = Visibility.Collapsed;
        }

        private void UpdateTotals()
        {
            // Totals are recomputed on the model first, because every sum below reads them.
            _dietFormulationn.UpdateTotals();
            _sumDryMatter = _dietFormulationn.SumDryMatter();
            // The sum is rounded to 8 decimals before it is shown and before it is copied into the
            // dry matter nutrient row.
            _sumDryMatter = Math.Round(_sumDryMatter, 8);
            footer_value_mn.Text = string.Format("{0} {1}", StringsWords.Reais, ConvertUtil.ToString(_dietFormulationn.SumNaturalMatterValue(), 2));
            footer_value_ms.Text = string.Format("{0} {1}", StringsWords.Reais, ConvertUtil.ToString(_dietFormulationn.SumDryMatterValue(), 2));

            footer_ms.Text = string.Format("{0}{1}", ConvertUtil.ToString(_sumDryMatter, _totalDecimalQuantity), StringsWords.Porcent);
            // The dry matter nutrient row shows this sum rather than a nutrient calculation; the
            // key check skips this when nutrients are not loaded or have no such row.
            if (_nutrient != null && _nutrient.ContainsKey("Matéria Seca (%)"))
            {
                _nutrient["Matéria Seca (%)"].Result = _sumDryMatter;
            }

            // Rounded to _totalDecimalQuantity (3) places, the same precision PaintTotalRow uses
            // when it tests for 100.
            double dietResult = Math.Round(_dietFormulationn.SumDryMatterFormulationn(), _totalDecimalQuantity);
            footer_ms_diet.Text = string.Format("{0}{1}", ConvertUtil.ToString(dietResult, _totalDecimalQuantity), StringsWords.Porcent);
            footer_mn_diet.Text = string.Format("{0}{1}", ConvertUtil.ToString(_dietFormulationn.SumNaturalMatterFormulationn(), _totalDecimalQuantity), StringsWords.Porcent);
            // The form page gets the dry and natural matter totals to show them in its own fields.
            _formulationnFormPage.BindTotals(_dietFormulationn.DryMatterTotal, _dietFormulationn.NaturalMatterTotal);
        }

        /// <summary>
        /// Recarrega/atualiza dados na página, principalmente os DataGrids.
        /// Método que é chamado ao alterar algum valor em um TextBox na Grid de Ingredientes.
        /// É executado ao sair do TextBox, para incrementar informações.
        /// </summary>
        /// <param name="sender">object sender é o parâmetro padrão do sistema para representar quem está chamando a ação.</param>
        /// <param name="e">EventArgs e é o parâmetro padrão do sistema para capturar os argumentos.</param>
        private void UpdateDataGrid(object sender, EventArgs e)
        {
            // The TextBox Tag holds the integer value of the attribute type, which tells which
            // attribute of the row was edited.
            var foodAttribute = (FoodAttributeTypeEnum)Convert.ToInt32((sender as TextBox).Tag);
            var food = (sender as FrameworkElement).DataContext as FoodDTO;
            // Key into _childrenIndex for the edited row, counted among top-level entries and
            // blend items.
            int parentPosition = FoodDTO.RowIndexKey(_food, food);

            // Only an attribute the binding flagged as changed triggers a recalculation; otherwise
            // only the totals are refreshed at the end.
            if (food.Food.FoodAttribute[foodAttribute].IsChanged)
            {
                // The index key counts each top-level entry and all of its blend items, shown or
                // not, in the same way as _childrenIndex is built by UpdateFoodList.
                int parent = _childrenIndex[parentPosition].Item1;
                int? child = _childrenIndex[parentPosition].Item2;
                // Only the edited entry, or blend item, is recomputed, and then the blend-level
                // attributes are recomputed from it.
                _dietFormulationn.UpdateFoodAttributes(parent, child);
                _dietFormulationn.UpdateBlendAttributes(false);
                UpdateTotals();
                // The nutrient list is rebuilt for every attribute except DryMatterMin.
                if (foodAttribute != FoodAttributeTypeEnum.DryMatterMin)
                {
                    UpdateNutrientsList();
                }
                // The flag is cleared so that leaving the box again without an edit does not
                // recalculate.
                food.Food.FoodAttribute[foodAttribute].IsChanged = false;

                // A blend's checked state is copied to each of its items, and their colours are
                // refreshed to match.
                if (food.Food is Blend)
                {
                    if (food.FoodBlend != null)
                    {
                        foreach (var item in food.FoodBlend)
                        {
                            item.Food.IsSelected = food.Food.IsSelected;
                            item.UpdateColors();
                        }
                    }
                }

                _dietFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                PaintTotalRow();
                _mainWindow.IsChanged = true;
                food.UpdateColors();
                // A change to price or maximum marks the mixer data as stale: it is taken off the
                // report and _clearMixer is handed to Formulate on the next Save.
                if (foodAttribute == FoodAttributeTypeEnum.NaturalMatterValue || foodAttribute == FoodAttributeTypeEnum.DryMatterMax)
                {
                    _dietFormulationn.MixerIsOnReport = false;
                    _clearMixer = true;
                }

            }
            // Runs whether or not anything changed, so the footer always reflects the current
            // values.
            UpdateTotals();
        }

        /// <summary>
        /// Recarrega/atualiza dados na página, principalmente os DataGrids.
        /// Método que é chamado ao alterar/marcar os checkboxes na Grid de Alimentos.
        /// Pode ser chamado pelo Evento Checked e UnChecked tornando a variavel IsSelected = true ou false.
        /// </summary>
        /// <param name="sender">object sender é o parâmetro padrão do sistema para representar quem está chamando a ação.</param>
        /// <param name="e">RoutedEventArgs e é o parâmetro padrão do sistema para capturar os argumentos.
        /// Se Unchecked então alimento não participará da formulação.
        /// Se Checked então alimento participará da formulação.</param>
        private void CheckBoxChanged(object sender, RoutedEventArgs e)
        {
            // Any check or uncheck invalidates the optimization before the row is updated.
            _dietFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
            PaintTotalRow();

            // The row is taken from the checkbox's own data context.
            int index = _food.IndexOf((sender as FrameworkElement).DataContext as FoodDTO);
            // IndexOf returns -1 when the data context is not among the rows, and the indexer then
            // throws; the checkbox must belong to a row of _food.
            var food = _food[index];
            food.UpdateColors();

            // As in UpdateDataGrid, a blend's checked state carries over to all of its items.
            if (food.Food is Blend)
            {
                if (food.FoodBlend != null)
                {
                    foreach (var item in food.FoodBlend)
                    {
                        item.Food.IsSelected = food.Food.IsSelected;
                        item.UpdateColors();
                    }
                }
            }

            if (!food.Food.IsSelected)
            {
                // An unchecked food is taken out of the blend being built. The element passed is
                // the third child of the checkbox's parent DockPanel, so the cell template must
                // keep that layout.
                _formulationnFormPage.RemoveOfBlend(((sender as CheckBox).Parent as DockPanel).Children[2] as FrameworkElement, _food[index]);
            }
            _mainWindow.IsChanged = true;
            _dietFormulationn.MixerIsOnReport = false;
        }

        /// <summary>
        /// Método que serve para efetuar a Otimização da Formulação calculadno, efetuando Parser do DietFormulationn 
        /// para OptimizationDTO, e retirando apenas o necessário para o otimizador. Retorna onde existe quantidades e 
        /// sumariza matéria seca de todos os nutrientes.
        /// </summary>
        public void Optimize()
        {
            // Current footers are copied into the "_old" fields and labelled Previous, so results
            // from before and after the run can be compared.
            txt_formulationnEnum_old.Text = OptimizationStatus.Previous.GetDisplayName();
            footer_value_mn_old.Text = footer_value_mn.Text;
            footer_value_ms_old.Text = footer_value_ms.Text;
            footer_ms_old.Text = footer_ms.Text;
            footer_ms_diet_old.Text = footer_ms_diet.Text;
            footer_mn_diet_old.Text = footer_mn_diet.Text;

            // The wait cursor is reset in finally, even when the optimization throws.
            FormUtil.SetCursor(Cursors.Wait);
            OptimizationDTO result = null;
            try
            {                
                // The DTO is built from the displayed rows and nutrients, so blend items inserted
                // by an expanded blend are part of _food at this point.
                result = OptimizationParser.ToOptimizationDTO(_food, _nutrient, FormulationnEnum.Diet, MainWindow.User);
                _optimizationService.Optimize(result, FormulationnEnum.Diet);
                UpdateToolTip();
            }
            catch (Exception ex)
            {                
                var errorMessage = new ExceptionHandler(ex, _mainWindow);
                errorMessage.ShowDialog();
            }
            finally
            {
                FormUtil.SetCursor(null);
            }

            if (_food != null && _dietFormulationn != null && _dietFormulationn.Food != null)
            {
                // Every index entry refreshes one top-level food or one blend item. The keys run
                // from 0 to Count-1 by how UpdateFoodList builds them, so i can be used directly
                // as a key.
                for (int i = 0; i < _childrenIndex.Count; i++)
                {
                    int parent = _childrenIndex[i].Item1;
                    int? child = _childrenIndex[i].Item2;
                    _dietFormulationn.UpdateFoodAttributes(parent, child);
                }
                // Blend-level attributes are recomputed after all their items have been refreshed.
                _dietFormulationn.UpdateBlendAttributes(true);
                for (int i = 0; i < _food.Count; i++)
                {
                    _food[i].UpdateColors();
                }
            }
            
            // The status changes only when a result came back: Optimal becomes Optmized and any
            // other quality becomes Error. If building the DTO threw, result stays null and the
            // status is left as it was.
            if (result != null && result.Result != null)
            {
                if (result.Result.Quality == OptimizationQualityEnum.Optimal)
                {
                    _dietFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Optmized;
                }
                else
                {
                    _dietFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Error;
                }
            }

            UpdateTotals();
            UpdateNutrientsList();
            PaintTotalRow();
            // Set even when the optimization failed, so the next Save always clears the mixer
            // after an attempt.
            _clearMixer = true;
        }

        /// <summary>
        /// Método para indicar se a formulação está em 100% 
        /// e indica qual status pintado no rodapé da página atraves de cores.
        /// </summary>
        public void PaintTotalRow()
        {
            // The diet share, rounded to 3 decimals, must be exactly 100. For example 99.9996
            // rounds to 100.000 and passes, while 99.9994 rounds to 99.999 and turns the diet cell
            // red, whatever the status.
            if (Math.Round(_dietFormulationn.SumDryMatterFormulationn(), 3) != 100)
            {
                PaintTotalRow(Brushes.Transparent, Brushes.Black);
                footer_ms_diet.Foreground = Brushes.White;
                footer_ms_diet.Background = Brushes.Red;
                return;
            }
            else
            {
                footer_ms_diet.Background = Brushes.Transparent;
                footer_ms_diet.Foreground = Brushes.Black;
            }
            // With the share at 100, the colour follows the status: green for Optmized, red for
            // Error, neutral for Not_Optmized. Any other status leaves the panel colours as they
            // were.
            if (_dietFormulationn.FormulationnStatusType == FormulationnStatusTypeEnum.Optmized)
            {
                PaintTotalRow(Brushes.Green, Brushes.White);
            }
            else if (_dietFormulationn.FormulationnStatusType == FormulationnStatusTypeEnum.Error)
            {
                PaintTotalRow(Brushes.Red, Brushes.White);
            }
            else if (_dietFormulationn.FormulationnStatusType == FormulationnStatusTypeEnum.Not_Optmized)
            {
                PaintTotalRow(Brushes.Transparent, Brushes.Black);
            }
        }

        /// <summary>
        /// Método para Efetuar validações e salvamento da formulação através do método Formulate do _dietFormulationService.
        /// </summary>
        public void Save(bool isValidate = true)
        {

            // Totals are refreshed first, so the saved formulation carries current sums. _nutrient
            // must be loaded, because BindRestrictionFormulation walks it.
            UpdateTotals();
            BindRestrictionFormulation(_nutrient);
            _dietFormulationnService.Formulate(_dietFormulationn, _clearMixer, isValidate);
            PaintTotalRow();
            
            // Reached only if Formulate returns; if it throws, the window keeps its
            // unsaved-changes flag.
            _mainWindow.IsChanged = false;
        }

        /// <summary>
        /// Método que monta as restrições da formulação atual a partir dos nutrientes
        /// cujos valores mínimo ou máximo foram alterados.
        /// </summary>
        private void BindRestrictionFormulation(IDictionary<string, Nutrient> nutrient)
        {
            // Restrictions are rebuilt from scratch on every save, so limits set back to their
            // defaults disappear.
            _dietFormulationn.Restriction = new Dictionary<int, Restriction>();
            foreach (KeyValuePair<string, Nutrient> entry in nutrient)
            {
                Nutrient item = entry.Value;
                Restriction itemRestriction = new Restriction();
                // Only nutrients linked to a restriction, and whose max or min differs from its
                // default, produce an entry; the entry is keyed by the restriction id.
                if (item.Restriction != null && item.Max != item.MaxDefault)
                {
                    itemRestriction.RestrictionValueType = RestrictionValueTypeEnum.Max;
                    itemRestriction.Max = item.Max;
                    // When both limits changed, this max pass adds the object with type Max. The
                    // min pass below then sets Min on that same object, finds the key already
                    // present, and marks it MinMax, leaving one entry with both values.
                    if (_dietFormulationn.Restriction.ContainsKey(item.Restriction.Id))
                    {
                        _dietFormulationn.Restriction[item.Restriction.Id].RestrictionValueType = RestrictionValueTypeEnum.MinMax;
                    }
                    else
                    {
                        _dietFormulationn.Restriction.Add(item.Restriction.Id, itemRestriction);
                    }
                }
                if (item.Restriction != null && item.Min != item.MinDefault)
                {
                    itemRestriction.RestrictionValueType = RestrictionValueTypeEnum.Min;
                    itemRestriction.Min = item.Min;
                    // If another nutrient already added an entry with the same restriction id,
                    // this nutrient's value is not stored; only the existing entry's type turns
                    // into MinMax.
                    if (_dietFormulationn.Restriction.ContainsKey(item.Restriction.Id))
                    {
                        _dietFormulationn.Restriction[item.Restriction.Id].RestrictionValueType = RestrictionValueTypeEnum.MinMax;
                    }
                    else
                    {
                        _dietFormulationn.Restriction.Add(item.Restriction.Id, itemRestriction);
                    }
                }
            }
        }

        /// <summary>
        /// Evento de Delete na fórmula.
        /// Após clickar no botão para deletar abre o alerta de confirmação.
        /// </summary>
        /// <param name="sender">object sender é o parâmetro padrão do sistema para representar quem está chamando a ação.</param>
        /// <param name="e">RoutedEventArgs e é o parâmetro padrão do sistema para capturar os argumentos.</param>
        private void DeleteFood(object sender, RoutedEventArgs e)
        {
            try
            {
                // A row must be selected: with no selection, SelectedItem is null, the cast result
                // is dereferenced and throws, and the exception is re-thrown.
                _foodSelected = (dg_food.SelectedItem as FoodDTO).Food;
                // Blends and plain foods get different confirmation texts and Yes handlers; both
                // share DeleteNo.
                if (_foodSelected is Blend)
                {
                    _dp = new DialogPage(DialogTypeEnum.ConfirmWarning, StringsWords.ConfirmDeleteBlend, _mainWindow);
                    _dp.bt_Yes.Click += new RoutedEventHandler(DeleteBlendYes);
                }
                else if (_foodSelected != null)
                {
                    _dp = new DialogPage(DialogTypeEnum.ConfirmWarning, StringsWords.ConfirmDeleteFood, _mainWindow);
                    _dp.bt_Yes.Click += new RoutedEventHandler(DeleteFoodYes);
                }
                _dp.bt_No.Click += new RoutedEventHandler(DeleteNo);
                _dp.ShowDialog();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The main window's opacity is set back to 1 whenever this handler exits.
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
            // Reached only if closing the dialog did not throw; removing the blend is left to the
            // form page.
            _formulationnFormPage.DeleteBlend(_foodSelected as Blend);
        }

        private void DeleteFoodYes(object sender, RoutedEventArgs e)
        {
            try
            {
                _dp._dialogUtil.CloseDialog();

                PaintTotalRow(Brushes.Transparent, Brushes.Black);

                // Removed by reference, then rows, totals and nutrients are rebuilt in the same
                // order as on load.
                _dietFormulationn.Food.Remove(_foodSelected);
                UpdateFoodList();
                UpdateTotals();
                UpdateNutrientsList();
                _dietFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                PaintTotalRow();

                // Any blend being assembled is cleared, because the rows it refers to were
                // rebuilt.
                _formulationnFormPage.ClearBlend();

                DialogPage dp = new DialogPage(DialogTypeEnum.Success, StringsWords.SuccessFoodDelete, _mainWindow);
                dp.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionHandler errorMessage = new ExceptionHandler(ex, _mainWindow);
                errorMessage.ShowDialog();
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

        /// <summary>
        /// Método para efetuar a validação da restrição caso tenha excedido/descumprido os nutrientes. 
        /// </summary>
        public void ShowRestriction()
        {
            // The Nutritionist profile reads the Coordinator profile's restriction defaults.
            var profile = MainWindow.User.Profile == ProfileEnum.Nutritionist ? ProfileEnum.Coordinator : MainWindow.User.Profile;
            // Restriction defaults for that profile and this formulation are turned into nutrients
            // keyed by ColumnName; a repeated ColumnName makes Dictionary.Add throw
            // ArgumentException.
            var restriction = _restrictionDietRespository.List(profile, _dietFormulationn);
            _nutrientRestriction = new Dictionary<string, Nutrient>();
            foreach (var entry in restriction)
            {
                Nutrient nutrient = entry.Value.ToNutrient();
                _nutrientRestriction.Add(nutrient.ColumnName, nutrient);
            }
            // From now on, UpdateNutrientsList passes the formulation's results along with these
            // restrictions.
            UpdateNutrientsList();
        }

        /// <summary>
        /// Método para mostrar todos os nutrientes. É chamado pelo IndexPage através do botão txt_all_nutrients.
        /// </summary>
        public void ShowAllNutrients(bool value)
        {
            // The flag is stored even without a formulation and takes effect the next time the
            // nutrient list is built.
            _showAllNutrients = value;
            if (_dietFormulationn != null)
            {
                UpdateNutrientsList();
            }
        }

        /// <summary>
        /// Método para atualizar a lista de nutrientes, chama serviços como o getNutrientList e getItemSource.
        /// </summary>
        private void UpdateNutrientsList()
        {
            // Does nothing until SetFormulationn has loaded the nutrients.
            if (_nutrient != null)
            {
                // Every result is reset to 0 first, so a nutrient missing from the new results
                // does not keep a stale value.
                _nutrient.Values.ToList().ForEach(n => n.Result = 0);
                IDictionary<string, Nutrient> nutrientResult = _dietFormulationn.GetNutrientResult();
                if (_nutrientRestriction != null && nutrientResult != null)
                {
                    // The formulation's results are passed to the service only when restrictions
                    // exist and results were returned; otherwise the results stay at 0 here.
                    _nutrientService.GetNutrientList(_nutrient, _nutrientRestriction, nutrientResult);
                }
                if (_nutrient != null && _nutrient.ContainsKey("Matéria Seca (%)"))
                {
                    // The dry matter row always shows the sum from the last UpdateTotals call.
                    _nutrient["Matéria Seca (%)"].Result = _sumDryMatter;
                }
                dg_nutrient.ItemsSource = _nutrientService.GetItemSource(_nutrient, _showAllNutrients, MainWindow.User, _dietFormulationn);
            }
        }

        /// <summary>
        /// Método para atualizar a lista de alimentos.
        /// </summary>
        public void UpdateFoodList()
        {
            // Rows are rebuilt for the user's profile from the formulation's current order.
            _food = new System.Collections.ObjectModel.ObservableCollection<FoodDTO>(FoodDTOParser.Parse(_dietFormulationn.Food, MainWindow.User.Profile, FormulationnEnum.Diet));
            foreach (var foodDTO in _food)
            {
                // Consumption texts with 3 decimals are filled for each top-level entry and for
                // each item of each blend.
                foodDTO.Food.DMCText = ConvertUtil.ToString(_dietFormulationn.CalcDryMatterConsumption(foodDTO.Food), 3);
                foodDTO.Food.NMCText = ConvertUtil.ToString(_dietFormulationn.CalcNaturalMatterConsumption(foodDTO.Food), 3);
                if (foodDTO.FoodIsBlend)
                {
                    foreach (var itemBlend in foodDTO.FoodBlend)
                    {
                        itemBlend.Food.DMCText = ConvertUtil.ToString(_dietFormulationn.CalcDryMatterConsumption(itemBlend.Food), 3);
                        itemBlend.Food.NMCText = ConvertUtil.ToString(_dietFormulationn.CalcNaturalMatterConsumption(itemBlend.Food), 3);
                    }
                }
            }
            
            dg_food.ItemsSource = _food;
            // The index is rebuilt alongside the rows and counts every blend item, whether the
            // blend is expanded or not.
            _childrenIndex = new Dictionary<int, Tuple<int, int?>>();
            int count = 0;
            int parentPosition = 0;
            foreach (var food in _food)
            {
                _childrenIndex.Add(count, new Tuple<int, int?>(parentPosition, null));
                count++;
                if (food.FoodIsBlend)
                {
                    int? child = 0;
                    foreach (var itemBlend in food.FoodBlend)
                    {
                        _childrenIndex.Add(count, new Tuple<int, int?>(parentPosition, child));
                        // The item index goes up by one per blend item: 0, 1, 2 and so on.
                        child = child == null ? null : child + 1;
                        count++;
                    }
                }
                parentPosition++;
            }
            // Tooltips depend on the rows just bound, so they are refreshed last.
            UpdateToolTip();
        }

        public void UpdateReducedCost()
        {
            // Only turns the reduced-cost mark on, for rows whose ReduceCost quantity is above 0;
            // rows at 0, null or without the attribute are left as they were.
            foreach (var item in _food)
            {
                if (item.Food != null && item.Food.FoodAttribute != null && item.Food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.ReduceCost) && item.Food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].Quantity != null)
                {
                    if (item.Food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].Quantity != null && item.Food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].Quantity > 0)
                    {
                        item.VisibilityReduceCost = true;
                        item.UpdateVisibilityReduceCost();
                    }
                }
            }
        }

        private void ManualFormulation()
        {
            // Manual formulation hides all reduced-cost marks.
            RemoveReducedCost();
        }

        private void RemoveReducedCost()
        {
            // Hides the mark on every row that has a ReduceCost attribute, whatever its value.
            foreach (var item in _food)
            {
                if (item.Food != null && item.Food.FoodAttribute != null && item.Food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.ReduceCost))
                {
                    item.VisibilityReduceCost = false;
                    item.UpdateVisibilityReduceCost();
                }
            }
        }

        public void UpdateFoodNutrient(Food food)
        {
            // The blend being built is cleared first, because the rows are rebuilt below.
            _formulationnFormPage.ClearBlend();
            int position = 0;
            // Finds the first entry whose Id matches the edited food.
            for (int i = 0; i < _dietFormulationn.Food.Count; i++)
            {
                if (_dietFormulationn.Food.ElementAt(i).Id == food.Id)
                {
                    position = i;
                    break;
                }
            }

            Food foodItem = _dietFormulationn.Food.ElementAt(position);
            // Only price, dry matter, nutrients and display name are copied onto the existing
            // entry; its limits and share stay as they were.
            foodItem.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterValue, food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue]);
            foodItem.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatter, food.FoodAttribute[FoodAttributeTypeEnum.DryMatter]);
            foodItem.Nutrient = food.Nutrient;
            foodItem.ViewerName = food.ViewerName;
            // Re-sorted and recomputed before the rows are rebuilt, so _childrenIndex follows the
            // new order.
            _dietFormulationn.FoodOrderBy();
            _dietFormulationn.UpdateFoodAttributes();
            UpdateFoodList();
            UpdateTotals();
            UpdateNutrientsList();
            _dietFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
            PaintTotalRow();
        }

        /// <summary>
        /// Método que retorna objeto para PDFReport. Para exportar informações.
        /// </summary>
        /// <returns>BasePDFReportDTO retorna objeto para PDFReport.</returns>
        public BasePDFReportDTO ExportReport()
        {
            // The report takes the current formulation and nutrient results as they stand.
            return new DietFormulationnPDFReportDTO(_dietFormulationn, _nutrient, MainWindow.User);
        }

        /// <summary>
        /// Método que retorna _nutrient que é um IDictionary[string, Nutrient].
        /// </summary>
        /// <returns>IDictionary[string, Nutrient]</returns>
        public IDictionary<string, Nutrient> GetNutrientFormulationn()
        {
            // Returns the live dictionary, not a copy.
            return _nutrient;
        }

        private void PaintTotalRow(Brush background, Brush foreground)
        {
            // Foreground goes to every TextBlock in the total panel's logical tree, background to
            // the panel itself.
            pnl_total.GetLogicalChildCollection<TextBlock>().ToList().ForEach(f => f.Foreground = foreground);
            pnl_total.Background = background;
        }

        private void FoodBlend_Click(object sender, RoutedEventArgs e)
        {
            //Triggers a timer for the SingleClickCommand or DoubleClickCommand to
            //happen after 300 milliseconds. This is used to know if the user is
            //clicking once or twice and determine the identity of the click
            _myClickWaitTimer.Start();

            // The clicked element is kept on the timer, so the tick handler knows which row was
            // clicked.
            _myClickWaitTimer.Tag = sender;
        }

        private void FoodName_Click(object sender, MouseButtonEventArgs e)
        {
            // Stopping the timer cancels the pending single-click action for this double click.
            _myClickWaitTimer.Stop();

            e.Handled = true;
            // Uses the grid's selected row, which indexes _food because _food is the grid's
            // source; with no selection this is -1 and the indexer throws.
            int index = dg_food.SelectedIndex;
            // Blend items shown under an expanded blend do not open the nutrient form.
            if (!_food[index].FoodBelongToBlend())
            {
                INutrientFormPage nutrientFormPage = new NutrientFormPage(this, _dietFormulationn);
                nutrientFormPage.SetServices(_foodNutrientService, _nutrientRepository, _foodDefaultRepository, _nutrientService);
                nutrientFormPage.SetMainWindow(_mainWindow);
                // The entry is matched by Unique(); SingleOrDefault throws if more than one entry
                // matches.
                nutrientFormPage.SetFood(_dietFormulationn.Food.Where(f => f.Unique() == _food[index].Food.Unique()).SingleOrDefault(), _nutrientRestriction);
                nutrientFormPage.ShowDialog();
            }
        }

        private void MouseWaitTimer_Tick(object sender, EventArgs e)
        {
            // Stopped on the first tick, so the single-click action runs once per click.
            _myClickWaitTimer.Stop();
            var element = (sender as DispatcherTimer).Tag as FrameworkElement;
            FoodDTO food = element.DataContext as FoodDTO;
            // A click on a blend expands or collapses it; a click on a plain food hands it to the
            // form page's blend being built.
            if (food.Food is Blend)
            {
                ShowBlend();
            }
            else
            {
                _formulationnFormPage.SetFoodToBlend(element, food);
            }
        }

        public void BlendSaved(Blend blend)
        {
            // The blend's items leave the top-level list and the blend takes their place, then the
            // list is re-sorted and the rows and index are rebuilt.
            foreach (var food in blend.Food.Values)
            {
                _dietFormulationn.Food.Remove(food);
            }
            _dietFormulationn.Food.Add(blend);
            _dietFormulationn.FoodOrderBy();
            UpdateFoodList();
            UpdateNutrientsList();
            UpdateTotals();
        }

        public void BlendRemoved(Blend blend)
        {
            foreach (var food in blend.Food.Values)
            {
                // Items are added back at the end of the list before the blend is removed. With 3
                // items and N entries afterwards, the loop below refreshes entries N-1, N-2 and
                // N-3.
                _dietFormulationn.Food.Add(food);
            }
            _dietFormulationn.Food.Remove(blend);
            // Refreshes the attributes of the restored items, which are the last entries of the
            // list, before the list is reordered and the index rebuilt.
            for (int i = 1; i <= blend.Food.Values.Count; i++)
            {
                _dietFormulationn.UpdateFoodAttributes(_dietFormulationn.Food.Count - i, null);
            }
            _dietFormulationn.FoodOrderBy();
            UpdateFoodList();
            UpdateNutrientsList();
            UpdateTotals();
        }

        private void ShowBlend()
        {
            // Finds the row of the blend whose element was stored on the timer.
            int index = _food.IndexOf((_myClickWaitTimer.Tag as FrameworkElement).DataContext as FoodDTO);
            var blend = _food[index].Food as Blend;
            if (blend != null)
            {
                // Items sorted by name in descending order are each moved to index+1, so the last
                // one inserted ends up first. Names C, B, A are shown as A, B, C under the blend.
                var foodBlendInformation = _food[index].FoodBlend.OrderByDescending(f => f.Food.ViewerName).ToList();
                if (_food[index].IsShow == false)
                {
                    foreach (var foodSelected in foodBlendInformation)
                    {
                        _food.Add(foodSelected);
                        _food.Move(_food.Count - 1, index + 1);
                    }
                    _food[index].IsShow = true;
                }
                else
                {
                    // Collapsing removes rows index+blend.Food.Count down to index+1, from the
                    // bottom up, so the positions still to remove do not shift.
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
                // Return or Tab raises LostFocus on the focused box, which runs the lost-focus
                // handlers such as UpdateDataGrid without leaving the box.
                var focused = Keyboard.FocusedElement;
                if (focused != null) { focused.RaiseEvent(new RoutedEventArgs(LostFocusEvent, focused)); }
            }
            else
            {
                // Any other key marks the row as being edited and the formulation as not
                // optimized.
                var food = (sender as FrameworkElement).DataContext as FoodDTO;
                if (food != null) { food.TextChanged = true; }
                _dietFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                PaintTotalRow();
            }

            // Totals are refreshed on every key press.
            UpdateTotals();

            // Return moves focus to the cell below, unless the box accepts multi-line input.
            if (e.Key == Key.Return && !((TextBox)sender).AcceptsReturn)
            {
                PageUtil.MoveToNextUIElement(e, FocusNavigationDirection.Down);
            }
        }

        private void TextBox_MinLostFocus(object sender, EventArgs e)
        {
            // The form page validates the entered minimum first; the formulation is marked not
            // optimized only if the attribute was flagged as changed.
            _formulationnFormPage.ValidMin(sender as TextBox, "7", FoodAttributeTypeEnum.DryMatterMin);
            var food = (sender as FrameworkElement).DataContext as FoodDTO;
            var type = (FoodAttributeTypeEnum)Convert.ToInt32((sender as FrameworkElement).Tag);
            if (food.Food.FoodAttribute[type].IsChanged)
            {
                _dietFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                _mainWindow.IsChanged = true;
                PaintTotalRow();
            }
        }

        private void TextBox_MaxLostFocus(object sender, EventArgs e)
        {
            // Same steps as the minimum handler, for the maximum.
            _formulationnFormPage.ValidMax(sender as TextBox, "6", FoodAttributeTypeEnum.DryMatterMax);
            var food = (sender as FrameworkElement).DataContext as FoodDTO;
            var type = (FoodAttributeTypeEnum)Convert.ToInt32((sender as FrameworkElement).Tag);
            if (food.Food.FoodAttribute[type].IsChanged)
            {
                _dietFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                _mainWindow.IsChanged = true;
                PaintTotalRow();
            }
        }

        private void TextBox_NutrientMinLostFocus(object sender, EventArgs e)
        {
            // Nutrient limit boxes clear their changed flag after marking the formulation, so an
            // unchanged later exit does nothing.
            _formulationnFormPage.ValidMin(sender as TextBox, "2");
            var nutrient = (sender as FrameworkElement).DataContext as NutrientDTO;
            if (nutrient.IsChanged)
            {
                _dietFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                PaintTotalRow();
                _mainWindow.IsChanged = true;
                nutrient.IsChanged = false;
            }
        }

        private void TextBox_NutrientMaxLostFocus(object sender, EventArgs e)
        {
            _formulationnFormPage.ValidMax(sender as TextBox, "1");
            var nutrient = (sender as FrameworkElement).DataContext as NutrientDTO;
            if (nutrient.IsChanged)
            {
                _dietFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                PaintTotalRow();
                _mainWindow.IsChanged = true;
                nutrient.IsChanged = false;
            }
        }

        private void nutrientRestriction_LostFocus(object sender, EventArgs e)
        {
            // Restriction cells are not validated; a change only invalidates the optimization and
            // marks the window as changed.
            var nutrient = (sender as FrameworkElement).DataContext as NutrientDTO;
            if (nutrient.IsChanged)
            {
                _dietFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                PaintTotalRow();
                nutrient.IsChanged = false;
                _mainWindow.IsChanged = true;
            }
        }

        public void UpdateToolTip()
        {
            for (int i = 0; i < dg_food.Items.Count; i++)
            {
                // Rows that are virtualized have no container yet; the grid is updated and
                // scrolled to the item so that one is generated, which can leave the grid
                // scrolled.
                DataGridRow row = (DataGridRow)dg_food.ItemContainerGenerator.ContainerFromIndex(i);
                if (row == null)
                {
                    dg_food.UpdateLayout();
                    dg_food.ScrollIntoView(dg_food.Items[i]);
                    row = (DataGridRow)dg_food.ItemContainerGenerator.ContainerFromIndex(i);
                }

                if (row != null)
                {
                    // The tooltip is set on column 1's cell and shows the reduced-cost text, or
                    // nothing when that text is empty.
                    FrameworkElement element = dg_food.Columns[1].GetCellContent(row);
                    if (element != null)
                    {
                        FoodDTO food = row.DataContext as FoodDTO;
                        if (food != null && food.Food != null && food.Food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.ReduceCost) && !string.IsNullOrEmpty(food.Food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].QuantityText))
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
        /// Selecting all text on focus lets typing replace the whole value.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }

        /// <summary>
        /// Also selects all when the box is entered with the mouse.
        /// </summary>
        private void TextBox_GotMouseCapture(object sender, MouseEventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }

        private void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Scrolling sv3 moves sv1 and sv2 to its offsets. Scrolling either of the others moves
            // only sv3, whose own ScrollChanged then brings the remaining viewer along.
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
