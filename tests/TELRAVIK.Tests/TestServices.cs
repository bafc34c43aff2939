using System;
using System.Linq;
using System.Reflection;
using TELRAVIK.Domain.Services.Implementation;

namespace TELRAVIK.Tests
{
  /// <summary>Builds repositories and services as App.OnStartup wires them: each interface to its Domain class (the SQLite one where there are two), Lazy&lt;T&gt; resolved on first use.</summary>
  public static class TestServices
  {
    public static T Get<T>()
    {
      return (T)Resolve(typeof(T));
    }

    private static object Resolve(Type type)
    {
      if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Lazy<>))
        return typeof(TestServices).GetMethod("LazyOf", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(type.GetGenericArguments()).Invoke(null, null);
      Type implementation = typeof(CustomerService).Assembly.GetTypes()
        .Where(t => t.IsClass && !t.IsAbstract && type.IsAssignableFrom(t)).OrderBy(t => t.Namespace.EndsWith("SQLServer")).First();
      ConstructorInfo constructor = implementation.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
      return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
    }

    private static Lazy<T> LazyOf<T>()
    {
      return new Lazy<T>(() => Get<T>());
    }
  }
}
