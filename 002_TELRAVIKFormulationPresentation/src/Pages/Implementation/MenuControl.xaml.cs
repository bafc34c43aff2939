/*
 * Drives the side menu. Each button or context-menu item carries a Tag naming a page interface,
 * which is resolved to a type and handed to the main window for display. Navigation is blocked
 * while the current user still has a system password, and an error dialog is shown instead. The
 * Selected field tracks the highlighted button. The public SetMenuSelect(Button) and the hover
 * handlers restyle buttons by swapping gray and white icon paths and changing the text and
 * background brushes. SetMainWindow must be called before any navigation, since the handlers reach
 * the window through _mainWindow.
 */
using TELRAVIK.Domain.Models;
using TELRAVIK.Formulation.Presentation.Enums;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TELRAVIK.Formulation.Presentation.Util;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    /// <summary>
    /// Interaction logic for MenuControl.xaml
    /// </summary>
    public partial class MenuControl : UserControl, IWindow
    { 
        private MainWindow _mainWindow;
        /// <summary>
        /// Button currently shown as active; only SetMenuSelect(Button) assigns it, and the hover
        /// handlers leave it untouched.
        /// </summary>
        private Button Selected;
        private readonly Dictionary<string, int> cultures = global::Resources.Cultures.Culture.LanguagesDictionary();
        public void SetMainWindow(MainWindow mainWindow)
        {
            this._mainWindow = mainWindow;
        }


        public MenuControl()
        {
            InitializeComponent();
            InitializeLanguageResource();
            // Reads the static current user, so a user must be logged in before this control is
            // built; a null User throws here.
            this.txt_username.Text = MainWindow.User.Username;
        }

        private void InitializeLanguageResource()
        {
            // Clearing first leaves exactly one merged dictionary, the current language one.
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
        }


        private void SetMenuSelect(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!this.IsPasswordSystem())
                {
                    Button button = null;
                    string tag = null;
                    // A context-menu item has no button of its own, so it is compared against the
                    // selection as btn_Logoff.
                    if (sender is MenuItem)
                    {
                        button = btn_Logoff;
                        tag = (sender as FrameworkElement).Tag.ToString();
                    }
                    else if (sender is Button)
                    {
                        button = (Button)sender;
                        tag = (sender as FrameworkElement).Tag.ToString();
                    }
                    // Clicking the button that is already selected does nothing.
                    if (button != Selected)
                    {
                        // The tag is the page's name within the Pages namespace, e.g. tag
                        // ILoginPage becomes TELRAVIK.Formulation.Presentation.Pages.ILoginPage.
                        Type tpage = Type.GetType(string.Format("TELRAVIK.Formulation.Presentation.Pages.{0}", tag));
                        _mainWindow.SetContentListPage(tpage);
                        // Choosing the login page logs the user out: the static user is cleared
                        // and the shared main window timer is stopped.
                        if ("ILoginPage".Equals(tag))
                        {
                            MainWindow.User = null;
                            if (MainWindow._timer != null) MainWindow._timer.Stop();
                        }
                    }
                }
            }
            catch { }
        }

        public void SetMenuSelect(Button button)
        {
            var enabledColor = (Brush) new BrushConverter().ConvertFromString("#37B551");
            // Highlights the new button: the gray icon becomes white, the text white and the
            // background green.
            ChangeStackPanelStyle(button, "gray", "white", Brushes.White, enabledColor);
            // Returns the previously selected button to the gray, unhighlighted look.
            if (Selected != null)
            {
                var disabledColor = (Brush) new BrushConverter().ConvertFromString("#FF929699");
                ChangeStackPanelStyle(Selected, "white", "gray", disabledColor, Brushes.Transparent);
            }
            Selected = button;
        }

        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Selected == null || !Selected.Equals((Button) sender))
            {
                var enabledColor = (Brush) new BrushConverter().ConvertFromString("#37B551");
                ChangeStackPanelStyle((Button) sender, "gray", "white", Brushes.White, enabledColor);
            }
        }

        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Selected == null || !Selected.Equals((Button) sender))
            {
                var disabledColor = (Brush) new BrushConverter().ConvertFromString("#FF929699");
                ChangeStackPanelStyle((Button) sender, "white", "gray", disabledColor, Brushes.Transparent);
            }
        }

        private void ChangeStackPanelStyle(Button button, string oldColor, string newColor, Brush foreground, Brush background)
        {
            // Assumes the button content is a StackPanel whose first child is the icon Image and
            // whose second is the label TextBlock; any other layout throws a cast or index error.
            var image = (Image)((StackPanel)button.Content).Children[0];
            // Replaces every occurrence of oldColor in the whole icon URI, e.g. a source ending
            // menu_gray.png becomes menu_white.png, so a white variant must exist beside each gray
            // icon.
            var path = image.Source.ToString().Replace(oldColor, newColor);
            image.Source = new BitmapImage(new Uri(path));
            ((TextBlock)((StackPanel)button.Content).Children[1]).Foreground = foreground;
            ((StackPanel)button.Content).Background = background;
        }

        private void SetHome(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsPasswordSystem())
                {
                    _mainWindow.SetContent<IHomePage>();
                }
            }
            catch { }
        }

        private void MenuOpen(object sender, RoutedEventArgs e)
        {
            ((Button)sender).ContextMenu.IsOpen = true;
        }

        private bool IsPasswordSystem()
        {
            try
            {
                // A null current user throws here; the exception is rethrown and the menu handlers
                // swallow it, so nothing navigates.
                if (MainWindow.User.IsSystemPassword)
                {
                    DialogPage dialogPage = new DialogPage(DialogTypeEnum.Error, global::Resources.Languages.StringsWords.PasswordUpdate, _mainWindow);
                    dialogPage.ShowDialog();

                    return true;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally 
            {
                // Runs on every path, including after the dialog closes, so the main window is
                // always left fully opaque.
                _mainWindow.Opacity = 1;
            }
            return false;
        }

        public void CloseDialog()
        {
        }
    }
}
