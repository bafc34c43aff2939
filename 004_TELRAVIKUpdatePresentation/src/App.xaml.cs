/*
 * Starts the application by building a Unity container, registering the update page and the domain
 * services on it, publishing it through the static App.Container, and then resolving and showing
 * the main window. After the window is shown its handle is flashed. A dispatcher handler then
 * writes each unhandled exception to the Windows Application event log, falling back to Log.Write
 * if that fails.
 */
using Unity;
using TELRAVIK.Infrastructure.IO;
using TELRAVIK.Update.Presentation.Pages;
using TELRAVIK.Update.Presentation.Pages.Implementation;
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace TELRAVIK.Update.Presentation {
    /// <summary>
    /// Lógica interna para App.xaml
    /// </summary>
    public partial class App : Application {
        public static IUnityContainer Container;
        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
            IUnityContainer container = new UnityContainer();
            container.RegisterType<IUpdatePage, UpdatePage>();

            DomainContainer.Register(container);
         
            // This must be set before MainWindow is resolved, because its constructor resolves its
            // first page through App.Container.
            App.Container = container;                     

            var window = container.Resolve<MainWindow>();
            window.Show();

            WindowInteropHelper helper = new WindowInteropHelper(window);
            ProcessExtensions.Flash(helper.Handle, 20);
            DispatcherUnhandledException += Application_DispatcherUnhandledException;
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                using (System.Diagnostics.EventLog eventLog = new System.Diagnostics.EventLog("Application"))
                {
                    eventLog.Source = "NSUpdate";
                    eventLog.WriteEntry(e.Exception.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
            }
            catch
            {
                Log.Write(e.Exception.ToString());
            }
        }
        
    }
}
