/*
 * Modal window that lets the user pick which selected diet comes first and which comes last in a
 * consolidated report. GetDietIds then returns the reordered id-to-name map. ShowDialog binds both
 * combo boxes to the same dictionary and preselects its first and last entries. Confirming removes
 * the two picks from the caller's own dictionary and builds a new one: the initial diet, then the
 * rest, then the final diet. After a cancel, reorder stays null.
 */
using TELRAVIK.Formulation.Presentation.Enums;
using TELRAVIK.Formulation.Presentation.Handlers;
using TELRAVIK.Formulation.Presentation.Util;
using Resources.Languages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    public partial class ConsolidatedReportMenuPage : Window, IWindow, IConsolidatedReportMenuPage
    {
        private MainWindow _mainWindow;
        private DialogUtil _dialogUtil;
        /// <summary>
        /// The same dictionary object the caller passed in, so the removals in the select handler
        /// change the caller's dictionary.
        /// </summary>
        private IDictionary<int, string> _dietSelected;
        private IDictionary<int, string> reorder;

        public ConsolidatedReportMenuPage(IDictionary<int, string> dietSelected)
        {
            InitializeComponent();
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
            this._dietSelected = dietSelected;
        }

        public void SetMainWindow(MainWindow mainWindow)
        {
            this._mainWindow = mainWindow;
            this.Owner = mainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public void ShowDialog()
        {
            this._dialogUtil = new DialogUtil(this._mainWindow, this);
            PageUtil.SetButtonEnable(false, this._mainWindow.Content);
            cmb_initial_diet.ItemsSource = this._dietSelected;
            cmb_initial_diet.DisplayMemberPath = "Value";
            cmb_initial_diet.SelectedValuePath = "Key";
            // On an empty dictionary, First throws InvalidOperationException, so at least one diet
            // is required.
            cmb_initial_diet.SelectedItem = this._dietSelected.First();
            cmb_final_diet.ItemsSource = this._dietSelected;
            cmb_final_diet.DisplayMemberPath = "Value";
            cmb_final_diet.SelectedValuePath = "Key";
            cmb_final_diet.SelectedItem = this._dietSelected.Last();
            base.ShowDialog();

        }

        public IDictionary<int, string> GetDietIds()
        {
            // Stays null until the select handler finishes, for example after a cancel.
            return this.reorder;
        }


        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this._dialogUtil.CloseDialog();
        }


        public void CloseDialog()
        {
        }

        private void btn_select_diets_Click(object sender, RoutedEventArgs e)
        {
            var initial = (KeyValuePair<int, string>)cmb_initial_diet.SelectedItem;
            var final = (KeyValuePair<int, string>)cmb_final_diet.SelectedItem;

            // KeyValuePair equality compares both key and value; choosing the same diet twice
            // shows an error and keeps the window open.
            if (initial.Equals(final))
            {
                DialogPage dialog = new DialogPage(DialogTypeEnum.Error, StringsWords.InitDietNotEqualEndDiet, this);
                dialog.ShowDialog();
                return;
            }
            else
            {
                // Removing a pair through ICollection deletes the entry only when both its key and
                // its value match.
                this._dietSelected.Remove(initial);
                this._dietSelected.Remove(final);
            }

            // Example: diets {1,2,3} with initial 2 and final 1 leave {3} after the removals, so
            // the entries are added as 2, 3, 1.
            this.reorder = new Dictionary<int, string>();
            this.reorder.Add(initial);
            foreach (var diet in this._dietSelected)
            {
                this.reorder.Add(diet);
            }
            this.reorder.Add(final);

            _dialogUtil.CloseDialog();
        }
    }
}
