/*
 * Binds every repository, service and calculation interface of the domain to a concrete class in a
 * Unity container, so that pages and services receive their dependencies through constructor
 * injection. Repositories are bound to their SQLite classes. The nutritional-restrictions update
 * is the one area with two repository interfaces: one is bound to a SQLite class and the other to
 * an SQL Server class. Services are listed after the repositories, but the order carries no
 * meaning, because RegisterType only records a mapping and nothing is built until a type is
 * resolved. No lifetime manager is given, so Unity's default transient lifetime applies and each
 * resolve creates new instances.
 */
using TELRAVIK.Domain.Calculate;
using TELRAVIK.Domain.Calculate.Implementation;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Repository.Implementation.SQLite;
using TELRAVIK.Domain.Repository.Implementation.SQLServer;
using TELRAVIK.Domain.Services;
using TELRAVIK.Domain.Services.Implementation;
using Unity;

namespace TELRAVIK.Formulation.Presentation
{
    /// <summary>
    /// The program's repositories, services and calculations, registered by App.OnStartup before its pages.
    /// </summary>
    public static class DomainContainer
    {
        /// <summary>
        /// Must run before the first resolve of any type bound here. Unity fails to resolve an
        /// interface that has no mapping, and that includes interfaces reached only through
        /// constructor parameters: a page that needs IFormulationnService needs the four
        /// formulation repositories registered below as well. Registering the same interface twice
        /// would replace the earlier mapping; each interface here is registered exactly once.
        /// </summary>
        public static void Register(IUnityContainer container)
        {
            #region Repository User

            // The class is written with its full SQLite namespace because both the SQLite and the
            // SQLServer repository namespaces are imported, and the full name fixes the
            // implementation that a short name would leave open. With the transient default, every
            // service that takes IUserRepository gets its own UserRepository, so repositories
            // share no state through the container.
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

            // The customer address and contact link repositories follow the same pattern as the
            // plain address and contact ones above, each bound to its own SQLite class.
            container.RegisterType<ICustomerAddressRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.CustomerAddressRepository>();

            #endregion

            #region Repository Customer Contact

            container.RegisterType<ICustomerContactRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.CustomerContactRepository>();

            #endregion

            #region Repository Customer

            container.RegisterType<ICustomerRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.CustomerRepository>();

            #endregion

            #region Repository DietFormulationn

            // This is one of the three per-kind formulation repositories. FormulationnService
            // takes it together with the ration and supplement repositories and the generic one,
            // and sends each insert to the repository matching the formulation's kind.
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

            // This region and the next share a title but bind different interfaces,
            // IFoodDefaultRepository here and IFoodRepository below, so neither mapping replaces
            // the other.
            container.RegisterType<IFoodDefaultRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.FoodDefaultRepository>();

            #endregion

            #region Repository Food

            container.RegisterType<IFoodRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.FoodRepository>();

            #endregion

            #region Repository Formulationn

            // The generic formulation repository reads formulations of every kind, grouped by kind
            // and name, for export and listing.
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

            // LicenseService takes this repository together with ICryptographyKeyRepository:
            // licences keep their encrypted offline clocks here, and the key repository holds the
            // database copy of the machine key used to read those clocks.
            container.RegisterType<ILicenseRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.LicenseRepository>();

            #endregion

            #region Repository FoodUserDefaultRepository

            container.RegisterType<IFoodUserDefaultRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.FoodUserDefaultRepository>();

            #endregion

            #region Repository FoodUpdate

            // This is FoodUpdateService's only dependency. Both a user's library backup and the
            // record of the version the local library matches are stored through it.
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

            // The stored key is compared with the one installed for the machine and rewritten when
            // they differ, so this mapping is needed wherever the licence clock is read or counted
            // down.
            container.RegisterType<ICryptographyKeyRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.CryptographyKeyRepository>();

            #endregion

            #region Repository RestrictionDefaultRepository

            container.RegisterType<IRestrictionDefaultRepository, TELRAVIK.Domain.Repository.Implementation.SQLite.RestrictionDefaultRepository>();

            #endregion

            #region Repository NutritionalRestrictionsUpdateRepository

            // The SQLite and SQL Server interfaces are distinct types, so both bindings coexist,
            // and a consumer reaches one store or the other by the interface its constructor asks
            // for.
            container.RegisterType<INutritionalRestrictionsUpdateRepositorySQLite, NutritionalRestrictionsUpdateRepositorySQLite>();

            container.RegisterType<INutritionalRestrictionsUpdateRepositorySQLServer, NutritionalRestrictionsUpdateRepositorySQLServer>();

            #endregion

            #region Service Customer

            // Services start here. Each service's constructor parameters are filled from the
            // repository mappings above, and a new service instance is built on each resolve.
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

            // Resolving this service builds the generic, diet, ration and supplement formulation
            // repositories, all bound above to SQLite classes.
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

            // Resolving this service needs the licence and cryptography-key repository mappings;
            // the registry access it performs happens in its own methods, not in the container.
            container.RegisterType<ILicenseService, LicenseService>();

            #endregion

            #region Service Update

            // Resolving this service needs only the food-update repository mapping above.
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

            #region Calculate PotentialAverageGainCalculation

            // The calculation is bound like a service but lives under the Calculate namespaces,
            // and it is resolved the same way by whatever constructor asks for
            // IPotentialAverageGainCalculation.
            container.RegisterType<IPotentialAverageGainCalculation, PotentialAverageGainCalculation>();

            #endregion
        }
    }
}
