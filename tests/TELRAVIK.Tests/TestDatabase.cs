using TELRAVIK.Domain.Repository.Implementation.SQLite;
using Xunit;

namespace TELRAVIK.Tests
{
  /// <summary>The tests share the program's one fixed database file: they run one at a time from a new database.</summary>
  [CollectionDefinition("Database", DisableParallelization = true)]
  public class DatabaseCollection { }

  public static class TestDatabase
  {
    public const string ConnectionName = "NSForm";

    public static void Reset()
    {
      var repository = new SQLiteRepository();
      repository.ClearDatabase(ConnectionName);
      repository.InitializeDatabase(ConnectionName);
    }
  }
}
