/*
 * Runs the update screen. When it is built, it asks three web services for the latest versions of
 * the application installer, the food database and the nutritional restrictions database, compares
 * each with the locally stored version, and lists whatever is newer. The update button then
 * applies the pending updates in a fixed order (installer, food, restrictions), sending the active
 * user's credentials on every service call, and the application shuts down when the handler ends.
 * The _check flags and the _new update objects set by CheckUpdates are the state the click handler
 * reads. _internetAvaiable lets a failed installer step skip the later steps.
 */
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Infrastructure.IO;
using TELRAVIK.Infrastructure.Serialize;
using TELRAVIK.Update.Presentation.Enums;
using TELRAVIK.Update.Presentation.Handlers;
using TELRAVIK.Update.Presentation.NIApplicationUpdateWebService;
using TELRAVIK.Update.Presentation.NIFoodUpdateWebService;
using TELRAVIK.Update.Presentation.NINutricionalRestrictionsUpdateWebService;
using TELRAVIK.Update.Presentation.Util;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Input;

using FoodUpdate = TELRAVIK.Domain.Models.FoodUpdate;
using NutritionalRestrictionsUpdate = TELRAVIK.Domain.Models.NutritionalRestrictionsUpdate;

namespace TELRAVIK.Update.Presentation.Pages.Implementation
{
    public partial class UpdatePage : IUpdatePage, IWindow
    {
        private readonly IFoodUpdateRepository _foodUpdateRepository;
        private readonly IUserRepository _userRepository;
        private readonly IFoodDefaultService _foodDefaultService;
        private readonly ILicenseService _licenseService;

        /// <summary>
        /// Null until SetMainWindow is called. Every dialog and ExceptionHandler below receives it
        /// as its window, so it has to be set before the buttons are used.
        /// </summary>
        private MainWindow _mainWindow;
        /// <summary>
        /// Kept in a field so btn_rememberLater_No can close the same confirmation dialog that
        /// btn_rememberLater_Click opened.
        /// </summary>
        private DialogPage _dialogPage;
        private IRestrictionDefaultService _restrictionDefaultService;
        private INutritionalRestrictionsUpdateRepositorySQLite _nutritionalRestrictionsUpdateRepositorySQLite;
        /// <summary>
        /// Set only by CheckUpdates. Each flag decides whether btn_update_Click runs the matching
        /// step.
        /// </summary>
        private bool _checkFoodUpdate;
        private bool _checkNutritionalRestrictionsUpdate;
        /// <summary>
        /// The user with an active license who logged in last. Its username and password are sent
        /// as client credentials on every service call.
        /// </summary>
        private User _userActive;

        #region UpdateApplication

        private readonly IApplicationUpdateRepository _applicationUpdateRepository;
        private bool _checkApplicationUpdate;
        /// <summary>
        /// Latest versions reported by the services in CheckUpdates, kept for the recheck just
        /// before each download. Each is non-null whenever its matching flag is true.
        /// </summary>
        private FoodUpdate _newFoodUpdate;
        private NutritionalRestrictionsUpdate _newNutritionalRestrictionsUpdate;
        private ApplicationUpdateContractClient _client;
        /// <summary>
        /// Set to false by the catch blocks, which makes the food and restriction steps that follow
        /// get skipped.
        /// </summary>
        private bool _internetAvaiable;

        #endregion UpdateApplication

