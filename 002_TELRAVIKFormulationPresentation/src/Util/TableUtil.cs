/*
 * Keeps the paging, search and selection state of one data grid and slices the loaded list into
 * the current page. Start is the 1-based index of the page's first row and Length the page size;
 * GetObservableCollection works out CurrentPage and QuantityPage from them for PaginationUtil.
 * PaginationUtil and SearchUtil receive this instance and redraw the grid through the host's
 * BindDatagrid and UpdateDatagrid callbacks.
 */
using TELRAVIK.Domain.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows;

namespace TELRAVIK.Formulation.Presentation.Util
{
    public class TableUtil<T> where T : EntryModel
    {
        public int Start { get; set; }
        public int Length { get; set; }
        public int CurrentPage { get; set; }
        public int QuantityPage { get; set; }

        public ComboBox CbxPageLength { get; set; }

        public String LastSearch { get; set; }
        public int SearchLength { get; set; }
        public String Search { get; set; }
        public TextBox TbxSearch { get; set; }
        public CheckBox Checkbox { get; set; }


        public int CountChecked { get; set; } // armazena a quantidade de checkbox marcados da pagina
        // action é delegate, ou seja, a chamada de um -metodo- por uma variavel
        public Action BindDatagrid { get; set; }
        public Action UpdateDatagrid { get; set; }
        private ICollection<T> _list { get; set; }

        public SearchUtil<T> SearchUtil { get; set; }
        public PaginationUtil<T> PaginationUtil { get; set; }


        // define o valor de start e list toda vez que list receber o valor
        public ICollection<T> List
        {
            get { return _list; }
            set
            {
                // A new list always opens on page 1; an older Start past the end of a shorter list
                // would make the slice fail and show an empty page.
                Start = 1;
                _list = value;
            }
        }

        public TableUtil
        (
            ComboBox cbxPageLength,
            Action bindDatagrid,
            Action updateDatagrid,
            TextBox tbxSearch,
            CheckBox checkbox
        )
        {
            Start = 1;
            // The combo box text must already hold a number, since it gives the first page size.
            Length = System.Convert.ToInt32(cbxPageLength.Text);
            CbxPageLength = cbxPageLength;
            CbxPageLength.SelectionChanged += PageLengthChanged;

            BindDatagrid += bindDatagrid;
            UpdateDatagrid += updateDatagrid; ;

            TbxSearch = tbxSearch;
            Search = "";
            LastSearch = "";

            Checkbox = checkbox;
            Checkbox.Click += CheckBox_Click;
            CountChecked = 0;

            PaginationUtil = new PaginationUtil<T>(this);
            SearchUtil = new SearchUtil<T>(this);
        }

        /// <summary>
        /// Search-only setup: one callback serves as both BindDatagrid and UpdateDatagrid, and no
        /// page-length handler, header checkbox or pagination helper is attached.
        /// </summary>
        public TableUtil
        (
            Action updateDatagrid,
            TextBox tbxSearch
        )
        {
            Search = "";
            LastSearch = "";
            BindDatagrid += updateDatagrid;
            UpdateDatagrid += updateDatagrid;
            TbxSearch = tbxSearch;

            SearchUtil = new SearchUtil<T>(this);
        }

        public ObservableCollection<T> GetObservableCollection()
        {
            if (List == null || List.Count == 0)
            {
                return null;
            }

            CalcVariables();
            int pageSize = GetPageSize();
            ObservableCollection<T> list;
            try
            {
                // With 45 rows, Length 10 and Start 41 this is GetRange(40, 5); a range past the
                // end throws and the catch shows an empty page.
                list = new ObservableCollection<T>(List.ToList<T>().GetRange(Start - 1, pageSize));
            }
            catch
            {
                list = new ObservableCollection<T>();
            }
            CountChecked = 0;
            foreach (T entry in list)
            {
                if (entry.IsSelected)
                {
                    CountChecked += 1;
                }
            }

            // The header checkbox is ticked only when every row on the page is selected.
            Checkbox.IsChecked = CountChecked == GetPageSize();
            return list;
        }
        void CalcVariables()
        {
            int variablesExtra = List.Count;
            // When the first entry's TotalRows exceeds the loaded count, pages are counted from
            // TotalRows: 20 loaded rows, TotalRows 95 and Length 10 give 10 pages.
            if (List.Count > 0 && List.Count < List.ElementAt(0).TotalRows)
            {
                variablesExtra = List.ElementAt(0).TotalRows;
            }

            CurrentPage = System.Convert.ToInt32(Math.Ceiling((double)Start / Length));
            QuantityPage = System.Convert.ToInt32(Math.Ceiling((double)variablesExtra / Length));
        }

        public int GetPageSize()
        {
            if (CurrentPage != QuantityPage)
            {
                return Length;
            }
            else
            {
                // The last page holds the rows that remain: 45 rows from Start 41 gives 5.
                return (List.Count - (Start - 1));
            }
        }

        private void PageLengthChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reads the new size from the selected item's text and goes back to the first page
            // before rebinding.
            Length = System.Convert.ToInt32(((sender as ComboBox).SelectedItem as ComboBoxItem).Content as string);
            Start = 1;
            BindDatagrid();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            int pageSize = GetPageSize();
            bool check = (sender as CheckBox).IsChecked.Value;
            // Applies the header state to the current page's rows only.
            foreach (T entry in List.ToList<T>().GetRange(Start - 1, pageSize))
            {
                entry.IsSelected = check;
            }
            CountChecked = pageSize;
            UpdateDatagrid();
        }

        public void CheckboxIsChecked(CheckBox checkBox)
        {
            // Called on each row checkbox toggle so the count of selected rows on the page stays
            // in step with the header checkbox.
            if (checkBox.IsChecked.Value)
            {
                CountChecked += 1;
            }
            else
            {
                CountChecked -= 1;
            }
            Checkbox.IsChecked = CountChecked == GetPageSize();
        }

        public void CheckboxCheckAll(bool check)
        {
            // Unlike the header click, this sets every entry in the list, across all pages.
            foreach (T entry in _list)
            {
                entry.IsSelected = check;
            }
            UpdateDatagrid();
        }
    }
}
