/*
 * Builds a fresh Unity container from each of the two DomainContainer.Register methods and
 * resolves every registration whose type is in a TELRAVIK namespace, failing on the first one that
 * cannot be built.
 */
using System.Linq;
using TELRAVIK.Formulation.Presentation;
using Unity;
using Xunit;

namespace TELRAVIK.Tests
{
  public class ContainerTests
  {
    // App.OnStartup resolves pages whose constructors take these: each registration must build.
    [Fact]
    public void EveryRegisteredRepositoryAndServiceResolves()
    {
      foreach (var program in new System.Action<IUnityContainer>[] { DomainContainer.Register, TELRAVIK.Update.Presentation.DomainContainer.Register })
      {
        // A new container for each method keeps one program's registrations from satisfying the
        // other program's dependencies.
        var container = new UnityContainer();
        program(container);
        foreach (var registration in container.Registrations.Where(r => r.RegisteredType.Namespace.StartsWith("TELRAVIK")))
          Assert.NotNull(container.Resolve(registration.RegisteredType));
      }
    }
  }
}
