/*
 * Pairs a dialog window with a main window. Creating the pair dims the main window to 0.1 opacity.
 * Every close of the dialog is blocked unless it comes through CloseDialog, which then restores
 * the main window's buttons and full opacity.
 */
using System.ComponentModel;
using System.Windows;

namespace TELRAVIK.Update.Presentation.Util
{
    public class DialogUtil
    {
        private Window _mainWindow;
        private Window _currentWindow;
        private bool _enableClose;

        public DialogUtil(Window mainWindow, Window currentWindow)
        {
            _mainWindow = mainWindow;
            _currentWindow = currentWindow;
            _mainWindow.Opacity = 0.1;
            _currentWindow.Closing += new CancelEventHandler(ClosingDialog);
            _enableClose = false;
        }

        private void ClosingDialog(object sender, CancelEventArgs e)
        {
            // Closing fires inside Close, so the flag set by CloseDialog is seen here. Any other
            // close request is cancelled, and the flag is reset for the next attempt.
            e.Cancel = !_enableClose;

            if(_enableClose)
            {
                ResumeMainWindow();
            }

            _enableClose = false;
        }

        public void CloseDialog()
        {
            _enableClose = true;
            _currentWindow.Close();            
        }

        private void ResumeMainWindow()
        {
            PageUtil.SetButtonEnable(true, _mainWindow.Content);
            _mainWindow.Opacity = 1;
        }
    }
}
