using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Services;
using TELRAVIK.Formulation.Presentation.Util;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    /// <summary>
    /// Read-only list of the nutrients of a library food, opened from the food library.
    /// </summary>
    public partial class NutrientListPage : Window, IWindow, INutrientListPage
    {
        #region Attributes
        private MainWindow _mainWindow;
        private DialogUtil _dialogUtil;
        private IFoodDefaultService _foodDefaultService;
        #endregion

        #region Constructor
        public NutrientListPage()
        {
            InitializeComponent();
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
        }
        #endregion

        #region Public Setters
        public void SetServices(IFoodDefaultService foodDefaultService)
        {
            _foodDefaultService = foodDefaultService;
        }
        #endregion

        #region Public Functions
        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            Owner = mainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        // Method for dialogs
        void INutrientListPage.ShowDialog()
        {
            _dialogUtil = new DialogUtil(_mainWindow, this);
            PageUtil.SetButtonEnable(false, _mainWindow.Content);

            ShowDialog();
        }

        /// <summary>
        /// The food of the library list carries no nutrients, so it is read again from the
        /// library with its nutrients; its dry matter is shown as one more row, as in the
        /// nutrient form.
        /// </summary>
        public void SetFood(Food food)
        {
            var foodDefault = _foodDefaultService.GetById(food.Id);
            lblSubTitle.Text = food.Name;

            ICollection<FoodNutrientDTO> foodNutrientList = new List<FoodNutrientDTO>();
            if (foodDefault != null && foodDefault.Nutrient != null)
            {
                // The library's dry matter nutrient is left out: the row below shows the attribute.
                // NDT and moisture are worked out by the formulations, so library foods don't carry them.
                foreach (var foodNutrient in foodDefault.Nutrient.Values.Where(n => n.Nutrient.NutrientTypeEnum != NutrientTypeEnum.DryMatter
                    && n.Nutrient.NutrientTypeEnum != NutrientTypeEnum.NDT && n.Nutrient.NutrientTypeEnum != NutrientTypeEnum.Humidity))
                {
                    foodNutrientList.Add(new FoodNutrientDTO() { FoodNutrient = foodNutrient });
                }
            }

            FoodAttribute dryMatter = null;
            if (foodDefault != null && foodDefault.FoodDefaultAttribute != null
                && foodDefault.FoodDefaultAttribute.TryGetValue(FoodDefaultAttributeTypeEnum.DryMatter, out dryMatter))
            {
                foodNutrientList.Add(new FoodNutrientDTO() { FoodNutrient = dryMatter.ToDryMatterFoodNutrient(foodDefault) });
            }

            dataGrid.ItemsSource = foodNutrientList.OrderBy(n => n.FoodNutrient.Nutrient.ColumnOrder).ToList();
        }
        #endregion

        #region Events functions
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _dialogUtil.CloseDialog();
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }
        #endregion

        #region Public functions for dialog pages
        /// <summary>
        /// Does nothing until ShowDialog has created _dialogUtil.
        /// </summary>
        public void CloseDialog()
        {
            if (_dialogUtil != null)
            {
                _dialogUtil.CloseDialog();
            }
        }
        #endregion
    }
}
