/*
 * Shows a message dialog over the main window. Construction makes the main window its owner, dims
 * it to 0.1 opacity and disables its page buttons. It then sets the title, title colour, buttons
 * and progress bar for the chosen DialogTypeEnum. Closing, from a button click or a call to
 * CloseDialog, goes through a DialogUtil built over the main window and this dialog.
 */
using TELRAVIK.Update.Presentation.Enums;
using TELRAVIK.Update.Presentation.Util;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace TELRAVIK.Update.Presentation.Pages.Implementation
{
    /// <summary>
    /// Lógica interna para DialogPage.xaml
    /// </summary>
    public partial class DialogPage : Window
    {
        Window _mainWindow;
        public DialogUtil _dialogUtil { get; set; }
        public DialogPage(DialogTypeEnum dialogType, string message, Window mainWindow)
        {
            InitializeComponent();

            Owner = mainWindow;           
            InitializeDialog(dialogType, message, mainWindow);
            // This must follow InitializeDialog, which assigns _mainWindow; if it were created
            // earlier, DialogUtil would receive null.
            _dialogUtil = new DialogUtil(_mainWindow, this);
            // Clears any application-wide override cursor on the UI thread, so a cursor forced
            // before the dialog opened no longer applies.
            Application.Current.Dispatcher.Invoke(new System.Action(() => Mouse.OverrideCursor = null));
        }
        private void button_Click(object sender, RoutedEventArgs e)
        {
            _dialogUtil.CloseDialog();
        }
        private void InitializeDialog(DialogTypeEnum dialogType
            , string message
            , Window mainWindow)
        {

            _mainWindow = mainWindow;
            _mainWindow.Opacity = 0.1;
            // Page buttons stay disabled while the dialog is shown; MainWindow.SetContentFormPage
            // passes true to the same helper for a newly shown form page.
            PageUtil.SetButtonEnable(false, _mainWindow.Content);

            txt_message.Text = message;
            SolidColorBrush redBrush = new SolidColorBrush();
            redBrush.Color = Color.FromRgb(176, 44, 44); ;

            // blueBrush (RGB 55,181,81) colours only the Success title, while orangeBrush serves
            // Warning, ConfirmWarning and ProgressBar.
            SolidColorBrush blueBrush = new SolidColorBrush();
            blueBrush.Color = Color.FromRgb(55, 181, 81);

            SolidColorBrush orangeBrush = new SolidColorBrush();
            orangeBrush.Color = Color.FromRgb(236, 151, 31);

            // The progress bar is hidden by default and shown again only in the ProgressBar
            // branch.
            pg_progress.Visibility = Visibility.Hidden;


            lbl_message.HorizontalContentAlignment = HorizontalAlignment.Center;
            lbl_message.VerticalContentAlignment = VerticalAlignment.Center;

            // These are separate ifs over distinct values, so at most one runs; a value matching
            // none leaves the title, its colour and the button visibility untouched.
            if (dialogType == DialogTypeEnum.ConfirmWarning)
            {
                lbl_title.Content = "Atenção";
                rt_title.Fill = orangeBrush;
                bt_Ok_Error.Visibility = Visibility.Hidden;
                bt_Ok_Success.Visibility = Visibility.Hidden;
                bt_No.Visibility = Visibility.Visible;
                bt_Yes.Visibility = Visibility.Visible;
                bt_Ok_Warning.Visibility = Visibility.Hidden;

            }
            if (dialogType == DialogTypeEnum.Warning)
            {
                lbl_title.Content = "Atenção";
                rt_title.Fill = orangeBrush;
                bt_Ok_Error.Visibility = Visibility.Hidden;
                bt_Ok_Success.Visibility = Visibility.Hidden;
                bt_No.Visibility = Visibility.Hidden;
                bt_Yes.Visibility = Visibility.Hidden;
                bt_Ok_Warning.Visibility = Visibility.Visible;
            }

            if (dialogType == DialogTypeEnum.Error)
            {
                lbl_title.Content = "Erro";
                rt_title.Fill = redBrush;
                bt_Ok_Error.Visibility = Visibility.Visible;
                bt_Ok_Success.Visibility = Visibility.Hidden;
                bt_No.Visibility = Visibility.Hidden;
                bt_Yes.Visibility = Visibility.Hidden;
                bt_Ok_Warning.Visibility = Visibility.Hidden;
            }
            if (dialogType == DialogTypeEnum.Success)
            {
                lbl_title.Content = "Sucesso";
                rt_title.Fill = blueBrush;
                bt_Ok_Error.Visibility = Visibility.Hidden;                
                bt_Ok_Success.Visibility = Visibility.Visible;
                bt_No.Visibility = Visibility.Hidden;
                bt_Yes.Visibility = Visibility.Hidden;
                bt_Ok_Warning.Visibility = Visibility.Hidden;
            }
            // This type shows none of the five buttons and top-aligns the message, so no button
            // here closes it.
            if (dialogType == DialogTypeEnum.ProgressBar)
            {
                lbl_title.Content = "Aguarde";
                rt_title.Fill = orangeBrush;
                bt_Ok_Error.Visibility = Visibility.Hidden;
                bt_Ok_Success.Visibility = Visibility.Hidden;
                bt_No.Visibility = Visibility.Hidden;
                bt_Yes.Visibility = Visibility.Hidden;
                bt_Ok_Warning.Visibility = Visibility.Hidden;
                pg_progress.Visibility = Visibility.Visible;
                lbl_message.VerticalContentAlignment = VerticalAlignment.Top;
            }
        }

        /// <summary>
        /// Lets code outside the dialog close it through the same DialogUtil path that button_Click
        /// uses.
        /// </summary>
        public void CloseDialog()
        {
            _dialogUtil.CloseDialog();           
        }
    }
}
