/*
 * Starts the WPF application and routes all later failures to one handler. Startup builds a Unity
 * container, adds the domain registrations and one page interface per screen, and publishes the
 * container through a static field. It then prepares the SQLite database, records the running
 * build when the stored version asks for it, and resolves and shows the main window. Only after
 * that does it hook unhandled dispatcher exceptions, which are logged, shown in a dialog and end
 * the process.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Repository.Implementation.SQLite;
using TELRAVIK.Domain.Repository.Implementation.SQLServer;
using TELRAVIK.Domain.Services;
using TELRAVIK.Domain.Services.Implementation;
using TELRAVIK.Formulation.Presentation.Handlers;
using TELRAVIK.Formulation.Presentation.Pages;
using TELRAVIK.Formulation.Presentation.Pages.Implementation;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Unity;
using TELRAVIK.Infrastructure.IO;
using System.Diagnostics;
using TELRAVIK.Domain.Calculate.Implementation;
using TELRAVIK.Domain.Calculate;

namespace TELRAVIK.Formulation.Presentation
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Variables

        /// <summary>
        /// Identity of the running build, from the executing assembly, the Formulationn application
        /// and a fixed date. It is built once per process, and startup stores it when the database
        /// holds no newer record.
        /// </summary>
        public static readonly ApplicationUpdate Version = new ApplicationUpdate(Assembly.GetExecutingAssembly(),
            ApplicationEnum.Formulationn, new DateTime(2017, 10, 30));

        /// <summary>
        /// Null until OnStartup assigns it, which happens after all registrations and before the
        /// database is initialized.
        /// </summary>
        public static IUnityContainer Container;

        /// <summary>
        /// Assigned near the end of OnStartup. The exception handler uses it as the owner of its
        /// dialog.
        /// </summary>
        public static MainWindow Window;

        #endregion

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var container = new UnityContainer();

            // The repository interfaces resolved below are not registered in this file, so Unity
            // can only build them if they were registered here.
            DomainContainer.Register(container);

            #region Page Customer Form

            // With no lifetime manager given, Unity creates a new page instance on every resolve.
            container.RegisterType<ICustomerFormPage, CustomerFormPage>();

            #endregion

            #region Page Customer List

            container.RegisterType<ICustomerListPage, CustomerListPage>();

            #endregion

            #region Page Farm Form

            container.RegisterType<IFarmFormPage, FarmFormPage>();

            #endregion

            #region Page Food List

            container.RegisterType<IFoodListPage, FoodListPage>();

            #endregion

            #region Page Formulationn List

            container.RegisterType<IFormulationnListPage, FormulationnListPage>();

            #endregion

            #region Page Formulationn Form

            container.RegisterType<IFormulationnFormPage, FormulationnFormPage>();

            #endregion

            #region Page Home

            container.RegisterType<IHomePage, HomePage>();

            #endregion

            #region Page Login

            container.RegisterType<ILoginPage, LoginPage>();

            #endregion

            #region Page Blend

            container.RegisterType<IBlendFormPage, BlendFormPage>();

            #endregion

            #region Page Change Password

            container.RegisterType<IChangePasswordPage, ChangePasswordPage>();

            #endregion

            #region Page Reset Password

            container.RegisterType<IResetPasswordPage, ResetPasswordPage>();

            #endregion

            #region Page PDFViewer

            container.RegisterType<IPDFViewerPage, PDFViewerPage>();

            #endregion

            #region Page Mixer From

            container.RegisterType<IMixerFormPage, MixerFormPage>();

            #endregion

            #region Page Farm Menu

            container.RegisterType<IFarmMenuPage, FarmMenuPage>();

            #endregion

            var sqliteRepository = container.Resolve<ISQLiteRepository>();

            Container = container;
            
            sqliteRepository.InitializeDatabase("MilaNor");

            #region Application Update

            var applicationUpdateRepository = container.Resolve<IApplicationUpdateRepository>();

            // Returns null when no version has been stored yet for this application.
            var version = applicationUpdateRepository.GetLastVersion(ApplicationEnum.Formulationn);

            // Either no stored record exists or CheckNewUpdate on the stored record accepts this
            // build, so the running Version is inserted.
            if (version == null || version.CheckNewUpdate(Version))
            {
                applicationUpdateRepository.Create(Version);
            }

            #endregion

            // MainWindow is never registered, but Unity can build a concrete class and inject its
            // constructor dependencies from the container.
            Window = container.Resolve<MainWindow>();

            Window.Show();

            #region Log Exceptions

            // This is attached after Show, so exceptions thrown by the earlier startup steps do
            // not reach this handler.
            DispatcherUnhandledException += Application_DispatcherUnhandledException;

            #endregion
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Tries the Windows Application event log first. If anything in that attempt
                // throws, the catch writes the same text to Log instead.
                using (EventLog eventlog = new EventLog("Application"))
                {
                    eventlog.Source = "MilaNor";

                    eventlog.WriteEntry(e.Exception.ToString(), EventLogEntryType.Error);
                }
            }
            catch
            {
                Log.Write(e.Exception.ToString());
            }


            // A modal dialog owned by the main window. The application shuts down as soon as it
            // closes, whatever the exception was.
            var dialog = new ExceptionHandler(e.Exception, Window);

            dialog.ShowDialog();

            Current.Shutdown();
        }
    }
}
