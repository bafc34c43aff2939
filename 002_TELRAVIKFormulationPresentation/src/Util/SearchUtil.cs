/*
 * Waits for typing in a TableUtil's search box to settle, then rebinds the table, treating the
 * placeholder "Buscar" as an empty search.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using TELRAVIK.Domain.Models;

namespace TELRAVIK.Formulation.Presentation.Util
{
    public class SearchUtil<T> where T : EntryModel
    {
        public TableUtil<T> TableUtil { get; set; }

        public SearchUtil(TableUtil<T> tableUtil)
        {
            TableUtil = tableUtil;
            TableUtil.TbxSearch.TextChanged += TbxChange;
        }

        private void TbxChange(object sender, TextChangedEventArgs e)
        {
            TableUtil.Search = TableUtil.TbxSearch.Text;
            // Each keystroke starts its own 800 ms timer that stops itself after one tick; the
            // LastSearch check in SearchChange stops several timers from rebinding the same text.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(800);
            timer.Tick += SearchChange;
            timer.Start();
        }

        private void SearchChange(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();

            TableUtil.Search = TableUtil.Search == "Buscar" ? "" : TableUtil.Search;
            int searchLength = string.IsNullOrEmpty(TableUtil.Search) ? 0 : TableUtil.Search.Length;

            // When the box shows "Buscar", the search becomes "" and the lengths (6 and 0) differ,
            // so restoring the placeholder in Clear does not rebind.
            if (TableUtil.LastSearch != TableUtil.Search && TableUtil.TbxSearch.Text.Length == searchLength)
            {
                TableUtil.LastSearch = TableUtil.Search;
                TableUtil.BindDatagrid();
            }
        }

        public void Clear()
        {
            TableUtil.LastSearch = "";
            TableUtil.TbxSearch.Text = "Buscar";
        }
    }
}
