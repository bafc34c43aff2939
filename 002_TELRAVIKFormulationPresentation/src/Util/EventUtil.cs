/*
 * Serves two separate uses, chosen by constructor: showing a placeholder inside a TextBox or
 * PasswordBox as its own text, or pinning a grid's height to the window height minus a fixed
 * offset while refitting registered DataGrids to their width. In the layout use, a registered data
 * grid's Loaded event and the window's SizeChanged event both run SetDataGridColumnsWidth, which
 * resets the height before resizing each grid.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TELRAVIK.Formulation.Presentation.Util {
    public class EventUtil {
        public string Placeholder;
        private readonly TextBox _textbox;
        private readonly PasswordBox _passwordBox;

        private Window _mainWindow;
        private Grid _parent;
        private ICollection<DataGrid> _dataGrid;
        /// <summary>
        /// Height offset: with a window ActualHeight of 800 and a value of 150, the grid's
        /// MinHeight and MaxHeight are both 650, which fixes its height.
        /// </summary>
        private double _value;

        public EventUtil(Grid parent, Window mainWindow, double value, bool isResize = true) {
            Initialize(parent, mainWindow, value, isResize);
        }

        public EventUtil(TextBox textbox, string placeholder) {
            this._textbox = textbox;
            AddPlaceholder(placeholder);
        }

        public EventUtil(PasswordBox passwordBox, string placeholder) {
            this._passwordBox = passwordBox;
            AddPlaceholder(placeholder);
        }

        /// <summary>
        /// The placeholder is written as real content, so code reading Text or Password sees it
        /// until the user types.
        /// </summary>
        private void AddPlaceholder(string placeholder) {
            this.Placeholder = placeholder;
            if (_textbox != null) {
                _textbox.Text = placeholder;
                _textbox.LostFocus += LostFocus;
                _textbox.GotFocus += GotFocus;
            }
            if (_passwordBox != null) {
                _passwordBox.Password = placeholder;
                _passwordBox.LostFocus += LostFocus;
                _passwordBox.GotFocus += GotFocus;
            }
        }

        public void AddDataGrid(DataGrid dataGrid, bool isLoaded = true) {
            if (_dataGrid == null)
                _dataGrid = new List<DataGrid>();
            _dataGrid.Add(dataGrid);


            // With isLoaded false the grid is refitted only on window resize, and only if the
            // layout constructor subscribed to SizeChanged.
            if (isLoaded)
                dataGrid.Loaded += DataGridLoaded;
        }

        private void DataGridLoaded(object sender, RoutedEventArgs e) {
            SetDataGridColumnsWidth();
        }

        private void Resize(object sender, SizeChangedEventArgs e) {
            SetDataGridColumnsWidth();
        }

        private void GotFocus(object sender, RoutedEventArgs e) {
            // Text equal to the placeholder is cleared on focus, even when the user typed that
            // exact text.
            if ((_textbox != null) && (e.Source as TextBox).Text == Placeholder)
                (e.Source as TextBox).Text = "";
            if ((_passwordBox != null) && (e.Source as PasswordBox).Password == Placeholder)
                (e.Source as PasswordBox).Password = "";

        }

        private void LostFocus(object sender, RoutedEventArgs e) {
            // Blank or whitespace-only input is replaced by the placeholder again.
            if ((_textbox != null) && string.IsNullOrWhiteSpace((e.Source as TextBox).Text))
                (e.Source as TextBox).Text = Placeholder;
            if ((_passwordBox != null) && string.IsNullOrWhiteSpace((e.Source as PasswordBox).Password))
                (e.Source as PasswordBox).Password = Placeholder;
        }

        private void Initialize(Grid parent, Window mainWindow, double value, bool isResize) {
            _parent = parent;
            _mainWindow = mainWindow;
            _value = value;
            // Applied once at construction from the window's current ActualHeight, then again on
            // each refit.
            _parent.MaxHeight = _mainWindow.ActualHeight - _value;
            _parent.MinHeight = _mainWindow.ActualHeight - _value;
            if (isResize)
                mainWindow.SizeChanged += Resize;
        }

        private void SetDataGridColumnsWidth() {
            _parent.MaxHeight = _mainWindow.ActualHeight - _value;
            _parent.MinHeight = _mainWindow.ActualHeight - _value;
            if (_dataGrid != null) {
                foreach (DataGrid dataGrid in _dataGrid) {
                    PageUtil.SmartResizeDataGrid(dataGrid);
                }
            }
        }


    }
}
