/*
 * Modal window where the user names a food for a given formulation. The constructor receives the
 * formulation and the food services. SetMainWindow attaches the owner, and the explicit
 * IUserFoodFormPage.ShowDialog then prefills any saved name, sizes the window against the owner
 * and shows it modally. Saving passes the typed name and the current user to the food service.
 * Failures go through ExceptionHandler, which uses a key-to-control map to focus the offending
 * field. SetMainWindow has to run before ShowDialog, since layout and closing both rely on
 * _mainWindow.
 */
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Services;
using TELRAVIK.Formulation.Presentation.Enums;
using TELRAVIK.Formulation.Presentation.Handlers;
using TELRAVIK.Formulation.Presentation.Util;
using TELRAVIK.Domain.Repository;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Collections.Generic;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    /// <summary>
    /// Interaction logic for UserFoodFormPage.xaml
    /// </summary>
    public partial class UserFoodFormPage : Window, Pages.IWindow, Pages.IUserFoodFormPage
    {
        private MainWindow _mainWindow;
        private DialogUtil _dialogUtil;
        /// <summary>
        /// Maps a validation key to the name of the control to focus when saving fails on that key.
        /// </summary>
        Dictionary<string, string> _dicNameControll;
        private readonly Formulationn _formulationn;
        private readonly IFoodDefaultService _foodDefaultService;
        private readonly IFoodDefaultRepository _foodDefaultRepository;

        public UserFoodFormPage(Formulationn formulationn, IFoodDefaultService foodDefaultService, IFoodDefaultRepository foodDefaultRepository)
        {
            _foodDefaultService = foodDefaultService;
            _foodDefaultRepository = foodDefaultRepository;

            _formulationn = formulationn;

            _dicNameControll = new Dictionary<string, string>();
            _dicNameControll.Add("food.Name", nameof(this.tbx_food_name));

            InitializeComponent();
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
        }

        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            Owner = mainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        void IUserFoodFormPage.ShowDialog()
        {
            // DialogUtil is created only here, so CloseDialog and the button handlers depend on
            // this method having run.
            _dialogUtil = new DialogUtil(_mainWindow, this);
            // Disables the buttons in the main window content while this dialog is open.
            PageUtil.SetButtonEnable(false, _mainWindow.Content);
            if (_formulationn != null)
            {
                // Prefills the name from the food already stored for this formulation, if there is
                // one.
                Food food = _foodDefaultRepository.GetByFormulationnId(_formulationn.Id);
                if (food != null)
                {
                    tbx_food_name.Text = food.Name;
                }
            }

            // Size and position follow the owner, e.g. a 1920x1080 owner at 0,0 gives a 1120x510
            // window at left 350, top 250.
            Width = _mainWindow.ActualWidth - 800;
            Height = _mainWindow.ActualHeight - 570;
            Top = _mainWindow.Top + 250;
            Left = _mainWindow.Left + 350;
            // Because the interface method is implemented explicitly, this unqualified call
            // reaches Window.ShowDialog rather than itself, and it blocks until the window closes.
            ShowDialog();
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _foodDefaultService.SaveByFormulationn(_formulationn, tbx_food_name.Text, MainWindow.User);
                DialogPage dialogPage = new DialogPage(DialogTypeEnum.Success, global::Resources.Languages.StringsWords.SuccessFoodSaved, _mainWindow);
                dialogPage.ShowDialog();
                _dialogUtil.CloseDialog();
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(ex, this);
                exceptionHandler.ShowDialog();
                // Moves focus to the control mapped from the failing field, e.g. food.Name to
                // tbx_food_name.
                exceptionHandler.FocusControll(_dicNameControll);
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
                // Main window opacity is restored even if closing throws.
                _mainWindow.Opacity = 1;
            }
            // Reached only when closing succeeded.
            ClearFood();
        }

        private void ClearFood()
        {
            tbx_food_name.Text = "";
        }
        public void CloseDialog()
        {
            // Guards against a close request arriving before ShowDialog has created the helper.
            if ( _dialogUtil != null)
            {
                _dialogUtil.CloseDialog();
            }
        }

    }
}
