/*
 * Turns an exception raised on the update screens into a dialog the user can read. The constructor
 * unwraps WCF FaultException<T> wrappers for six known fault detail types into domain exceptions
 * through Detail.ToException(), keeps any other exception as it is, and stores the result for both
 * public methods. ShowDialog logs the message, then picks the text to show: domain exceptions show
 * their own message, and everything else gets a generic or connection-specific Portuguese text.
 * FocusControll can then move focus to the control tied to a ValidationException's attribute.
 */
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Exceptions.FaultException;
using TELRAVIK.Infrastructure.IO;
using TELRAVIK.Update.Presentation.Enums;
using TELRAVIK.Update.Presentation.Pages.Implementation;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Web.Security.AntiXss;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TELRAVIK.Update.Presentation.Handlers
{
    public class ExceptionHandler
    {
        /// <summary>
        /// Owner window for the dialog, and the root that FocusControll searches.
        /// </summary>
        private Window _window;
        public Exception _exception { get; set; }

        public ExceptionHandler(Exception exception, Window window)
        {
            // Each detail type needs its own check because FaultException<T> types with different
            // T are unrelated. A fault with any other detail type, or a plain FaultException,
            // falls to the else branch and is kept unchanged.
            if (exception is FaultException<ValidationFaultException>)
            {
                _exception = (exception as FaultException<ValidationFaultException>).Detail.ToException();
            }
            else if (exception is FaultException<UnauthorizedAccessFaultException>)
            {
                _exception = (exception as FaultException<UnauthorizedAccessFaultException>).Detail.ToException();
            }
            else if (exception is FaultException<InactiveUserFaultException>)
            {
                _exception = (exception as FaultException<InactiveUserFaultException>).Detail.ToException();
            }
            else if (exception is FaultException<EmailFaultException>)
            {
                _exception = (exception as FaultException<EmailFaultException>).Detail.ToException();
            }
            else if (exception is FaultException<LicenseFaultException>)
            {
                _exception = (exception as FaultException<LicenseFaultException>).Detail.ToException();
            }
            else if (exception is FaultException<UserBlockedFaultException>)
            {
                _exception = (exception as FaultException<UserBlockedFaultException>).Detail.ToException();
            }
            else
            {
                _exception = exception;
            }

            _window = window;
        }

        public void ShowDialog()
        {
            string message = "";

            // Clears any wait cursor the caller set before the dialog opens. Invoke runs this on
            // the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Mouse.OverrideCursor = null;
            });

            try
            {
                // The message is HTML-encoded before it goes into the Windows Application event
                // log. If opening or writing the log throws, the message goes to Log.Write
                // instead, so a logging failure never stops the dialog.
                using (EventLog eventLog = new EventLog("Application"))
                {
                    eventLog.Source = "NSUpdate";
                    eventLog.WriteEntry(AntiXssEncoder.HtmlEncode(_exception.Message, false), EventLogEntryType.Error);
                }
            }
            catch
            {
                Log.Write(_exception.Message);
            }

            // Only these types have their own message shown. UsedByAnotherProcessIOExpection is
            // the wrapper UpdatePage builds for a locked installer file.
            if (_exception is ValidationException || _exception is UnauthorizedAccessException
                || _exception is LicenseException || _exception is UserBlockedException
                || _exception is UsedByAnotherProcessIOExpection || _exception is EmailException)
            {
                message = _exception.Message;
            }
            else
            {
                message = "Um erro interno ocorreu, contate o administrador do sistema.";

                // These are separate ifs, not else-ifs, so when an exception matches several of
                // them the last match wins. FaultException is excluded from the last check because
                // it derives from CommunicationException.
                if (_exception is TimeoutException)
                {
                    message = "Tempo esgotado ao tentar acesso online, tente novamente. Caso o erro persista, contate o administrador do sistema.";
                }
                if (_exception is EndpointNotFoundException)
                {
                    message = "Não foi possível concluir a operação. Verifique sua conexão com a internet e tente novamente. Se o problema persistir, entre em contato com o administrador do sistema.";
                }
                if (_exception is ProtocolException)
                {
                    message = "Não foi possível conectar com este recurso online. Sua interface de rede está habilitada, porém a sua conexão com a internet está inacessível.";
                }
                if (_exception is CommunicationException && !(_exception is FaultException))
                {
                    message = $"O sistema não pode se conectar ao servidor. Possíveis problemas:{Environment.NewLine}- O relógio do seu computador pode estar atrasado ou adiantado{Environment.NewLine}- Falha na comunicação com o servidor{Environment.NewLine}- Servidor indisponível{Environment.NewLine}Se o problema persistir contate o administrador do sistema.";
                }
            }

            DialogPage dialogPage;
            // InternetException is shown as a warning and every other exception as an error.
            if (_exception is InternetException)
                dialogPage = new DialogPage(DialogTypeEnum.Warning, message, _window);
            else
                dialogPage = new DialogPage(DialogTypeEnum.Error, message, _window);

            dialogPage.ShowDialog();
        }

        public void FocusControll(IDictionary<string, string> dicControll)
        {
            if (_exception is ValidationException)
            {
                var validationException = _exception as ValidationException;

                string attributeName = validationException.AttributeName;
                string controllName = "";

                // dicControll maps a validation attribute name to a control's name path. A null
                // AttributeName is skipped before the lookup, and an attribute with no entry does
                // nothing.
                if (attributeName != null && dicControll.TryGetValue(attributeName, out controllName))
                {
                    FindFrameworkElement((FrameworkElement)_window.Content, controllName).Focus();
                }                
            }
        }

        private FrameworkElement FindFrameworkElement(FrameworkElement content, string name)
        {
            // Each dot-separated segment is looked up in the element found by the previous one.
            // For example, "panel.txtName" calls FindName("panel") on the window content, then
            // FindName("txtName") on that panel. FindName returns null for an unknown name, so
            // every segment has to exist.
            string[] names = name.Split('.');

            foreach (string subName in names)
            {
                content = (FrameworkElement)content.FindName(subName);
            }

            return content;
        }
    }
}
