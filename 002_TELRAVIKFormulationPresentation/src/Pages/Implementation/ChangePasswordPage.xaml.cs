/*
 * Page where the logged-in user changes their password, first on the remote user web service and
 * then through the local user service. The save handler checks the three boxes in a fixed order
 * and throws a ValidationException at the first failure: every box must be filled, the new
 * password must match the confirmation, and it must be 8 to 16 characters long. ExceptionHandler
 * shows the error and focuses the control mapped for its key. After both updates succeed, the
 * stored password is replaced, the user is sent to the home page and the system-password flag is
 * cleared. Cancel goes home only when that flag is already off. SetMainWindow must be called
 * before either button is used, since both handlers touch _mainWindow.
 */
using System;
using System.Windows;
using System.Net.NetworkInformation;
using TELRAVIK.Domain.Exceptions;
using Resources.Languages;
using Domain = TELRAVIK.Domain;
using Model = TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Services;
using System.Collections.Generic;
using TELRAVIK.Formulation.Presentation.Handlers;
using System.Windows.Input;
using TELRAVIK.Formulation.Presentation.Util;
using TELRAVIK.Formulation.Presentation.Enums;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    public partial class ChangePasswordPage : System.Windows.Controls.Page, IChangePasswordPage, IWindow
    {
        private MainWindow _mainWindow;
        private readonly Domain.Services.IUserService _userService;

        /// <summary>
        /// Keys an error can name, mapped to the password box that gets focus: the new, current and
        /// confirmation boxes.
        /// </summary>
        private readonly IDictionary<string, string> _dicNameControll;
        public ChangePasswordPage(TELRAVIK.Domain.Services.IUserService userService)
        {
            _dicNameControll = new Dictionary<string, string>();
            _dicNameControll.Add("user.password", "pbx_newPassword");
            _dicNameControll.Add("currentPassword", "pbx_currentPassword");
            _dicNameControll.Add("newPasswordConfirm", "pbx_newPasswordConfirm");
            this._userService = userService;
            InitializeComponent();
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
            this.menu.SetMenuSelect(menu.btn_Logoff);
        }

        public void SetMainWindow(MainWindow mainWindow)
        {
            this._mainWindow = mainWindow;
            menu.SetMainWindow(mainWindow);
            new EventUtil(grid_main, this._mainWindow, 190, true);
            // Empties all three boxes each time the page is attached to the main window.
            Clear();
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(pbx_currentPassword.Password))
                {
                    throw new ValidationException(StringsWords.RequiredCurrentPassword);
                }
                if (string.IsNullOrEmpty(pbx_newPassword.Password))
                {
                    throw new ValidationException(StringsWords.RequiredNewPassword);
                }
                if (string.IsNullOrEmpty(pbx_newPasswordConfirm.Password))
                {
                    throw new ValidationException(StringsWords.RequiredConfirmNewPassword);
                }
                if (pbx_newPassword.Password != pbx_newPasswordConfirm.Password)
                {
                    throw new ValidationException(StringsWords.ValidNewCurrentPass);
                }
                // Runs after the match check, so only the new password's length matters: 7
                // characters fail, 8 and 16 pass, 17 fail.
                if (pbx_newPassword.Password.Length < 8 || pbx_newPassword.Password.Length > 16)
                {
                    throw new ValidationException(StringsWords.ValidPassword);
                }

                // The wait cursor is set only after validation passes; the finally block clears it
                // on every path.
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    Mouse.OverrideCursor = Cursors.Wait;
                }));

                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    throw new InternetException(StringsWords.VerifyInternetConnection);
                }

                string key = pbx_newPassword.Password;
                string currentPassword= pbx_currentPassword.Password;

                // The web service call authenticates with the stored username and old password; if
                // it throws, the local update below is skipped.
                using (var c = new NIUserWebService.UserContractClient())
                {
                    c.ClientCredentials.UserName.UserName = MainWindow.User.Username;
                    c.ClientCredentials.UserName.Password = MainWindow.User.Password;
                    c.UpdatePassword(MainWindow.User, key, currentPassword);
                }

                // The value returned by the local service becomes the stored password, after the
                // remote call has finished using the old one.
                MainWindow.User.Password = this._userService.UpdatePassword(MainWindow.User, currentPassword, key);

                _mainWindow.SetContent<IHomePage>();

                // Cancel reads this flag, so clearing it lets the user leave without another
                // forced change.
                MainWindow.User.IsSystemPassword = false;

            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(ex, this._mainWindow);
                exceptionHandler.ShowDialog();
                exceptionHandler.FocusControll(_dicNameControll);
            }
            finally
            {
                this._mainWindow.Opacity = 1;
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    Mouse.OverrideCursor = null;
                }));
            }
        }

        private void Clear()
        {
            this.pbx_currentPassword.Password = string.Empty;
            this.pbx_newPassword.Password = string.Empty;
            this.pbx_newPasswordConfirm.Password = string.Empty;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // A user still on a system password cannot leave this page; they only get the
                // must-change error.
                if (!MainWindow.User.IsSystemPassword)
                {
                    _mainWindow.SetContent<IHomePage>();
                }
                else
                {
                    DialogPage dialog = new DialogPage(DialogTypeEnum.Error, StringsWords.MustChangePassword, this._mainWindow);
                    dialog.ShowDialog();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                this._mainWindow.Opacity = 1;
            }
        }

        
        public void CloseDialog()
        {
        }
    }
}
