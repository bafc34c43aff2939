/*
 * Exercises the customer repository on a reset database. Customers are created for a stored user,
 * then listed, counted, searched, read at several depths and deleted. A second user's customer
 * checks that results stay limited to the given user. The Database collection keeps these tests
 * from running alongside other classes that reset the same database.
 */
using System.Collections.Generic;
using System.Linq;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using Xunit;

namespace TELRAVIK.Tests
{
  [Collection("Database")]
  public class RepositoryTests
  {
    private readonly User user = new User { Id = 7, Username = "ana", Password = "x", FirstName = "Ana", LastName = "Lima", Profile = ProfileEnum.Coordinator, Status = StatusUserEnum.Active };

    /// <summary>
    /// Each customer gets one contact, keyed 1 and marked with RepositoryMethodEnum.Create.
    /// </summary>
    private Customer NewCustomer(string name, string code, string contact)
    {
      return new Customer
      {
        Name = name, Code = code, Active = true, User = user,
        Contact = new Dictionary<int, Contact> { { 1, new Contact { Name = contact, RepositoryMethod = RepositoryMethodEnum.Create } } }
      };
    }

    [Fact]
    public void CustomerListSearchesContactsAndDeleteRemovesTheCustomer()
    {
      TestDatabase.Reset();
      // The user is stored before any customer refers to it.
      TestServices.Get<IUserRepository>().Create(user);
      var customers = TestServices.Get<ICustomerRepository>();
      var boaVista = NewCustomer("Boa Vista", "C1", "João");
      customers.Create(boaVista);
      customers.Create(NewCustomer("Santa Fé", "C2", "Maria"));
      // Another user's customer on the same machine is neither listed nor counted.
      var other = new User { Id = 8, Username = "bia", Password = "x", Profile = ProfileEnum.Coordinator, Status = StatusUserEnum.Active };
      TestServices.Get<IUserRepository>().Create(other);
      customers.Create(new Customer { Name = "Santa Rita", Code = "C3", Active = true, User = other, Contact = new Dictionary<int, Contact>() });

      // The upper-case "JOÃO" finds contact João, so the search ignores case and covers contact
      // names.
      Assert.Equal("Boa Vista", customers.List(user, "JOÃO").Single().Name);
      // Only Santa Fé is counted; Santa Rita belongs to the other user.
      Assert.Equal(1, customers.Count(user, "Santa"));
      Assert.Equal(new[] { "C1", "C2" }, customers.GetAllCodeOfCustomerByUser(user).OrderBy(c => c));

      // Delete takes the customer as read back by GetById.
      customers.Delete(customers.GetById(boaVista.Id));

      Assert.Null(customers.GetById(boaVista.Id));
      // A null filter lists every remaining customer of the user.
      Assert.Equal("Santa Fé", customers.List(user, null).Single().Name);
    }

    [Fact]
    public void CustomerWithFarmIsReadWholeForExportAndBackupAndDeletedByUser()
    {
      TestDatabase.Reset();
      TestServices.Get<IUserRepository>().Create(user);
      var customers = TestServices.Get<ICustomerRepository>();
      var customer = NewCustomer("Boa Vista", "C1", "João");
      customer.Farm = new List<Farm> { new Farm { Name = "Retiro", Address = new Address { City = "Goiânia" } } };
      customers.Create(customer);

      Assert.True(customers.GetById(customer.Id).Farm.Count == 1);
      // With an array of ids, GetById returns customers keyed by their code.
      Assert.Equal("Retiro", customers.GetById(new[] { customer.Id })["C1"].Farm.Single().Name);
      // GetByIds keys the same customers by Id and includes their contacts.
      Assert.Equal("João", customers.GetByIds(new[] { customer.Id })[customer.Id].Contact[1].Name);
      Assert.Equal("Goiânia", customers.GetAllLevelByCode(user)["C1"].Farm.Single().Address.City);

      // Delete also takes the whole collection read by GetAllLevelById, removing all of the user's
      // customers.
      customers.Delete(customers.GetAllLevelById(user));

      Assert.Empty(customers.List(user, null));
    }
  }
}
