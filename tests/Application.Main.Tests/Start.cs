using System.Reflection;
using Application.FlowLine.Interfaces;
using Application.FlowLine.Services;
using Application.Share.Prisms;
using Cores.Https;
using Cores.Ioc;
using Cores.Languages;
using Cores.Liscenses;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Services.Dialogs;
using Prism.Unity;
using Xunit;

// PrismProvider's statics (and the database client it keeps) are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Application.Main.Tests;

/// <summary>
/// The grading program's start as App does it (Application src/App.xaml.cs), without its window: App itself is a WPF
/// Application and cannot be loaded here, so these lines repeat PrismApplication's services and App's
/// RegisterTypes, ConfigureModuleCatalog and CreateShell. The database is a file in a user folder of its own.
/// Dialog windows cannot open here: the dialog service records the dialogs asked for.
/// </summary>
public static class Start
{
    /// <summary>App.OnInitialized after the shell, step for step.</summary>
    public static void OnInitialized(IModuleManager modules)
    {
        modules.LoadModule("ApplicationConfigModule");
        modules.LoadModule("ApplicationDataBaseModule");
        ProjectInfo.OnUpdateProject();
        modules.LoadModule("ApplicationMainModule");
        modules.LoadModule("PhotoMachineModule");
    }

    public static readonly ShownDialogs Dialogs = new();

    private static readonly Lazy<UnityContainerExtension> _container = new(() =>
    {
        Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("grading-start-").FullName);
        var container = new UnityContainerExtension();
        container.RegisterInstance<IEventAggregator>(new EventAggregator());
        container.RegisterSingleton<IRegionManager, RegionManager>();
        container.RegisterInstance<IDialogService>(Dialogs);
        container.RegisterSingleton<ILicenseService, LicenseService>();
        container.RegisterSingleton<ILanguageManager, LanguageManager>();
        container.AddHttpInvoker();
        container.Register<ILineStateService, LineStateService>();
        container.Resolve<PrismProvider>();
        return container;
    });

    public static UnityContainerExtension Container => _container.Value;

    /// <summary>
    /// The module classes of the start's assembly and of the assemblies it references (App names each module
    /// assembly in ConfigureModuleCatalog), as ModuleCatalog.AddModules takes them; an assembly that holds views
    /// gives only the types that load here, and WPF's own assemblies do not load at all.
    /// </summary>
    public static ModuleCatalog Catalog()
    {
        var start = Assembly.Load("Application");
        var catalog = new ModuleCatalog();
        catalog.AddModules(start.GetReferencedAssemblies().SelectMany(Load).Prepend(start).ToArray());
        return catalog;
    }

    private static IEnumerable<Assembly> Load(AssemblyName name)
    {
        try
        {
            return new[] { Assembly.Load(name) };
        }
        catch (FileNotFoundException)
        {
            return Array.Empty<Assembly>();
        }
    }
}

public sealed class ShownDialogs : IDialogService
{
    public readonly List<(string Name, IDialogParameters? Parameters)> Shown = new();

    public void ShowDialog(string name, IDialogParameters? parameters, Action<IDialogResult> callback) => Shown.Add((name, parameters));
}
