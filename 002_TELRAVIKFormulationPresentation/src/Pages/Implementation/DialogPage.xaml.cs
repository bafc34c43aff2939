/*
 * Shows a modal-style message window over a main window, configured by a dialog type and a message
 * text. The constructor dims the main window, disables its buttons, swaps in the current language
 * dictionary, styles the title and buttons for the type, and hands both windows to a DialogUtil.
 * Closing goes through that DialogUtil, either from a button click or from CloseDialog, which also
 * restores the main window's opacity first.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TELRAVIK.Formulation.Presentation.Enums;
using TELRAVIK.Formulation.Presentation.Util;
using Resources.Languages;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{ 
    public partial class DialogPage : Window
    {
        /// <summary>
        /// Set in InitializeDialog; it must be assigned before the DialogUtil is created, because
        /// the constructor passes this field to it.
        /// </summary>
        private Window _mainWindow;

        public DialogUtil _dialogUtil { get; set; }

        public DialogPage(DialogTypeEnum dialogType, string message, Window mainWindow)
        {
            InitializeComponent();

            // Making the main window the owner keeps this dialog tied to it, above it and
            // minimized with it.
            this.Owner = mainWindow;

            // Clearing first leaves exactly one merged dictionary, the current LanguageUtil one,
            // so the localized strings resolve against a single language.
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);

            // This call must come before the DialogUtil line, because it fills _mainWindow;
            // reversed, DialogUtil would receive null.
            InitializeDialog(dialogType, message, mainWindow);
            _dialogUtil = new DialogUtil(_mainWindow, this);

            (App.Current).Dispatcher.Invoke(new Action(() =>
            {
                // Setting OverrideCursor to null drops any app-wide cursor override, such as a
                // wait cursor, once the dialog is up.
                System.Windows.Input.Mouse.OverrideCursor = null;
            }));

        }

        /// <summary>
        /// Shared handler for the dialog's buttons; it closes through DialogUtil directly, without
        /// resetting opacity the way CloseDialog does.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            _dialogUtil.CloseDialog();
        }

        private void InitializeDialog(DialogTypeEnum dialogType, string message, Window mainWindow)
        {
            _mainWindow = mainWindow;

            // Dims the main window to 10% opacity while the dialog is shown.
            _mainWindow.Opacity = 0.1;

            PageUtil.SetButtonEnable(false, _mainWindow.Content);

            txt_message.Text = message;

            // The warning, confirm-warning and progress types share the orange brush, errors use
            // red, and success uses green.
            SolidColorBrush colr = new SolidColorBrush();
            colr.Color = Color.FromRgb(176, 44, 44);//B02C2C

            SolidColorBrush colg = new SolidColorBrush();
            colg.Color = Color.FromRgb(55, 181, 81);//37B551

            SolidColorBrush colw = new SolidColorBrush();
            colw.Color = Color.FromRgb(236, 151, 31);//EC971f

            //선언했던 Progress바가 보이지 않게 한 뒤
            pg_progress.Visibility = Visibility.Collapsed;
            //lbl_message 중앙정렬
            lbl_message.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            lbl_message.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;

            // Independent ifs on one enum value, so at most one branch runs; any other value keeps
            // the XAML button defaults.
            if (dialogType == DialogTypeEnum.ConfirmWarning)
            {
                lbl_title.Content = StringsWords.Caution;
                rt_title.Fill = colw;

                bt_Ok_Error.Visibility = Visibility.Collapsed;
                bt_Ok_Success.Visibility = Visibility.Collapsed;
                bt_No.Visibility = Visibility.Visible;
                bt_Yes.Visibility = Visibility.Visible;
                bt_Ok_Warning.Visibility = Visibility.Collapsed;
            }
            if (dialogType == DialogTypeEnum.Warning)
            {
                lbl_title.Content = StringsWords.Caution;
                rt_title.Fill = colw;

                bt_Ok_Error.Visibility = Visibility.Collapsed;
                bt_Ok_Success.Visibility = Visibility.Collapsed;
                bt_No.Visibility = Visibility.Collapsed;
                bt_Yes.Visibility = Visibility.Collapsed;
                bt_Ok_Warning.Visibility = Visibility.Visible;
            }
            if (dialogType == DialogTypeEnum.Error)
            {
                lbl_title.Content = StringsWords.Error;
                rt_title.Fill = colr;

                bt_Ok_Error.Visibility = Visibility.Visible;
                bt_Ok_Success.Visibility = Visibility.Collapsed;
                bt_No.Visibility = Visibility.Collapsed;
                bt_Yes.Visibility = Visibility.Collapsed;
                bt_Ok_Warning.Visibility = Visibility.Collapsed;
                
            }
            if (dialogType == DialogTypeEnum.Success)
            {
                lbl_title.Content = StringsWords.Congrats;
                rt_title.Fill = colg;

                bt_Ok_Error.Visibility = Visibility.Collapsed;
                bt_Ok_Success.Visibility = Visibility.Visible;
                bt_No.Visibility = Visibility.Collapsed;
                bt_Yes.Visibility = Visibility.Collapsed;
                bt_Ok_Warning.Visibility = Visibility.Collapsed;
                
            }
            // The only type that shows no button and the progress bar; the message moves to the
            // top to leave room for the bar.
            if (dialogType == DialogTypeEnum.ProgressBar)
            {
                lbl_title.Content = StringsWords.Wait;
                rt_title.Fill = colw;

                bt_Ok_Error.Visibility = Visibility.Collapsed;
                bt_Ok_Success.Visibility = Visibility.Collapsed;
                bt_No.Visibility = Visibility.Collapsed;
                bt_Yes.Visibility = Visibility.Collapsed;
                bt_Ok_Warning.Visibility = Visibility.Collapsed;


                pg_progress.Visibility = Visibility.Visible;
                lbl_message.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
            }

        }


        /// <summary>
        /// Restores full opacity before handing the close to DialogUtil.
        /// </summary>
        public void CloseDialog()
        {
            _mainWindow.Opacity = 1;
            _dialogUtil.CloseDialog();
        }

    }

}
