/*
 * Lets a user request a password reset from a page hosted in the main window. Clicking reset
 * checks network availability, sends the text box contents to the authentication service client,
 * shows a success dialog and navigates back to the login page. Cancel only clears the box and
 * navigates back. SetMainWindow must be called before either button is used, because both handlers
 * dereference the stored window.
 */
using TELRAVIK.Formulation.Presentation.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Formulation.Presentation.Handlers;
using TELRAVIK.Formulation.Presentation.NIAuthenticationWebService;
using TELRAVIK.Formulation.Presentation.Util;
using TELRAVIK.Infrastructure.Validation;
using Resources.Languages;
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Input;
using TELRAVIK.Domain.Enums;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    public partial class ResetPasswordPage : IResetPasswordPage, IWindow
    {
        private MainWindow _mainWindow = null;

        public ResetPasswordPage()
        {
            InitializeComponent();
            // Replaces any merged language dictionaries with the current one, so resource lookups
            // on this page use the selected language.
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
        }

        public void SetMainWindow(MainWindow mainWindow)
        {
            this._mainWindow = mainWindow;
            new EventUtil(grid_main, _mainWindow, 80, true);
        }
        
        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is set before the network check so it stays visible during the
                // blocking service call; the finally block resets it on every path.
                App.Current.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                });

                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    throw new InternetException(StringsWords.ErrorPasswordReset + StringsWords.VerifyInternetConnection);
                }

                // The text box value is passed unchanged to ResetPassword; no local validation
                // happens here.
                var cpf = tbx_user_email.Text;
                using (AuthenticationContractClient client = new AuthenticationContractClient())
                {
                    client.ResetPassword(cpf, ApplicationEnum.Formulationn);
                }
                var dialog = new DialogPage(DialogTypeEnum.Success, StringsWords.SuccessPasswordReset, _mainWindow);
                dialog.ShowDialog();
                // Navigation happens only after the modal success dialog closes, and the box is
                // cleared so the page starts empty the next time it is shown.
                _mainWindow.SetContent<ILoginPage>();
                tbx_user_email.Text = string.Empty;
            }
            catch (Exception ex)
            {
                // Any failure, including the no-network case above, is reported through the
                // exception dialog, and the page stays shown.
                var exceptionAlert = new ExceptionHandler(ex, _mainWindow);
                exceptionAlert.ShowDialog();
            }
            finally
            {
                _mainWindow.Opacity = 1;

                App.Current.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = null;
                });
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            tbx_user_email.Text = string.Empty;
            _mainWindow.SetContent<ILoginPage>();
        }

        public void CloseDialog()
        {
        }
    }
}
