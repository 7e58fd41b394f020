using Cores.Ioc;
using Cores.Languages;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Prism.Unity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Application.Share.Tests;

/// <summary>
/// The program's services as the start registers them, with PrismProvider's statics set from the container.
/// </summary>
public static class Station
{
    public static UnityContainerExtension Start()
    {
        var container = new UnityContainerExtension();
        container.RegisterSingleton<IEventAggregator, EventAggregator>();
        container.RegisterSingleton<IRegionManager, RegionManager>();
        container.RegisterSingleton<IDialogService, DialogService>();
        container.RegisterSingleton<ILanguageManager, LanguageManager>();
        container.Resolve<PrismProvider>();
        return container;
    }
}
