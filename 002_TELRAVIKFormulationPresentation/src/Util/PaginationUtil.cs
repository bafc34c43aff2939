/*
 * Builds the page labels for a paged table and handles clicks on the page buttons bound to them.
 * It shares paging state with TableUtil: GetPagination reads the CurrentPage and QuantityPage that
 * TableUtil works out while slicing a page, and a click moves Start and asks the table to redraw.
 * One button at a time keeps the highlighted style.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TELRAVIK.Domain.Models;

namespace TELRAVIK.Formulation.Presentation.Util
{
    public class PaginationUtil<T> where T : EntryModel
    {
        public TableUtil<T> TableUtil { get; set; }
        /// <summary>
        /// The button now styled as selected; its style is reset when another page is clicked.
        /// </summary>
        private Button CurrentPageButton;

        public PaginationUtil(TableUtil<T> tableUtil)
        {
            TableUtil = tableUtil;
        }

        public void ButtonClick(Button button)
        {
            // A "..." label only marks a gap and does nothing when clicked.
            if (button.Tag != "...")
            {
                button.Style = (System.Windows.Style)App.Current.Resources["ButtonPaginationClick"];

                // Turns the 1-based page number into the 1-based index of its first row: page 3
                // with Length 10 gives Start 21.
                TableUtil.Start = (System.Convert.ToInt32(button.Tag) - 1) * TableUtil.Length + 1;

                TableUtil.UpdateDatagrid();

                if (CurrentPageButton != null)
                {
                    CurrentPageButton.Style = (System.Windows.Style)App.Current.Resources["ButtonPagination"];
                }

                CurrentPageButton = button;
            }
        }
        public ObservableCollection<string> GetPagination()
        {
            ICollection<string> pagination = new List<string>();

            if (TableUtil.List == null || TableUtil.List.Count == 0)
            {
                return new ObservableCollection<string>(pagination);
            }
            bool hasIndicator = false;

            // Near the start: up to five pages, then a gap and the last page. QuantityPage 8 gives
            // 1 2 3 4 5 ... 8; with 6 the gap is dropped; with 3 only 1 2 3.
            if (TableUtil.CurrentPage < 5)
            {
                int max = TableUtil.QuantityPage > 5 ? 5 : TableUtil.QuantityPage;

                hasIndicator = true;
                for (int i = 1; i <= max; i++)
                {
                    pagination.Add(i.ToString());
                }
                if (1 < TableUtil.QuantityPage - 5)
                {
                    pagination.Add("...");
                }
                if (1 <= TableUtil.QuantityPage - 5)
                {
                    pagination.Add(TableUtil.QuantityPage.ToString());
                }
            }
            // Near the end: first page, a gap, then the last pages. Page 8 of 10 gives 1 ... 6 7 8
            // 9 10; page 5 of 6 gives 1 2 3 4 5 6; page 5 of 5 takes the else loop and gives 1 2 3
            // 4 5.
            if (!hasIndicator && TableUtil.CurrentPage > TableUtil.QuantityPage - 4)
            {
                hasIndicator = true;
                pagination.Add("1");
                if (TableUtil.QuantityPage - 4 > 2)
                {
                    pagination.Add("...");
                }

                if (TableUtil.QuantityPage - 4 >= 2)
                {
                    for (int i = TableUtil.QuantityPage - 4; i <= TableUtil.QuantityPage; i++)
                    {
                        pagination.Add(i.ToString());
                    }
                }
                else
                {
                    for (int i = TableUtil.QuantityPage - 3; i <= TableUtil.QuantityPage; i++)
                    {
                        pagination.Add(i.ToString());
                    }
                }
            }
            // Middle: two pages on each side of the current one, e.g. page 10 of 20 gives 1 ... 8
            // 9 10 11 12 ... 20.
            if (!hasIndicator)
            {
                pagination.Add("1");
                pagination.Add("...");
                pagination.Add((TableUtil.CurrentPage - 2).ToString());
                pagination.Add((TableUtil.CurrentPage - 1).ToString());
                pagination.Add(TableUtil.CurrentPage.ToString());
                pagination.Add((TableUtil.CurrentPage + 1).ToString());
                pagination.Add((TableUtil.CurrentPage + 2).ToString());
                pagination.Add("...");
                pagination.Add(TableUtil.QuantityPage.ToString());
            }
            return new ObservableCollection<string>(pagination);
        }

        /// <summary>
        /// Runs as each button loads, so the current page's button starts highlighted and is the
        /// one a later click resets.
        /// </summary>
        public void ButtonLoaded(Button button)
        {
            if (button.Tag.Equals(TableUtil.CurrentPage.ToString()))
            {
                button.Style = (System.Windows.Style)App.Current.Resources["ButtonPaginationClick"];
                CurrentPageButton = button;
            }
        }
    }
}
