/*
 * Lets the user pick one of a customer's farms from a combo box in a modal window. BindFarm loads
 * the customer's farms keyed by id, shows each farm by name (a default farm is shown under the
 * customer's name) and preselects the first entry. The Select button stores the chosen farm, and
 * the caller reads it through GetSelectedFarm after the dialog closes. Cancel closes without
 * choosing, so the result stays null. SetMainWindow must be called before ShowDialog, and BindFarm
 * before the user can select.
 */
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Formulation.Presentation.Util;
using Resources.Languages;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    public partial class FarmMenuPage : Window, IWindow, IFarmMenuPage
    {
        private MainWindow _mainWindow;
        private DialogUtil _dialogUtil;
        private readonly IFarmRepository _farmRepository;

        private Farm _selectedFarm;
        /// <summary>
        /// Farms returned by the repository, keyed by farm id. The same keys become the combo
        /// values, so a selected key maps back to its farm.
        /// </summary>
        private IDictionary<int, Farm> _farm;

        public FarmMenuPage(IFarmRepository farmRepository)
        {
            InitializeComponent();
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
            
            this._farmRepository = farmRepository;
            this._selectedFarm = null;
        }

        public Farm GetSelectedFarm()
        {
            return this._selectedFarm;
        }

        public void SetMainWindow(MainWindow mainWindow)
        {
            this._mainWindow = mainWindow;
            this.Owner = mainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// Builds the DialogUtil that both buttons rely on and disables the main window's buttons.
        /// It then blocks in Window.ShowDialog until the window is closed.
        /// </summary>
        public void ShowDialog()
        {
            this._dialogUtil = new DialogUtil(this._mainWindow, this);
            PageUtil.SetButtonEnable(false, this._mainWindow.Content);

            base.ShowDialog();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            _dialogUtil.CloseDialog();

        }

        public void BindFarm(Customer customer)
        {
            // Only a null result raises the ValidationException. An empty dictionary passes this
            // check.
            this._farm = this._farmRepository.GetByCustomerId(customer.Id);

            if (this._farm == null)
            {
                throw new ValidationException(StringsWords.DonRegisterFarm);
            }           

            IDictionary<int, string> farms = new Dictionary<int, string>();

            foreach (KeyValuePair<int, Farm> entry in this._farm)
            {
                Farm farm = entry.Value;
                var key = entry.Key;

                if (!farms.ContainsKey(key))
                {                    
                    // Null entries are skipped, so they never appear in the combo and cannot be
                    // selected.
                    if (farm != null)
                    {
                        var value = farm.Name;
                        // The default farm is listed under the customer's name instead of its own
                        // name.
                        if (farm.IsDefault)
                        {
                            value = customer.Name;
                        }
                                                
                        farms.Add(key, value);
                    }
                }
            }

            // The combo shows each pair's Value and yields its Key (the farm id) as the selected
            // value. The first entry is preselected, so Select has an id even if the user makes no
            // choice.
            this.cmb_farm.ItemsSource = farms;
            this.cmb_farm.DisplayMemberPath = "Value";
            this.cmb_farm.SelectedValuePath = "Key";
            this.cmb_farm.SelectedValue = farms.ElementAt(0).Key;

        }

        public void CloseDialog()
        {
            if (this._dialogUtil != null)
            {
                this._dialogUtil.CloseDialog();
            }
        }

        private void btn_select_farm_Click(object sender, RoutedEventArgs e)
        {
            // A key that is missing from _farm leaves _selectedFarm at its previous value, which
            // is null unless an earlier selection was made.
            int key = (int)this.cmb_farm.SelectedValue;

            if (this._farm != null && this._farm.ContainsKey(key))
            {
                this._selectedFarm = this._farm[key];
            }
            
            // The window closes whether or not a farm was found for the key.
            this._dialogUtil.CloseDialog();
        }
    }
}
