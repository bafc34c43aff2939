/*
 * Edits one formulation of one of three kinds (diet, supplement or ration). Each kind has its own
 * table control, and the constructor gives each table its services. SetMainWindow must run before
 * SetFormulationn, because SetFormulationn hands _mainWindow and _eventUtil to the chosen table
 * and binds _mainWindow.Save to this page. SetFormulationn picks the active table, loads the
 * formulation by id, and from then on the save, optimize, report, mixer, food-selection and blend
 * handlers all work through that table. Foods picked for a new blend collect in _blend, and the
 * min/max handlers undo bad entries and show the error in a dialog.
 */
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Formulation.Presentation.Enums;
using TELRAVIK.Formulation.Presentation.Handlers;
using TELRAVIK.Formulation.Presentation.Util;
using TELRAVIK.Infrastructure.Convert;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    /// <summary>
    /// Lógica de interacción para FormulationnFormPage.xaml
    /// </summary>
    public partial class FormulationnFormPage : Page, IFormulationnFormPage, IWindow
    {
        /// <summary>
        /// Set only in SetMainWindow; SetFormulationn and every handler dereference it, so
        /// SetMainWindow has to be called first.
        /// </summary>
        private MainWindow _mainWindow;

        /// <summary>
        /// Kind chosen in SetFormulationn; it decides the diet and non-diet branches in FoodClear
        /// and which repository btn_saveAsFood_Click reads from.
        /// </summary>
        private FormulationnEnum _formulationnEnum;

        /// <summary>
        /// Built in SetMainWindow over grid_main and passed to the active table in SetFormulationn.
        /// </summary>
        private EventUtil _eventUtil;

        /// <summary>
        /// On/off state of the show-all-nutrients button; SetFormulationn sets it back to false
        /// each time it runs.
        /// </summary>
        private bool _showAllNutrients;

        /// <summary>
        /// One of the three child tables, chosen by kind in SetFormulationn; it is null until the
        /// first call, and the handlers assume it is set.
        /// </summary>
        private IFormulationnTable _formulationnTable;

         /// <summary>
         /// Foods gathered for a new blend, keyed by Food.Unique(); SetFormulationn and ClearBlend
         /// replace it with an empty instance.
         /// </summary>
         private Domain.Models.Blend _blend;

        /// <summary>
        /// The formulation the active table loaded; SetTitles stores it, and the save, report,
        /// mixer and blend actions all use it.
        /// </summary>
        private Domain.Models.Formulationn _formulationn;
         
        private readonly ISupplementFormulationnService _supplementFormulationnService;

        private readonly ISupplementFormulationnRepository _supplementFormulationnRepository;

        private readonly IDietFormulationnService _dietFormulationnService;

        private readonly IDietFormulationnRepository _dietFormulationnRepository;

        private readonly IRationFormulationnService _rationFormulationnService;

        private readonly IRationFormulationnRepository _rationFormulationnRepository;

        private readonly IFoodCategoryService _foodCategoryService;

        private readonly IFoodDefaultService _foodDefaultService;

        private readonly IFoodDefaultRepository _foodDefaultRepository;

        private readonly IFoodCategoryRepository _foodCategoryRepository;

        private readonly IFoodService _foodService;

        private readonly IRestrictionDietDefaultRepository _restrictionDietDefaultRepository;

        private readonly IRestrictionRationDefaultRepository _restrictionRationDefaultRepository;

        private readonly IRestrictionSupplementDefaultRepository _restrictionSupplementDefaultRepository;

        private readonly IUserRepository _userRepository;

        private readonly INutrientRepository _nutrientRepository;

        private readonly INutrientService _nutrientService;

        private readonly IOptimizationService _optimizationService;

        private readonly IBlendService _blendService;

        private readonly IFoodUpdateRepository _foodUpdateRepository;

        private readonly IPDFService _pdfService;

        private readonly IMixerService _mixerService;
         
        /// <summary>
        /// Number of decimal places BindTotals uses for the dry and natural matter totals.
        /// </summary>
        private readonly int _totalDecimalQuantity = 3;

        public FormulationnFormPage(IRationFormulationnRepository rationFormulationnRepository,
                                    IRationFormulationnService rationFormulationnService,
                                    IDietFormulationnRepository dietFormulationnRepository,
                                    IDietFormulationnService dietFormulationnService,
                                    ISupplementFormulationnRepository supplementFormulationnRepository,
                                    ISupplementFormulationnService supplementFormulationnService,
                                    IFoodCategoryService foodCategoryService,
                                    IFoodDefaultService foodDefaultService,
                                    IFoodDefaultRepository foodDefaultRepository,
                                    IFoodCategoryRepository foodCategoryRepository,
                                    IRestrictionDietDefaultRepository restrictionDietDefaultRepository,
                                    IRestrictionRationDefaultRepository restrictionRationDefaultRepository,
                                    IRestrictionSupplementDefaultRepository restrictionSupplementDefaultRepository,
                                    IUserRepository userRepository,
                                    IFoodService foodService,
                                    INutrientRepository nutrientRepository,
                                    INutrientService nutrientService,
                                    IOptimizationService optimizationService,
                                    IBlendService blendService,
                                    IFoodUpdateRepository foodUpdateRepository,
                                    IPDFService pdfService,
                                    IMixerService mixerService)
        {
            _rationFormulationnRepository = rationFormulationnRepository;
            _rationFormulationnService = rationFormulationnService;
            _dietFormulationnRepository = dietFormulationnRepository;
            _dietFormulationnService = dietFormulationnService;
            _supplementFormulationnRepository = supplementFormulationnRepository;
            _supplementFormulationnService = supplementFormulationnService;
            _foodCategoryService = foodCategoryService;
            _foodDefaultService = foodDefaultService;
            _foodDefaultRepository = foodDefaultRepository;
            _foodCategoryRepository = foodCategoryRepository;
            _foodService = foodService;
            _restrictionDietDefaultRepository = restrictionDietDefaultRepository;
            _restrictionRationDefaultRepository = restrictionRationDefaultRepository;
            _restrictionSupplementDefaultRepository = restrictionSupplementDefaultRepository;
            _userRepository = userRepository;
            _nutrientRepository = nutrientRepository;
            _nutrientService = nutrientService;
            _optimizationService = optimizationService;
            _blendService = blendService;
            _foodUpdateRepository = foodUpdateRepository;
            _pdfService = pdfService;
            _mixerService = mixerService;

            InitializeComponent();

            // Swaps the page's merged dictionaries for LanguageUtil's dictionary, so localized
            // resources come from the language currently selected.
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
            // Uses PreviewKeyDown because a tunneling event reaches the page before the focused
            // child, so F9 works while a grid cell is being edited.
            PreviewKeyDown += new KeyEventHandler(OnKeyDownHandler);
            Focusable = true;
            Focus();

            // All three tables start collapsed.
            dietFormulationn.Visibility = Visibility.Collapsed;
            rationFormulationn.Visibility = Visibility.Collapsed;
            supplementFormulationn.Visibility = Visibility.Collapsed;

           

            // Each table gets the repository, service and default-restriction repository of its
            // own kind, the same food, nutrient and optimization services as the others, and this
            // page as its host.
            dietFormulationn.SetServices(_dietFormulationnRepository, _dietFormulationnService, _restrictionDietDefaultRepository, _foodService, _nutrientRepository, _nutrientService, _optimizationService, this, _foodDefaultRepository);
            supplementFormulationn.SetServices(_supplementFormulationnRepository, _supplementFormulationnService, _restrictionSupplementDefaultRepository, _foodService, _nutrientRepository, _nutrientService, _optimizationService, this, _foodDefaultRepository);
            rationFormulationn.SetServices(_rationFormulationnRepository, _rationFormulationnService, _restrictionRationDefaultRepository, _foodService, _nutrientRepository, _nutrientService, _optimizationService, this, _foodDefaultRepository);
        }

        /// <summary>
        /// Switches the page to the formulation with this id and kind. The header widgets are set
        /// for the kind, the previous table is cleared, the new table loads the formulation, and
        /// the blend collection is reset. The loaded formulation is then checked, and the result
        /// only affects its status flag. For a diet, the potential average gain label is also
        /// filled in.
        /// </summary>
        public void SetFormulationn(int id, FormulationnEnum formulationnEnum)
        {

            // The blend button stays hidden until EnableBlendButton sees at least two collected
            // foods.
            btn_blend.Visibility = Visibility.Collapsed;
            // A diet shows the matter totals and the gain border and hides save-as-food. Other
            // kinds do the reverse, except the gain border is Hidden, which keeps its layout
            // space, rather than Collapsed.
            if (formulationnEnum == FormulationnEnum.Diet)
            {
                btn_saveFood.Visibility = Visibility.Collapsed;
                skp_MatterTotals.Visibility = Visibility.Visible;
                border_gmd.Visibility = Visibility.Visible;
            }
            else
            {
                btn_saveFood.Visibility = Visibility.Visible;
                skp_MatterTotals.Visibility = Visibility.Collapsed;
                border_gmd.Visibility = Visibility.Hidden;
            }

            // On the first call no table exists yet, so only the button icon changes. On later
            // calls the previous table is told to show fewer nutrients just before it is cleared.
            SetShowAllNutrients(false);
            if (_formulationnTable != null)
            {
                _formulationnTable.Clear();
            }

            _formulationnEnum = formulationnEnum;
            Brush formulationnColor = null;
            // An unknown kind leaves _formulationnTable as the previous, now cleared, table, or
            // null on the first call, and leaves the title brush null.
            switch (_formulationnEnum)
            {
                case FormulationnEnum.Diet:
                    _formulationnTable = dietFormulationn;
                    formulationnColor = (Brush)new BrushConverter().ConvertFromString("#FF3397BB");
                    break;

                case FormulationnEnum.Supplement:
                    _formulationnTable = supplementFormulationn;
                    formulationnColor = (Brush)new BrushConverter().ConvertFromString("#FF37b551");
                    break;

                case FormulationnEnum.Ration:
                    _formulationnTable = rationFormulationn;
                    formulationnColor = (Brush)new BrushConverter().ConvertFromString("#FFfa820f");
                    break;

                default:
                    break;
            }

            // The table loads the formulation by id and returns it; SetTitles then stores it in
            // _formulationn.
            var formulationn = _formulationnTable.SetFormulationn(id);

            // A new page state starts with no foods marked for blending.
            _blend = new Blend();
            _blend.Food = new Dictionary<string, Food>();

            SetTitles(formulationn, formulationnColor);

            // Dependencies are handed over after loading. Binding _mainWindow.Save means a save
            // started from the main window goes through this page's table.
            _formulationnTable.SetDependencies(_mainWindow, _eventUtil);
            _mainWindow.Save = this.Save;
            _formulationnTable.ShowRestriction();

            // A formulation that fails validation is only marked Not_Optmized, not reported.
            // Exceptions other than ValidationException still propagate.
            try
            {
                formulationn.FormulationnIsOk(_formulationnTable.GetNutrientFormulationn(), _formulationnEnum);
            }
            catch (ValidationException)
            {
                formulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;

            }
            // Repainted after the status may have changed to Not_Optmized.
            _formulationnTable.PaintTotalRow();
            if (formulationnEnum == FormulationnEnum.Diet)
            {
                // The cast only holds if the diet table returns a DietFormulationn. The gain is
                // rounded to three decimals, so 0.84567 is shown as 0.846.
                double avg = Math.Round(_dietFormulationnService.GetPotentialAverageGain((DietFormulationn)formulationn), 3);
                lbl_gmd.Content = string.Format("{0} {1}", global::Resources.Languages.StringsWords.PotentialAverageGain, avg);
            }
        }

        /// <summary>
        /// Passes the save to the active table; every save on this page calls it with true.
        /// </summary>
        private void Save()
        {
            _formulationnTable.Save(true);
        }

        /// <summary>
        /// Also stores the formulation for the rest of the page. Formulation.Farm and Farm.Customer
        /// must be non-null for the header labels.
        /// </summary>
        private void SetTitles(Domain.Models.Formulationn formulationn, Brush formulationnColor)
        {
            _formulationn = formulationn;
            lbl_customer.Content = string.Format("{0} /", formulationn.Farm.Customer.Name);
            lbl_farm.Content = string.Format("{0} /", formulationn.Farm.Name);
            lbl_formulationn.Content = formulationn.Name;
            lbl_formulationn.Foreground = formulationnColor;
        }

        /// <summary>
        /// Also creates _eventUtil and wires the menu; both need the main window, so this must run
        /// before SetFormulationn.
        /// </summary>
        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            menu.SetMainWindow(_mainWindow);
            _eventUtil = new EventUtil(grid_main, _mainWindow, 230, false);
        }

        /// <summary>
        /// Goes back to the list page. Any exception is swallowed, so a failed navigation leaves
        /// the user on this page with no message.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _mainWindow.SetContentFormPage<IFormulationnListPage>();                
            }
            catch { }
        }

        /// <summary>
        /// The success dialog only appears if Save returns normally; otherwise the error is shown
        /// instead. Either way, finally sets the main window's opacity back to 1.
        /// </summary>
        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Save();
                var success = new DialogPage(DialogTypeEnum.Success, global::Resources.Languages.StringsWords.SuccessSaveFormulation, _mainWindow);
                success.ShowDialog(); 
            }
            catch (Exception ex)
            {
                var exceptionHandler = new ExceptionHandler(ex, _mainWindow);
                exceptionHandler.ShowDialog();
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Opens the food picker with the table's current food list already marked. This page is
        /// passed in as the receiver of the new selection.
        /// </summary>
        private void btn_food_Click(object sender, RoutedEventArgs e)
        {
            FoodSelectPage foodSelectPage = new FoodSelectPage(_foodCategoryService, _foodDefaultService, _foodDefaultRepository, _foodCategoryRepository, _foodUpdateRepository);
            foodSelectPage.SetMainWindow(_mainWindow);
            foodSelectPage.SetFormulationn(_formulationnEnum, _formulationn);
            foodSelectPage.BindDataGrid();
            foodSelectPage.SetFoodSelected(_formulationnTable.GetFoodList(), this);
            ((IFoodSelectPage)foodSelectPage).ShowDialog();
        }

        /// <summary>
        /// Builds the table's new food list from the picker's choice. New foods come in with Id 0.
        /// An old food matched by Unique() passes its Id, selection, attributes, nutrients and
        /// viewer name to the new one, so saved data survives a reselection. Old plain foods that
        /// were not picked again are dropped. Old blends are kept or split depending on
        /// dicFoodBlend. Afterwards the blend collection is reset and the window is marked as
        /// changed.
        /// </summary>
        public void SetFoodSelected(IDictionary<string, Food> dictFood, IDictionary<string, Food> dicFoodBlend)
        {
            // Stays empty when nothing was picked, so the only foods that can come back are old
            // blends or their parts.
            ICollection<Food> listFood = new List<Food>();
            if (dictFood != null && dictFood.Count > 0)
            {
                // Both arrays are sized before filling. With 5 foods of which 2 are Edited_Food, arrIds
                // gets 3 slots and arrIdsUser 2, filled in one pass.
                int[] arrIds = new int[dictFood.Where(f => f.Value.FoodCategory.FoodCategoryTypeEnum != FoodCategoryTypeEnum.Edited_Food).Count()];
                int[] arrIdsUser = new int[dictFood.Count - arrIds.Length];
                int i1 = 0;
                int j1 = 0;
                foreach (Food f in dictFood.Values)
                {
                    if (f.FoodCategory.FoodCategoryTypeEnum != FoodCategoryTypeEnum.Edited_Food)
                    {
                        arrIds[i1++] = f.Id;
                    }
                    else
                    {
                        arrIdsUser[j1++] = f.Id;
                    }
                }
                // Default (non-user) foods are loaded by id, and the returned collection is then
                // extended with the user foods below.
                listFood = _foodDefaultService.GetById(arrIds);

                // User-edited foods get their quantities and limits reset by FoodClear and are
                // marked selected before they join the list.
                foreach (Food f in _foodService.GetById(arrIdsUser))
                {
                    FoodClear(f);
                    f.IsSelected = true;
                    listFood.Add(f);
                }

                //cleaning food ids
                foreach (Food f in listFood)
                {
                    // Every loaded food starts as unsaved (Id 0). Only foods matched in the next
                    // loop get a stored Id back, and SetFoodToBlend treats Id 0 as not yet saved.
                    f.Id = 0;
                }
            }
            // Old list from the table. Its entries are compared with the new picks, not added
            // directly.
            ICollection<Food> listOldFood = _formulationnTable.GetFoodList();
            if (listOldFood != null)
            {
                foreach (Food food in listOldFood)
                {
                    // Matching uses Unique() because the new foods' ids were just zeroed; if
                    // several foods match, the first one wins.
                    Food newFood = listFood.Where(fo => fo.Unique() == food.Unique()).FirstOrDefault();

                    if (newFood != null)
                    {
                        newFood.Id = food.Id;
                        newFood.IsSelected = food.IsSelected;
                        newFood.FoodAttribute = food.FoodAttribute;
                        newFood.Nutrient = food.Nutrient;
                        newFood.ViewerName = food.ViewerName;
                    }
                    else
                    {
                        // An old non-blend food that was not picked again is left out, so it drops
                        // off the table.
                        if (food is Blend)
                        {
                            // Set to true when any part of this blend is missing from
                            // dicFoodBlend.
                            bool i = false;
                              
                            foreach (var kvFood in ( food as Blend).Food)
                            {
                                string key = kvFood.Key;
                                if (!dicFoodBlend.ContainsKey(key))
                                {
                                    i = true;
                                }
                            }
                            // Example: a blend made of A and B, with dicFoodBlend holding only A,
                            // is dropped and A is added on its own. If dicFoodBlend holds both A
                            // and B, the blend is kept whole.
                            if (i)
                            {
                                foreach (KeyValuePair<string, Food> kvFood in (food as Blend).Food)
                                {
                                    Food f = kvFood.Value;
                                    string key = kvFood.Key;
                                    if (dicFoodBlend.ContainsKey(key))
                                    {
                                        listFood.Add(f);
                                    }
                                }
                            }
                            else
                            {
                                listFood.Add(food);
                            }
                        }
                    }
                }
            }

            // bind food selected
            _formulationnTable.SetFoodSelected(listFood);

            // The collected blend foods pointed at the replaced list, so the collection is emptied
            // and the blend button is hidden again.
            ClearBlend();
            _mainWindow.IsChanged = true;
        }

        /// <summary>
        /// Resets quantities on a food brought in as a user food. A diet clears its share
        /// (DryMatterFormulationn) to 0 and its dry matter min/max to null. Other kinds clear
        /// their share to 0 and the natural matter min/max to null. ReduceCost is always removed.
        /// MixKgDryMatter and MixKg are always present afterwards with quantity 0. A null food or
        /// attribute map is left untouched.
        /// </summary>
        private void FoodClear(Food f)
        {
            if (f != null && f.FoodAttribute != null)
            {
                if (_formulationnEnum == FormulationnEnum.Diet)
                {
                    if (f.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatterFormulationn))
                    {
                        f.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity = 0;
                    }

                    if (f.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatterMin))
                    {
                        f.FoodAttribute[FoodAttributeTypeEnum.DryMatterMin].Quantity = null;
                    }

                    if (f.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatterMax))
                    {
                        f.FoodAttribute[FoodAttributeTypeEnum.DryMatterMax].Quantity = null;
                    }
                }

                if (_formulationnEnum != FormulationnEnum.Diet)
                {
                    if (f.FoodAttribute.ContainsKey(_formulationn.GetFoodAttributeTypeEnumOfFormulationn()))
                    {
                        f.FoodAttribute[_formulationn.GetFoodAttributeTypeEnumOfFormulationn()].Quantity = 0;
                    }

                    if (f.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.NaturalMatterMin))
                    {
                        f.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterMin].Quantity = null;
                    }

                    if (f.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.NaturalMatterMax))
                    {
                        f.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterMax].Quantity = null;
                    }
                }

                if (f.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.ReduceCost))
                {
                    f.FoodAttribute.Remove(FoodAttributeTypeEnum.ReduceCost);
                }

                if (!f.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.MixKgDryMatter))
                {
                    f.FoodAttribute[FoodAttributeTypeEnum.MixKgDryMatter] = new FoodAttribute();
                }
                f.FoodAttribute[FoodAttributeTypeEnum.MixKgDryMatter].Quantity = 0;

                if (!f.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.MixKg))
                {
                    f.FoodAttribute[FoodAttributeTypeEnum.MixKg] = new FoodAttribute();
                }
                f.FoodAttribute[FoodAttributeTypeEnum.MixKg].Quantity = 0;
            }
        }

        /// <summary>
        /// The report data is taken from the table before saving, then the formulation is saved and
        /// every mixer is updated. The viewer only opens if all of these succeed; any failure shows
        /// the error dialog instead.
        /// </summary>
        private void btn_report_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BasePDFReportDTO basePDFReportDTO = _formulationnTable.ExportReport();

                _formulationnTable.Save(true);
                _mixerService.UpdateAllMixer(_formulationn, false, false);

                PDFViewerPage pDFViewerPage = new PDFViewerPage(_pdfService);
                pDFViewerPage.SetMainWindow(_mainWindow);
                pDFViewerPage.SetData(basePDFReportDTO, _formulationn);
                pDFViewerPage.ShowDialog();
            }
            catch (Exception ex)
            {
                var exceptionHandler = new ExceptionHandler(ex, _mainWindow);
                exceptionHandler.ShowDialog();
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        private void btn_show_all_nutrients_Click(object sender, RoutedEventArgs e)
        {
            SetShowAllNutrients(!_showAllNutrients);
        }

        /// <summary>
        /// Stores the flag, swaps the button icon and passes the flag to the active table. The
        /// first child of the button's StackPanel content must be an Image.
        /// </summary>
        private void SetShowAllNutrients(bool value)
        {
            _showAllNutrients = value;
            var image_show_all_nutrients = (btn_show_all_nutrients.Content as StackPanel).Children[0] as Image;

            string imagemOnOff = null;

            if (_showAllNutrients)
            {
                // The icon is changed by rewriting its URI: turning on replaces every "select"
                // with "selected", and turning off does the reverse.
                imagemOnOff = image_show_all_nutrients.Source.ToString().Replace("select", "selected");
            }
            else
            {
                imagemOnOff = image_show_all_nutrients.Source.ToString().Replace("selected", "select");
            }

            image_show_all_nutrients.Source = new BitmapImage(new Uri(imagemOnOff));
            // No table exists yet on the first SetFormulationn call, so only the icon changes
            // then.
            if (_formulationnTable != null)
            {
                _formulationnTable.ShowAllNutrients(_showAllNutrients);
            }
        }

        private void btn_optimize_Click(object sender, RoutedEventArgs e)
        {
            Optimize();
        }

        /// <summary>
        /// Also reached by F9. The window is marked changed and the mixer-on-report flag is cleared
        /// before the table optimizes; then the food list is refreshed and the reduced costs are
        /// updated, in that order.
        /// </summary>
        private void Optimize()
        {
            _mainWindow.IsChanged = true;
            _formulationn.MixerIsOnReport = false;
            _formulationnTable.Optimize();
            _formulationnTable.UpdateFoodList();
            _formulationnTable.UpdateReducedCost();
        }

        /// <summary>
        /// Checks the formulation first, so a ValidationException shows its message and nothing is
        /// saved. After a successful save, the user-food form opens for the current formulation.
        /// </summary>
        private void btn_saveAsFood_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _formulationn.FormulationnIsOk(_formulationnTable.GetNutrientFormulationn(), _formulationnEnum);
                _formulationnTable.Save(true);
                Formulationn newFormulationn = null;

                if (_formulationnEnum == FormulationnEnum.Supplement)
                {
                    newFormulationn = _supplementFormulationnRepository.GetById(((SupplementFormulationn)this._formulationn).SupplementFormulationnId);
                }
                else if (_formulationnEnum == FormulationnEnum.Ration)
                {
                    newFormulationn = _rationFormulationnRepository.GetById(((RationFormulationn)this._formulationn).RationFormulationnId);
                }
                else if (_formulationnEnum == FormulationnEnum.Diet)
                {
                    newFormulationn = _dietFormulationnRepository.GetById((((DietFormulationn)this._formulationn).DietFormulationnId));
                }
                UserFoodFormPage userFoodFormPage = new UserFoodFormPage(this._formulationn, _foodDefaultService, _foodDefaultRepository);
                (userFoodFormPage as IWindow).SetMainWindow(_mainWindow);
                ((IUserFoodFormPage)userFoodFormPage).ShowDialog();
            }
            catch (Exception ex)
            {
                var exceptionHandler = new ExceptionHandler(ex, _mainWindow);
                exceptionHandler.ShowDialog();
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Attaches the current formulation to the collected blend and opens the blend form. Only
        /// when the form returns true is the blend handed to the table and the collection reset.
        /// The total row is repainted in either case.
        /// </summary>
        private void btn_blend_Click(object sender, RoutedEventArgs e)
        {
            _blend.Formulationn = _formulationn;
            BlendFormPage blendFormPage = new BlendFormPage(_blendService, _blend);
            (blendFormPage as IWindow).SetMainWindow(_mainWindow);
            if (((IBlendFormPage)blendFormPage).ShowDialog())
            {
                _formulationnTable.BlendSaved(_blend);
                ClearBlend();
            }
            _formulationnTable.PaintTotalRow();
        }

        /// <summary>
        /// Adds the food to the pending blend, or removes it if it is already there. A food with Id
        /// 0 has never been saved, so the user gets a warning instead. Foods that are unselected,
        /// are blends themselves or already belong to a blend are ignored with no message. The
        /// catch rethrows unchanged, and finally still sets the opacity back.
        /// </summary>
        public void SetFoodToBlend(FrameworkElement frameworkElement, FoodDTO foodDTO)
        {
            try
            {
                Food food = foodDTO.Food;
                if (food.Id == 0)
                {
                    var warning = new DialogPage(DialogTypeEnum.Warning, global::Resources.Languages.StringsWords.MustSaveFormulationBefore, _mainWindow);
                    warning.ShowDialog();
                }
                else if (food.IsSelected && !(food is Blend) && !foodDTO.FoodBelongToBlend())
                {
                    // Example: clicking A once adds it and styles the label as selected; clicking
                    // A again removes it and restores the plain style.
                    if (_blend.Food.ContainsKey(food.Unique()))
                    {
                        _blend.Food.Remove(food.Unique());
                        foodDTO.IsBlend = false;
                        frameworkElement.Style = this.FindResource("ListViewLabel") as Style;
                    }
                    else
                    {
                        _blend.Food.Add(food.Unique(), food);
                        foodDTO.IsBlend = true;
                        frameworkElement.Style = this.FindResource("ListViewLabelSelected") as Style;

                    }
                    EnableBlendButton();
                    foodDTO.UpdateColors();
                }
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
        /// Only removes; nothing happens to the collection if the food is not in it, but the blend
        /// button and the row colors are refreshed anyway.
        /// </summary>
        public void RemoveOfBlend(FrameworkElement frameworkElement, FoodDTO foodDTO)
        {
            Food food = foodDTO.Food;
            if (_blend.Food.ContainsKey(food.Unique()))
            {
                _blend.Food.Remove(food.Unique());
                foodDTO.IsBlend = false;
                frameworkElement.Style = this.FindResource("ListViewLabel") as Style;
            }
            EnableBlendButton();
            foodDTO.UpdateColors();
        }

        /// <summary>
        /// A blend needs at least two foods: a count of 1 hides the button and a count of 2 shows
        /// it.
        /// </summary>
        private void EnableBlendButton()
        {
            if (_blend.Food.Count > 1)
            {
                btn_blend.Visibility = Visibility.Visible;
            }
            else
            {
                btn_blend.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Order of steps: delete from storage, reset the selection, confirm, mark Not_Optmized,
        /// remove from the table, refresh, repaint, save, then update attributes and detach from
        /// the mixer. A failure after the success dialog still shows an error, and this method
        /// undoes none of the earlier steps.
        /// </summary>
        public void DeleteBlend(Blend blend)
        {
            try
            {
                _blendService.Delete(blend);
                ClearBlend();
                var success = new DialogPage(DialogTypeEnum.Success, global::Resources.Languages.StringsWords.SuccessDeletedBlend, _mainWindow);
                success.ShowDialog();

                if (_formulationn != null)
                {
                    _formulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                }
             
                _formulationnTable.BlendRemoved(blend);
                _formulationnTable.UpdateFoodList();
                _formulationnTable.PaintTotalRow();
                // The mixer-on-report flag is cleared only when the deleted blend belonged to a
                // mixer.
                if (blend.Mixer != null)
                {
                    _formulationn.MixerIsOnReport = false;
                }

                _formulationnTable.Save(true);
                _formulationn.UpdateFoodAttributes();
                if (blend.Mixer != null)
                {
                    blend.Mixer.RemoveFood(blend);
                }
            }
            catch (Exception ex)
            {
                var exceptionHandler = new ExceptionHandler(ex, _mainWindow);
                exceptionHandler.ShowDialog();
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Saves first so the mixer page sees the stored formulation; if the save fails, the page
        /// does not navigate and the error is shown instead.
        /// </summary>
        private void btn_mixer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _formulationnTable.Save(true);
                IMixerFormPage mixerFormPage = _mainWindow.SetContentFormPage<IMixerFormPage>();
                mixerFormPage.SetFormulationn(_formulationn);
            }
            catch (Exception ex)
            {
                var exceptionHandler = new ExceptionHandler(ex, _mainWindow);
                exceptionHandler.ShowDialog();
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// F9 optimizes. LostFocus is raised by hand on the focused element, so whatever runs when
        /// that element loses focus runs before optimizing. The page then takes focus back.
        /// </summary>
        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F9)
            {
                IInputElement element = Keyboard.FocusedElement;
                element.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent, (object)element));
                Focusable = true;
                Focus();
                this.Optimize();
            }
        }

        /// <summary>
        /// Starts a new, empty blend collection and hides the blend button, since the count is now
        /// 0.
        /// </summary>
        public void ClearBlend()
        {
            _blend = new Blend();
            _blend.Food = new Dictionary<string, Food>();
            EnableBlendButton();
        }

        /// <summary>
        /// Both totals are shown with _totalDecimalQuantity (three) decimal places through
        /// ConvertUtil.
        /// </summary>
        public void BindTotals(double dryMatterTotal, double naturalMatterTotal)
        {
            lbl_DryMatterTotal.Content = ConvertUtil.ToString(dryMatterTotal, _totalDecimalQuantity);
            lbl_NaturalMatterTotal.Content = ConvertUtil.ToString(naturalMatterTotal, _totalDecimalQuantity);
        }

        /// <summary>
        /// Food min check. The max is read from the text box in the same grid row whose tag is col.
        /// The check only runs when both texts convert to numbers.
        /// </summary>
        public void ValidMin(TextBox textBox, string col, FoodAttributeTypeEnum foodAttributeType)
        {
            DataGridRow dataGridRow = PageUtil.FindParent<DataGridRow>(textBox);
            FoodDTO foodDTO = (textBox).DataContext as FoodDTO;

            string minText = textBox.Text;
            double? max = ConvertUtil.ToDouble(PageUtil.FindVisualChildByTag<TextBox>(dataGridRow, col).Text);
            double? min = ConvertUtil.ToDouble(minText);
            if (min.HasValue && max.HasValue)
            {
                try
                {
                    // Example: a min of 12 with a max of 10 clears the min text, replaces the
                    // attribute with an empty FoodAttribute and shows the error. A min of 10 with
                    // a max of 10 is accepted.
                    if (max < min)
                    {
                        textBox.Text = string.Empty;
                        foodDTO.Food.UpdateFoodAttribute(foodAttributeType, new FoodAttribute());
                        throw new ValidationException(global::Resources.Languages.StringsWords.MustMaxValueLargerThanMinimum);
                    }
                }
                catch (ValidationException ex)
                {
                    var exceptionHandler = new ExceptionHandler(ex, _mainWindow);
                    exceptionHandler.ShowDialog();
                }
            }
            // Row colors are refreshed whether or not the check passed.
            foodDTO.UpdateColors();
        }

        /// <summary>
        /// Nutrient min check. A TradeRepresentative profile may not go below its default minimum, so the
        /// text and value are reset to the default. Comparing with a null default is false in C#,
        /// so no default means no floor. The min/max check then runs on the typed value.
        /// </summary>
        public void ValidMin(TextBox textBox, string col)
        {
            string minText = textBox.Text;
            string strMax = PageUtil.FindVisualChildByTag<TextBox>(PageUtil.FindParent<DataGridRow>(textBox), col).Text;

            NutrientDTO nutrientDTO = (textBox).DataContext as NutrientDTO;

            double? max = ConvertUtil.ToDouble(strMax);
            double? min = ConvertUtil.ToDouble(minText);
            double? nutrientDefaultMin = ConvertUtil.ToDouble(nutrientDTO.MinDefaultText);
            double? nutrientDefaultMax = ConvertUtil.ToDouble(nutrientDTO.MaxDefaultText);

            // Example: with a default minimum of 5, a TradeRepresentative who types 3 gets the
            // default text back, Nutrient.Min set to MinDefault and a message naming the default.
            if (nutrientDTO.ProfileEnum == ProfileEnum.TradeRepresentative && min < nutrientDefaultMin)
            {
                try
                {
                    textBox.Text = nutrientDTO.MinDefaultText;
                    nutrientDTO.Nutrient.Min = nutrientDTO.Nutrient.MinDefault;
                    throw new ValidationException(string.Format(global::Resources.Languages.StringsWords.ValueMinimumMessage, nutrientDTO.MinDefaultText));
                }
                catch (ValidationException ex)
                {
                    var exceptionHandler = new ExceptionHandler(ex, _mainWindow);
                    exceptionHandler.ShowDialog();
                }
            }

            if (min.HasValue && max.HasValue)
            {
                try
                {
                    // Example: a min of 8 with a max of 6 clears the text but sets Nutrient.Min
                    // back to MinDefault, not to null.
                    if (max < min)
                    {
                        textBox.Text = string.Empty;
                        nutrientDTO.Nutrient.Min = nutrientDTO.Nutrient.MinDefault;
                        throw new ValidationException(global::Resources.Languages.StringsWords.MustMaxValueLargerThanMinimum);
                    }
                }
                catch (ValidationException ex)
                {
                    var exceptionHandler = new ExceptionHandler(ex, _mainWindow);
                    exceptionHandler.ShowDialog();
                }

            }

        }

        /// <summary>
        /// Food max check, mirroring the min check: the min comes from the row's text box tagged
        /// col, and the check needs both values to convert.
        /// </summary>
        public void ValidMax(TextBox textBox, string col, FoodAttributeTypeEnum foodAttributeType)
        {
            DataGridRow dataGridRow = PageUtil.FindParent<DataGridRow>(textBox);
            FoodDTO foodDTO = (textBox).DataContext as FoodDTO;

            string maxText = textBox.Text;
            double? min = ConvertUtil.ToDouble(PageUtil.FindVisualChildByTag<TextBox>(dataGridRow, col).Text);
            double? max = ConvertUtil.ToDouble(maxText);

            if (min.HasValue && max.HasValue)
            {
                try
                {
                    // Example: a max of 10 with a min of 12 clears the max text, replaces the
                    // attribute with an empty FoodAttribute and shows the error.
                    if (max < min)
                    {
                        textBox.Text = string.Empty;
                        foodDTO.Food.UpdateFoodAttribute(foodAttributeType, new FoodAttribute());
                        throw new ValidationException(global::Resources.Languages.StringsWords.MustMaxValueLargerThanMinimum);
                    }
                }
                catch (ValidationException ex)
                {
                    var exceptionHandler = new ExceptionHandler(ex, _mainWindow);
                    exceptionHandler.ShowDialog();
                }
            }
            foodDTO.UpdateColors();
        }

        /// <summary>
        /// Nutrient max check. A TradeRepresentative profile may not exceed its default maximum, and a null
        /// default means no ceiling. The min/max check then runs on the typed value, and the max is
        /// cleared if it is below the min.
        /// </summary>
        public void ValidMax(TextBox textBox, string col)
        {
            string maxText = textBox.Text;
            string strMin = PageUtil.FindVisualChildByTag<TextBox>(PageUtil.FindParent<DataGridRow>(textBox), col).Text;
            double? min = ConvertUtil.ToDouble(strMin);
            double? max = ConvertUtil.ToDouble(maxText);
            NutrientDTO nutrientDTO = (textBox).DataContext as NutrientDTO;

            double? nutrientDefaultMin = ConvertUtil.ToDouble(nutrientDTO.MinDefaultText);
            double? nutrientDefaultMax = ConvertUtil.ToDouble(nutrientDTO.MaxDefaultText);

            // Example: with a default maximum of 20, a TradeRepresentative who types 25 gets the
            // default text back and Nutrient.Max set to MaxDefault.
            if (nutrientDTO.ProfileEnum == ProfileEnum.TradeRepresentative && max > nutrientDefaultMax)
            {
                try
                {
                    textBox.Text = nutrientDTO.MaxDefaultText;
                    nutrientDTO.Nutrient.Max = nutrientDTO.Nutrient.MaxDefault;
                    throw new ValidationException(string.Format(global::Resources.Languages.StringsWords.ValueMaximumMessage, nutrientDTO.MaxDefaultText));
                }
                catch (ValidationException ex)
                {
                    var exceptionHandler = new ExceptionHandler(ex, _mainWindow);
                    exceptionHandler.ShowDialog();
                }
            }

            if (min.HasValue && max.HasValue)
            {
                try
                {
                    // The typed max is still used here, so a value just reset by the check above
                    // can trigger this one as well. The text is cleared and Max goes back to
                    // MaxDefault.
                    if (max < min)
                    {
                        textBox.Text = string.Empty;
                        nutrientDTO.Nutrient.Max = nutrientDTO.Nutrient.MaxDefault;
                        throw new ValidationException(global::Resources.Languages.StringsWords.MustMaxValueLargerThanMinimum);
                    }
                }
                catch (ValidationException ex)
                {
                    var exceptionHandler = new ExceptionHandler(ex, _mainWindow);
                    exceptionHandler.ShowDialog();
                }

            }

        }

        public void CloseDialog()
        {
        }
    }
}
