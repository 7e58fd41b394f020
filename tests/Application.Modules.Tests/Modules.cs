using Application.Databases;
using Application.Share.Events;
using Cores.Ioc;
using Prirelin.Net.Entities.Logs;
using Prism.Ioc;
using Prism.Modularity;

namespace Application.Modules.Tests;

/// <summary>
/// The Share tests' station (services, PrismProvider, the repository module on a database file of its own) with the
/// database module loaded by name as the module manager does. The grading and log modules name their views (WPF
/// controls) in RegisterTypes, so they cannot load here: their view models are built by the container, as the views'
/// view-model locator does.
/// </summary>
public static class Modules
{
    private static readonly Lazy<IContainerExtension> _container = new(() =>
    {
        var container = Share.Tests.Station.Container;
        var catalog = new ModuleCatalog();
        catalog.AddModule(typeof(ApplicationDataBaseModule));
        new ModuleManager(catalog, container).LoadModule("ApplicationDataBaseModule");
        // The tests run the hourly purge themselves; the program's close stops the timer the module started.
        PrismProvider.EventAggregator.GetEvent<CloseAppEvent>().Publish(true);
        return container;
    });

    public static IContainerExtension Container => _container.Value;

    /// <summary>Stores count log lines with that message, then dates them back to createTime.</summary>
    public static void SeedLogs(int count, string message, DateTime createTime)
    {
        var db = PrismProvider.DB;
        db.Insertable(Enumerable.Range(0, count).Select(_ => new Log { Message = message, Level = "Info" }).ToList()).ExecuteCommand();
        db.Updateable<Log>().SetColumns(it => new Log { CreateTime = createTime }).Where(m => m.Message == message).ExecuteCommand();
    }

    public static int CountLogs(string message) => PrismProvider.DB.Queryable<Log>().Where(m => m.Message == message).Count();
}
