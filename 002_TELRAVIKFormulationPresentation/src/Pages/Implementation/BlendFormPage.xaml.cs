/*
 * Modal window that names a blend and creates it through the blend service, then tells its caller
 * whether the save went through. The caller sets the main window first and then calls the
 * interface ShowDialog, which disables the main window's buttons, builds the DialogUtil and blocks
 * until this window closes. Save is reached from the save button or the Return key and sets the
 * flag that ShowDialog returns. Errors go to ExceptionHandler, which uses the key-to-control map
 * to focus the field named by the error.
 */
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Services;
using TELRAVIK.Formulation.Presentation.Enums;
using TELRAVIK.Formulation.Presentation.Handlers;
using TELRAVIK.Formulation.Presentation.Util;
using Resources.Languages;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    public partial class BlendFormPage : Window, IWindow, IBlendFormPage
    {
        private TELRAVIK.Domain.Models.Blend _blend;
        private readonly IBlendService _blendService;
        private MainWindow _mainWindow;
        private DialogUtil _dialogUtil;
        /// <summary>
        /// Maps an error field key to the control to focus; "blend.Name" points at the name
        /// textbox.
        /// </summary>
        private Dictionary<String, String> _dicNameControll = new Dictionary<String, String>();
        private bool _blendSaved;

        public BlendFormPage(IBlendService blendService, TELRAVIK.Domain.Models.Blend blend)
        {
            this._blend = blend;
            this._blendService = blendService;
            this._dicNameControll = new Dictionary<String, String>();
            this._dicNameControll.Add("blend.Name", "tbx_blend_name");

            InitializeComponent();
            // Clearing first leaves only the current language dictionary merged into
            // LanguageResource.
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
        }

        public void SetMainWindow(MainWindow mainWindow)
        {
            this._mainWindow = mainWindow;
            this.Owner = mainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// SetMainWindow must come first, since _mainWindow is used here; the flag is reset so each
        /// showing reports only its own save.
        /// </summary>
        bool IBlendFormPage.ShowDialog()
        {
            this._blendSaved = false;
            this._dialogUtil = new DialogUtil(this._mainWindow, this);
            PageUtil.SetButtonEnable(false, this._mainWindow.Content);
            base.ShowDialog();

            return this._blendSaved;
        }

        /// <summary>
        /// Salva a formula e exibi o modal
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        private void Save()
        {
            try
            {
                // A blend may have no formulation; when it has one, its status is set to Not_Optmized
                // before the blend is created.
                if (this._blend.Formulationn != null)
                {
                    this._blend.Formulationn.FormulationnStatusType = Domain.Enums.FormulationnStatusTypeEnum.Not_Optmized;
                }

                // The name is passed on unchecked; any exception Create throws, including one for
                // an empty name, lands in the catch below.
                this._blend.Name = tbx_blend_name.Text;
                this._blendService.Create(this._blend);


                DialogPage dialog = new DialogPage(DialogTypeEnum.Success, StringsWords.SuccessSaveBlend, this._mainWindow);
                dialog.ShowDialog();
                this._dialogUtil.CloseDialog();
                ClearBlend();
                // Set only after creation, the success dialog and the close have all run, so a
                // throw in any of them leaves the result false.
                this._blendSaved = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(ex, this);
                exceptionHandler.ShowDialog();
                // Moves focus to the control mapped from the error's field key, e.g. the name
                // textbox for "blend.Name".
                exceptionHandler.FocusControll(this._dicNameControll);
                this._blendSaved = false;
            }
        }

        /// <summary>
        /// Cancela o salvar da formula
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this._dialogUtil.CloseDialog();
                ClearBlend();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Done in finally so the main window is back at full opacity even if closing
                // throws.
                this._mainWindow.Opacity = 1;
            }
        }

        private void ClearBlend()
        {
            this.tbx_blend_name.Text = string.Empty;
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Save();
            }
        }

        public void CloseDialog()
        {
            // Guards calls made before ShowDialog has created the DialogUtil.
            if( this._dialogUtil != null )
                this._dialogUtil.CloseDialog();
        }
    }
}
