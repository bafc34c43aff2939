/*
 * Shows the version and the current license status of the logged-in user on the home page, and
 * links the page and its menu to the main window. The constructor runs CheckLicenseStatus straight
 * away, so MainWindow.User must be set before the page is built. SetMainWindow passes the main
 * window to the menu control and sets up an EventUtil on the main grid.
 */
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Formulation.Presentation.Util;
using System;
using System.Globalization;
using System.Windows.Controls;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    /// <summary>
    /// Lógica interna para HomePage.xaml
    /// </summary>
    public partial class HomePage : Page, IHomePage, IWindow
    {
        private EventUtil _eventUtil;
        private MainWindow _mainWindow;
        ILicenseRepository _licenseRepository;

        public HomePage(ILicenseRepository licenseRepository)
        {
            _licenseRepository = licenseRepository;

            InitializeComponent();
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);

            CheckLicenseStatus();
        }

        public void CheckLicenseStatus()
        {
            // Reads the static logged-in user, so it needs a user to be set.
            int userId = MainWindow.User.Id;

            License licence = _licenseRepository.GetCurrentLicenseByUserId(userId);

            string licenseStatus = string.Empty;
            // Verifica se a licença irá expirar
            if (!licence.FinishDate.HasValue)
            {
                // A license with no finish date gets the localized text for a license that does
                // not expire.
                licenseStatus = (global::Resources.Languages.StringsWords.LicenseDontexpire);
            }
            else
            {
                // The finish date is written as day/month/year with the invariant culture, so its
                // form does not depend on the user's regional settings. The localized
                // LicenseExpire format supplies the surrounding text.
                licenseStatus = string.Format(global::Resources.Languages.StringsWords.LicenseExpire,
                    licence.FinishDate.Value.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
            }
            lbl_version.Content = App.Version.GetVersion();
            lbl_license.Content = licenseStatus;
        }
        //metodo Set
        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            // The menu control receives the same main window, so it works against the same window
            // as this page.
            menu.SetMainWindow(mainWindow);
            _eventUtil = new EventUtil(grid_main, _mainWindow,150,true);
        }

        public void CloseDialog()
        {
        }
    }
}
