using System.Reflection;
using Application.FlowLine.Interfaces;
using Application.FlowLine.Services;
using Cores.Https;
using Cores.Liscenses;
using Hardware.Cameras;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using SqlSugar;
using Xunit;

namespace Application.Main.Tests;

public class StartTests
{
    /// <summary>
    /// The start's container as the module manager sees it. A module whose assembly holds views (WPF types) cannot
    /// be built or run here: it is noted in its place in the loading order instead; the others run for real.
    /// </summary>
    private sealed class ModuleContainer : IContainerExtension
    {
        private readonly UnityContainerExtension _inner;
        public readonly List<string> Loaded = new();

        public ModuleContainer(UnityContainerExtension inner) => _inner = inner;

        public object Resolve(Type type)
        {
            if (!typeof(IModule).IsAssignableFrom(type)) return _inner.Resolve(type);
            Loaded.Add(new ModuleInfo(type).ModuleName);
            return RunsHere(type.Assembly) ? _inner.Resolve(type) : new NotLoadedHere();
        }

        private static bool RunsHere(Assembly assembly)
        {
            try
            {
                assembly.GetTypes();
                return true;
            }
            catch (ReflectionTypeLoadException)
            {
                return false;
            }
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));
        public IContainerRegistry Register(Type from, Type to) => Forward(() => _inner.Register(from, to));
        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom => Forward(() => _inner.Register<TFrom, TTo>());
        public IContainerRegistry Register<T>(Func<IContainerProvider, T> factory) => Forward(() => _inner.Register(factory));
        public IContainerRegistry RegisterSingleton(Type from, Type to) => Forward(() => _inner.RegisterSingleton(from, to));
        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom => Forward(() => _inner.RegisterSingleton<TFrom, TTo>());
        public IContainerRegistry RegisterSingleton<T>(Func<IContainerProvider, T> factory) => Forward(() => _inner.RegisterSingleton(factory));
        public IContainerRegistry RegisterScoped(Type from, Type to) => Forward(() => _inner.RegisterScoped(from, to));
        public IContainerRegistry RegisterInstance(Type type, object instance) => Forward(() => _inner.RegisterInstance(type, instance));
        public IContainerRegistry RegisterInstance<T>(T instance) => Forward(() => _inner.RegisterInstance(instance));

        private IContainerRegistry Forward(Action registration)
        {
            registration();
            return this;
        }
    }

    private sealed class NotLoadedHere : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry) { }
        public void OnInitialized(IContainerProvider containerProvider) { }
    }

    [Fact]
    public void Start_LoadsEveryModuleOfItsCatalogOnceInItsOrder_BehindTheLicenceGate()
    {
        var container = Start.Container;
        var catalog = Start.Catalog();
        var modules = new ModuleContainer(container);
        var manager = new ModuleManager(catalog, modules);

        manager.Run();
        Start.OnInitialized(manager);

        // The repository module at the start; the config module (registration and project dialogs) before the main
        // module, whose ten dependencies come before it; the cameras after it; every module of the catalog once.
        Assert.Equal(15, catalog.Modules.Count());
        Assert.Equal(new[] { "ApplicationRepositoryModule", "ApplicationConfigModule", "ApplicationDataBaseModule" }, modules.Loaded.Take(3));
        Assert.Equal(new[] { "ApplicationMainModule", "CamerasHkModule", "PhotoMachineModule" }, modules.Loaded.TakeLast(3));
        Assert.Equal(catalog.Modules.Select(m => m.ModuleName).Order(), modules.Loaded.Order());

        // What the modules that ran here registered, and the services the start registers for the others.
        Assert.Equal(0, container.Resolve<ISqlSugarClient>().Queryable<Prirelin.Net.Entities.Projects.ProjectConfig>().Count());
        Assert.NotNull(container.Resolve<ICameraManager>());
        Assert.IsType<HttpApiInvoker>(container.Resolve<IHttpApiInvoker>());
        Assert.IsType<LineStateService>(container.Resolve<ILineStateService>());

        // The licence gate of the main view model: this machine holds no registration, so it asks for the
        // registration dialog and builds no menu.
        var licence = container.Resolve<ILicenseService>();
        Assert.Same(licence, container.Resolve<ILicenseService>());
        Assert.False(licence.ValidateRegisterInfo().IsValidProject);
    }
}
