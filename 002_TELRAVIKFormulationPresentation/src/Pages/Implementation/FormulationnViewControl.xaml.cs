/*
 * Shows a customer's farms as a tree, listing each farm's diet, supplement and ration
 * formulations, and tracks which ones the user has checked. UpdateDatagrid reloads the customer
 * through the repository using the last search text, rebuilds the tree with GenerateTreeView and
 * resets all selection state, pushing that state to the enclosing list page found by
 * GetFrameParent. Each formulation control carries its ids in a dash-separated Tag and its kind as
 * a number in Uid. The click handlers parse these and pass the action to the IFormulationnTreeView
 * service. Menu_Click stores the target id and kind that the later edit, duplicate, delete and
 * open handlers act on, so it must run before them.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Formulation.Presentation.Enums;
using TELRAVIK.Formulation.Presentation.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    /// <summary>
    /// Lógica interna para FormulationnViewControl.xaml
    /// </summary>
    public partial class FormulationnViewControl : UserControl, IWindow
    {
        private ICustomerRepository _customerRepository;
        private IFormulationnTreeView _formulationnTreeView;
        /// <summary>
        /// Created once, on the first BindDataGrid, with UpdateDatagrid as its callback. Its
        /// LastSearch filters every reload, and ClearSearch needs it to exist.
        /// </summary>
        private TableUtil<Customer> _tableUtil;
        private Customer _customer;
        /// <summary>
        /// Together with the kind below, this is the formulation last targeted by Menu_Click or
        /// lbl_name_Click, and the menu item handlers act on these two values.
        /// </summary>
        private int _selectedId;
        private FormulationnEnum _formulationnEnum;
        private DialogPage _dp;
        private Window _mainWindow;
        double _currentOffset;
        /// <summary>
        /// The customer formulation id (the second Tag part) of every checked item, of any kind.
        /// </summary>
        private ICollection<int> _idSelected;
        /// <summary>
        /// The formulation ids of checked diets only. The next field holds the farm id of each
        /// checked diet, added and removed in step with this list, so the two counts stay equal.
        /// </summary>
        private ICollection<int> _idDietSelected;
        private ICollection<int> _idDietFarmSelected;
        /// <summary>
        /// The formulation ids checked for each kind. It always holds all three kind keys, so the
        /// indexers in AddFormulationToRemove and RemoveFormulationToRemove never miss.
        /// </summary>
        private IDictionary<FormulationnEnum, List<int>> _formulationsSelectedToDelete;
        /// <summary>
        /// The Grid currently painted as highlighted, kept so that the next highlight can clear it
        /// and only one row stays marked.
        /// </summary>
        private Grid _lastEditedItem;
        /// <summary>
        /// The sender of the last Menu_Click, used by the edit and open handlers to highlight its
        /// row.
        /// </summary>
        private object _lastAccessedMenu;

        public FormulationnViewControl()
        {
            InitializeComponent();
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);

            _idSelected = new List<int>(); // need to start with empty collection
            _idDietSelected = new List<int>(); // need to start with empty collection
            _idDietFarmSelected = new List<int>(); // need to start with empty collection
            // Builds the dictionary with its three keys before any checkbox can be toggled.
            ClearFormulationsSelectedToDelete();

            EventUtil eventUtil = new EventUtil(tbx_search, global::Resources.Languages.StringsWords.Search);
        }

        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        public void SetServices(ICustomerRepository customerRepository, IFormulationnTreeView formulationnTreeView)
        {
            _customerRepository = customerRepository;
            _formulationnTreeView = formulationnTreeView;
        }

        public void BindDataGrid(Customer customer)
        {
            if (_tableUtil == null)
            {
                // Created lazily so that later BindDataGrid calls keep the same search state.
                _tableUtil = new TableUtil<Customer>(UpdateDatagrid, tbx_search);
            }

            _customer = customer;

            UpdateDatagrid();
        }

        public void UpdateDatagrid()
        {
            // The tree is rebuilt with new, unchecked controls, so the selections are emptied and
            // the parent page is told first: no diet ids, and the consolidated and delete buttons
            // are hidden.
            _idSelected.Clear(); // clear selected items before binding datagrid
            _idDietSelected.Clear(); // clear selected items before binding datagrid
            _idDietFarmSelected.Clear(); // clear selected items before binding datagrid
            GetFrameParent().SetDietsIds(_idDietSelected);
            GetFrameParent().SetBtnConsolidatedVisibility(false);
            ClearFormulationsSelectedToDelete(); // clear selected items before binding datagrid
            // ClearFormulationsSelectedToDelete creates a new dictionary, so the parent is handed
            // the new instance, because the one it held before would no longer change.
            GetFrameParent().SetFormulationsSelected(_formulationsSelectedToDelete);
            GetFrameParent().SetBtnDeleteFormulationsVisibility(false);

            // Replaces _customer with a fresh load for the same id, filtered by the search text,
            // so BindDataGrid must have set _customer first.
            _customer = _customerRepository.GetFormulationnLevelByCustomerId(_customer.Id, _tableUtil.LastSearch);

            if (_customer.Farm == null || _customer.Farm.Count == 0)
                txb_customerTitle.Text = global::Resources.Languages.StringsWords.FarmCount0;
            else
                txb_customerTitle.Text = string.Format(global::Resources.Languages.StringsWords.FarmCountParameter,
                    _customer.Farm.Count);

            // GenerateTreeView returns null when there are no farms, which leaves the tree empty.
            treeView.ItemsSource = GenerateTreeView(_customer.Farm);
        }

        /// <summary>
        /// Builds one expanded node per farm, whose header is a CheckBox tagged "Farm" with the
        /// farm id as its Uid. Under it go group nodes for diets, supplements and rations, in that
        /// order, and each group is added only when the farm has at least one of that kind.
        /// </summary>
        private List<TreeViewItem> GenerateTreeView(ICollection<Farm> listFarm)
        {
            if (listFarm == null || listFarm.Count == 0)
                return null;
            var returnList = new List<TreeViewItem>();
            BrushConverter bc = new BrushConverter();
            foreach (Farm farm in listFarm)
            {
                CheckBox r = new CheckBox()
                {
                    Content = farm.Name,
                    Tag = "Farm",
                    Uid = farm.Id.ToString()
                };

                TreeViewItem treeViewFarm = new TreeViewItem()
                {
                    Header = r,
                    Margin = new Thickness(0, 0, 0, 10),
                    Background = Brushes.Transparent,
                    IsExpanded = true
                };
                var teste = new List<TreeViewItem>();

                if (farm.DietFormulationn != null && farm.DietFormulationn.Count > 0)
                {
                    List<TreeViewItem> dietFormulationTreeViewList = null;
                    dietFormulationTreeViewList = new List<TreeViewItem>();
                    foreach (DietFormulationn dietFormulationn in farm.DietFormulationn)
                    {
                        // Diet tags have three parts: formulation id, customer formulation id and
                        // farm id, e.g. "7-42-3". The third part lets ToggleButtonClick tell diets
                        // apart and know their farm. Uid holds the number that the handlers cast
                        // to FormulationnEnum.
                        RadioButton radioButton = new RadioButton()
                        {
                            Tag = string.Format("{0}-{1}-{2}", dietFormulationn.DietFormulationnId,
                            dietFormulationn.Id, farm.Id),
                            Uid = (1).ToString(),
                            Background = (Brush)bc.ConvertFromString("#FF3397BB"),
                            Content = dietFormulationn.Name
                        };

                        TreeViewItem dietFormulationTreeView = new TreeViewItem()
                        {
                            Header = radioButton,
                            Margin = new Thickness(-24, 0, 0, 0),
                            IsExpanded = true
                        };

                        dietFormulationTreeViewList.Add(dietFormulationTreeView);
                    }

                    teste.Add(new TreeViewItem()
                    {
                        Header = global::Resources.Languages.StringsWords.Diet,
                        Margin = new Thickness(-9, 2, 0, 2),
                        Padding = new Thickness(0, 2, 0, 0),
                        ItemsSource = dietFormulationTreeViewList,
                        Background = Brushes.Transparent,
                        IsExpanded = true
                    });
                }

                if (farm.SupplementFormulationn != null && farm.SupplementFormulationn.Count > 0)
                {
                    List<TreeViewItem> supplementFormulationTreeViewList = null;
                    supplementFormulationTreeViewList = new List<TreeViewItem>();
                    foreach (SupplementFormulationn supplementFormulationn in farm.SupplementFormulationn)
                    {
                        // Supplement and ration tags have only two parts, so ToggleButtonClick
                        // skips the diet bookkeeping for them.
                        RadioButton radioButton = new RadioButton()
                        {
                            Background = (Brush)bc.ConvertFromString("#FF37b551"),
                            Tag = string.Format("{0}-{1}", supplementFormulationn.SupplementFormulationnId,
                                supplementFormulationn.Id),
                            Uid = (3).ToString(),
                            Content = supplementFormulationn.Name
                        };

                        TreeViewItem supplementFormulationTreeView = new TreeViewItem()
                        {
                            Header = radioButton,
                            Margin = new Thickness(-24, 0, 0, 0),
                            IsExpanded = true
                        };

                        supplementFormulationTreeViewList.Add(supplementFormulationTreeView);
                    }

                    teste.Add(new TreeViewItem()
                    {
                        Header = (global::Resources.Languages.StringsWords.Suplement),
                        ItemsSource = supplementFormulationTreeViewList,
                        Margin = new Thickness(-9, 2, 0, 2),
                        Padding = new Thickness(0, 2, 0, 0),
                        Background = Brushes.Transparent,
                        IsExpanded = true
                    });
                }

                if (farm.RationFormulationn != null && farm.RationFormulationn.Count > 0)
                {
                    List<TreeViewItem> rationFormulationnTreeViewList = null;
                    rationFormulationnTreeViewList = new List<TreeViewItem>();
                    foreach (RationFormulationn rationFormulationn in farm.RationFormulationn)
                    {
                        RadioButton radioButton = new RadioButton()
                        {
                            Background = (Brush)bc.ConvertFromString("#FFfa820f"),
                            Tag = string.Format("{0}-{1}", rationFormulationn.RationFormulationnId,
                                rationFormulationn.Id),
                            Uid = (2).ToString(),
                            Content = rationFormulationn.Name
                        };

                        TreeViewItem rationFormulationTreeView = new TreeViewItem()
                        {
                            Header = radioButton,
                            Margin = new Thickness(-24, 0, 0, 0),
                            IsExpanded = true
                        };

                        rationFormulationnTreeViewList.Add(rationFormulationTreeView);
                    }

                    teste.Add(new TreeViewItem()
                    {
                        Header = (global::Resources.Languages.StringsWords.Ration),
                        ItemsSource = rationFormulationnTreeViewList,
                        Margin = new Thickness(-9, 2, 0, 2),
                        Padding = new Thickness(0, 2, 0, 0),
                        Background = Brushes.Transparent,
                        IsExpanded = true
                    });
                }

                // The farm node's children are only the groups that were added above, so a farm
                // with no formulations shows just its checkbox.
                treeViewFarm.ItemsSource = teste;

                returnList.Add(treeViewFarm);
            }

            return returnList;
        }

        public void ClearSearch()
        {
            // Needs the TableUtil created by the first BindDataGrid.
            _tableUtil.SearchUtil.Clear();
        }

        public int[] GetIdSelected()
        {
            // Returns an array copy, so callers cannot change the tracked selection.
            return _idSelected.ToArray();
        }

        private void FarmButtonClick(object sender, RoutedEventArgs e)
        {
            // The button's Uid must hold the numeric farm id.
            int farmId = Convert.ToInt32(((Button)sender).Uid);
            _formulationnTreeView.SetFarmIdClicked(farmId);
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Only the first Tag part, the formulation id, is kept as the target, not the customer
            // formulation id.
            var info = (sender as FrameworkElement).Tag.ToString().Split('-');
            _selectedId = Convert.ToInt32(info[0]);
            _formulationnEnum = (FormulationnEnum)Convert.ToInt32(((FrameworkElement)sender).Uid);
            // Stored so that edit and open can highlight this row. The sender must be a Button
            // with a ContextMenu, because the next line casts it.
            _lastAccessedMenu = sender;

            ((Button)sender).ContextMenu.IsOpen = true;
        }

        private void EditClick(object sender, RoutedEventArgs e)
        {
            if (_lastAccessedMenu != null)
                UpdateHighlightedItem(_lastAccessedMenu as FrameworkElement);
            // Edits the id and kind stored by the last Menu_Click.
            _formulationnTreeView.EditFomulationn(_selectedId, _formulationnEnum);
        }

        private void DeleteClick(object sender, RoutedEventArgs e)
        {
            // For a kind outside the three cases, the word stays null and the message is formatted
            // with nothing in its place.
            string formulationnLowerType = null;
            switch (_formulationnEnum)
            {
                case FormulationnEnum.Diet:
                    formulationnLowerType = global::Resources.Languages.StringsWords.Diet.ToLower();
                    break;

                case FormulationnEnum.Ration:
                    formulationnLowerType = global::Resources.Languages.StringsWords.Ration.ToLower();
                    break;

                case FormulationnEnum.Supplement:
                    formulationnLowerType = global::Resources.Languages.StringsWords.Suplement.ToLower();
                    break;
            }

            try
            {
                // The dialog's No and Yes buttons are wired to DeleteNo and DeleteYes. ShowDialog
                // blocks until the dialog closes, so the finally step runs after the user has
                // chosen.
                _dp = new DialogPage(DialogTypeEnum.ConfirmWarning,
                    string.Format(global::Resources.Languages.StringsWords.ConfirmDelete, formulationnLowerType), _mainWindow);
                _dp.bt_No.Click += new RoutedEventHandler(DeleteNo);
                _dp.bt_Yes.Click += new RoutedEventHandler(DeleteYes);
                _dp.ShowDialog();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Sets the main window back to full opacity whatever the outcome.
                _mainWindow.Opacity = 1;
            }
        }

        private void DuplicateClick(object sender, RoutedEventArgs e)
        {
            _formulationnTreeView.DuplicateFomulationn(_selectedId, _formulationnEnum);
        }

        private void DeleteNo(object sender, RoutedEventArgs e)
        {
            // Only closes the dialog, so nothing is deleted.
            try { _dp._dialogUtil.CloseDialog(); }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        private void DeleteYes(object sender, RoutedEventArgs e)
        {
            try { _dp._dialogUtil.CloseDialog(); }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
            // The deletion runs after the dialog is closed and the opacity restored, using the id
            // and kind stored by Menu_Click.
            _formulationnTreeView.DeleteFomulationn(_selectedId, _formulationnEnum);
        }

        private void FormulationnClick(object sender, RoutedEventArgs e)
        {
            if (_lastAccessedMenu != null)
                UpdateHighlightedItem(_lastAccessedMenu as FrameworkElement);
            // Opens the formulation stored by Menu_Click, after highlighting its row.
            _formulationnTreeView.FormulationnClick(_selectedId, _formulationnEnum);
        }

        private void ToggleButtonClick(object sender, RoutedEventArgs e)
        {
            ToggleButton checkBox = sender as ToggleButton;
            // Expects a Tag with at least two dash parts and a numeric Uid.
            var info = checkBox.Tag.ToString().Split('-');
            FormulationnEnum formulationnType = (FormulationnEnum)Convert.ToInt32(checkBox.Uid);

            // Example: checking diet "7-42-3" adds 42 to _idSelected and 7 under the diet kind,
            // then 7 to _idDietSelected and farm 3 to _idDietFarmSelected. Unchecking removes the
            // same values.
            var formulationId = Convert.ToInt32(info[0]);
            var customerFormulationnId = Convert.ToInt32(info[1]);
            if (checkBox.IsChecked.Value)
            {
                _idSelected.Add(customerFormulationnId);
                AddFormulationToRemove(formulationnType, formulationId);
            }
            else
            {
                _idSelected.Remove(customerFormulationnId);
                RemoveFormulationToRemove(formulationnType, formulationId);
            }

            // Only diet tags have three parts, so this branch runs for diets alone.
            if (info.Length == 3)
            {
                var dietId = Convert.ToInt32(info[0]);
                var farmId = Convert.ToInt32(info[2]);

                if (checkBox.IsChecked.Value)
                {
                    _idDietSelected.Add(dietId);
                    _idDietFarmSelected.Add(farmId);
                }
                else
                {
                    _idDietSelected.Remove(dietId);
                    _idDietFarmSelected.Remove(farmId);
                }
            }

            IFormulationnListPage parent = GetFrameParent();
            // The consolidated button shows only when two or more diets are checked, all on one
            // farm, and nothing else is checked. E.g. diets "7-42-3" and "8-43-3" give farms [3,3]
            // and two selected ids against two diet ids, so it is shown with diets [7,8]. Checking
            // a ration too gives 3 against 2 and hides it, and so does a diet from farm 5.
            if (_idDietFarmSelected.Count > 1)
            {
                if (_idDietFarmSelected.Any(o => o != _idDietFarmSelected.First()))
                {
                    parent.SetBtnConsolidatedVisibility(false);
                }
                else if (_idSelected.Count() == _idDietSelected.Count())
                {
                    parent.SetBtnConsolidatedVisibility(true);
                    parent.SetDietsIds(_idDietSelected);
                }
                else
                {
                    parent.SetBtnConsolidatedVisibility(false);
                }
            }
            else
            {
                parent.SetBtnConsolidatedVisibility(false);
            }

            // The delete-several button needs more than one checked formulation across all kinds.
            if (IsFormulationDelete())
            {
                parent.SetBtnDeleteFormulationsVisibility(true);
            }
            else
            {
                parent.SetBtnDeleteFormulationsVisibility(false);
            }

            // The parent is sent the dictionary again on every toggle.
            parent.SetFormulationsSelected(_formulationsSelectedToDelete);
        }

        private IFormulationnListPage GetFrameParent()
        {
            // Walks four Parent levels up from this control to the list page. The cast fails if
            // the nesting around the control changes.
            return (IFormulationnListPage)((FrameworkElement)((FrameworkElement)((FrameworkElement)this.Parent)
                    .Parent)
                    .Parent).Parent;
        }

        private bool IsFormulationDelete()
        {
            List<int> formulationnIds = null;
            List<int> ration = null;
            List<int> supplement = null;

            var selectedList = new List<int>();

            // Sums the checked ids of the three kinds and returns true only for two or more, so a
            // single checked formulation does not show the button.
            if (_formulationsSelectedToDelete.TryGetValue(FormulationnEnum.Diet, out formulationnIds))
                selectedList.AddRange(formulationnIds);
            if (_formulationsSelectedToDelete.TryGetValue(FormulationnEnum.Ration, out ration))
                selectedList.AddRange(ration);
            if (_formulationsSelectedToDelete.TryGetValue(FormulationnEnum.Supplement, out supplement))
                selectedList.AddRange(supplement);

            return selectedList.Count > 1;
        }

        private void RemoveFormulationToRemove(FormulationnEnum formulationnType, int formulationId)
        {
            // List.Remove drops only the first matching entry and does nothing when the id is
            // absent.
            _formulationsSelectedToDelete[formulationnType].Remove(formulationId);
        }

        private void AddFormulationToRemove(FormulationnEnum formulationnType, int formulationId)
        {
            _formulationsSelectedToDelete[formulationnType].Add(formulationId);
        }

        private void lbl_name_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement info = sender as FrameworkElement;
            UpdateHighlightedItem(info);
            // The row is highlighted even when Tag or Uid is missing, but the editor opens only
            // when the Tag has at least two dash parts, the first being the formulation id.
            if (info.Tag != null && info.Uid != null)
            {
                var aux = info.Tag.ToString().Split('-');
                if (aux != null && aux.Length > 1)
                {
                    _selectedId = Convert.ToInt32(aux[0]);
                    _formulationnEnum = (FormulationnEnum)Convert.ToInt32(info.Uid);
                    _formulationnTreeView.EditFomulationn(_selectedId, _formulationnEnum);
                }
            }
        }

        private void UpdateHighlightedItem(FrameworkElement frameworkElement)
        {
            // Clears the previous highlight first, so at most one row is marked.
            if (_lastEditedItem != null)
            {
                _lastEditedItem.Background = Brushes.Transparent;
                _lastEditedItem = null;
            }

            // Highlights the Grid that PageUtil.FindParent returns. When none is found, nothing is
            // highlighted and _lastEditedItem stays null.
            Grid gridParent = PageUtil.FindParent<Grid>(frameworkElement);
            if (gridParent != null)
            {
                gridParent.Background = Brushes.LightGray;
                _lastEditedItem = gridParent;
            }
        }

        public void CloseDialog()
        {
        }

        private void ClearFormulationsSelectedToDelete()
        {
            // Replaces the dictionary with a new instance holding three empty lists, one for each
            // kind.
            _formulationsSelectedToDelete = new Dictionary<FormulationnEnum, List<int>>();
            _formulationsSelectedToDelete.Add(FormulationnEnum.Diet, new List<int>());
            _formulationsSelectedToDelete.Add(FormulationnEnum.Ration, new List<int>());
            _formulationsSelectedToDelete.Add(FormulationnEnum.Supplement, new List<int>());
        }
    }
}
