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
        /// Set once in OnStartup and null until then. Code that resolves types through
        /// App.Container must not run before startup has assigned it.
        /// </summary>
        public static IUnityContainer Container;

        /// <summary>
        /// Also used as the owner of the error dialog, so it must be assigned before the
        /// unhandled-exception handler is attached.
        /// </summary>
        public static MainWindow Window;

        #endregion

        protected override void OnStartup(StartupEventArgs e)
        {
            // The base call raises the Startup event before any registration or database work
            // below happens.
            base.OnStartup(e);

            // Every RegisterType call below uses Unity's default transient lifetime, so each
            // Resolve builds a new instance and no repository, service or page is shared.
            var container = new UnityContainer();

            #region Repository User

            container.RegisterType<IUserRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.UserRepository>();

            #endregion

            #region Repository Address

            container.RegisterType<IAddressRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.AddressRepository>();

            #endregion

            #region Repository Language

            container.RegisterType<ILanguageRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.LanguageRepository>();

            #endregion

            #region Repository Contact

            container.RegisterType<IContactRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.ContactRepository>();

            #endregion

            #region Repository Customer Address

            container.RegisterType<ICustomerAddressRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.CustomerAddressRepository>();

            #endregion

            #region Repository Customer Contact

            container.RegisterType<ICustomerContactRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.CustomerContactRepository>();

            #endregion

            #region Repository Customer

            container.RegisterType<ICustomerRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.CustomerRepository>();

            #endregion

            #region Repository DietFormulationn

            container.RegisterType<IDietFormulationnRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.DietFormulationnRepository>();

            #endregion

            #region Repository FarmAddress

            container.RegisterType<IFarmAddressRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.FarmAddressRepository>();

            #endregion

            #region Repository Farm

            container.RegisterType<IFarmRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.FarmRepository>();

            #endregion

            #region Repository FoodCategory

            container.RegisterType<IFoodCategoryRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.FoodCategoryRepository>();

            #endregion

            #region Repository FoodDefaultAttribute

            container.RegisterType<IFoodDefaultAttributeRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.FoodDefaultAttributeRepository>();

            #endregion

            #region Repository FoodAttribute

            container.RegisterType<IFoodAttributeRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.FoodAttributeRepository>();

            #endregion

            #region Repository FoodDefaultNutrient

            container.RegisterType<IFoodDefaultNutrientRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.FoodDefaultNutrientRepository>();

            #endregion

            #region Repository Food

            container.RegisterType<IFoodDefaultRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.FoodDefaultRepository>();

            #endregion

            #region Repository Food

            container.RegisterType<IFoodRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.FoodRepository>();

            #endregion

            #region Repository Formulationn

            container.RegisterType<IFormulationnRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.FormulationnRepository>();

            #endregion

            #region Repository FoodNutrient

            container.RegisterType<IFoodNutrientRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.FoodNutrientRepository>();

            #endregion

            #region Repository RationFormulationn

            container.RegisterType<IRationFormulationnRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.RationFormulationnRepository>();

            #endregion

            #region Repository SQLite

            container.RegisterType<ISQLiteRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.SQLiteRepository>();

            #endregion

            #region Repository SupplementFormulationn

            container.RegisterType<ISupplementFormulationnRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.SupplementFormulationnRepository>();

            #endregion

            #region Repository Nutrient

            container.RegisterType<INutrientRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.NutrientRepository>();

            #endregion

            #region Repository RestrictionDietDefault

            container.RegisterType<IRestrictionDietDefaultRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.RestrictionDietDefaultRepository>();

            #endregion

            #region Repository RestrictionRationDefaultRepository

            container.RegisterType<IRestrictionRationDefaultRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.RestrictionRationDefaultRepository>();

            #endregion

            #region Repository RestrictionSupplementDefaultRepository

            container.RegisterType<IRestrictionSupplementDefaultRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.RestrictionSupplementDefaultRepository>();

            #endregion

            #region Repository Restriction

            container.RegisterType<IRestrictionRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.RestrictionRepository>();

            #endregion

            #region Repository HistoryUserAuthenticatedRepository

            container.RegisterType<IHistoryUserAuthenticatedRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.HistoryUserAuthenticatedRepository>();

            #endregion

            #region Repository License

            container.RegisterType<ILicenseRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.LicenseRepository>();

            #endregion

            #region Repository FoodUserDefaultRepository

            container.RegisterType<IFoodUserDefaultRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.FoodUserDefaultRepository>();

            #endregion

            #region Repository FoodUpdate

            container.RegisterType<IFoodUpdateRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.FoodUpdateRepository>();

            #endregion

            #region Repository ApplicationUpdateRepository

            container.RegisterType<IApplicationUpdateRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.ApplicationUpdateRepository>();

            #endregion

            #region Repository ApplicationUpdateRequestRepository

            container.RegisterType<IApplicationUpdateRequestRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.ApplicationUpdateRequestRepository>();

            #endregion

            #region Repository BlendRepository

            container.RegisterType<IBlendRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.BlendRepository>();

            #endregion

            #region Repository MixerRepository

            container.RegisterType<IMixerRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.MixerRepository>();

            #endregion

            #region Repository MixerAttributeRepository

            container.RegisterType<IMixerAttributeRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.MixerAttributeRepository>();

            #endregion

            #region Repository CryptographyKeyRepository

            container.RegisterType<ICryptographyKeyRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.CryptographyKeyRepository>();

            #endregion

            #region Repository RestrictionDefaultRepository

            container.RegisterType<IRestrictionDefaultRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.RestrictionDefaultRepository>();

            #endregion

            #region Repository NutritionalRestrictionsUpdateRepository

            // The SQLite and SQL Server implementations sit under separate interfaces, so both can
            // be resolved in the same container without one registration replacing the other.
            container.RegisterType<INutritionalRestrictionsUpdateRepositorySQLite, NutritionalRestrictionsUpdateRepositorySQLite>();

            container.RegisterType<INutritionalRestrictionsUpdateRepositorySQLServer, NutritionalRestrictionsUpdateRepositorySQLServer>();

            #endregion

            #region Service Customer

            container.RegisterType<ICustomerService, CustomerService>();

            #endregion

            #region Service DietFormulationn

            container.RegisterType<IDietFormulationnService, DietFormulationnService>();

            #endregion

            #region Service Farm

            container.RegisterType<IFarmService, FarmService>();

            #endregion

            #region Service FoodCategory

            container.RegisterType<IFoodCategoryService, FoodCategoryService>();

            #endregion

            #region Service FoodDefault

            container.RegisterType<IFoodDefaultService, FoodDefaultService>();

            #endregion

            #region Service RationFormulationn

            container.RegisterType<IRationFormulationnService, RationFormulationnService>();

            #endregion

            #region Service SupplementFormulationn

            container.RegisterType<ISupplementFormulationnService, SupplementFormulationnService>();

            #endregion

            #region Service Food

            container.RegisterType<IFoodService, FoodService>();

            #endregion

            #region Service Formulationn

            container.RegisterType<IFormulationnService, FormulationnService>();

            #endregion

            #region Service Nutrient

            container.RegisterType<INutrientService, NutrientService>();

            #endregion

            #region Service Optimization

            container.RegisterType<IOptimizationService, OptimizationService>();

            #endregion

            #region Service User

            container.RegisterType<IUserService, UserService>();

            #endregion

            #region Service License

            container.RegisterType<ILicenseService, LicenseService>();

            #endregion

            #region Service Update

            container.RegisterType<IFoodUpdateService, FoodUpdateService>();

            #endregion

            #region Service ApplicationUpdate

            container.RegisterType<IApplicationUpdateService, ApplicationUpdateService>();

            #endregion

            #region Service PDF

            container.RegisterType<IPDFService, PDFService>();

            #endregion

            #region Service BlendService

            container.RegisterType<IBlendService, BlendService>();

            #endregion

            #region Service MixerService

            container.RegisterType<IMixerService, MixerService>();

            #endregion

            #region Service HistoryService

            container.RegisterType<IHistoryService, HistoryService>();

            #endregion

            #region Service LanguageService

            container.RegisterType<ILanguageService, LanguageService>();

            #endregion

            #region Service RestrictionDefaultService

            container.RegisterType<IRestrictionDefaultService, RestrictionDefaultService>();

            #endregion

            #region Service ExcelService

            container.RegisterType<IExcelService, ExcelService>();

            #endregion

            #region Service NutritionalRestrictionsUpdateService

            container.RegisterType<INutritionalRestrictionsUpdateService, NutritionalRestrictionsUpdateService>();

            #endregion

            #region Page Customer Form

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

            container.RegisterType<IBlendFormPage, IBlendFormPage>();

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

            #region Calculate PotentialAverageGainCalculation

            container.RegisterType<IPotentialAverageGainCalculation, PotentialAverageGainCalculation>();

            #endregion

            // Resolved from the local container, so it does not depend on App.Container being set
            // yet.
            var sqliteRepository = container.Resolve<ISQLiteRepository>();

            // Published before the database is prepared and before the main window is built, so
            // anything reading App.Container during those steps finds it filled.
            Container = container;
            
            // This must run before the version lookup below, because that query reads from the
            // database it prepares.
            sqliteRepository.InitializeDatabase("MilaNor");

            #region Application Update

            var applicationUpdateRepository = container.Resolve<IApplicationUpdateRepository>();

            // Can return null on a fresh database with no version recorded yet.
            var version = applicationUpdateRepository.GetLastVersion(ApplicationEnum.Formulationn);

            // The null test comes first and short-circuits, so CheckNewUpdate is only called on a
            // stored record. The running version is saved either when nothing is stored or when
            // CheckNewUpdate returns true for it.
            if (version == null || version.CheckNewUpdate(Version))
            {
                applicationUpdateRepository.Create(Version);
            }

            #endregion

            // Resolving through the container fills the window's constructor dependencies from the
            // registrations above.
            Window = container.Resolve<MainWindow>();

            Window.Show();

            #region Log Exceptions

            // Attached only after the window is shown. Exceptions thrown earlier in OnStartup do
            // not reach this handler.
            DispatcherUnhandledException += Application_DispatcherUnhandledException;

            #endregion
        }

        /// <summary>
        /// Any exception that reaches the dispatcher ends the application. It is logged, shown to
        /// the user, and then the application shuts down, so no error is recovered from.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Writes to the Windows "Application" event log under this program's source name.
                using (EventLog eventlog = new EventLog("Application"))
                {
                    eventlog.Source = "MilaNor";

                    eventlog.WriteEntry(e.Exception.ToString(), EventLogEntryType.Error);
                }
            }
            catch
            {
                // Any failure while writing the event log falls back to the file log. The
                // event-log exception itself is discarded and only the original exception is
                // recorded.
                Log.Write(e.Exception.ToString());
            }


            // Window was assigned before this handler was attached, so the dialog has an owner
            // window.
            var dialog = new ExceptionHandler(e.Exception, Window);

            // Blocks until the user closes the dialog, so shutdown happens only afterwards.
            dialog.ShowDialog();

            Current.Shutdown();
        }
    }
}
