/*
 * Shows one food's nutrient values in an editable grid and saves them back into the open
 * formulation. The page is built with its formulation table and formulation, then needs
 * SetServices, SetMainWindow and SetFood before the interface ShowDialog, because each step uses
 * fields the earlier ones fill. SetFood puts the same FoodNutrient objects into the grid rows and
 * into _foodNutrientList, so save reads whatever the rows hold at that moment. Save rebuilds a
 * Food from that list, updates it through the food service, reloads it by id and hands it to the
 * formulation table. When a stored default exists, leaving a text box triggers the nutrient
 * service's AutoCalc.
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
    /// Interaction logic for NutrientFormPage.xaml
    /// </summary>
    public partial class NutrientFormPage : Window, IWindow, INutrientFormPage
    {
        #region Attributes
        /// <summary>
        /// Set by SetMainWindow; it owns this window, is the parent of the success dialog, and
        /// cancel restores its opacity.
        /// </summary>
        private MainWindow _mainWindow;
        /// <summary>
        /// Created only in the interface ShowDialog, so it stays null until the window is shown
        /// that way.
        /// </summary>
        private DialogUtil _dialogUtil;
        /// <summary>
        /// Filled by SetFood with one row per non-dry-matter nutrient plus one dry matter row; save
        /// builds the food from it.
        /// </summary>
        private ICollection<FoodNutrient> _foodNutrientList;
        /// <summary>
        /// Receives the reloaded food after a successful save through UpdateFoodNutrient.
        /// </summary>
        private IFormulationnTable _formulationnTable;
        private IFoodService _foodService;
        private INutrientRepository _nutrientRepository;
        /// <summary>
        /// SetFood queries it first by unique key, then by name.
        /// </summary>
        private IFoodDefaultRepository _foodDefaultRepository;

        private FoodCategory _foodCategory;
        private Formulationn _formulationn;
        private Food _food;
        /// <summary>
        /// Stored default matched to the food, or null; it decides the lock in SetFood and whether
        /// leaving a text box runs AutoCalc.
        /// </summary>
        private Food _foodDefault;
        private INutrientService _nutrientService;
        #endregion

        #region Constructor
        /// <summary>
        /// The formulation table and formulation are fixed here; services arrive later through
        /// SetServices.
        /// </summary>
        public NutrientFormPage(IFormulationnTable formulationnTable, Formulationn formulationn)
        {
            _formulationnTable = formulationnTable;
            _formulationn = formulationn;
            InitializeComponent();
            // Clearing first leaves only the current language dictionary merged into this window's
            // resources.
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
        }
        #endregion

        #region Public Setters
        /// <summary>
        /// Must run before SetFood and before any save, since both use these services.
        /// </summary>
        public void SetServices(IFoodService foodService, INutrientRepository nutrientRepository,
            IFoodDefaultRepository foodDefaultRepository, INutrientService nutrientService)
        {
            _foodService = foodService;
            _nutrientRepository = nutrientRepository;
            _foodDefaultRepository = foodDefaultRepository;
            _nutrientService = nutrientService;
        }
        #endregion

        #region Events functions
        /// <summary>
        /// Builds a new Food from the grid rows instead of changing _food, so nothing is written to
        /// _food if the update throws.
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
                foreach (var item in _foodNutrientList)
                {
                    // The dry matter row becomes the food's DryMatter attribute, not an entry in
                    // the Nutrient dictionary.
                    if (item.Nutrient.NutrientTypeEnum == NutrientTypeEnum.DryMatter)
                    {
                        food.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                        var foodAttribute = new FoodAttribute(item.Quantity);
                        foodAttribute.FoodAttributeType = FoodAttributeTypeEnum.DryMatter;
                        foodAttribute.Food = food;

                        food.FoodAttribute.Add(FoodAttributeTypeEnum.DryMatter, foodAttribute);
                    }
                    else
                    {
                        // Every non-dry-matter row from SetFood points at the food given there, so
                        // Id ends as that food's Id.
                        food.Id = item.Food.Id;
                        // The indexer overwrites, so two rows with the same ColumnName leave the
                        // last one instead of throwing.
                        food.Nutrient[item.Nutrient.ColumnName] = item;
                    }
                }
                food.User = MainWindow.User;
                food.Formulationn = _formulationn;
                // The name comes from the loaded food; the text box only changes ViewerName.
                food.Name = _food.Name;
                _foodService.Update(food, _formulationn.GetFormulationnTypeEnum());
                // Reloading by id hands the formulation table the stored version rather than the
                // object built here.
                food = _foodService.GetById(food.Id);
                _formulationnTable.UpdateFoodNutrient(food);
                // Closes this window before the success dialog, which is owned by the main window.
                _dialogUtil.CloseDialog();

                DialogPage dialog = new DialogPage(DialogTypeEnum.Success, StringsWords.SuccessNutrientsSaved, _mainWindow);
                dialog.ShowDialog();

            }
            catch (Exception ex)
            {
                // Any failure is shown in an error dialog owned by this window, and the window
                // stays open.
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
        void INutrientFormPage.ShowDialog()
        {
            // Disables the buttons of the main window's content while open; the ShowDialog call
            // below blocks until the window closes.
            _dialogUtil = new DialogUtil(_mainWindow, this);
            PageUtil.SetButtonEnable(false, _mainWindow.Content);
            
            ShowDialog();
        }

        /// <summary>
        /// Requires SetServices first, and the food must have a DryMatter attribute, or the
        /// dictionary lookup further down throws KeyNotFoundException.
        /// </summary>
        public void SetFood(Food food, IDictionary<string, Nutrient> nutrientRestriction)
        {
            _foodDefault = _foodDefaultRepository.GetByUnique(food);
            if(_foodDefault == null)
            {
                // Falls back to a lookup by name when no default matches by unique key.
                _foodDefault = _foodDefaultRepository.GetByNameUnique(food);
            }
            if(_formulationn is DietFormulationn)
            {
                // Diet formulations relabel the quantity column.
                lbl_count.Content = StringsWords.CountMS;
            }
            bool isEditable = true;
            // Example: a food whose category is not Default and that has no stored default is
            // locked, so every copied nutrient is read-only and the warning label shows.
            if (_foodDefault == null
                && food.FoodCategory.FoodCategoryTypeEnum != FoodCategoryTypeEnum.Default)
            {
                isEditable = false;
            }
            if(!isEditable)
            {
                lbl_isEditable.Text = StringsWords.CantEditFood;
                lbl_isEditable.Visibility = Visibility.Visible;
            }
            tbxSubTitle.Text = food.ViewerName;
            _foodCategory = food.FoodCategory;
            _food = food;
            // Blends cannot be renamed or saved here; the save button is hidden but the grid is
            // still filled.
            if(food is Blend)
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
            // The Diet nutrient set is loaded whatever the formulation type is.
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
                // A locked food makes every row read-only; otherwise IsEditableNutrient decides
                // from the repository nutrient.
                if(!isEditable)
                {
                    _nutrient.IsEditable = false;
                }
                else
                {
                    _nutrient.IsEditable = IsEditableNutrient(nutrient, food.FoodCategory.FoodCategoryTypeEnum);
                }

                // Put Food and Nutrient
                FoodNutrient foodNutrient = new FoodNutrient();
                foodNutrient.Food = food;
                foodNutrient.Nutrient = _nutrient;
                // A nutrient the food has no value for shows as 0, and a save would then store it
                // as 0.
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
            // The dry matter row is built from the food's attribute and joins both the grid and
            // the save list.
            dmFoodNutrientDTO.FoodNutrient = food.FoodAttribute[FoodAttributeTypeEnum.DryMatter].ToDryMatterFoodNutrient(food);
            foodNutrient_list.Add(dmFoodNutrientDTO);
            _foodNutrientList.Add(dmFoodNutrientDTO.FoodNutrient);

            // Sorting by ColumnOrder puts the dry matter row in its column position rather than
            // last; ToList keeps ItemsSource a List, which AutoCalc's cast needs.
            foodNutrient_list = foodNutrient_list.OrderBy(n => n.FoodNutrient.Nutrient.ColumnOrder).ToList();
            dataGrid.ItemsSource = foodNutrient_list;
            
        }

        /// <summary>
        /// For special products (category Default), every nutrient outside the list AutoCalc fills is editable. All other cases fall
        /// back to the nutrient's own flag.
        /// </summary>
        private bool IsEditableNutrient(Nutrient nutrient, FoodCategoryTypeEnum foodCategoryTypeEnum)
        {
            var autoCalcNutrients = new List<NutrientTypeEnum>()
            {
                NutrientTypeEnum.GrossFiber,
                NutrientTypeEnum.CNF,
                NutrientTypeEnum.Starch,
                NutrientTypeEnum.Energy,
                NutrientTypeEnum.PDR,
                NutrientTypeEnum.MCP,
                NutrientTypeEnum.MetabolizableProtein
            };
            // Example: for a Default category food, a nutrient not in the list returns true,
            // Starch falls through to its own flag, and any other category always uses the flag.
            if(foodCategoryTypeEnum == FoodCategoryTypeEnum.Default &&
                !autoCalcNutrients.Contains(nutrient.NutrientTypeEnum))
            {
                return true;
            }
            return nutrient.IsEditable;
        }

        public void AutoCalc()
        {
            // The cast holds because SetFood assigns a List<FoodNutrientDTO> to ItemsSource.
            ICollection<FoodNutrientDTO> list = (ICollection<FoodNutrientDTO>)dataGrid.ItemsSource;
            // The service gets the live grid rows together with the loaded food and its stored
            // default.
            _nutrientService.AutoCalc(list, _food, _foodDefault);
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Without a stored default, leaving a text box does nothing.
            if (_foodDefault != null)
            {
                AutoCalc();
            }
        }

        private void TextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // An Id of 0 means the food has not been saved yet, so each key release shows a
            // validation error.
            if(_food.Id == 0)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(new ValidationException(StringsWords.RequeridSaveFormulation), this);
                exceptionHandler.ShowDialog();
            }
        }

        public void DataGridTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the cell below in single-line boxes; the sender is cast with
            // as, so this handler expects TextBox senders.
            if (e.Key == Key.Return && !(sender as TextBox).AcceptsReturn)
            {
                PageUtil.MoveToNextUIElement(e, FocusNavigationDirection.Down);
            }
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