        public UpdatePage(IFoodUpdateRepository foodUpdateRepository, IApplicationUpdateRepository applicationUpdateRepository,
            IUserRepository userRepository, IFoodDefaultService foodDefaultService, IRestrictionDefaultService restrictionDefaultService,
            INutritionalRestrictionsUpdateRepositorySQLite nutritionalRestrictionsUpdateRepositorySQLite, ILicenseService licenseService)
        {
            _foodUpdateRepository = foodUpdateRepository;
            _userRepository = userRepository;
            _foodDefaultService = foodDefaultService;
            _licenseService = licenseService;

            _applicationUpdateRepository = applicationUpdateRepository;
            _restrictionDefaultService = restrictionDefaultService;
            _nutritionalRestrictionsUpdateRepositorySQLite = nutritionalRestrictionsUpdateRepositorySQLite;

            _checkFoodUpdate = false;
            _checkApplicationUpdate = false;

            // InitializeComponent has to run first, because CheckUpdates writes to lbl_text and to
            // the border elements.
            InitializeComponent();
            CheckUpdates();
        }

        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        public void CheckUpdates()
        {
            // Without such a user there are no credentials for the services, so the else branch
            // shuts the application down without showing anything.
            _userActive = _userRepository.GetLastLoginActive(LicenseStatusTypeEnum.Active);

            var message = new System.Text.StringBuilder();

            if (_userActive != null)
            {
                #region Application

                ApplicationUpdate application = null;

                // The installer is offered only when both this local record and the server version
                // exist and CheckNewUpdate says the server one is newer.
                ApplicationUpdate lastVersionApplication = _applicationUpdateRepository.GetLastVersion(ApplicationEnum.Formulationn);

                // Each service gets its own client, which is disposed right after its single call.
                // Nothing in CheckUpdates catches a failed call, so the exception passes to the
                // caller, which at startup is the constructor.
                using (var service = new NIApplicationUpdateWebService.ApplicationUpdateContractClient())
                {
                    service.ClientCredentials.UserName.UserName = _userActive.Username;
                    service.ClientCredentials.UserName.Password = _userActive.Password;

                    application = service.GetVersion(ApplicationEnum.Formulationn);
                }

                if (application != null && lastVersionApplication != null &&
                    lastVersionApplication.CheckNewUpdate(application))
                {
                    message.AppendLine(application.GetVersion());

                    _checkApplicationUpdate = true;
                }

                #endregion Application

                #region FoodUpdate

                var lastVersion = _foodUpdateRepository.GetLastVersion();

                using (var service = new FoodUpdateContractClient())
                {
                    service.ClientCredentials.UserName.UserName = _userActive.Username;
                    service.ClientCredentials.UserName.Password = _userActive.Password;

                    _newFoodUpdate = service.GetVersion();
                }

                // Unlike the installer check, a missing local version counts as outdated. A first
                // run therefore offers the food database whenever the service returns one.
                if (_newFoodUpdate != null && ((lastVersion == null) || lastVersion.IsOutdated(_newFoodUpdate)))
                {
                    message.AppendLine(_newFoodUpdate.GetName());

                    _checkFoodUpdate = true;
                }

                #endregion FoodUpdate

                #region NutritionalRestrictions

                // Same rule as the food check: with no local version, the server version is
                // offered.
                var lastVersionNutritionalRestrictions = _nutritionalRestrictionsUpdateRepositorySQLite.GetLastVersion();

                using (var service = new NutritionalRestrictionsUpdateContractClient())
                {
                    service.ClientCredentials.UserName.UserName = _userActive.Username;
                    service.ClientCredentials.UserName.Password = _userActive.Password;

                    _newNutritionalRestrictionsUpdate = service.GetLastVersion();
                }

                if (_newNutritionalRestrictionsUpdate != null && ((lastVersionNutritionalRestrictions == null) || lastVersionNutritionalRestrictions.IsOutdated(_newNutritionalRestrictionsUpdate)))
                {
                    message.AppendLine(_newNutritionalRestrictionsUpdate.GetName());

                    _checkNutritionalRestrictionsUpdate = true;
                }

                // When any update is pending, the collected names stay in lbl_text and the method
                // returns before the buttons are changed. Otherwise only the close button is left
                // visible.
                if (_checkFoodUpdate || _checkApplicationUpdate || _checkNutritionalRestrictionsUpdate)
                {
                    lbl_text.Text = message.ToString();

                    return;
                }

                border_close.Visibility = Visibility.Visible;
                border_remember.Visibility = Visibility.Hidden;
                border_update.Visibility = Visibility.Hidden;

                lbl_text.Text = "Não há nenhuma atualização disponível";

                #endregion NutritionalRestrictions
            }
            else
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// async void lets the download run off the UI thread while the window stays responsive.
        /// The three steps run in order, and every path ends at the Shutdown call at the bottom.
        /// </summary>
        private async void btn_update_Click(object sender, RoutedEventArgs e)
        {
            // Reset on each click. Only the catch blocks set it back to false.
            _internetAvaiable = true;

            //UpdateApplication
            if (_checkApplicationUpdate)
            {
                // The buttons stay disabled for the whole download and are re-enabled in finally.
                PageUtil.SetButtonEnable(false, Content);
                var tempFilePath = string.Empty;
                System.IO.Stream stream = null;
                try
                {
                    // This only checks that some network interface is up, not that the server can
                    // be reached.
                    if (!NetworkInterface.GetIsNetworkAvailable())
                    {
                        throw new InternetException("Não foi possível atualizar a aplicação. Verifique sua conexão com a internet e tente novamente. Se o problema persistir, entre em contato com o administrador do sistema.");
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                    });

                    // The download and the file writing run on a thread-pool thread. An exception
                    // thrown inside passes through await into the catch blocks below.
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        if (_userActive != null)
                        {
                            _internetAvaiable = true;

                            using (_client = new ApplicationUpdateContractClient())
                            {
                                _client.ClientCredentials.UserName.UserName = _userActive.Username;
                                _client.ClientCredentials.UserName.Password = _userActive.Password;

                                stream = _client.GetByApplicationType(ApplicationEnum.Formulationn);
                            }

                            // The installer always goes to NS.msi in the temp folder, and an
                            // existing copy is deleted first. If the file is locked, Delete or
                            // Create throws an IOException, which is handled below.
                            tempFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "NS.msi");
                            if (System.IO.File.Exists(tempFilePath))
                            {
                                System.IO.File.Delete(tempFilePath);
                            }

                            using (var fileStream = System.IO.File.Create(tempFilePath))
                            {
                                // Copies the response stream in 4096-byte chunks until Read
                                // returns 0, so the whole installer never has to sit in memory.
                                var buffer = new byte[4096];
                                var bytesRead = 0;

                                while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    fileStream.Write(buffer, 0, bytesRead);
                                }
                            }

                            var length = 0L;
                            if (System.IO.File.Exists(tempFilePath))
                            {
                                length = new System.IO.FileInfo(tempFilePath).Length;
                            }

                            // A missing or empty file means no installer came back. It is raised
                            // as a ValidationException so that its own text is shown.
                            if (length <= 0)
                            {
                                throw new ValidationException("Não existe aplicação para ser instalada.");
                            }
                        }
                    });

