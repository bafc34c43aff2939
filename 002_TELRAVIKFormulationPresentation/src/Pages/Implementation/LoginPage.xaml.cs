/*
 * Runs the login screen. It reads the credentials, authenticates through the remote authentication
 * service when a network is up, and falls back to local authentication otherwise. It then copies
 * any user, license or blocking state reported by the server into the local services. After an
 * online login it compares the local application, food library and nutritional restriction
 * versions with the server's and shows dialogs whose Yes/No handlers either download updates or
 * block every license. Those handlers read the remote versions, _user, _dialogPage and
 * _internetAvaiable, which Login sets before each dialog opens. SetMainWindow must run before any
 * login, because dialogs, navigation and the finally block all use the main window.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using TELRAVIK.Domain;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Exceptions.FaultException;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Formulation.Presentation.Enums;
using TELRAVIK.Formulation.Presentation.Handlers;
using TELRAVIK.Formulation.Presentation.NIApplicationUpdateWebService;
using TELRAVIK.Formulation.Presentation.NIAuthenticationWebService;
using TELRAVIK.Formulation.Presentation.NIFoodUpdateWebService;
using TELRAVIK.Formulation.Presentation.NILicenseWebService;
using TELRAVIK.Formulation.Presentation.NINutritionalRestrictionsUpdateWebService;
using TELRAVIK.Formulation.Presentation.Util;
using TELRAVIK.Infrastructure.IO;
using TELRAVIK.Infrastructure.Serialize;
using Resources.Languages;

#endregion

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    public partial class LoginPage : IComponentConnector, ILoginPage, IWindow
    {
        /// <summary>
        /// Maps validation keys to the names of the input controls. Every exception handler in
        /// Login passes it to FocusControll so that focus moves to the offending field.
        /// </summary>
        private readonly IDictionary<string, string> _dicNameControll;
        /// <summary>
        /// Set only through SetMainWindow. Login and the update handlers dereference it without a
        /// null check, while tb_active_Checked does check it.
        /// </summary>
        private MainWindow _mainWindow;
        private readonly IUserService _userService;
        private readonly ILicenseService _licenseService;
        private readonly IFoodUpdateRepository _foodUpdateRepository;
        private readonly INutritionalRestrictionsUpdateRepositorySQLite _nutritionalRestrictionsUpdateRepository;
        private readonly IFoodDefaultService _foodDefaultService;
        private readonly IHistoryService _historyService;
        /// <summary>
        /// Assigned only inside the online update-check branch of Login. It keeps its earlier value
        /// when that branch does not run, and the login handlers use it to decide whether to save
        /// the language.
        /// </summary>
        private User _user;
        /// <summary>
        /// Holds the most recently opened confirmation dialog, so that button handlers and finally
        /// blocks can close it. Each new update prompt overwrites it.
        /// </summary>
        private DialogPage _dialogPage;
        private readonly IApplicationUpdateRepository _applicationUpdateRepository;
        private readonly IApplicationUpdateService _applicationUpdateService;
        private readonly IRestrictionDefaultService _restrictionDefaultService;
        private ApplicationUpdateContractClient _client;
        /// <summary>
        /// Shared between Login and the async application-update handler. A download failure sets
        /// it to false, which makes Login skip the library checks and then throw InternetException.
        /// </summary>
        private bool _internetAvaiable;
        /// <summary>
        /// The three remote versions below are written by Login before their dialogs open and are
        /// read back by the matching Yes/No handlers.
        /// </summary>
        private FoodUpdate newFoodUpdate;
        private NutritionalRestrictionsUpdate newNutritionalRestrictionsUpdate;
        private ApplicationUpdate newApplicationUpdate;
        /// <summary>
        /// Number of times an application-update prompt can be postponed. The remaining count is
        /// LIMIT_REMEMBER_LATER - remember + 1, so with a limit of 3 the user gets reminders while
        /// remember is 1 to 3.
        /// </summary>
        private const int LIMIT_REMEMBER_LATER = 3;
        /// <summary>
        /// True while the plain-text password box is visible. Login reads the password from
        /// whichever box this selects.
        /// </summary>
        private bool isShowPassword;

        public LoginPage(IUserService userService, ILicenseService licenseService,
            IFoodUpdateRepository foodUpdateRepository,
            INutritionalRestrictionsUpdateRepositorySQLite nutritionalRestrictionsUpdateRepository,
            IFoodDefaultService foodDefaultService,
            IRestrictionDefaultService restrictionDefaultService, IApplicationUpdateRepository applicationUpdateRepository,
            IApplicationUpdateService applicationUpdateService, IHistoryService historyService)
        {
            _userService = userService;
            _licenseService = licenseService;
            _foodUpdateRepository = foodUpdateRepository;
            _nutritionalRestrictionsUpdateRepository = nutritionalRestrictionsUpdateRepository;
            _foodDefaultService = foodDefaultService;
            _historyService = historyService;
            _restrictionDefaultService = restrictionDefaultService;
            _applicationUpdateRepository = applicationUpdateRepository;
            _applicationUpdateService = applicationUpdateService;

            InitializeComponent();

            // Setting IsChecked here can raise tb_active_Checked before SetMainWindow has run,
            // which is why that handler checks _mainWindow for null.
            tb_active.IsChecked = LanguageUtil.GetFlag();

            // Replaces every merged dictionary with the one for the current culture, so that the
            // page's bound strings use the active language.
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);

            // Starts as true. It only becomes false after an application-update failure.
            _internetAvaiable = true;

            _dicNameControll = new Dictionary<string, string>
            {
                {"user.username", "tbx_username"},
                {"user.password", "tbx_password"}
            };

            tbx_username.Focus();
        }

        #region ILoginPage 

        public void Clear()
        {
            ClearField();
            // Also clears the shared logged-in user on MainWindow, not only the text boxes.
            MainWindow.User = null;
        }

        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            // Login catches its own exceptions and reports them through dialogs, so execution
            // always returns here. The language is saved only when _user holds a user.
            Login();
            if (_user != null)
            {
                // Looks up the stored language value for the current culture name in
                // LanguageUtil.Cultures.
                _userService.UpdateLanguage(_user, LanguageUtil.Cultures[LanguageUtil.Culture.Name]);
            }
        }

        private void Login()
        {
            var username = tbx_username.Text;
            string passwordNonHashed = string.Empty;
            if (isShowPassword)
            {
                passwordNonHashed = tbx_passwordUnhide.Text;
            }
            else {

                passwordNonHashed = tbx_password.Password;
            }
            
            var onLogin = false;
            // Looks up the local copy of the user before authenticating. Its blocked flag and
            // license dates drive the checks further down.
            User userFind = _userService.GetByUsername(username);
            try
            {
                FormUtil.SetCursor(Cursors.Wait);

                User userAuthenticated;
                // Tries online authentication when a network interface is up. Protocol and
                // endpoint failures drop back to local authentication, after a warning, through
                // NetworkIsNotAvaiable.
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    try
                    {
                        // For a locally blocked user, this asks the authentication service to
                        // update the blocked-by-password state for that id before the online login
                        // is attempted.
                        if ((userFind != null) && (userFind.IsBlockedByPassword))
                        {
                            using (var client = new AuthenticationContractClient())
                            {
                                client.UpdateBlockedByPassword(userFind.Id);
                            }
                        }
                        userAuthenticated = LoginOnline(username, passwordNonHashed);
                        // Set only when the online login succeeded. The version checks and update
                        // prompts below run only in that case.
                        onLogin = true;
                    }
                    catch (ProtocolException)
                    {
                        userAuthenticated = NetworkIsNotAvaiable(username, passwordNonHashed);
                    }
                    catch (EndpointNotFoundException)
                    {
                        userAuthenticated = NetworkIsNotAvaiable(username, passwordNonHashed);
                    }
                }
                else
                {
                    // No network at all: authenticates against the local store, bound to this
                    // application and machine id, without showing a warning.
                    userAuthenticated = _userService.Authenticate(username, passwordNonHashed, ApplicationEnum.Formulationn, MachineUtil.UniqueId());
                }

                if (userAuthenticated != null)
                {
                    // Compares the local last-login date with the authenticated license's start
                    // date. When IsBlockedByNoLogin holds, the license is marked NoLogin locally
                    // and on the server, and the login is refused with a LicenseException.
                    if((userFind != null) && (userFind.CurrentLicense != null) && _userService.IsBlockedByNoLogin(userFind.CurrentLicense.LastLogin, userAuthenticated.CurrentLicense.StartDate))
                    {
                        _licenseService.UpdateStatusByUserId(userAuthenticated.Id, LicenseStatusTypeEnum.NoLogin);
                        try
                        {
                            using (var client = new LicenseContractClient())
                            {
                                client.ClientCredentials.UserName.UserName = userAuthenticated.Username;
                                client.ClientCredentials.UserName.Password = userAuthenticated.Password;
                                client.UpdateStatusByUserId(userAuthenticated.Id, LicenseStatusTypeEnum.NoLogin);
                            }
                        }
                        catch { }
                        throw new LicenseException(StringsWords.LockLicenseByLackMinAccess, userAuthenticated.CurrentLicense.LicenseStatusTypeEnum, userAuthenticated.Id);
                    }

                    // Publishes the authenticated user before the update checks, because
                    // btn_applicationUpdate_Yes reads its credentials from MainWindow.User.
                    MainWindow.User = userAuthenticated;

                    _historyService.CreateHistory(userAuthenticated);

                    // Clears the license on the same object that was just stored in
                    // MainWindow.User, after the history entry has been created.
                    userAuthenticated.CurrentLicense = null;

                    // Both operands are evaluated because of the non-short-circuit &. The block
                    // runs only after a successful online login.
                    if ((userAuthenticated != null) & onLogin)
                    {
                        var newAppVersion = false;
                        using (var client = new ApplicationUpdateContractClient())
                        {
                            client.ClientCredentials.UserName.UserName = userAuthenticated.Username;
                            client.ClientCredentials.UserName.Password = userAuthenticated.Password;

                            // Fetches the server's current application version, using the user's
                            // credentials for the service call.
                            newApplicationUpdate = client.GetVersion(ApplicationEnum.Formulationn);
                        }

                        var newPackage = "";

                        var lastApplicationUpdate = _applicationUpdateRepository.GetLastVersion(ApplicationEnum.Formulationn);
                        // An update is offered only when both the server and the local versions
                        // exist and CheckNewUpdate reports the server one as newer.
                        if (newApplicationUpdate != null && lastApplicationUpdate != null && lastApplicationUpdate.CheckNewUpdate(newApplicationUpdate))
                        {
                            // Records one more postponement request for this version and returns
                            // the running count. For example, remember 1 gives a count of 3 and
                            // shows SystemOutdated with 3, while remember 4 gives 0 and asks for
                            // confirmation instead.
                            var remember = _applicationUpdateService.IncreaseRequest(newApplicationUpdate);
                            var count = LIMIT_REMEMBER_LATER - remember + 1;

                            if (count > 0)
                            {
                                newPackage = string.Format(StringsWords.SystemOutdated, count);
                            }
                            else
                            {
                                newPackage = StringsWords.ConfirmUpdateVersionSystem;
                            }
                            newAppVersion = true;
                        }

                        if (newApplicationUpdate != null & newAppVersion)
                        {
                            _dialogPage = new DialogPage(DialogTypeEnum.ConfirmWarning, newPackage, _mainWindow);
                            _dialogPage.bt_No.Click += btn_applicationUpdate_No;
                            _dialogPage.bt_Yes.Click += btn_applicationUpdate_Yes;
                            // Opens the dialog modally. Its No handler may block all licenses and
                            // throw, and its Yes handler downloads and installs the new version.
                            _dialogPage.ShowDialog();
                        }

                        // Skipped when an application-update attempt failed. Control then reaches
                        // the else branch further down, which raises the missing-internet error.
                        if (_internetAvaiable)
                        {
                            var isUpdated = false;
                            _user = userAuthenticated;

                            var foodUpdate = _foodUpdateRepository.GetLastVersion();

                            using (var client = new FoodUpdateContractClient())
                            {
                                client.ClientCredentials.UserName.UserName = userAuthenticated.Username;
                                client.ClientCredentials.UserName.Password = userAuthenticated.Password;

                                newFoodUpdate = client.GetVersion();
                            }

                            var entry = string.Empty;
                            // No local food library at all also counts as needing an update, with
                            // its own message. An outdated library requires a server version to
                            // compare against.
                            if (foodUpdate == null)
                            {
                                entry = StringsWords.DontHaveLibraryFood;
                                isUpdated = true;
                            }
                            else if (newFoodUpdate != null && foodUpdate.IsOutdated(newFoodUpdate))
                            {
                                entry = StringsWords.LibraryFoodOutdated;
                                isUpdated = true;
                            }

                            // The prompt is shown only when the server returned a version, even if
                            // the local library is missing.
                            if (newFoodUpdate != null & isUpdated)
                            {
                                _dialogPage = new DialogPage(DialogTypeEnum.ConfirmWarning, entry, _mainWindow);
                                _dialogPage.bt_No.Click += btn_foodUpdate_No;
                                _dialogPage.bt_Yes.Click += btn_foodUpdate_Yes;
                                _dialogPage.ShowDialog();
                            }

                            var isUpdatedNutritionalRestrictions = false;

                            _user = userAuthenticated;

                            var nutritionalRestrictionsUpdate = _nutritionalRestrictionsUpdateRepository.GetLastVersion();

                            using (var client = new NutritionalRestrictionsUpdateContractClient())
                            {
                                client.ClientCredentials.UserName.UserName = userAuthenticated.Username;
                                client.ClientCredentials.UserName.Password = userAuthenticated.Password;

                                newNutritionalRestrictionsUpdate = client.GetLastVersion();
                            }

                            // A missing local restriction set, or one that IsOutdated reports as
                            // older than the server's, triggers an update without asking the user.
                            if (nutritionalRestrictionsUpdate == null)
                            {
                                isUpdatedNutritionalRestrictions = true;
                            }
                            else if (newNutritionalRestrictionsUpdate != null && nutritionalRestrictionsUpdate.IsOutdated(newNutritionalRestrictionsUpdate))
                            {
                                isUpdatedNutritionalRestrictions = true;
                            }

                            // Created in advance but shown only after
                            // UpdateNutritionalRestrictionsDefault returns without throwing.
                            var _dialogPage1 = new DialogPage(DialogTypeEnum.Success, StringsWords.NutritionalRestrictionsUpdateSuccess, _mainWindow);

                            if (isUpdatedNutritionalRestrictions && newNutritionalRestrictionsUpdate != null)
                            {
                                if (nutritionalRestrictionsUpdate == null ||
                                    nutritionalRestrictionsUpdate.IsOutdated(newNutritionalRestrictionsUpdate))
                                {
                                    if (_user != null)
                                    {
                                        UpdateNutritionalRestrictionsDefault(_user);
                                        _dialogPage1.ShowDialog();
                                    }
                                }
                            }
                        }
                    }

                    if (_internetAvaiable)
                    {
                        // Users holding a system-issued password are sent to the change-password
                        // page instead of home.
                        if (userAuthenticated.IsSystemPassword)
                        {
                            _mainWindow.SetContent<IChangePasswordPage>();
                        }
                        else
                        {
                            _mainWindow.SetContent<IHomePage>();
                        }
                        ClearField();
                    }
                    else
                    {
                        // Resets the flag so that the next attempt starts clean, then reports the
                        // connection failure through the generic exception handler below.
                        _internetAvaiable = true;
                        throw new InternetException(StringsWords.MissingInternetConexion);
                    }
                }
                else
                {
                    // A null result from either online or local authentication means the
                    // credentials were rejected.
                    var dialogPage = new DialogPage(DialogTypeEnum.Error, StringsWords.UserAndPasswordIncorrect, _mainWindow);
                    dialogPage.ShowDialog();
                } 
            }
            catch (FaultException<UnauthorizedAccessFaultException> faultException)
            {
                var exceptionHandler = new ExceptionHandler(faultException, _mainWindow);
                exceptionHandler.ShowDialog();

                // Increments the stored failed-attempt counter for the typed username after the
                // error has been shown.
                _userService.UpdateAttemptAccessQuantity(username);

                exceptionHandler.FocusControll(_dicNameControll);
            }
            catch (FaultException<InactiveUserFaultException> inactiveUserFaultException)
            {
                // Mirrors the server's inactive state into the local user record.
                _userService.UpdateStatus(inactiveUserFaultException.Detail.UserId, StatusUserEnum.Inactive);

                var exceptionHandler = new ExceptionHandler(inactiveUserFaultException, _mainWindow);
                exceptionHandler.ShowDialog();
                exceptionHandler.FocusControll(_dicNameControll);
            }
            catch (FaultException<LicenseFaultException> licenseFaultException)
            {
                // Writes the server-reported license status locally unless it is Default.
                if (licenseFaultException.Detail.LicenseStatusTypeEnum != LicenseStatusTypeEnum.Default)
                {
                    _licenseService.UpdateStatusByUserId(licenseFaultException.Detail.UserId, licenseFaultException.Detail.LicenseStatusTypeEnum);
                }
                
                var exceptionHandler = new ExceptionHandler(licenseFaultException, _mainWindow);
                exceptionHandler.ShowDialog();
                exceptionHandler.FocusControll(_dicNameControll);
            }
            catch (FaultException<UserBlockedFaultException> userBlockedFaultException) {
                // Mirrors the server's blocked state into the local user record.
                _userService.BlockedUser(userBlockedFaultException.Detail.UserId, true);

                var exceptionHandler = new ExceptionHandler(userBlockedFaultException, _mainWindow);
                exceptionHandler.ShowDialog();
                exceptionHandler.FocusControll(_dicNameControll);
            }
            catch (Exception exception)
            {
                // Every exception not matched by the fault catches above blocks all local licenses
                // with status Blocked before the error is shown.
                _licenseService.BlockAllLicenses(LicenseStatusTypeEnum.Blocked);
                if (_dialogPage != null)
                {
                    _dialogPage.CloseDialog();
                }

                var exceptionHandler = new ExceptionHandler(exception, _mainWindow);
                exceptionHandler.ShowDialog();
                exceptionHandler.FocusControll(_dicNameControll);
            }
            finally
            {
                // Runs after every path, closing any update dialog that is still open and
                // restoring the cursor and the main window's opacity.
                if (_dialogPage != null)
                {
                    _dialogPage.CloseDialog();
                }

                FormUtil.SetCursor(null);
                _mainWindow.Opacity = 1;
            }
        }
        
        /// <summary>
        /// Returns true only when the current license has a last-login date earlier than 30 days
        /// before today. For example, a last login 31 days ago gives true, and no last login gives
        /// false. It reads CurrentLicense without a null check.
        /// </summary>
        private static bool UserHasInvalidLicense(User userAuthenticated)
        {
            var lastLogin = userAuthenticated.CurrentLicense.LastLogin;
            var date = DateTime.Today.AddDays(-30);

            if (!lastLogin.HasValue)
            {
                return false;
            }
            return lastLogin.GetValueOrDefault() < date;
        }

        private void btn_applicationUpdate_No(object sender, RoutedEventArgs e)
        {
            // Applies the reminder formula to the server version's RememberLater. With a limit of
            // 3, a RememberLater of 4 or more gives a value of 0 or less, so declining blocks all
            // licenses as BlockedOutdatedUpdate and throws. Otherwise it just closes the dialog.
            if (newApplicationUpdate != null && LIMIT_REMEMBER_LATER - newApplicationUpdate.RememberLater + 1 <= 0)
            {
                _licenseService.BlockAllLicenses(LicenseStatusTypeEnum.BlockedOutdatedUpdate);
                throw new UpdateException(StringsWords.LockAccessByLackAppUpdate);
            }
            if (_dialogPage != null)
            {
                _dialogPage.CloseDialog();
            }
        }
        private async void btn_applicationUpdate_Yes(object sender, RoutedEventArgs e)
        {
            // Disables the dialog's buttons so that the download cannot be started twice while it
            // runs.
            PageUtil.SetButtonEnable(false, _dialogPage.Content);

            var tmpFileName = string.Empty;
            FormUtil.SetCursor(Cursors.Wait);
            Stream stream = null;
            try
            {
                // The network check, the download and the file write run on a worker thread.
                // Failures there come back through the await into the catch blocks below.
                await Task.Run(() =>
                {
                    if (!NetworkInterface.GetIsNetworkAvailable())
                    {
                        _internetAvaiable = false;
                        throw new InternetException(StringsWords.ErrorSystemUpdate + StringsWords.VerifyInternetConnection);
                    }
                    _internetAvaiable = true;
                    // Also stores the client in _client. It uses the credentials of
                    // MainWindow.User, which Login set before showing this dialog.
                    using (var client = _client = new ApplicationUpdateContractClient())
                    {
                        _client.ClientCredentials.UserName.UserName = MainWindow.User.Username;
                        _client.ClientCredentials.UserName.Password = MainWindow.User.Password;

                        stream = _client.GetByApplicationType(ApplicationEnum.Formulationn);
                    }

                    // Overwrites any earlier download at a fixed name in the temp folder.
                    tmpFileName = Path.Combine(Path.GetTempPath(), "NS.msi");
                    if (File.Exists(tmpFileName))
                    {
                        File.Delete(tmpFileName);
                    }

                    using (var outputFileStream = File.Create(tmpFileName))
                    {
                        var buffer = new byte[4096];
                        int bytesRead;
                        // Copies the service stream into the file in chunks of 4096 bytes until
                        // Read returns 0.
                        while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            outputFileStream.Write(buffer, 0, bytesRead);
                        }
                    }

                    long length = 0;
                    if (File.Exists(tmpFileName))
                    {
                        length = new FileInfo(tmpFileName).Length;
                    }

                    // An empty or missing file means the server had nothing to install, and this
                    // is reported as a validation error.
                    if (length <= 0)
                    {
                        throw new ValidationException(StringsWords.DontExistAppToInstall);
                    }
                });

                // Launches the downloaded installer, closes the running application's processes
                // and then shuts this application down.
                Process.Start(tmpFileName);
                MachineUtil.CloseFormulationProcesses();
                Application.Current.Shutdown();
            }
            catch (IOException exception)
            {
                // Wraps one specific HResult in UsedByAnotherProcessIOExpection with the
                // InstallOpened message before showing it.
                if (-2147024864 == exception.HResult)
                {
                    exception = new UsedByAnotherProcessIOExpection(StringsWords.InstallOpened, exception);
                }
                // Clearing the flag makes Login skip the library checks and raise the
                // missing-internet error once this dialog closes.
                _internetAvaiable = false;
                    var exceptionHandler = new ExceptionHandler(exception, _mainWindow);
                    exceptionHandler.ShowDialog();
            }
            catch (Exception exception)
            {
                if (_dialogPage != null)
                {
                    _dialogPage.CloseDialog();
                }
                // When the worker found no network, the message is replaced by the
                // download-failure text combined with the text asking the user to verify the
                // connection.
                if (!_internetAvaiable)
                {
                    exception = new InternetException(StringsWords.ErrorDownload + StringsWords.VerifyInternetConnection);
                }
                _internetAvaiable = false;
                var exceptionHandler = new ExceptionHandler(exception, _mainWindow);
                exceptionHandler.ShowDialog();
            }
            finally
            {
                if(_dialogPage != null)
                {
                    _dialogPage.CloseDialog();
                }
                FormUtil.SetCursor(null);
            }
        }

        /// <summary>
        /// Fallback used when the authentication service cannot be reached. It warns the user,
        /// restores opacity even if the warning fails, and then authenticates against the local
        /// store.
        /// </summary>
        private User NetworkIsNotAvaiable(string username, string password)
        {
            try
            {
                var dialogPage = new DialogPage(DialogTypeEnum.Warning, StringsWords.UnavailableInternetConexion, _mainWindow);
                dialogPage.ShowDialog();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
            return _userService.Authenticate(username, password, ApplicationEnum.Formulationn, MachineUtil.UniqueId());
        }

        /// <summary>
        /// Calls the authentication service with the plain password, this application and the
        /// machine id. It returns whatever user the service sends back, and service faults
        /// propagate to Login's catch blocks.
        /// </summary>
        private User LoginOnline(string username, string password)
        {
            User userAuthentication = null;
            using (var client = new AuthenticationContractClient())
            {
                userAuthentication = client.Login(username, password, ApplicationEnum.Formulationn, MachineUtil.UniqueId());

            }
            return userAuthentication;
        }

        /// <summary>
        /// Clears only the username and the masked password box. The plain-text box keeps its text.
        /// </summary>
        private void ClearField()
        {
            tbx_username.Text = string.Empty;
            tbx_password.Password = string.Empty;
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Pressing Enter follows the same path as the login button, including the language
            // save.
            if (e.Key == Key.Return)
            {
                Login();
                if (_user != null)
                {
                    _userService.UpdateLanguage(_user, LanguageUtil.Cultures[LanguageUtil.Culture.Name]);
                }
            }
        }

        private void btn_ForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow.SetContent<IResetPasswordPage>();
        }

        /// <summary>
        /// Downloads the food library when there is no local version, or when the server version is
        /// newer and a user is known. Otherwise it only closes the dialog. Any exception from
        /// UpdateFoodDefault propagates out of this handler.
        /// </summary>
        private void btn_foodUpdate_Yes(object sender, RoutedEventArgs e)
        {
            var foodUpdate = _foodUpdateRepository.GetLastVersion();

            if (foodUpdate != null)
            {
                if (newFoodUpdate != null && foodUpdate.IsOutdated(newFoodUpdate) && _user != null)
                {
                    UpdateFoodDefault(_user);
                }
                else
                {
                    if (_dialogPage != null)
                    {
                        _dialogPage.CloseDialog();
                    }
                }
            }
            else
            {
                UpdateFoodDefault(_user);
            }
        }

        private void btn_foodUpdate_No(object sender, RoutedEventArgs e)
        {
            var lastFoodUpdate = _foodUpdateRepository.GetLastVersion();

            // Declining is allowed only when both versions exist and the local one is current. A
            // missing version or an outdated library blocks every license as BlockedOutdatedUpdate
            // and throws.
            if (newFoodUpdate == null || lastFoodUpdate == null)
            {
                _licenseService.BlockAllLicenses(LicenseStatusTypeEnum.BlockedOutdatedUpdate);
                throw new UpdateException(StringsWords.LockAccessByLackFoodLibraryUpdate);
            }
            if (lastFoodUpdate.IsOutdated(newFoodUpdate))
            {
                _licenseService.BlockAllLicenses(LicenseStatusTypeEnum.BlockedOutdatedUpdate);
                throw new UpdateException(StringsWords.LockAccessByLackFoodLibraryUpdate);
            }
            if (_dialogPage != null)
            {
                _dialogPage.CloseDialog();
            }
        }

        /// <summary>
        /// Fetches the full food update, deserializes its Text into a collection of strings stored
        /// as Lines, and passes it to the food service. It does nothing when user is null.
        /// </summary>
        private void UpdateFoodDefault(User user)
        {
            try
            {
                FormUtil.SetCursor(Cursors.Wait);

                if (user != null)
                {
                    FoodUpdate foodUpdate;
                    using (var client = new FoodUpdateContractClient())
                    {
                        client.ClientCredentials.UserName.UserName = user.Username;
                        client.ClientCredentials.UserName.Password = user.Password;

                        foodUpdate = client.Get();
                    }

                    // Blank text or an empty deserialized list both become DontHasFoodToDownload.
                    if (foodUpdate != null && !string.IsNullOrWhiteSpace(foodUpdate.Text))
                    {
                        var entries = SerializeUtil.Deserialize<ICollection<string>>(foodUpdate.Text);
                        foodUpdate.Lines = entries;

                        if (foodUpdate.Lines != null && foodUpdate.Lines.Count > 0)
                        {
                            _foodDefaultService.UpdateFoodDefault(foodUpdate);
                        }
                        else
                        {
                            throw new ValidationException(StringsWords.DontHasFoodToDownload);
                        }
                    }
                    else
                    {
                        throw new ValidationException(StringsWords.DontHasFoodToDownload);
                    }
                }
            }

            catch (Exception ex)
            {
                // Every failure, including the validation errors above, is written to the
                // Application event log under the NSForm source and then rethrown as a
                // server-connection InternetException.
                using (var l = new EventLog("Application"))
                {
                    l.Source = "NSForm";
                    l.WriteEntry(ex.ToString(), EventLogEntryType.Error);
                }

                throw new InternetException(StringsWords.DontConnectedServer);
            }

            finally
            {
                FormUtil.SetCursor(null);
                // Closes the current update dialog even after a failure, so the modal prompt in
                // Login returns.
                if (_dialogPage != null)
                {
                    _dialogPage.CloseDialog();
                }

                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Fetches the latest restriction set, deserializes its Text into import DTOs, stamps the
        /// download time in UTC and hands both to the restriction service. Failures are logged and
        /// rethrown the same way as in UpdateFoodDefault.
        /// </summary>
        private void UpdateNutritionalRestrictionsDefault(User user)
        {
            try
            {
                FormUtil.SetCursor(Cursors.Wait);

                if (user != null)
                {
                    NutritionalRestrictionsUpdate nutritionalRestriction;
                    using (var client = new NutritionalRestrictionsUpdateContractClient())
                    {
                        client.ClientCredentials.UserName.UserName = user.Username;
                        client.ClientCredentials.UserName.Password = user.Password;

                        nutritionalRestriction = client.GetLastVersion();
                    }

                    if (nutritionalRestriction != null && !string.IsNullOrWhiteSpace(nutritionalRestriction.Text))
                    {
                        var entries = SerializeUtil.Deserialize<ICollection<RestrictionDefaultImportDTO>>(nutritionalRestriction.Text);
                        // The download time is set before UpdateRestrictions is called with the
                        // deserialized entries.
                        nutritionalRestriction.DownloadDate = DateTime.UtcNow;

                        _restrictionDefaultService.UpdateRestrictions(entries.ToList(), nutritionalRestriction);
                    }
                    else
                    {
                        throw new ValidationException(StringsWords.DontHasNutrionalRestrictionsToDownload);
                    }
                }
            }

            catch (Exception ex)
            {
                using (var l = new EventLog("Application"))
                {
                    l.Source = "NSForm";
                    l.WriteEntry(ex.ToString(), EventLogEntryType.Error);
                }

                throw new InternetException(StringsWords.DontConnectedServer);
            }

            finally
            {
                FormUtil.SetCursor(null);
                if (_dialogPage != null)
                {
                    _dialogPage.CloseDialog();
                }

                _mainWindow.Opacity = 1;
            }
        }


        #endregion
        
        /// <summary>
        /// Has no body, so calling it has no effect.
        /// </summary>
        public void CloseDialog()
        {
        }

        /// <summary>
        /// Copies the masked password into the plain box and flags it as the source that Login
        /// reads from.
        /// </summary>
        private void btn_icon_eyeOpen_Click(object sender, RoutedEventArgs e)
        {
            tbx_password.Visibility = Visibility.Hidden;
            tbx_passwordUnhide.Visibility = Visibility.Visible;
            btn_icon_eyeOpen.Visibility = Visibility.Hidden;
            btn_icon_eyeClose.Visibility = Visibility.Visible;

            tbx_passwordUnhide.Text = tbx_password.Password;

            isShowPassword = true;
        }

        /// <summary>
        /// Copies any edits made in the plain box back into the masked box before it becomes the
        /// source again.
        /// </summary>
        private void btn_icon_eyeClose_Click(object sender, RoutedEventArgs e)
        {
            tbx_password.Visibility = Visibility.Visible;
            tbx_passwordUnhide.Visibility = Visibility.Hidden;
            btn_icon_eyeOpen.Visibility = Visibility.Visible;
            btn_icon_eyeClose.Visibility = Visibility.Hidden;

            tbx_password.Password = tbx_passwordUnhide.Text;
            
            isShowPassword = false;
        }

        /// <summary>
        /// Switches the page's language dictionary and then lets the main window refresh, once a
        /// main window has been attached.
        /// </summary>
        private void tb_active_Checked(object sender, RoutedEventArgs e)
        {
            LanguageUtil.UpdateLanguageResource(sender, LanguageResource);

            if (_mainWindow != null)
            {
                _mainWindow.CallBack();
            }
        }
    }
}
