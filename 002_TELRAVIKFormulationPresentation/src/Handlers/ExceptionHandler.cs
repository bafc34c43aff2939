/*
 * Turns an exception caught by the UI into a log entry and a modal message dialog. The constructor
 * unwraps known WCF fault contracts into their domain exceptions, so later type checks see the
 * domain type. ShowDialog then logs the message, picks a Portuguese text for the user and shows a
 * DialogPage. On a connection failure it also returns the application to the login page.
 * FocusControll can be called separately to move focus to the control tied to a validation error's
 * attribute.
 */
using TELRAVIK.Domain.Exceptions.FaultException;
using TELRAVIK.Formulation.Presentation.Enums;
using TELRAVIK.Formulation.Presentation.Pages.Implementation;
using TELRAVIK.Formulation.Presentation.Util;
using TELRAVIK.Infrastructure.IO;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Diagnostics;
using System.Web.Security;
using System.Web.Security.AntiXss;
using System.Web;
using System.Windows;
using System.Windows.Controls;

namespace TELRAVIK.Formulation.Presentation.Handlers
{
    /// <summary>
    /// Holds the exception and the window it came from. The window is passed to the dialog, closed
    /// on connection failures and searched by FocusControll.
    /// </summary>
    public class ExceptionHandler : IExceptionHandler
    {
        /// <summary>
        /// After construction this holds the unwrapped domain exception, or the original exception
        /// when it is not one of the listed faults. Every later check reads this property, not the
        /// constructor argument.
        /// </summary>
        public Exception _exception { get; set; }
        private Window _window;    

        public ExceptionHandler(Exception exception, Window window)
        {
            // Each branch handles one FaultException<T>: its Detail is cast to BaseFaultException
            // and turned into an exception by ToException. The generic types are distinct, so the
            // order of the branches does not matter. Any other exception, including other
            // FaultException types, is kept as it is.
            if (exception is FaultException<ValidationFaultException>)
                this._exception = ((BaseFaultException)(exception as FaultException<ValidationFaultException>).Detail).ToException();

            else if (exception is FaultException<UnauthorizedAccessFaultException>)
                this._exception = ((BaseFaultException)(exception as FaultException<UnauthorizedAccessFaultException>).Detail).ToException();

            else if (exception is FaultException<InactiveUserFaultException>)
                this._exception = ((BaseFaultException)(exception as FaultException<InactiveUserFaultException>).Detail).ToException();

            else if (exception is FaultException<EmailFaultException>)
                this._exception = ((BaseFaultException)(exception as FaultException<EmailFaultException>).Detail).ToException();

            else if (exception is FaultException<LicenseFaultException>)
                this._exception = ((BaseFaultException)(exception as FaultException<LicenseFaultException>).Detail).ToException();

            else if (exception is FaultException<UserBlockedFaultException>)
                this._exception = ((BaseFaultException)(exception as FaultException<UserBlockedFaultException>).Detail).ToException();

            else if (exception is FaultException<UserDeletedFaultException>)
                this._exception = ((BaseFaultException)(exception as FaultException<UserDeletedFaultException>).Detail).ToException();

            else
                this._exception = exception;

            this._window = window;
        }

