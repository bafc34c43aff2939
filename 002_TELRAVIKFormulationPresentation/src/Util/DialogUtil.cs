/*
 * Dims an owner window to 0.1 opacity while a dialog window is open and refuses ordinary closing
 * of the dialog. Only CloseDialog, or a disabled dialog, lets it close; the owner's controls are
 * then re-enabled, its opacity restored and the owner activated.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;

namespace TELRAVIK.Formulation.Presentation.Util {
    public class DialogUtil {
        private Window _mainWindow;
        private Window _currentWindow;
        private bool _enableClose;


        public DialogUtil(Window mainWindow, Window currentWindow) {
            _mainWindow = mainWindow;
            _currentWindow = currentWindow;
            _mainWindow.Opacity = 0.1;
            _currentWindow.Closing += ClosingDialog;
            _enableClose = false;
        }

        void ClosingDialog(object sender, CancelEventArgs e) {
            if (_enableClose || !_currentWindow.IsEnabled) {
                e.Cancel = false;
            }
            else {
                e.Cancel = true;
            }
            if (_enableClose || !_currentWindow.IsEnabled)
                ResumeMainWindow();
            // Each close attempt uses the flag once, so a later close is refused again unless
            // CloseDialog is called.
            _enableClose = false;
        }



        public void CloseDialog() {
            _enableClose = true;
            _currentWindow.Close();
        }

        private void ResumeMainWindow() {

            PageUtil.SetButtonEnable(true, this._mainWindow.Content);
            _mainWindow.Opacity = 1;
            _mainWindow.Activate();
        }
    }
}