                    if (_userActive != null)
                    {
                        // Opens the downloaded .msi through the shell's file association, calls
                        // MachineUtil.CloseFormulationProcesses, then requests shutdown.
                        System.Diagnostics.Process.Start(tempFilePath);

                        MachineUtil.CloseFormulationProcesses();

                        Application.Current.Shutdown();
                    }
                }
                catch (System.IO.IOException ioException)
                {
                    // An IOException with this HResult is rewrapped as
                    // UsedByAnotherProcessIOExpection, which ExceptionHandler shows with its own
                    // message. Other IOExceptions get the generic text.
                    if (ioException.HResult == -2147024864)
                    {
                        ioException = new UsedByAnotherProcessIOExpection("O instalador já está aberto", ioException);
                    }

                    // Marking the flag false keeps the food and restriction steps from running
                    // after a failed installer step.
                    _internetAvaiable = false;
                    var exceptionHandler = new ExceptionHandler(ioException, _mainWindow);
                    exceptionHandler.ShowDialog();
                }
                catch (Exception exception)
                {
                    if (!_internetAvaiable)
                        exception = new InternetException("Não foi possível fazer o download. Verifique sua conexão com a internet e tente novamente. Se o problema persistir, entre em contato com o administrador do sistema.");

                    _internetAvaiable = false;
                    var exceptionHandler = new ExceptionHandler(exception, _mainWindow);
                    exceptionHandler.ShowDialog();
                }
                finally
                {
                    // Restores the buttons and the cursor whether the step succeeded or failed.
                    PageUtil.SetButtonEnable(true, Content);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Mouse.OverrideCursor = null;
                    });
                }
            }

            //UpdateFood
            if (_checkFoodUpdate && _internetAvaiable)
            {
                // Runs only when CheckUpdates found a newer food database and the installer step,
                // if there was one, did not fail.
                try
                {
                    if (!NetworkInterface.GetIsNetworkAvailable())
                    {
                        throw new InternetException("Não foi possível atualizar o banco de alimentos. Verifique sua conexão com a internet e tente novamente. Se o problema persistir, entre em contato com o administrador do sistema.");
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                    });

                    FoodUpdate food = null;

                    if (_userActive != null)
                    {
                        //FoodUpdate
                        var lastVersion = _foodUpdateRepository.GetLastVersion();
                        // Rechecks the version just before downloading. && binds tighter than ||,
                        // so a missing local version always leads to a download.
                        if (lastVersion == null || _newFoodUpdate != null && lastVersion.IsOutdated(_newFoodUpdate))
                        {
                            using (var service = new FoodUpdateContractClient())
                            {
                                service.ClientCredentials.UserName.UserName = _userActive.Username;
                                service.ClientCredentials.UserName.Password = _userActive.Password;

                                // Get returns the payload whose Text holds a serialized list of
                                // strings. That list becomes food.Lines before the data is handed
                                // to UpdateFoodDefault.
                                food = service.Get();
                            }

                            if (food != null && !string.IsNullOrWhiteSpace(food.Text))
                            {
                                ICollection<string> list = SerializeUtil.Deserialize<ICollection<string>>(food.Text);
                                food.Lines = list;

                                // A blank Text and an empty deserialized list both end in the same
                                // ValidationException, so ExceptionHandler shows its message.
                                if (food.Lines != null && food.Lines.Count > 0)
                                {
                                    _foodDefaultService.UpdateFoodDefault(food);
                                }
                                else
                                {
                                    throw new ValidationException("Não há alimentos para baixar.");
                                }
                            }
                            else
                            {
                                throw new ValidationException("Não há alimentos para baixar.");
                            }

                            var dialog = new DialogPage(DialogTypeEnum.Success, "Versão do banco de alimentos atualizada.", _mainWindow);
                            dialog.ShowDialog();
                        }
                        else
                        {
                            var dialog = new DialogPage(DialogTypeEnum.Success, "Não há alimentos para baixar.", _mainWindow);
                            dialog.ShowDialog();
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Failures here leave _internetAvaiable unchanged, so the restrictions step
                    // still runs.
                    var exceptionHandler = new ExceptionHandler(exception, _mainWindow);
                    exceptionHandler.ShowDialog();
                }
                finally
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Mouse.OverrideCursor = null;
                    });
                }
            }

            //UpdateNutritionalRestrictions
            if (_checkNutritionalRestrictionsUpdate && _internetAvaiable)
            {
                // Runs under the same conditions as the food step and hands the work to
                // UpdateNutritionalRestrictions.
                try
                {
                    if (!NetworkInterface.GetIsNetworkAvailable())
                    {
                        throw new InternetException("Não foi possível atualizar o banco de restrições nutricionais. Verifique sua conexão com a internet e tente novamente. Se o problema persistir, entre em contato com o administrador do sistema.");
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                    });
                    UpdateNutritionalRestrictions();
                }
                catch (Exception exception)
                {
                    if (!_internetAvaiable)
                        exception = new InternetException("Não foi possível fazer o download. Verifique sua conexão com a internet e tente novamente. Se o problema persistir, entre em contato com o administrador do sistema.");

                    _internetAvaiable = false;

                    var exceptionHandler = new ExceptionHandler(exception, _mainWindow);
                    exceptionHandler.ShowDialog();
                }
                finally
                {
                    PageUtil.SetButtonEnable(true, Content);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Mouse.OverrideCursor = null;
                    });
                }
            }
            // Reached on every path through the steps above, including failures, so the update
            // screen always closes once the button has been used.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Called only when _checkNutritionalRestrictionsUpdate is true, which CheckUpdates sets
        /// only with an active user and a non-null _newNutritionalRestrictionsUpdate. Both are
        /// therefore set here.
        /// </summary>
        private void UpdateNutritionalRestrictions()
        {
            var lastVersion = _nutritionalRestrictionsUpdateRepositorySQLite.GetLastVersion();
            // Same recheck as the food step: a missing local version always downloads.
            if (lastVersion == null || _newNutritionalRestrictionsUpdate != null && lastVersion.IsOutdated(_newNutritionalRestrictionsUpdate))
            {
                NutritionalRestrictionsUpdate nutritionalRestrictions = null;

                using (var service = new NutritionalRestrictionsUpdateContractClient())
                {
                    service.ClientCredentials.UserName.UserName = _userActive.Username;
                    service.ClientCredentials.UserName.Password = _userActive.Password;

                    // GetLastVersion is called again to get the payload, whose Text holds the
                    // serialized restriction list.
                    nutritionalRestrictions = service.GetLastVersion();
                }
                if (nutritionalRestrictions != null && !string.IsNullOrWhiteSpace(nutritionalRestrictions.Text))
                {
                    var nutritionalRestrictionsList = SerializeUtil.Deserialize<ICollection<RestrictionDefaultImportDTO>>(nutritionalRestrictions.Text);

                    // The download time is stamped in UTC on the version object from CheckUpdates.
                    // That object is then passed along with the list to UpdateRestrictions.
                    _newNutritionalRestrictionsUpdate.DownloadDate = DateTime.UtcNow;
                    _restrictionDefaultService.UpdateRestrictions(nutritionalRestrictionsList.ToList(), _newNutritionalRestrictionsUpdate);
                }
                else
                {
                    throw new ValidationException("Não há restrições nutricionais para baixar.");
                }

                var dialog = new DialogPage(DialogTypeEnum.Success, "Versão do banco de restrições nutricionais atualizada.", _mainWindow);
                dialog.ShowDialog();
            }
            else
            {
                var dialog = new DialogPage(DialogTypeEnum.Success, "Não há restrições nutricionais para baixar.", _mainWindow);
                dialog.ShowDialog();
            }
        }

        private void btn_rememberLater_Click(object sender, RoutedEventArgs e)
        {
            // Yes closes the application without updating. No only closes this dialog and leaves
            // the update page open.
            _dialogPage = new DialogPage(DialogTypeEnum.ConfirmWarning, "Você só poderá acessar a aplicação 3 vezes sem a versão atualizada. Deseja prosseguir?", _mainWindow);
            _dialogPage.bt_No.Click += btn_rememberLater_No;
            _dialogPage.bt_Yes.Click += btn_rememberLater_Yes;
            _dialogPage.ShowDialog();
        }

        private void btn_rememberLater_Yes(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void btn_rememberLater_No(object sender, RoutedEventArgs e)
        {
            _dialogPage.CloseDialog();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