        public void ShowDialog()
        {
            string message = "";

            FormUtil.SetCursor(null);

            try
            {
                // The message is HTML-encoded before it goes to the Windows Application event log
                // under the source NSForm. If creating or writing the entry throws, the catch
                // writes the raw message through Log.Write instead, so an event log failure does
                // not stop the dialog.
                using (var l = new EventLog("Application"))
                {
                    l.Source = "NSForm";
                    l.WriteEntry(AntiXssEncoder.HtmlEncode(_exception.Message, false), EventLogEntryType.Error);
                }
            }
            catch
            {
                Log.Write(_exception.Message);
            }

            // Exceptions in this list have their own Message shown unchanged. Any other exception
            // gets the generic internal-error text, which the checks below may replace.
            if (this._exception is Domain.Exceptions.ValidationException || _exception is UnauthorizedAccessException || _exception is Domain.Exceptions.LicenseException ||
                _exception is Domain.Exceptions.UserDeletedException || _exception is Domain.Exceptions.UserBlockedException || _exception is Domain.Exceptions.UsedByAnotherProcessIOExpection ||
                _exception is Domain.Exceptions.UpdateException || _exception is Domain.Exceptions.EmailException)
            {
                message = _exception.Message;
            }
            else
            {
                message = "Um erro interno ocorreu, contate o administrador do sistema.";

                // Each check is a separate if, not an else-if, so when an exception matches
                // several of them the last matching one sets the message.
                if (_exception is System.TimeoutException)
                    message = "Tempo esgotado ao tentar acesso online, tente novamente. Caso o erro persista, contate o administrador do sistema.";
                if (_exception is System.ServiceModel.EndpointNotFoundException)
                    message = "Não foi possível concluir a operação. Verifique sua conexão com a internet e tente novamente. Se o problema persistir, entre em contato com o administrador do sistema.";
                if (_exception is System.ServiceModel.ProtocolException)
                    message = "Não foi possível conectar com este recurso online. Sua interface de rede está habilitada, porém a sua conexão com a internet está inacessível.";
                // FaultException derives from CommunicationException, so it is excluded here.
                // Server faults that were not unwrapped in the constructor keep the generic
                // message.
                if (_exception is System.ServiceModel.CommunicationException && !(_exception is System.ServiceModel.FaultException))
                    message = string.Format(
                        "O sistema não pode se conectar ao servidor. Possíveis problemas:" +
                        "{0}- O relógio do seu computador pode estar atrasado ou adiantado" +
                        "{1}- Falha na comunicação com o servidor" +
                        "{2}- Servidor indisponível" +
                        "{3}Se o problema persistir contate o administrador do sistema.", Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine);
            }

            DialogPage dlg;


            // An InternetException gets a Warning dialog and every other exception an Error
            // dialog. Both are given the same window.
            if (_exception is Domain.Exceptions.InternetException)
                dlg = new Pages.Implementation.DialogPage(DialogTypeEnum.Warning, message, this._window);
            else
                dlg = new Pages.Implementation.DialogPage(DialogTypeEnum.Error, message, _window);

            dlg.ShowDialog();

            // Runs only after the modal dialog closes. Any CommunicationException, including its
            // subtypes other than server faults, closes a secondary window and returns to the
            // login page.
            if (_exception is System.ServiceModel.CommunicationException && !(_exception is System.ServiceModel.FaultException))
            {
                // MainWindow itself is left open because Logoff swaps the content of App.Window to
                // the login page. Any other window is disabled and closed first.
                if (!(_window is MainWindow))
                {
                    this._window.IsEnabled = false;
                    this._window.Close();
                }

                Logoff();
            }
        }

        /// <summary>
        /// Clears the static MainWindow.User and replaces the content of App.Window with the page
        /// resolved for ILoginPage.
        /// </summary>
        private void Logoff()
        {
            MainWindow.User = null;
            App.Window.SetContent<Pages.ILoginPage>();
        }

        /// <summary>
        /// dicControll maps a validation attribute name to a dotted path of element names. Nothing
        /// happens unless _exception is a ValidationException with a non-blank AttributeName and
        /// the map has that key. Example: AttributeName "Name" mapped to "Form.txtName" focuses the
        /// element named txtName found inside the element named Form.
        /// </summary>
        public void FocusControll(IDictionary<string, string> dicControll)
        {         
            if (_exception is Domain.Exceptions.ValidationException && !string.IsNullOrWhiteSpace(((Domain.Exceptions.ValidationException)_exception).AttributeName))
            {
                string attribute = ((Domain.Exceptions.ValidationException)_exception).AttributeName;
                string contentName = "";

                if (dicControll.TryGetValue(attribute, out contentName))
                {                    
                    this.FindFrameworkElement((FrameworkElement)this._window.Content, contentName).Focus();
                }
            }
        }

        /// <summary>
        /// Starts at the window content and calls FindName once per dot-separated segment, each
        /// search starting from the element found by the previous one. If a segment is not found,
        /// FindName returns null, and the next call or the caller's Focus throws
        /// NullReferenceException. The cast throws InvalidCastException if a found object is not a
        /// FrameworkElement.
        /// </summary>
        private FrameworkElement FindFrameworkElement(FrameworkElement content, string name)
        {
            foreach (string ctn in name.Split('.'))
            {
                content = (FrameworkElement)content.FindName(ctn);
            }

            return content;
        }
    }
}
