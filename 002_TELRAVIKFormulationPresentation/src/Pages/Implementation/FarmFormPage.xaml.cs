/*
 * Shows a modal form for creating or editing one farm that belongs to the customer given at
 * construction. The caller calls SetMainWindow, may call GetFarm to load an existing farm into the
 * text boxes, and opens the form through the interface's ShowDialog, which also disables the main
 * window's buttons. Saving builds a new Farm from the text boxes, reusing the loaded farm's ids,
 * so an id of 0 means create and any other id means update. After a successful save it shows a
 * success dialog, closes, clears the boxes and refreshes the table. Any failure is shown by
 * ExceptionHandler, which receives the dictionary of property paths and control names.
 */
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Formulation.Presentation.Enums;
using TELRAVIK.Formulation.Presentation.Handlers;
using TELRAVIK.Formulation.Presentation.Util;
using Resources.Languages;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    public partial class FarmFormPage : Window, IFarmFormPage, IWindow
    {
        private readonly IFarmService _farmService;
        private readonly IFarmRepository _farmRepository;

        /// <summary>
        /// Maps property paths such as "farm.Address.City" to the names of the text boxes that edit
        /// them. It is passed to FocusControll after a failed save, so each key must point at the
        /// box that holds that property.
        /// </summary>
        private readonly IDictionary<string, string> _dicNameControll;

        private MainWindow _mainWindow;
        private DialogUtil _dialogUtil;

        private Customer _customer;
        /// <summary>
        /// Table helper whose grid is refreshed after each successful create or update.
        /// </summary>
        private TableUtil<Farm> _tableUtil;

        /// <summary>
        /// Farm loaded by GetFarm, or null when the form adds a new farm. Saving reads only its ids
        /// and never changes it.
        /// </summary>
        public Farm Farm { get; set; }       

        public FarmFormPage(IFarmService farmService, IFarmRepository farmRepository, Customer customer, TableUtil<Farm> tableUtil)
        {
            this._farmService = farmService;
            this._farmRepository = farmRepository;
            this._customer = customer;
            this._tableUtil = tableUtil;
            this._dicNameControll = new Dictionary<string, string>();

            InitializeDicNameControll();

            InitializeComponent();
            // Replaces the language dictionaries merged in the window's resources with the current
            // one from LanguageUtil, so the labels follow the active language.
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
        }

        private void InitializeDicNameControll()
        {
            this._dicNameControll.Add("farm.Name", "tbx_farm_name");
            this._dicNameControll.Add("farm.Address.Street", "tbx_farm_address");
            this._dicNameControll.Add("farm.Address.Complement", "tbx_farm_complement");
            this._dicNameControll.Add("farm.Address.City", "tbx_farm_city");
            this._dicNameControll.Add("farm.Address.State", "tbx_farm_state");
            this._dicNameControll.Add("farm.Address.Country", "tbx_farm_country");
        }

        /// <summary>
        /// If the repository returns null, Farm becomes null and BindFarm leaves the boxes as they
        /// are, so a later save creates a new farm.
        /// </summary>
        public void GetFarm(int id)
        {
            this.Farm = _farmRepository.GetById(id);

            BindFarm();
        }

        private void BindFarm()
        {
            if (this.Farm != null)
            {
                this.tbx_farm_name.Text = this.Farm.Name;

                // With no address, the five address boxes keep whatever text they already had.
                if (this.Farm.Address != null)
                {
                    var address = this.Farm.Address;

                    this.tbx_farm_address.Text = address.Street;
                    this.tbx_farm_complement.Text = address.Complement;
                    this.tbx_farm_city.Text = address.City;
                    this.tbx_farm_state.Text = address.State;
                    this.tbx_farm_country.Text = address.Country;
                }
            }
        }

        public void ClearFarm()
        {
            this.tbx_farm_name.Text = string.Empty;
            this.tbx_farm_address.Text = string.Empty;
            this.tbx_farm_complement.Text = string.Empty;
            this.tbx_farm_city.Text = string.Empty;
            this.tbx_farm_state.Text = string.Empty;
            this.tbx_farm_country.Text = string.Empty;
        }

        /// <summary>
        /// The finally block restores the main window's opacity even when closing throws. The boxes
        /// are cleared only when CloseDialog returns normally.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {   
                this._dialogUtil.CloseDialog();
            }

            catch(Exception)
            {
                throw;
            }

            finally
            {
                this._mainWindow.Opacity = 1;
            }            
            
            this.ClearFarm();
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            // A fresh object is filled instead of editing Farm, so a save that fails leaves the
            // loaded farm unchanged.
            Farm farm = new Farm();
            
            if(this.Farm != null)
            {
                farm.Id = this.Farm.Id;
            }

            farm.Customer = this._customer;
            farm.Name = this.tbx_farm_name.Text;

            // The address is always rebuilt from the boxes. Only its Id comes from the loaded
            // farm: editing farm 7 with address 3 sends ids 7 and 3, while a new form sends 0 and
            // 0.
            farm.Address = new Address();
            if (this.Farm != null && this.Farm.Address != null)
            {
                farm.Address.Id = this.Farm.Address.Id;
            }
            
            farm.Address.Street = this.tbx_farm_address.Text;
            farm.Address.Complement = this.tbx_farm_complement.Text;
            farm.Address.City = this.tbx_farm_city.Text;
            farm.Address.State = this.tbx_farm_state.Text;
            farm.Address.Country = this.tbx_farm_country.Text;

            try
            {
                DialogPage dialogSuccess;

                // Id 0 is the int default left when no farm was loaded, and it selects Create. Any
                // loaded id selects Update.
                if (farm.Id == 0)
                {
                    this._farmService.Create(farm);
                    dialogSuccess = new DialogPage(DialogTypeEnum.Success, StringsWords.SuccessSaveFarm, this._mainWindow);
                }

                else
                {
                    this._farmService.Update(farm);
                    dialogSuccess = new DialogPage(DialogTypeEnum.Success, StringsWords.SuccessUpdateFarm, this._mainWindow);
                }

                // The success dialog blocks first. Only after it is dismissed is the form closed,
                // cleared and the grid reloaded.
                dialogSuccess.ShowDialog();
                this._dialogUtil.CloseDialog();
                this.ClearFarm();

                this._tableUtil.UpdateDatagrid();
            }

            catch (Exception ex)
            {
                // Failures from the service or from the later steps are caught here. The form
                // stays open, and the dictionary lets the handler move focus to the box linked to
                // the error.
                ExceptionHandler exceptionHandler = new ExceptionHandler(ex, this);                
                exceptionHandler.ShowDialog();

                exceptionHandler.FocusControll(this._dicNameControll);
            }
        }

        /// <summary>
        /// Must run before ShowDialog, which reads _mainWindow.Content and passes _mainWindow to
        /// DialogUtil.
        /// </summary>
        public void SetMainWindow(MainWindow mainWindow)
        {
            this._mainWindow = mainWindow;
            this.Owner = mainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// Creates the DialogUtil that the button handlers and CloseDialog use. It then disables
        /// the main window's buttons before blocking. Because this member is an explicit interface
        /// implementation, this.ShowDialog() here calls Window.ShowDialog.
        /// </summary>
        void IFarmFormPage.ShowDialog()
        {
            this._dialogUtil = new DialogUtil(this._mainWindow, this);
            PageUtil.SetButtonEnable(false, this._mainWindow.Content);

            this.ShowDialog();
        }

        private void SetSubTitle(string subTitle)
        {
            this.lblSubTitle.Content = subTitle;
        }

        public void SetSubTitleAdd()
        {
            this.SetSubTitle(StringsWords.Add);
        }

        public void SetSubTitleUpdate()
        {
            this.SetSubTitle(StringsWords.Edit);
        }

        /// <summary>
        /// Does nothing if the form was never opened through the interface's ShowDialog.
        /// </summary>
        public void CloseDialog()
        {
            if(this._dialogUtil != null)
            {
                this._dialogUtil.CloseDialog();
            }
        }
    }
}
