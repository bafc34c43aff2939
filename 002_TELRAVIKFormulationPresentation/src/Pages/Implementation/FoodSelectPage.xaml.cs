/*
 * A modal WPF window that lets the user pick foods, listed by category, for a formulation form and
 * then hands the picks back to that form. A caller sets the main window, the formulation and any
 * prior foods, then calls BindDataGrid and the interface's ShowDialog. SetFormulationn must come
 * before BindDataGrid, which reads the formulation Id, and SetMainWindow must come before
 * ShowDialog. Prior picks wait in the "old" dictionaries, keyed by Unique(), until each food item
 * loads and food_loaded moves it into the live dictionaries. Clicks toggle plain foods, and save
 * passes both live dictionaries to the form page.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Formulation.Presentation.Handlers;
using TELRAVIK.Formulation.Presentation.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    /// <summary>
    /// Interaction logic for FoodSelectPage.xaml
    /// </summary>
    public partial class FoodSelectPage : Window, IWindow, IFoodSelectPage
    {
        private readonly IFoodCategoryService _foodCategoryService;
        private readonly IFoodDefaultService _foodDefaultService;
        private readonly IFoodDefaultRepository _foodDefaultRepository;
        private readonly IFoodCategoryRepository _foodCategoryRepository;
        private MainWindow _mainWindow;
        private FormulationnEnum _formulationnEnum;
        private DialogUtil _dialogUtil;
        /// <summary>
        /// The live selections that save hands back; plain foods go in _foodSelected and blend
        /// components in _foodBlendSelected.
        /// </summary>
        private IDictionary<string, Food> _foodSelected;
        private IDictionary<string, Food> _foodBlendSelected;
        /// <summary>
        /// Picks supplied by SetFoodSelected, used to re-highlight items as they load; blend
        /// components stay locked and cannot be toggled off.
        /// </summary>
        private IDictionary<string, Food> _foodBlendSelectedOld;
        private IDictionary<string, Food> _foodSelectedOld;
        private IFormulationnFormPage _formulationnFormPage;
        private TableUtil<FoodCategory> _tableUtil;
        private readonly IFoodUpdateRepository _foodUpdateRepository;
        private Formulationn _formulationn;

        public FoodSelectPage(IFoodCategoryService foodCategoryService, IFoodDefaultService foodDefaultService, IFoodDefaultRepository foodDefaultRepository, IFoodCategoryRepository foodCategoryRepository, IFoodUpdateRepository foodUpdateRepository)
        {
            this._foodCategoryService = foodCategoryService;
            this._foodDefaultService = foodDefaultService;
            this._foodDefaultRepository = foodDefaultRepository;
            this._foodCategoryRepository = foodCategoryRepository;
            this._foodUpdateRepository = foodUpdateRepository;

            this.InitializeComponent();

            // Swaps any merged dictionaries for the shared language dictionary so bound strings
            // follow the current language.
            this.LanguageResource.MergedDictionaries.Clear();
            this.LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);

            EventUtil eventUtil = new EventUtil(this.tbx_search, global::Resources.Languages.StringsWords.Search);

            this._foodSelectedOld = new Dictionary<string, Food>();
            this._foodSelected = new Dictionary<string, Food>();


            this._foodBlendSelectedOld = new Dictionary<string, Food>();
            this._foodBlendSelected = new Dictionary<string, Food>();
        }

        public void BindDataGrid()
        {
          // Created once; it is given this method and the search box, and its LastSearch supplies
          // the filter text for every bind.
          if(this._tableUtil == null)
          {
            this._tableUtil = new TableUtil<FoodCategory>(BindDataGrid, tbx_search);
          }

          GetVersionFoodUpdate();
          // The category list is filtered by search text, formulation type, current user and
          // formulation Id, so _formulationn must already be set.
          this.foodItemsControl.ItemsSource = this._foodCategoryService.List(this._tableUtil.LastSearch, this._formulationnEnum, MainWindow.User, this._formulationn.Id);
        }

     private void GetVersionFoodUpdate()
        {
          FoodUpdate foodUpdate = this._foodUpdateRepository.GetLastVersion();

          // Cleared first so no earlier name remains when no update version exists.
          this.lbl_database.Text = string.Empty;

          if (foodUpdate != null)
          {
            this.lbl_database.Text = foodUpdate.GetName();

          }
        }

        /// <summary>
        /// Only the plain-food dictionaries are emptied; the blend dictionaries keep their entries.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this._dialogUtil.CloseDialog();
            this._foodSelected.Clear();
            this._foodSelectedOld.Clear();
        }


        public void SetMainWindow(MainWindow mainWindow)
        {
            this._mainWindow = mainWindow;
            this.Owner = mainWindow;
        }

        /// <summary>
        /// A Blend adds its component foods to the blend dictionary, and any other food goes to the
        /// plain one. A null list adds nothing, and existing entries are not cleared first.
        /// Dictionary.Add throws if two foods share a Unique() key, for example one food inside two
        /// blends.
        /// </summary>
        public void SetFoodSelected(ICollection<Food> foodList, IFormulationnFormPage formulationnFormPage)
        {
            this._formulationnFormPage = formulationnFormPage;
            if (foodList != null)
            {
                foreach (Food food in foodList)
                {
                    if (food is Blend)
                    {
                        foreach (Food foodBlend in (food as Blend).Food.Values)
                        {
                            this._foodBlendSelectedOld.Add(foodBlend.Unique(), foodBlend);
                        }
                    }
                    else
                    {
                        this._foodSelectedOld.Add(food.Unique(), food);
                    }
                }
            }
        }

        public void SetFormulationn(FormulationnEnum formulationnEnum, Formulationn formulationn)
        {
          this._formulationnEnum = formulationnEnum;
          this._formulationn = formulationn;
        }

        /// <summary>
        /// The window is sized against the main window, so a 1280x800 main window gives 1180x710.
        /// Main-window buttons are disabled before the call to ShowDialog, which blocks.
        /// </summary>
        void IFoodSelectPage.ShowDialog()
        {
            this._dialogUtil = new DialogUtil(this._mainWindow, this);
            PageUtil.SetButtonEnable(false, this._mainWindow.Content);

            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Width = this._mainWindow.ActualWidth - 100;
            this.Height = this._mainWindow.ActualHeight - 90;

            this.ShowDialog();
        }

        /// <summary>
        /// Toggles a clicked food. Blend components are ignored entirely. When a selected food is
        /// removed, it is also dropped from the old dictionary so a later reload will not reselect
        /// it.
        /// </summary>
        private void food_selected(object sender, EventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            Food food = element.DataContext as Food;

            if (!this._foodBlendSelectedOld.ContainsKey(food.Unique()))
            {
                if (this._foodSelected.ContainsKey(food.Unique()))
                {
                    this._foodSelected.Remove(food.Unique());
                    this._foodSelectedOld.Remove(food.Unique());
                    UpdateDatagridFoodSelected();
                    element.Style = this.FindResource("ListViewLabel") as System.Windows.Style;
                }
                else
                {
                    try
                    {
                        // Names are compared without case, so once "Corn" is picked, a different
                        // food named "CORN" is rejected even though its Unique() key differs.
                        if (this._foodSelected.Values.Where(f => f.ViewerName.ToLower() == food.ViewerName.ToLower()).FirstOrDefault() == null)
                        {
                            this._foodSelected.Add(food.Unique(), food);
                            UpdateDatagridFoodSelected();
                            element.Style = this.FindResource("ListViewLabelSelected") as System.Windows.Style;
                        }
                        else
                        {
                            // Thrown only to reach the catch below, which shows the message in an
                            // ExceptionHandler dialog.
                            throw new ValidationException(global::Resources.Languages.StringsWords.ExistFoodName);
                        }
                    }
                    catch (Exception exception)
                    {
                        ExceptionHandler exh = new ExceptionHandler(exception, this);
                        exh.ShowDialog();
                    }
                  
                }
            }
        }

        private void UpdateDatagridFoodSelected()
        {
            List<Food> lstFood = new List<Food>();
            if(this._foodSelected != null && this._foodSelected.Count > 0)
            {
                lstFood.AddRange(this._foodSelected.Values);
            }
            if(this._foodBlendSelected != null && this._foodBlendSelected.Count > 0)
            {
                lstFood.AddRange(this._foodBlendSelected.Values);
            }

            // The later OrderBy becomes the main key, and because LINQ sorting is stable, the grid
            // is ordered by category name, then viewer name within each category.
            this.dg_food.ItemsSource = lstFood.OrderBy(f => f.ViewerName).OrderBy(f => f.FoodCategory.Name).ToList();
        }

        /// <summary>
        /// Runs as each food item appears in the list, including after a rebind, and marks prior or
        /// current picks as selected.
        /// </summary>
        private void food_loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            Food food = element.DataContext as Food;
            if (this._foodSelectedOld.ContainsKey(food.Unique()))
            {

                // The indexer is used instead of Add so repeated loads of the same item do not
                // throw, and the loaded instance replaces the stored one.
                this._foodSelected[food.Unique()] = food;
                UpdateDatagridFoodSelected();
                element.Style = this.FindResource("ListViewLabelSelected") as System.Windows.Style;
            }
            else if (this._foodBlendSelectedOld.ContainsKey(food.Unique()))
            {

                this._foodBlendSelected[food.Unique()] = food;
                UpdateDatagridFoodSelected();
                element.Style = this.FindResource("ListViewLabelSelected") as System.Windows.Style;
            }
            else if (this._foodSelected.ContainsKey(food.Unique()))
            {
                UpdateDatagridFoodSelected();
                element.Style = this.FindResource("ListViewLabelSelected") as System.Windows.Style;
            }
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
          
          // Both live dictionaries go to the form page before the plain ones are cleared below.
          this._formulationnFormPage.SetFoodSelected(_foodSelected, _foodBlendSelected);
 
          this._dialogUtil.CloseDialog();
          this._foodSelected.Clear();
          this._foodSelectedOld.Clear();

        }

        private void btn_clear_Click(object sender, RoutedEventArgs e)
        {
          // Only plain picks are cleared; rebinding resets item styles, and the grid still shows
          // blend components.
          this._foodSelected.Clear();
          this._foodSelectedOld.Clear();
          BindDataGrid();
          UpdateDatagridFoodSelected();
        }

        public void CloseDialog()
        {
          // Does nothing if the interface's ShowDialog never created the dialog helper.
          if(this._dialogUtil != null) {
            this._dialogUtil.CloseDialog();
          }
        }
    }
}
