/*
 * Edits a special food's nutrient values in a grid and stores them as a food default. The page is
 * built empty, then needs SetServices, SetMainWindow and SetFood before the interface ShowDialog.
 * SetFood makes every nutrient row editable and shares each FoodNutrient between the grid rows and
 * _foodNutrientList. Leaving a text box rebuilds _food's nutrient dictionary from the grid and
 * runs the nutrient service's AutoCalc with _food as both food and default. Save builds a Food
 * from the rows, passes it to the default service, closes the window and reloads the food list
 * page, which is found by its type name.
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
using Resources.Languages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    /// <summary>
    /// Interaction logic for SpecialFoodFormPage.xaml
    /// </summary>
    public partial class SpecialFoodFormPage : Window, IWindow, ISpecialFoodFormPage
    {
        #region Attributes
        private MainWindow _mainWindow;
        private DialogUtil _dialogUtil;
        private ICollection<FoodNutrient> _foodNutrientList;
        private INutrientRepository _nutrientRepository;
        /// <summary>
        /// Used both to look up the stored default in SetFood and to save in the save handler.
        /// </summary>
        private IFoodDefaultService _foodDefaultService;

        private FoodCategory _foodCategory;
        /// <summary>
        /// Set by SetFood; AutoCalc replaces its Nutrient dictionary, so the object the caller
        /// passed in changes too.
        /// </summary>
        private Food _food;
        /// <summary>
        /// Only decides whether the lock warning shows; it does not restrict any row here.
        /// </summary>
        private Food _foodDefault;
        private INutrientService _nutrientService;
        #endregion

        #region Constructor
        public SpecialFoodFormPage()
        {
            InitializeComponent();
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
        }
        #endregion

        #region Public Setters
        /// <summary>
        /// Must run before SetFood and before any save, since both use the stored services.
        /// </summary>
        public void SetServices(IFoodService foodService, INutrientRepository nutrientRepository,
            IFoodDefaultService foodDefaultService, INutrientService nutrientService)
        {
            _nutrientRepository = nutrientRepository;
            _foodDefaultService = foodDefaultService;
            _nutrientService = nutrientService;
        }
        #endregion

        #region Events functions

        /// <summary>
        /// Builds a new Food from the grid rows and saves it as a food default instead of updating
        /// a formulation.
        /// </summary>
        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Food food = new Food();

                // get foodCategory
                food.FoodCategory = _foodCategory;

                food.ViewerName = tbxSubTitle.Text;

                // add nutrients
                food.Nutrient = new Dictionary<string, FoodNutrient>();
                // Both attribute dictionaries exist even when no dry matter row is present.
                food.FoodDefaultAttribute = new Dictionary<FoodDefaultAttributeTypeEnum, FoodAttribute>();
                food.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                foreach (var item in _foodNutrientList)
                {
                    if (item.Nutrient.NutrientTypeEnum == NutrientTypeEnum.DryMatter)
                    {
                        food.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                        var foodAttribute = new FoodAttribute(item.Quantity);
                        foodAttribute.FoodAttributeType = FoodAttributeTypeEnum.DryMatter;
                        // One attribute object is registered under both the food attribute type
                        // and the default attribute type.
                        foodAttribute.FoodDefaultAttributeType = FoodDefaultAttributeTypeEnum.DryMatter;
                        foodAttribute.Food = food;

                        food.FoodAttribute.Add(FoodAttributeTypeEnum.DryMatter, foodAttribute);
                        food.FoodDefaultAttribute.Add(FoodDefaultAttributeTypeEnum.DryMatter, foodAttribute);
                    }
                    else
                    {
                        food.Id = item.Food.Id;
                        // Keyed by ColumnName with the indexer, so a repeated column keeps the
                        // last row.
                        food.Nutrient[item.Nutrient.ColumnName] = item;
                    }
                }
                food.User = MainWindow.User;

                // Update food
                food.Name = tbxSubTitle.Text;
                // Update food default
                _foodDefaultService.Save(food, food.ViewerName, MainWindow.User);

                // Closes before reloading the list, so the list page shows under the success
                // dialog with the saved default.
                _dialogUtil.CloseDialog();
                ReloadFoodListPage();

                DialogPage dialog = new DialogPage(DialogTypeEnum.Success, StringsWords.SuccessFoodSaved, _mainWindow);
                dialog.ShowDialog();

            }
            catch (Exception ex)
            {
                // Any failure is shown in an error dialog owned by this window, and the window
                // stays open for correction.
                ExceptionHandler exceptionHandler = new ExceptionHandler(ex, this);
                exceptionHandler.ShowDialog();
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _dialogUtil.CloseDialog();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs even when closing throws, so the main window's opacity is restored before
                // the exception propagates.
                _mainWindow.Opacity = 1;
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Must come before the interface ShowDialog, which passes _mainWindow to DialogUtil and
        /// PageUtil.
        /// </summary>
        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            Owner = mainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        // Method for dialogs
        void ISpecialFoodFormPage.ShowDialog()
        {
            // Disables the buttons of the main window's content while open; ShowDialog then blocks
            // until the window closes.
            _dialogUtil = new DialogUtil(_mainWindow, this);
            PageUtil.SetButtonEnable(false, _mainWindow.Content);

            ShowDialog();
        }

        /// <summary>
        /// Requires SetServices first; the food must have a DryMatter attribute, or the lookup
        /// after the loop throws KeyNotFoundException.
        /// </summary>
        public void SetFood(Food food, IDictionary<string, Nutrient> nutrientRestriction)
        {
            // Only the unique-key lookup is tried here; there is no name fallback.
            _foodDefault = _foodDefaultService.GetByUnique(food);
            bool isEditable = true;
            // A food is locked only when it has no stored default and its category is not
            // Default (special products). Here that only shows the warning label.
            if (_foodDefault == null
                && food.FoodCategory.FoodCategoryTypeEnum != FoodCategoryTypeEnum.Default)
            {
                isEditable = false;
            }
            if (!isEditable)
            {
                lbl_isEditable.Text = StringsWords.CantEditFood;
                lbl_isEditable.Visibility = Visibility.Visible;
            }
            tbxSubTitle.Text = food.ViewerName;
            _foodCategory = food.FoodCategory;
            _food = food;
            // Blends cannot be renamed or saved; the save button is hidden.
            if (food is Blend)
            {
                tbxSubTitle.IsEnabled = false;
                btn_save_nutrient.Visibility = Visibility.Hidden;
            }
            else
            {
                tbxSubTitle.IsEnabled = true;
                btn_save_nutrient.Visibility = Visibility.Visible;
            }

            // Show nutrients
            _foodNutrientList = new List<FoodNutrient>();
            IDictionary<string, Nutrient> nutrient_dictionary = _nutrientRepository.GetAll(FormulationnEnum.Diet);
            ICollection<FoodNutrientDTO> foodNutrient_list = new List<FoodNutrientDTO>();
            foreach (KeyValuePair<string, Nutrient> kvpNutrient in nutrient_dictionary)
            {
                Nutrient nutrient = kvpNutrient.Value;
                string key = kvpNutrient.Key;
                // The dry matter row is the food's attribute, added after the loop.
                if (nutrient.NutrientTypeEnum == NutrientTypeEnum.DryMatter)
                {
                    continue;
                }
                // Copy nutrient, to put IsEditable true or false, this is for not modify the nutrient DALHashtable
                Nutrient _nutrient = new Nutrient
                {
                    Id = nutrient.Id,
                    Name = nutrient.Name,
                    ColumnName = nutrient.ColumnName,
                    ColumnOrder = nutrient.ColumnOrder,
                    MultiplicationFactor = nutrient.MultiplicationFactor,
                    NutrientTypeEnum = nutrient.NutrientTypeEnum
                };
                // Every row is editable here, whatever the lock and category.
                _nutrient.IsEditable = true;

                // Put Food and Nutrient
                FoodNutrient foodNutrient = new FoodNutrient();
                foodNutrient.Food = food;
                foodNutrient.Nutrient = _nutrient;
                // A nutrient the food has no value for shows as 0 and is saved as 0.
                if (food.Nutrient.ContainsKey(key))
                {
                    foodNutrient.Quantity = food.Nutrient[key].Quantity;
                }
                else
                {
                    foodNutrient.Quantity = 0;
                }

                _foodNutrientList.Add(foodNutrient);

                FoodNutrientDTO foodNutrientDTO = new FoodNutrientDTO();
                foodNutrientDTO.FoodNutrient = foodNutrient;
                foodNutrient_list.Add(foodNutrientDTO);
            }

            FoodNutrientDTO dmFoodNutrientDTO = new FoodNutrientDTO();
            dmFoodNutrientDTO.FoodNutrient = food.FoodAttribute[FoodAttributeTypeEnum.DryMatter].ToDryMatterFoodNutrient(food);
            foodNutrient_list.Add(dmFoodNutrientDTO);
            _foodNutrientList.Add(dmFoodNutrientDTO.FoodNutrient);

            // Sorting puts the dry matter row at its ColumnOrder; ToList keeps ItemsSource a List
            // for the cast in AutoCalc.
            foodNutrient_list = foodNutrient_list.OrderBy(n => n.FoodNutrient.Nutrient.ColumnOrder).ToList();
            dataGrid.ItemsSource = foodNutrient_list;
        }

        public void AutoCalc()
        {
            ICollection<FoodNutrientDTO> list = (ICollection<FoodNutrientDTO>)dataGrid.ItemsSource;
            // Takes the FoodNutrient objects out of the grid rows, including the dry matter row.
            var nutrientLit = list.Select(x => x.FoodNutrient).ToList();
            var nutrientModel = new Dictionary<string, FoodNutrient>();
            foreach (var item in nutrientLit)
            {
                // Keyed by nutrient Name; Dictionary.Add throws ArgumentException if two rows
                // share a name.
                nutrientModel.Add(item.Nutrient.Name, item);
            }

            _food.Nutrient = nutrientModel;
            // _food, now holding the grid's values, is passed as both the food and its default.
            _nutrientService.AutoCalc(list, _food, _food);
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // _food is null until SetFood runs, so focus changes before then do nothing.
            if (_food != null)
            {
                AutoCalc();
            }
        }

        private void TextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        public void DataGridTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !(sender as TextBox).AcceptsReturn)
            {
                PageUtil.MoveToNextUIElement(e, FocusNavigationDirection.Down);
            }
        }
        #endregion

        #region Private Functions
        private void ReloadFoodListPage()
        {
            // For the namespace TELRAVIK.Formulation.Presentation.Pages.Implementation this gives
            // TELRAVIK.Formulation.Presentation.Pages.IFoodListPage. Without an assembly name,
            // Type.GetType searches only the calling assembly and mscorlib.
            Type foodFormulationPageType = Type.GetType(string.Format("{0}.{1}", GetType().Namespace.Replace(".Implementation", ""), "IFoodListPage"));
            // Type.GetType returns null when no such type is found, and that null is passed on
            // unchanged.
            _mainWindow.SetContentListPage(foodFormulationPageType);
        }
        #endregion

        #region Public functions for dialog pages
        public void CloseDialog()
        {
            // Does nothing when the window was never shown through the interface ShowDialog.
            if (_dialogUtil != null)
            {
                _dialogUtil.CloseDialog();
            }
        }
        #endregion
    }
}
