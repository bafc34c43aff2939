using TELRAVIK.Formulation.Presentation;
using Unity;

namespace TELRAVIK.Tests
{
  /// <summary>Resolves repositories and services from the formulation program's own registrations (App.OnStartup).</summary>
  public static class TestServices
  {
    private static readonly IUnityContainer container = Create();

    private static IUnityContainer Create()
    {
      var container = new UnityContainer();
      DomainContainer.Register(container);
      return container;
    }

    public static T Get<T>()
    {
      return container.Resolve<T>();
    }
  }
}
