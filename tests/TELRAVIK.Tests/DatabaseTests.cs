/*
 * Checks the SQLite setup behind the repositories. Rows written before InitializeDatabase runs
 * again must be kept, and a zero-byte database file must be given the schema. The seeded nutrient
 * lists and the diet restriction defaults must carry the ids that formulations look up. Each test
 * resets the database first.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Repository.Implementation.SQLite;
using Xunit;

namespace TELRAVIK.Tests
{
  [Collection("Database")]
  public class DatabaseTests
  {
    [Fact]
    public void NewDatabaseStoresUserAndCustomerAndKeepsThemOnNextStart()
    {
      TestDatabase.Reset();
      var users = TestServices.Get<IUserRepository>();
      var customers = TestServices.Get<ICustomerRepository>();
      var user = new User { Id = 7, Username = "ana", Password = "x", FirstName = "Ana", LastName = "Lima", Profile = ProfileEnum.Coordinator, Status = StatusUserEnum.Active };
      users.Create(user);
      var customer = new Customer
      {
        Name = "Boa Vista", Code = "C1", Active = true, User = user,
        Contact = new Dictionary<int, Contact> { { 1, new Contact { Name = "João", RepositoryMethod = RepositoryMethodEnum.Create } } }
      };
      customers.Create(customer);

      // Initializing again, as a next start does, must leave the rows written above in place.
      TestServices.Get<ISQLiteRepository>().InitializeDatabase(TestDatabase.ConnectionName);

      var storedUser = users.GetById(7);
      Assert.Equal("ana", storedUser.Username);
      // A newly stored user must come back unblocked.
      Assert.False(storedUser.IsBlockedByPassword);
      var storedCustomer = customers.GetById(customer.Id);
      Assert.Equal("Boa Vista", storedCustomer.Name);
      Assert.True(storedCustomer.Active);
      // The contact marked Create is read back under its key 1.
      Assert.Equal("João", storedCustomer.Contact[1].Name);
    }

    [Fact]
    public void EmptyDatabaseFileLeftByAConnectionIsGivenTheSchema()
    {
      TestDatabase.Reset();
      var repository = TestServices.Get<ISQLiteRepository>();
      // The database is cleared first, so the file written below is the only thing at that path.
      repository.ClearDatabase(TestDatabase.ConnectionName);
      var connectionString = new SQLiteRepository().GetConnectionString(TestDatabase.ConnectionName);
      // The database path is the Data Source of the first ';'-separated part of the connection
      // string. A zero-byte file is written there, as a connection can leave behind.
      File.WriteAllBytes(new SqlConnectionStringBuilder(connectionString.Split(';')[0]).DataSource, new byte[0]);

      // Initialization must give the empty file the schema, or the user round trip below fails.
      repository.InitializeDatabase(TestDatabase.ConnectionName);

      var users = TestServices.Get<IUserRepository>();
      users.Create(new User { Id = 8, Username = "rui", Password = "x", FirstName = "Rui", LastName = "Sá", Profile = ProfileEnum.Coordinator, Status = StatusUserEnum.Active });
      Assert.Equal("rui", users.GetById(8).Username);
    }

    [Fact]
    public void NutrientListsHoldTheNutrientsTheFormulationsUseById()
    {
      TestDatabase.Reset();
      var nutrients = TestServices.Get<INutrientRepository>();

      // Each formulation type has its own nutrient dictionary, keyed by column name.
      var ration = nutrients.GetAll(FormulationnEnum.Ration);
      var diet = nutrients.GetAll(FormulationnEnum.Diet);

      Assert.Equal(44, ration["NDT (%)"].Id);
      Assert.Equal(UnitEnum.Percentage, ration["NDT (%)"].Unit);
      Assert.Equal(52, ration["Umidade (%)"].Id);
      Assert.False(ration["Umidade (%)"].IsEditable);
      Assert.True(diet.ContainsKey("Matéria Seca (%)"));
      Assert.Equal(NutrientTypeEnum.MetabolizableProtein, diet["Proteina metabolizável (g/kg)"].NutrientTypeEnum);
      // Umidade (%) is in the ration list (id 52, not editable) but is absent from the diet list.
      Assert.False(diet.ContainsKey("Umidade (%)"));
    }

    [Fact]
    public void DietDefaultsGiveEnergyByProfileAndMetabolizableProtein()
    {
      TestDatabase.Reset();
      var diet = new DietFormulationn { PhaseEnum = PhaseEnum.Adaptation, DryMatterConsumption = 9, StartWeight = 400, EndWeight = 500, AverageDailyGain = 1.5 };
      var defaults = TestServices.Get<IRestrictionDietDefaultRepository>();

      // Only the default nutrients' ids are compared, in dictionary order. The first id differs by
      // profile (46 versus 45), and the second is 8 for both.
      var coordinator = defaults.List(ProfileEnum.Coordinator, diet).Values.Select(r => r.ToNutrient().Id);
      var tradeRepresentative = defaults.List(ProfileEnum.TradeRepresentative, diet).Values.Select(r => r.ToNutrient().Id);

      Assert.Equal(new[] { 46, 8 }, coordinator);
      Assert.Equal(new[] { 45, 8 }, tradeRepresentative);
    }
  }
}
