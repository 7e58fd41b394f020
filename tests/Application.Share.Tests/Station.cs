using Cores.Ioc;
using Cores.Languages;
using Prirelin.Net.Repositories;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Services.Dialogs;
using Prism.Unity;
using Xunit;

// PrismProvider's statics (and the database client it keeps) are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Application.Share.Tests;

/// <summary>
/// The program's services as the start registers them, PrismProvider set from the container, and the
/// repository module loaded as the module manager does: the database is a file in a user folder of its own.
/// </summary>
public static class Station
{
    private static readonly Lazy<UnityContainerExtension> _container = new(() =>
    {
        Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("share-").FullName);
        var container = new UnityContainerExtension();
        container.RegisterSingleton<IEventAggregator, EventAggregator>();
        container.RegisterSingleton<IRegionManager, RegionManager>();
        container.RegisterSingleton<IDialogService, DialogService>();
        container.RegisterSingleton<ILanguageManager, LanguageManager>();
        container.Resolve<PrismProvider>();
        var catalog = new ModuleCatalog();
        catalog.AddModule(typeof(PrirelinNetRepositoriesModule));
        new ModuleManager(catalog, container).Run();
        return container;
    });

    public static UnityContainerExtension Container => _container.Value;
}
