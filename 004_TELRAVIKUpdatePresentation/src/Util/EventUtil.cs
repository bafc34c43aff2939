
/*
 * Adds one of two behaviors to controls, each chosen by a different constructor. The TextBox and
 * PasswordBox constructors show placeholder text, which is cleared when the control gets focus and
 * put back when it loses focus while blank. The Grid constructor fixes the grid's height to the
 * window's height minus an offset. For DataGrids registered through AddDataGrid, it also splits
 * the width evenly across their columns, and both are recomputed whenever the window resizes or a
 * registered grid loads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TELRAVIK.Update.Presentation.Util
{
    public class EventUtil
    {
        /// <summary>
        /// Compared by value, so text the user typed that equals the placeholder is also cleared on
        /// focus.
        /// </summary>
        public string Placeholder;
        private readonly TextBox _textbox;
        private readonly PasswordBox _passwordBox;

        private Window _mainWindow;
        private Grid _parent;

        private ICollection<DataGrid> _dataGrid;
        private double _value;

        public EventUtil(Grid parent, Window mainWindow, double value)
        {
            Initialize(parent, mainWindow, value);
        }

        public EventUtil(TextBox textbox, string placeholder)
        {
            _textbox = textbox;
            AddPlaceholder(placeholder);
        }

        public EventUtil(PasswordBox passwordBox, string placeholder)
        {
            _passwordBox = passwordBox;
            AddPlaceholder(placeholder);
        }

        private void AddPlaceholder(string placeholder)
        {
            Placeholder = placeholder;

            if (_textbox != null)
            {
                _textbox.Text = placeholder;
                _textbox.LostFocus += LostFocus;
                _textbox.GotFocus += GotFocus;
            }

            if (_passwordBox != null)
            {
                _passwordBox.Password = placeholder;
                _passwordBox.LostFocus += LostFocus;
                _passwordBox.GotFocus += GotFocus;
            }
        }

        public void AddDataGrid(DataGrid dataGrid)
        {
            // Useful only on an instance made with the Grid constructor, because the resize step
            // reads _parent and _mainWindow.
            if (_dataGrid == null) _dataGrid = new List<DataGrid>();

            _dataGrid.Add(dataGrid);
            dataGrid.Loaded += DataGridLoaded;
        }

        private void DataGridLoaded(object sender, RoutedEventArgs e)
        {
            SetDataGridColumnsWidth();
        }

        private void Resize(object sender, SizeChangedEventArgs e)
        {
            SetDataGridColumnsWidth();
        }

        /// <summary>
        /// The handlers act on e.Source, and the null checks pick the branch for the kind of box
        /// this instance was created for.
        /// </summary>
        private void GotFocus(object sender, RoutedEventArgs e)
        {
            if(_textbox != null && (e.Source as TextBox).Text == Placeholder)
                (e.Source as TextBox).Text = "";

            if (_passwordBox != null && (e.Source as PasswordBox).Password == Placeholder)
                (e.Source as PasswordBox).Password = "";
        }

        private void LostFocus(object sender, RoutedEventArgs e)
        {
            if (_textbox != null && string.IsNullOrWhiteSpace((e.Source as TextBox).Text))
                (e.Source as TextBox).Text = Placeholder;

            if (_passwordBox != null && string.IsNullOrWhiteSpace((e.Source as PasswordBox).Password))
                (e.Source as PasswordBox).Password = Placeholder;
        }

        private void Initialize(Grid parent, Window mainWindow, double value)
        {
            _parent = parent;
            _mainWindow = mainWindow;
            _value = value;
            // Setting MaxHeight and MinHeight to the same value fixes the height. For example, a
            // window 800 high with value 200 gives a grid 600 high.
            _parent.MaxHeight = _mainWindow.ActualHeight - _value;
            _parent.MinHeight = _mainWindow.ActualHeight - _value;
            _mainWindow.SizeChanged += Resize;
        }

        private void SetDataGridColumnsWidth()
        {
            _parent.MaxHeight = _mainWindow.ActualHeight - _value;
            _parent.MinHeight = _mainWindow.ActualHeight - _value;

            if (_dataGrid != null)
            {
                foreach (DataGrid dataGrid in _dataGrid)
                {
                    // Takes 15 off the width, divides evenly, floors, then subtracts 1 more. For
                    // example, 615 wide with 4 columns gives floor(600 / 4) - 1 = 149 per column.
                    // With no columns, the inner loop sets nothing.
                    var width = (int)Math.Floor((dataGrid.ActualWidth - 15) / dataGrid.Columns.Count) - 1;

                    foreach (var c in dataGrid.Columns) c.Width = width;
                }
            }
        }
    }
}
