/*
 * Shows a modal dialog where the user picks which kind of formulation the list page in the main
 * window should work with. SetMainWindow must run before ShowDialog, because it supplies both the
 * owner and the window whose content is used later. ShowDialog creates the DialogUtil, disables
 * the buttons in the main window's content and blocks until the dialog closes. Each kind button
 * sets its kind on the list page and then closes through DialogUtil, while cancel only closes.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Formulation.Presentation.Util;
using System.Windows;
using System.Windows.Controls;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    /// <summary>
    /// Lógica interna para FormulationnMenuPage.xaml
    /// </summary>
    public partial class FormulationnMenuPage : Window, IWindow, IFormulationnMenuPage
    {
        private MainWindow _mainWindow;
        private DialogUtil _dialogUtil;

        public FormulationnMenuPage()
        {
            InitializeComponent();
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
        }

        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            // Setting Owner is what lets CenterOwner place the dialog over the main window.
            Owner = mainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        void IFormulationnMenuPage.ShowDialog()
        {
            // The DialogUtil is created here, so the click handlers that close the dialog only
            // work after this method has run.
            _dialogUtil = new DialogUtil(_mainWindow, this);

            // Disables the buttons in the main window's content while this dialog is open.
            PageUtil.SetButtonEnable(false, _mainWindow.Content);

            // Inside this explicit interface method, the bare name resolves to Window.ShowDialog,
            // not to itself, so the call blocks until the dialog closes.
            ShowDialog();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            _dialogUtil.CloseDialog();
        }

        private void RationFormulationnClick(object sender, RoutedEventArgs e)
        {
            // The main window's content must be a FormulationnListPage at this point, or the cast
            // throws.
            FormulationnListPage formulationListPage = (FormulationnListPage)_mainWindow.Content;
            formulationListPage.SetFormulationnEnum(FormulationnEnum.Ration);
            _dialogUtil.CloseDialog();
        }

        private void SupplementFormulationnClick(object sender, RoutedEventArgs e)
        {
            FormulationnListPage formulationListPage = (FormulationnListPage)_mainWindow.Content;
            formulationListPage.SetFormulationnEnum(FormulationnEnum.Supplement);
            _dialogUtil.CloseDialog();
        }

        private void DietFormulationnClick(object sender, RoutedEventArgs e)
        {
            FormulationnListPage formulationListPage = (FormulationnListPage)_mainWindow.Content;
            formulationListPage.SetFormulationnEnum(FormulationnEnum.Diet);
            _dialogUtil.CloseDialog();
        }

        public void CloseDialog()
        {
        }
    }
}
