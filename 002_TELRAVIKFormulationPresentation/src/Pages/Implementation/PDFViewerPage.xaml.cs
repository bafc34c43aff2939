using Microsoft.Win32;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Services;
using TELRAVIK.Formulation.Presentation.Enums;
using TELRAVIK.Formulation.Presentation.Handlers;
using TELRAVIK.Formulation.Presentation.Util;
using Resources.Languages;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    /// <summary>
    /// Report dialog of a formulation: the user picks the sections the PDF service offers for it,
    /// then views the PDF built by the report DTO or saves it to a file.
    /// </summary>
    public partial class PDFViewerPage : Window, IWindow, IPDFViewerPage
    {
        #region Attributes
        private readonly IPDFService _pdfService;
        private MainWindow _mainWindow;
        private DialogUtil _dialogUtil;
        private BasePDFReportDTO _report;
        private Formulationn _formulationn;
        private IDictionary<ReportSectionTypeEnum, ReportSectionDTO> _sections;
        #endregion

        #region Constructor
        public PDFViewerPage(IPDFService pdfService)
        {
            _pdfService = pdfService;
            InitializeComponent();
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);
        }
        #endregion

        #region Public Functions
        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            Owner = mainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// The sections offered depend on the formulation (kind, mixer on the report); each starts
        /// with the selection the service gives it.
        /// </summary>
        public void SetData(BasePDFReportDTO report, Formulationn formulationn)
        {
            _report = report;
            _formulationn = formulationn;
            _sections = _pdfService.GetSections(formulationn);
            sectionItemsControl.ItemsSource = _sections.Values;
        }

        public new void ShowDialog()
        {
            _dialogUtil = new DialogUtil(_mainWindow, this);
            PageUtil.SetButtonEnable(false, _mainWindow.Content);

            base.ShowDialog();
        }
        #endregion

        #region Events functions
        /// <summary>
        /// Writes the report with the chosen sections to the temporary report file and opens it
        /// in the machine's PDF viewer.
        /// </summary>
        private void btn_view_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FormUtil.SetCursor(Cursors.Wait);
                var path = _report.Export(_sections);
                Process.Start(path);
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(ex, this);
                exceptionHandler.ShowDialog();
            }
            finally
            {
                FormUtil.SetCursor(null);
            }
        }

        /// <summary>
        /// Writes the report with the chosen sections to a file the user names.
        /// </summary>
        private void btn_export_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog
            {
                Filter = "PDF|*.pdf",
                FileName = string.Format("{0}.pdf", _formulationn.Name)
            };

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            try
            {
                FormUtil.SetCursor(Cursors.Wait);
                _report.Export(dialog.FileName, _sections);
                FormUtil.SetCursor(null);

                DialogPage successDialog = new DialogPage(DialogTypeEnum.Success, StringsWords.SuccessExportedFile, this);
                successDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                FormUtil.SetCursor(null);
                ExceptionHandler exceptionHandler = new ExceptionHandler(ex, this);
                exceptionHandler.ShowDialog();
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _dialogUtil.CloseDialog();
            }
            finally
            {
                _mainWindow.Opacity = 1;
            }
        }
        #endregion

        #region Public functions for dialog pages
        /// <summary>
        /// Does nothing until ShowDialog has created _dialogUtil.
        /// </summary>
        public void CloseDialog()
        {
            if (_dialogUtil != null)
            {
                _dialogUtil.CloseDialog();
            }
        }
        #endregion
    }
}
