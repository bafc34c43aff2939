/*
 * Registers the updater's repository and service interfaces against their implementations in a
 * Unity container. Registrations without a lifetime manager are transient, so each resolve creates
 * a new instance. Services resolved from the container get their repository dependencies from
 * these same registrations. Most repositories are the SQLite implementations, and one
 * nutritional-restrictions repository is registered for SQL Server.
 */
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Repository.Implementation.SQLite;
using TELRAVIK.Domain.Services;
using TELRAVIK.Domain.Services.Implementation;
using Unity;

namespace TELRAVIK.Update.Presentation {
    /// <summary>
    /// The updater's repositories and services, on the local SQLite database.
    /// </summary>
    public static class DomainContainer {
        /// <summary>
        /// Must run before any of these types is resolved from the container. Registering the same
        /// interface again would replace its earlier mapping.
        /// </summary>
        public static void Register(IUnityContainer container) {
            container.RegisterType<IUserRepository, UserRepository>();
            container.RegisterType<IHistoryUserAuthenticatedRepository, HistoryUserAuthenticatedRepository>();
            container.RegisterType<ILicenseRepository, LicenseRepository>();
            container.RegisterType<IFoodUserDefaultRepository, FoodUserDefaultRepository>();
            container.RegisterType<IFoodUpdateRepository, FoodUpdateRepository>();
       
            container.RegisterType<IApplicationUpdateRepository, ApplicationUpdateRepository>();
            container.RegisterType<IFoodDefaultRepository, FoodDefaultRepository>();
            container.RegisterType<IFoodDefaultAttributeRepository, FoodDefaultAttributeRepository>();
            container.RegisterType<INutrientRepository, NutrientRepository>();
            container.RegisterType<IFoodDefaultNutrientRepository, FoodDefaultNutrientRepository>();
            container.RegisterType<IFoodCategoryRepository, FoodCategoryRepository>();
            container.RegisterType<ICryptographyKeyRepository, CryptographyKeyRepository>();
            container.RegisterType<IRestrictionDefaultRepository, RestrictionDefaultRepository>();
            container.RegisterType<INutritionalRestrictionsUpdateRepositorySQLite, NutritionalRestrictionsUpdateRepositorySQLite>();
            // This is the only mapping to a SQL Server implementation; its SQLite counterpart is
            // registered on the line above.
            container.RegisterType<INutritionalRestrictionsUpdateRepositorySQLServer, TELRAVIK.Domain.Repository.Implementation.SQLServer.NutritionalRestrictionsUpdateRepositorySQLServer>();
            container.RegisterType<IRestrictionDietDefaultRepository, RestrictionDietDefaultRepository>();
            container.RegisterType<IRestrictionRationDefaultRepository, RestrictionRationDefaultRepository>();
            container.RegisterType<IRestrictionSupplementDefaultRepository, RestrictionSupplementDefaultRepository>();



       
        
            // Services come last in this list, but Unity resolves their dependencies when a
            // service is requested, not when it is registered.
            container.RegisterType<IFoodDefaultService, FoodDefaultService>();
            container.RegisterType<IUserService, UserService>();            
            container.RegisterType<ILicenseService, LicenseService>();
            container.RegisterType<IFoodUpdateService, FoodUpdateService>();
            container.RegisterType<IFoodCategoryService, FoodCategoryService>();
            container.RegisterType<INutritionalRestrictionsUpdateService, NutritionalRestrictionsUpdateService>();
            container.RegisterType<IRestrictionDefaultService, RestrictionDefaultService>();
            container.RegisterType<IExcelService, ExcelService>();
        }
    }
}
