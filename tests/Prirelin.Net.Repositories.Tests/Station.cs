using Microsoft.Data.Sqlite;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using SqlSugar;
using Xunit;

// Each test points HOME at its own folder, which the whole process shares.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prirelin.Net.Repositories.Tests;

/// <summary>
/// A user folder of its own for each test, so a database file of its own: Prirelin.Net.Repositories's module makes it at
/// ~/.huli\db/huli.grading.sqlite (on Linux one folder with a backslash in its name).
/// </summary>
public sealed class Station : IDisposable
{
    private readonly string? _home = Environment.GetEnvironmentVariable("HOME");
    public readonly string Home = Directory.CreateTempSubdirectory("repositories-").FullName;
    public readonly IContainerExtension Container = new UnityContainerExtension();

    public Station() => Environment.SetEnvironmentVariable("HOME", Home);

    public string DbFile => Path.Combine(Home, ".huli\\db", "huli.grading.sqlite");

    /// <summary>Loads the repository module as the program's module manager does; resolving the client migrates.</summary>
    public ISqlSugarClient Start()
    {
        var catalog = new ModuleCatalog();
        catalog.AddModule(typeof(PrirelinNetRepositoriesModule));
        new ModuleManager(catalog, Container).Run();
        return Container.Resolve<ISqlSugarClient>();
    }

    /// <summary>Runs SQL on the file directly, beside the client.</summary>
    public SqliteDataReader Sql(string sql)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(DbFile)!);
        var connection = new SqliteConnection("Data Source=" + DbFile);
        connection.Open();
        var command = connection.CreateCommand();
        command.CommandText = sql;
        return command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
    }

    public List<string> Columns(string table)
    {
        using var reader = Sql($"PRAGMA table_info([{table}])");
        var names = new List<string>();
        while (reader.Read()) names.Add(reader.GetString(1));
        return names;
    }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        Environment.SetEnvironmentVariable("HOME", _home);
        Directory.Delete(Home, true);
    }
}
