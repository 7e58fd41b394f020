using Cores.Ioc;
using Cores.Languages;
using Cores.Liscenses;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using Prism.Unity;

namespace Application.Config.Tests;

/// <summary>
/// The Share tests' station (services, PrismProvider, the repository module on a database file of its own) with the
/// licence service as the start registers it. ApplicationConfigModule names its views (WPF controls) in RegisterTypes,
/// so it cannot load here; its view models are built by the container, as the views' view-model locator does.
/// A dialog window cannot open here either: PrismProvider's dialog service records what the view models open.
/// </summary>
public static class Config
{
    public static readonly Opened Dialogs = new();

    private static readonly Lazy<UnityContainerExtension> _container = new(() =>
    {
        var container = Share.Tests.Station.Container;
        container.RegisterSingleton<ILicenseService, LicenseService>();
        new PrismProvider(container, container.Resolve<IEventAggregator>(), container.Resolve<IRegionManager>(), Dialogs, container.Resolve<ILanguageManager>());
        return container;
    });

    public static UnityContainerExtension Container => _container.Value;

    public sealed class Opened : IDialogService
    {
        public readonly List<(string Name, IDialogParameters Parameters)> Shown = new();

        public void ShowDialog(string name, IDialogParameters? parameters, Action<IDialogResult> callback)
            => Shown.Add((name, parameters ?? new DialogParameters()));
    }
}
