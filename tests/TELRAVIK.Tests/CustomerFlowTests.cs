/*
 * Replays the customer pages against a reset database. Customers are created through
 * ICustomerService as the form builds them, then listed and exported. A saved ration with a blend
 * is exported through IFormulationnService. Each test first resets the database and stores the
 * owning user, because customers refer to it by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using Xunit;

namespace TELRAVIK.Tests
{
  /// <summary>Customer list and formulation list pages: their calls replayed with the data the pages hand in.</summary>
  [Collection("Database")]
  public class CustomerFlowTests
  {
    /// <summary>
    /// Coordinator with Id 7. NewCustomer points at this user by Id alone, so the user must be
    /// stored before any customer is created.
    /// </summary>
    private readonly User user = new User { Id = 7, Username = "ana", Password = "x", FirstName = "Ana", LastName = "Lima", Profile = ProfileEnum.Coordinator, Status = StatusUserEnum.Active };

    private Customer NewCustomer(string name, string code)
    {
      // Mirrors what the form sends: a User holding only the Id, an empty Address, and two blank
      // contacts keyed 1 and 2.
      return new Customer { Name = name, Code = code, Active = true, User = new User { Id = user.Id }, Address = new Address(), Contact = new Dictionary<int, Contact> { { 1, new Contact() }, { 2, new Contact() } } };
    }

    [Fact]
    public void CustomersWithoutCodeAreSavedAndLeftOutOfAnExport()
    {
      TestDatabase.Reset();
      TestServices.Get<IUserRepository>().Create(user);
      var customers = TestServices.Get<ICustomerService>();

      // The form sends the code box as typed; the list page warns about selected customers without one and exports the rest.
      customers.Create(user, NewCustomer("Boa Vista", ""));
      // A single space is treated like an empty code: the export below must drop both customers.
      customers.Create(user, NewCustomer("Santa Fé", " "));

      // An empty filter lists the user's customers. Passing all of their ids to Export must still
      // give an empty result.
      Assert.Empty(customers.Export(customers.List(user, "").Select(c => c.Id).ToArray()));
    }

    [Fact]
    public void FormulationWithABlendIsExportedWithTheBlendsFoods()
    {
      TestDatabase.Reset();
      TestServices.Get<IUserRepository>().Create(user);
      // Saved as the form sends it, with the contact boxes left empty: its formulations are still read.
      Customer customer = NewCustomer("Boa Vista", "C1");
      TestServices.Get<ICustomerService>().Create(user, customer);
      // The farm comes from GetDefaultByCustomerId, so creating the customer must have made a
      // default farm for it.
      var ration = new RationFormulationn { Name = "Engorda", Farm = TestServices.Get<IFarmRepository>().GetDefaultByCustomerId(customer.Id), RationCategoryEnum = RationCategoryEnum.ReproductionFattening, Consumption = 1, StartWeight = 300, EndWeight = 450, ConfinementDay = 90, AnimalQuantity = 100, MixTotal = 1000, BagTotal = 40, ExpirationDate = DateTime.Today.AddDays(60) };
      var rations = TestServices.Get<IRationFormulationnService>();
      rations.Create(ration);
      // Three foods are attached after Create and saved by Formulate. Each has a third of the
      // ration, 90% dry matter and a price of 1.
      ration.Food = new[] { "Milho", "Farelo de soja", "Núcleo" }.Select(name => new Food
      {
        Name = name, ViewerName = name, IsSelected = true, FoodCategory = new FoodCategory { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Default, FoodCategoryDefaultTypeEnum = FoodCategoryTypeEnum.Default },
        Nutrient = new Dictionary<string, FoodNutrient>(),
        FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute> { { FoodAttributeTypeEnum.RationPercent, new FoodAttribute(100.0 / 3) }, { FoodAttributeTypeEnum.DryMatter, new FoodAttribute(90) }, { FoodAttributeTypeEnum.NaturalMatterValue, new FoodAttribute(1) } }
      }).ToList();
      rations.Formulate(ration, true, true);
      RationFormulationn stored = TestServices.Get<IRationFormulationnRepository>().GetById(ration.RationFormulationnId);
      // The blend is built from the stored foods, not the in-memory ones. It takes every food
      // except Núcleo, keyed by Unique().
      TestServices.Get<IBlendService>().Create(new Blend { Name = "Pré-mistura", Formulationn = stored, Food = stored.Food.Where(f => f.Name != "Núcleo").ToDictionary(f => f.Unique()) });

      // The blend is stored after its foods; the export reads them in that order.
      Formulationn exported = TestServices.Get<IFormulationnService>().Export(new[] { stored.Id }).Formulationn.Single();

      // Both lists are sorted, so only membership is checked. The two blended foods appear inside
      // the blend, not beside it.
      Assert.Equal(new[] { "Núcleo", "Pré-mistura" }, exported.Food.Select(f => f.Name).OrderBy(n => n));
      Assert.Equal(new[] { "Farelo de soja", "Milho" }, exported.Food.OfType<Blend>().Single().Food.Values.Select(f => f.Name).OrderBy(n => n));
    }
  }
}
