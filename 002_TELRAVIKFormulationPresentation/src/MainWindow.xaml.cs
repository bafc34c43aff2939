/*
 * Hosts one page at a time as the window's content, resolving pages from App.Container and caching
 * one instance per concrete page type until the login page is shown again. A page with pending
 * edits sets IsChanged and the save delegates. Every navigation, and the window's closing, first
 * runs SaveAndContinue, which asks the user to save or discard and stops the navigation if a save
 * fails. While a user is logged in, a one-minute timer and each navigation refresh the license
 * lifetime label. An expired license or a background service that cannot be started logs the user
 * off back to the login page.
 */
using Unity;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Formulation.Presentation.Pages;
using TELRAVIK.Formulation.Presentation.Pages.Implementation;
using TELRAVIK.Formulation.Presentation.Util;
using Resources.Languages;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceProcess;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TELRAVIK.Formulation.Presentation {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        /// <summary>
        /// Logged-in user, shared by all code; null means no session, and every lifetime-clock
        /// refresh and timer start is gated on it.
        /// </summary>
        public static User User;
        /// <summary>
        /// Page cache keyed by the resolved page's runtime type, not by the requested interface, so
        /// two interfaces that resolve to the same class share one instance.
        /// </summary>
        private IDictionary<System.Type, object> _pages;

        private ILicenseService _licenseService;
        private IUserService _userService;
        private ILanguageService _languageService;
        private ILicenseRepository _licenseRepository;
        /// <summary>
        /// Static, so it is shared by every MainWindow; it is started by a navigation with a
        /// logged-in user and stopped only by Logoff.
        /// </summary>
        public static Timer _timer;
        private bool _close = false;
        
        /// <summary>
        /// Pages hook their save steps here; SaveAndContinue runs BeforeSave, the prompt's Yes
        /// handler runs Save and then AfterSave or AfterSaveError, and ClearSaveDelegate empties
        /// all four once the prompt is settled.
        /// </summary>
        public delegate void BeforeSaveDelegate();
        public BeforeSaveDelegate BeforeSave;
        public delegate void SaveDelegate();
        public SaveDelegate Save;
        public delegate void AfterSaveDelegate();
        public AfterSaveDelegate AfterSave;
        public delegate void AfterSaveErrorDelegate();
        public AfterSaveErrorDelegate AfterSaveError;
        /// <summary>
        /// Set by pages on edit; the prompt appears only when this is true and Save is set, and
        /// every completed navigation resets it to false.
        /// </summary>
        public bool IsChanged = false;

        public ICollection<object> Dialogs { get; set; }


        public MainWindow(ILicenseService licenseService, ILicenseRepository licenseRepository, ILanguageService languageService, IUserService userService) {
            _userService = userService;
            _languageService = languageService;
            _licenseService = licenseService;
            _licenseRepository = licenseRepository;
            _pages = new Dictionary<System.Type, object>();
            _pages = new Dictionary<System.Type, object>();
            Dialogs = new List<object>();
            // Runs before InitializeComponent so the language dictionary is already merged into
            // the application resources when the window's XAML loads.
            LanguageUtil.InitializeResourceDictionary(this._languageService.GetCulturesNames(), this._userService.GetLastCultureName());

            InitializeComponent();

            // System.Timers.Timer raises Elapsed on a pool thread every 60000 ms, which is why
            // SetLifeTimeClock does its work through Dispatcher.Invoke.
            _timer = new Timer(60000);
            _timer.Elapsed += GetLifeTimeClock;

            // Starts at the login page; with User still null the timer is not started.
            SetContent<ILoginPage>();

        }

        public T SetContentFormPage<T>() {
            T page = SetContent<T>();
            // Re-enables every logical-child control of the new content.
            PageUtil.SetButtonEnable(true, Content);
            if (User != null)
                this.SetLifeTimeClock();
            return page;

        }

        public T SetContentListPage<T>() {
            // Rebinds the grid on every visit, so a cached list page shows current data rather
            // than what it held when last left.
            T page = SetContent<T>();
            if (page is IListPage)
                (page as IListPage).BindDataGrid();
            if (User != null)
                this.SetLifeTimeClock();
            return page;
        }

        public object SetContentListPage(System.Type type) {
            // Resolves before prompting; the new instance is discarded in favour of a cached one
            // of the same runtime type.
            var page = App.Container.Resolve(type);
            SaveAndContinue();
            // Navigation is refused only when a save was attempted and failed: a No answer or a
            // successful save clears Save, while a failed save leaves Save set and _changesPage
            // false.
            if (Save != null && IsChanged && !_changesPage)
                throw new Domain.Exceptions.ServiceException(StringsWords.NotSaveDatas);

            // Showing the login page drops every cached page, so the next session gets fresh
            // instances.
            if (type == typeof(ILoginPage))
                _pages = new Dictionary<System.Type, object>();


            var aux = page.GetType();
            if (_pages.ContainsKey(aux)) {
                page = _pages[aux];
            } else {
                _pages.Add(aux, page);
            }

            base.Content = page;
            if (page is IWindow)
                (page as IWindow).SetMainWindow(this);

            if (page is IListPage)
                (page as IListPage).BindDataGrid();

            IsChanged = false;
            // Unlike SetContent, this overload never starts the timer and skips the clock refresh
            // for the login page.
            if (User != null && !(page is ILoginPage))
                this.SetLifeTimeClock();

            return page;


        }


        /// <summary>
        /// Prompts before resolving, then reuses a cached instance of the same runtime type if
        /// there is one; for example, leaving a page and returning to it gives back the same object
        /// with its field state.
        /// </summary>
        public T SetContent<T>() {
            SaveAndContinue();
            if (Save != null && IsChanged && !_changesPage)
                throw new Domain.Exceptions.ServiceException(StringsWords.NotSaveDatas);

            var page = App.Container.Resolve<T>();
            var aux = page.GetType();
            if (typeof(T) == typeof(ILoginPage))
                _pages = new Dictionary<System.Type, object>();

            if (_pages.ContainsKey(aux)) {
                page = (T)_pages[aux];
            } else {
                _pages.Add(aux, page);
            }

            base.Content = page;

            if (base.Content is IWindow)
                (base.Content as IWindow).SetMainWindow(this);

            IsChanged = false;
            // The timer is started only here, and only once a user exists, so the first navigation
            // after login starts it.
            if (!_timer.Enabled && User != null)
                _timer.Start();
            if (User != null)
                this.SetLifeTimeClock();

            return page;
        }

        /// <summary>
        /// True once the user has settled the prompt by discarding or by a successful save; false
        /// while a save is pending or after it has failed.
        /// </summary>
        private bool _changesPage;
        /// <summary>
        /// ShowDialog blocks until a button handler closes the dialog, so on return _changesPage
        /// and the delegates already reflect the answer.
        /// </summary>
        private void SaveAndContinue() {
            if (Save != null && IsChanged) {
                _changesPage = false;
                if (BeforeSave != null)
                    BeforeSave.Invoke();
                try {
                    _dp = new DialogPage(Enums.DialogTypeEnum.ConfirmWarning, StringsWords.ConfirmSaveBeforExit, this);
                    _dp.bt_No.Click += DeleteNo;
                    _dp.bt_Yes.Click += DeleteYes;
                    _dp.ShowDialog();
                }
                catch (Exception ex) {
                    throw;
                }
                finally {
                    // DialogUtil dims this window to 0.1 opacity when the dialog opens; this
                    // restores full opacity even if showing the dialog throws.
                    this.Opacity = 1;
                }

            }
        }


        private void DeleteNo(object sender, RoutedEventArgs e) {
            try {
                _changesPage = true;
                // Discarding: the delegates are cleared so the Save check in the navigation
                // methods passes and the edits are dropped.
                _dp._dialogUtil.CloseDialog();
                ClearSaveDelegate();

            }
            catch (Exception ex) {
                throw;
            }
            finally {
                this.Opacity = 1;
            }
        }

        private void DeleteYes(object sender, RoutedEventArgs e) {
            try {
                // _close starts false so that Window_Closing cancels unless the save completes;
                // the prompt is closed before Save runs, so a save error is shown after the prompt
                // is gone.
                _close = false;
                _dp._dialogUtil.CloseDialog();
                Save.Invoke();
                if (AfterSave != null)
                    AfterSave.Invoke();
                ClearSaveDelegate();
                _changesPage = true;
                _close = true;
            }
            catch (Exception ex) {
                // On failure the delegates are kept and _changesPage is false, so the calling
                // navigation throws and a window close is cancelled.
                var exceptionDialog = new Handlers.ExceptionHandler(ex, this);
                exceptionDialog.ShowDialog();
                if (AfterSaveError != null)
                    AfterSaveError.Invoke();
                _changesPage = false;
                _close = false;
            }
            finally {
                this.Opacity = 1;
            }
        }

        private void ClearSaveDelegate() {
            this.Save = null;
            this.AfterSave = null;
            this.AfterSaveError = null;
            this.BeforeSave = null;
        }

        /// <summary>
        /// Elapsed handler; it runs on a timer thread and relies on SetLifeTimeClock's
        /// Dispatcher.Invoke to reach the UI.
        /// </summary>
        public void GetLifeTimeClock(object sender, ElapsedEventArgs e) {
            SetLifeTimeClock();
        }

        public void SetLifeTimeClock() {
            // A user with Id 0 is treated like no user.
            if (User != null && User.Id != 0) {
                int userId = User.Id;
                Dispatcher.Invoke(() => {
                    Domain.Models.License modelLicense = null;
                    // The background service is checked first; if it cannot be started, the user
                    // is logged off and a warning is shown before decryption is tried.
                    this.CheckServiceIsRunning();
                    try {
                        modelLicense = _licenseService.DecryptLifeTimeClock(userId);
                    }
                    catch (Domain.Exceptions.LicenseException ex) {
                        // On a license error the session ends and the login page is shown before
                        // the exception is rethrown.
                        User = null;
                        App.Window.SetContent<ILoginPage>();
                        throw ex;
                    }

                    Control ctrl = PageUtil.GetControl(this.Content, "lbl_loginOnline");
                    // The label update and the expiry check below run only when the current page
                    // has a control named lbl_loginOnline.
                    if (ctrl != null) {
                        int days = 0;
                        if (modelLicense != null) {
                            TimeSpan? tsLifeTime = modelLicense.TSLifeTimeClock;
                            // Whole days left, rounded down: 2.7 days gives 2 and the
                            // XDaysForLoginOnline text, while 0.5 days gives 0 and the last-day
                            // text showing LifeTimeClock.
                            int.TryParse(Math.Floor(modelLicense.TSLifeTimeClock.TotalDays).ToString(), out days);
                        }
                        string message = string.Empty;
                        if (days == 0) {
                            message = string.Format(StringsWords.LastDayToLoginOnline, modelLicense.LifeTimeClock);
                        }

                        else
                            message = string.Format(StringsWords.XDaysForLoginOnline, days.ToString());

                        ((Label)ctrl).Content = message;
                        // At zero or fewer minutes left, or when the license is already blocked,
                        // the blocked status is stored, the session ends and a warning dialog is
                        // shown.
                        if (modelLicense.TSLifeTimeClock.TotalMinutes <= 0 || modelLicense.LicenseStatusTypeEnum == Domain.Enums.LicenseStatusTypeEnum.BlockedOutdatedStatus) {
                            modelLicense.LicenseStatusTypeEnum = Domain.Enums.LicenseStatusTypeEnum.BlockedOutdatedStatus;
                            _licenseRepository.UpdateStatus(modelLicense);
                            Logoff();
                            _dp = new DialogPage(Enums.DialogTypeEnum.Warning, StringsWords.ExpireModeOffline, App.Window);
                            _dp.ShowDialog();
                        }



                    }


                });
            }
        }

        private void Logoff() {
            // IsChanged is cleared first so that the navigation to the login page raises neither
            // the save prompt nor the unsaved-data exception.
            this.IsChanged = false;
            _timer.Stop();
            MainWindow.User = null;
            // Owned dialogs are closed before the login page replaces the content.
            ClosePages(App.Window);
            App.Window.SetContent<ILoginPage>();
        }

        private void ClosePages(Window w) {
            var owned = w.OwnedWindows;
            if (owned != null) {
                // Copied to an array so that the loop does not walk a collection that closing
                // windows changes.
                Window[] windows = new Window[owned.Count];
                owned.CopyTo(windows, 0);
                foreach (Window window in windows) {
                    if (window.OwnedWindows != null && window.OwnedWindows.Count > 0)
                        ClosePages(window);
                    // Closing goes through each window's own public CloseDialog method, found by
                    // reflection; owned windows without one are left open.
                    MethodInfo mi = window.GetType().GetMethod("CloseDialog");
                    if (mi != null)
                        mi.Invoke(window, null);

                }
            }
        }

        private void CheckServiceIsRunning() {
            try {
                // Any failure to query or start the named Windows service, such as the service not
                // being installed, ends the session and shows a warning.
                ServiceController serviceController = new ServiceController("NI.Formulation.WindowsService");
                if (serviceController.Status != ServiceControllerStatus.Running) {
                    serviceController.Start();
                }
            }
            catch {
                this.Logoff();
                string message = string.Format(StringsWords.ServiceApplicationInactive, System.Environment.NewLine);
                _dp = new Pages.Implementation.DialogPage(Enums.DialogTypeEnum.Warning, message, this);
                _dp.ShowDialog();

            }
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Trace: with nothing changed, _close stays true and the window closes; a No answer
            // also keeps it true; Yes sets it true only after the save succeeds, so a failed save
            // cancels the close.
            _close = true;
            SaveAndContinue();
            e.Cancel = !_close;
        }

        /// <summary>
        /// Most recent dialog; the Yes and No handlers close the prompt through it.
        /// </summary>
        private DialogPage _dp;
        internal void CallBack() {
            // Reloads the window title from the localized strings.
            Title = StringsWords.Title;
            
        }
    }
}
