/*
 * Serializes and deserializes JSON with Json.NET and writes a $type name for every object, so
 * Deserialize can rebuild derived and interface-typed members. Both sides must use
 * TypeNameHandling.All, and reference loops are skipped when writing.
 */
using Newtonsoft.Json;

namespace TELRAVIK.Infrastructure.Serialize
{
  public static class SerializeUtil
  {
    public static string Serialize(object obj)
    {
      var preserve = new JsonSerializerSettings
      {
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        TypeNameHandling = TypeNameHandling.All
      };

      var str = JsonConvert.SerializeObject(obj, preserve);
      return str;
    }

    public static T Deserialize<T>(string str)
    {
      var preserve = new JsonSerializerSettings
      {
        TypeNameHandling = TypeNameHandling.All
      };

      return JsonConvert.DeserializeObject<T>(str, preserve);
    }
  }
}
