/*
 * Provides a WPF page that creates, edits or duplicates a customer and lists, adds, edits and
 * deletes that customer's farms. GetCustomer and DuplicateCustomer first clear the form, then load
 * into the Customer property, and BindCustomer copies its values into the controls. On save, a
 * fresh Customer is built from the controls, with ids carried over from the loaded one, and an Id
 * of 0 decides between Create and Update. The farm list is refreshed through UpdateFarm, which
 * BindCustomer hands to a TableUtil together with the search box. Most actions use _mainWindow, so
 * SetMainWindow is expected to run before them.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Formulation.Presentation.Enums;
using TELRAVIK.Formulation.Presentation.Handlers;
using TELRAVIK.Formulation.Presentation.Util;
using Resources.Languages;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    public partial class CustomerFormPage : Page, ICustomerFormPage, IWindow
    {
        private readonly ICustomerService _customerService;
        private readonly ICustomerRepository _customerRepository;
        private readonly IFarmService _farmService;
        private readonly IFarmRepository _farmRepository;
        /// <summary>
        /// Maps property-path keys to the names of this page's controls; the map is passed to the
        /// exception handler's FocusControll after a failed save.
        /// </summary>
        private readonly IDictionary<string, string> _dicNameControll;
        /// <summary>
        /// Built in BindCustomer and stays null until a non-null customer is bound; UpdateFarm
        /// reads its Search text, and the farm form pages receive it too.
        /// </summary>
        private TableUtil<Farm> _tableUtil;

        private MainWindow _mainWindow;
        /// <summary>
        /// The loaded customer. ClearCustomer replaces it with an empty Customer rather than null,
        /// and its Id is copied into the record built on save.
        /// </summary>
        public Customer Customer { get; set; }

        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            menu.SetMainWindow(mainWindow);
            // The EventUtil instance is not kept; whatever it sets up happens in its constructor.
            new EventUtil(grid_main, _mainWindow, 190, true);
        }

        public CustomerFormPage(ICustomerService customerService, ICustomerRepository customerRepository, IFarmService farmService, IFarmRepository farmRepository)
        {
            _customerService = customerService;
            _customerRepository = customerRepository;
            _farmRepository = farmRepository;
            _farmService = farmService;

            // Only names are stored, so the map can be filled before InitializeComponent creates
            // the controls.
            _dicNameControll = new Dictionary<string, string>();
            InitializeDicNameControll();

            // Must run before the lines below, which touch named controls such as tb_active, menu
            // and tbx_search.
            InitializeComponent();

            // Replaces any previously merged dictionaries with the current language dictionary
            // from LanguageUtil.
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
            tb_active.IsChecked = true;
            menu.SetMenuSelect(menu.btn_customer);
            // The search box is given StringsWords.Search as its text, which ClearCustomer also
            // writes back on reset.
            new EventUtil(tbx_search, StringsWords.Search);
        }

        private void InitializeDicNameControll()
        {
            _dicNameControll.Add("customer.Name", "tbx_customer_name");
            _dicNameControll.Add("customer.Code", "tbx_customer_code");
            _dicNameControll.Add("customer.Representative.Name", "tbx_customer_representative");
            _dicNameControll.Add("customer.Contact[1].Name", "tbx_first_contact_name");
            _dicNameControll.Add("customer.Contact[1].PhoneNumber", "tbx_first_contact_phonenumber");
            _dicNameControll.Add("customer.Contact[1].Email", "tbx_first_contact_email");
            _dicNameControll.Add("customer.Contact[2].Name", "tbx_second_contact_name");
            _dicNameControll.Add("customer.Contact[2].PhoneNumber", "tbx_second_contact_phonenumber");
            _dicNameControll.Add("customer.Contact[2].Email", "tbx_second_contact_email");
            _dicNameControll.Add("customer.Address.Street", "tbx_address_street");
            _dicNameControll.Add("customer.Address.Complement", "tbx_address_complement");
            _dicNameControll.Add("customer.Address.Neighborhood", "tbx_address_neighborhood");
            _dicNameControll.Add("customer.Address.City", "tbx_address_city");
            _dicNameControll.Add("customer.Address.State", "tbx_address_state");
            _dicNameControll.Add("customer.Address.Country", "tbx_address_country");
            _dicNameControll.Add("customer.Address.Observation", "tbx_customer_observation");
            _dicNameControll.Add("customer.Active", "tb_active");
        }

        /// <summary>
        /// Clearing first means any part the loaded customer lacks, such as a missing second
        /// contact, shows blank instead of the previous customer's data. If GetById returns null,
        /// BindCustomer skips binding and the form stays cleared.
        /// </summary>
        public void GetCustomer(int id)
        {
            ClearCustomer();
            Customer = _customerRepository.GetById(id);
            BindCustomer();
        }

        /// <summary>
        /// Only the name is copied, and Active is forced to true. The new Customer's Id is never
        /// set here, so a later save takes the Create path; contacts, address and farms stay as
        /// ClearCustomer left them.
        /// </summary>
        public void DuplicateCustomer(int id)
        {
            ClearCustomer();
            var c = _customerRepository.GetById(id);
            Customer = new Customer();
            Customer.Name = c.Name;
            Customer.Active = true;
            c = null;
            BindCustomer();
        }

        /// <summary>
        /// Builds a new Customer from the controls instead of editing Customer. For example, a
        /// loaded customer with Id 5 and only contact 1 gives Id 5, contact 1's Id copied, contact
        /// 2 with no Id, and then an Update call.
        /// </summary>
        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            var customer = new Customer();

            if (Customer != null)
                customer.Id = Customer.Id;

            customer.Name = tbx_customer_name.Text;
            customer.Code = tbx_customer_code.Text;
            customer.User = new User();
            customer.User.Id = MainWindow.User.Id;
            customer.Representative = tbx_customer_representative.Text;
            customer.Observation = tbx_customer_observation.Text;

            // Both contact slots are always added, with Order 1 and 2, even when their text boxes
            // are blank.
            customer.Contact = new Dictionary<int, Contact>();
            customer.Contact.Add(1, new Contact());
            customer.Contact[1].Name = tbx_first_contact_name.Text;
            customer.Contact[1].PhoneNumber = tbx_first_contact_phonenumber.Text;
            customer.Contact[1].Email = tbx_first_contact_email.Text;
            customer.Contact[1].Order = 1;

            customer.Contact.Add(2, new Contact());
            customer.Contact[2].Name = tbx_second_contact_name.Text;
            customer.Contact[2].PhoneNumber = tbx_second_contact_phonenumber.Text;
            customer.Contact[2].Email = tbx_second_contact_email.Text;
            customer.Contact[2].Order = 2;

            if (Customer != null && Customer.Contact != null)
            {
                if (Customer.Contact.ContainsKey(1))
                {
                    customer.Contact[1].Id = Customer.Contact[1].Id;
                }

                if (Customer.Contact.ContainsKey(2))
                {
                    customer.Contact[2].Id = Customer.Contact[2].Id;
                }
            }

            customer.Address = new Address();
            if (Customer != null && Customer.Address != null)
                customer.Address.Id = Customer.Address.Id;
            customer.Address.Street = tbx_address_street.Text;
            customer.Address.Complement = tbx_address_complement.Text;
            customer.Address.Neighborhood = tbx_address_neighborhood.Text;
            customer.Address.City = tbx_address_city.Text;
            customer.Address.State = tbx_address_state.Text;
            customer.Address.Country = tbx_address_country.Text;

            // IsChecked is a nullable bool; comparing with true turns an indeterminate state into
            // false.
            customer.Active = tb_active.IsChecked == true;
            try
            {
                DialogPage dp;

                // An Id of 0 means the customer was never loaded from the repository, so Create is
                // called with the current user.
                if (customer.Id == 0)
                {
                    _customerService.Create(MainWindow.User, customer);
                    dp = new DialogPage(DialogTypeEnum.Success, StringsWords.SuccessSaveCustomer, _mainWindow);
                }
                else
                {
                    _customerService.Update(customer);
                    dp = new DialogPage(DialogTypeEnum.Success, StringsWords.SuccessUpdateCustomer, _mainWindow);
                }

                // The form is reset before the success dialog appears and again after it closes,
                // and then the page switches to the customer list.
                ClearCustomer();
                dp.ShowDialog();

                ClearCustomer();
                _mainWindow.SetContentListPage<ICustomerListPage>();
            }
            catch (Exception ex)
            {
                // On failure the controls keep their input and Customer is left unchanged, so the
                // user can correct the data and save again.
                var exception = new ExceptionHandler(ex, _mainWindow);
                exception.ShowDialog();
                exception.FocusControll(_dicNameControll);
            }
            finally
            {
                // Runs after success and failure alike, so the main window's opacity is back at 1
                // whatever happened.
                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Copies Customer into the controls. Only contact keys 1 and 2 are read, and any null part
        /// leaves the controls as they were, which is why callers clear the form first.
        /// </summary>
        private void BindCustomer()
        {
            if (Customer != null)
            {
                tbx_customer_name.Text = Customer.Name;
                tbx_customer_code.Text = Customer.Code;
                tbx_customer_representative.Text = Customer.Representative;
                tbx_customer_observation.Text = Customer.Observation;

                if (Customer.Contact != null)
                {
                    if (Customer.Contact.ContainsKey(1))
                    {
                        var contact = Customer.Contact[1];
                        tbx_first_contact_name.Text = contact.Name;
                        tbx_first_contact_phonenumber.Text = contact.PhoneNumber;
                        tbx_first_contact_email.Text = contact.Email;
                    }

                    if (Customer.Contact.ContainsKey(2))
                    {
                        var contact = Customer.Contact[2];
                        tbx_second_contact_name.Text = contact.Name;
                        tbx_second_contact_phonenumber.Text = contact.PhoneNumber;
                        tbx_second_contact_email.Text = contact.Email;
                    }
                }

                if (Customer.Address != null)
                {
                    var address = Customer.Address;
                    tbx_address_street.Text = address.Street;
                    tbx_address_complement.Text = address.Complement;
                    tbx_address_neighborhood.Text = address.Neighborhood;
                    tbx_address_city.Text = address.City;
                    tbx_address_state.Text = address.State;
                    tbx_address_country.Text = address.Country;
                }

                tb_active.IsChecked = Customer.Active;

                farmItemsControl.ItemsSource = Customer.Farm;

                // With 3 farms the title becomes StringsWords.TotalFarms formatted with 3; with
                // none, or a null list, it shows the plain Farms label.
                if (Customer.Farm != null && Customer.Farm.Count > 0)
                    lbl_farm_title.Content = String.Format(StringsWords.TotalFarms, Customer.Farm.Count);
                else
                    lbl_farm_title.Content = StringsWords.Farms;

                // A new TableUtil is created on each bind, tied to UpdateFarm and the search box.
                _tableUtil = new TableUtil<Farm>(UpdateFarm, tbx_search);
            }
        }

        /// <summary>
        /// Resets the controls and starts a blank customer. The representative defaults to the
        /// logged-in user's full name rather than an empty string, and _tableUtil is left
        /// untouched.
        /// </summary>
        public void ClearCustomer()
        {
            Customer = new Customer();
            tbx_customer_name.Text = String.Empty;
            tbx_customer_code.Text = String.Empty;
            tbx_customer_representative.Text = MainWindow.User.FullName;
            tbx_customer_observation.Text = String.Empty;
            tbx_first_contact_name.Text = String.Empty;
            tbx_first_contact_phonenumber.Text = String.Empty;
            tbx_first_contact_email.Text = String.Empty;
            tbx_second_contact_name.Text = String.Empty;
            tbx_second_contact_phonenumber.Text = String.Empty;
            tbx_second_contact_email.Text = String.Empty;
            tbx_address_street.Text = String.Empty;
            tbx_address_complement.Text = String.Empty;
            tbx_address_neighborhood.Text = String.Empty;
            tbx_address_city.Text = String.Empty;
            tbx_address_state.Text = String.Empty;
            tbx_address_country.Text = String.Empty;
            tbx_search.Text = StringsWords.Search;
            lbl_farm_title.Content = StringsWords.Farms;
            tb_active.IsChecked = true;
            farmItemsControl.ItemsSource = null;
        }

        /// <summary>
        /// Discards anything typed, with nothing saved, and returns to the customer list.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            ClearCustomer();
            _mainWindow.SetContentListPage<ICustomerListPage>();
        }

        /// <summary>
        /// Farms are opened against the Customer passed in, so a customer that has no repository Id
        /// yet (Id 0) gets an error dialog instead.
        /// </summary>
        private void btn_new_farm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Customer != null && Customer.Id > 0)
                {
                    var itemPage = new FarmFormPage(_farmService, _farmRepository, Customer, _tableUtil);
                    itemPage.SetMainWindow(_mainWindow);
                    itemPage.SetSubTitleAdd();
                    ((IFarmFormPage)itemPage).ShowDialog();
                }
                else
                {
                    DialogPage dp = new DialogPage(DialogTypeEnum.Error, StringsWords.NotSaveCustomer, _mainWindow);
                    dp.ShowDialog();
                }
            }
            catch (Exception)
            {
                // The catch only rethrows; the finally block still restores the opacity.
                throw;
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// The clicked element's DataContext is expected to be a Farm from farmItemsControl's
        /// items. The subtitle and the farm are set before the dialog is shown.
        /// </summary>
        private void Farm_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var itemPage = new FarmFormPage(_farmService, _farmRepository, Customer, _tableUtil);
            itemPage.SetMainWindow(_mainWindow);
            Farm farm = ((FrameworkElement)sender).DataContext as Farm;
            itemPage.SetSubTitleUpdate();
            itemPage.GetFarm(farm.Id);
            ((IFarmFormPage)itemPage).ShowDialog();
        }

        private void SetSubTitle(string subTitle)
        {
            lblSubTitle.Content = subTitle;
        }

        /// <summary>
        /// Add mode also fills the representative with the current user's full name.
        /// </summary>
        public void SetSubTitleAdd()
        {
            SetSubTitle(StringsWords.Add);
            tbx_customer_representative.Text = MainWindow.User.FullName;
        }

        public void SetSubTitleUpdate()
        {
            SetSubTitle(StringsWords.Edit);
        }

        /// <summary>
        /// Reloads the customer's farms from the repository, filtered by the TableUtil search text.
        /// It needs both Customer and _tableUtil to be set; it runs as the TableUtil callback and
        /// after a farm is deleted.
        /// </summary>
        public void UpdateFarm()
        {
            Customer.Farm = _farmRepository.GetByCustomerId(Customer.Id, _tableUtil.Search);
            farmItemsControl.ItemsSource = Customer.Farm;

            if (Customer.Farm != null && Customer.Farm.Count > 0)
                lbl_farm_title.Content = String.Format(StringsWords.TotalFarms, Customer.Farm.Count);
            else
                lbl_farm_title.Content = StringsWords.Farms;
        }

        /// <summary>
        /// Shared between btn_farm_delete_Click and the DeleteYes and DeleteNo handlers: the open
        /// confirmation dialog and the id of the farm it concerns.
        /// </summary>
        private DialogPage _dp;
        private int _selectedFarmId = 0;

        /// <summary>
        /// Closes the confirmation first, then deletes and shows success. The list is refreshed
        /// only if the delete did not throw.
        /// </summary>
        private void DeleteYes(object sender, RoutedEventArgs e)
        {
            try
            {
                _dp._dialogUtil.CloseDialog();
                _farmService.Delete(_selectedFarmId);
                var dp = new DialogPage(DialogTypeEnum.Success, StringsWords.SuccessDeletedFarm, _mainWindow);
                dp.ShowDialog();
                UpdateFarm();
            }
            catch (Exception ex)
            {
                var exception = new ExceptionHandler(ex, _mainWindow);
                exception.ShowDialog();
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        private void DeleteNo(object sender, RoutedEventArgs e)
        {
            try
            {
                _dp._dialogUtil.CloseDialog();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        private void btn_farm_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = (Button)sender;
                // The delete button's Tag carries the farm id; a null Tag converts to 0, and
                // non-numeric text throws.
                _selectedFarmId = Convert.ToInt32(button.Tag);

                _dp = new DialogPage(DialogTypeEnum.ConfirmWarning, StringsWords.ConfirmDeleteFarm, _mainWindow);
                // The handlers are attached to a new dialog each time, so each confirmation has
                // its own subscriptions.
                _dp.bt_No.Click += DeleteNo;
                _dp.bt_Yes.Click += DeleteYes;
                _dp.ShowDialog();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// The body is empty, so calling it has no effect on this page.
        /// </summary>
        public void CloseDialog()
        {
        }
    }
}
