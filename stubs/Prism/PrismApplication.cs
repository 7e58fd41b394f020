// Stand-in for the Prism library, written from the repo's callers: PrismApplication
// (Prism.Unity), which builds the container, the Prism services, the shell and the modules.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        public IContainerProvider Container { get; private set; } = null!;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Unlike Prism, which lets CreateContainerExtension and CreateModuleCatalog be
            // overridden and registers many more services, this stub hard-wires the Unity adapter
            // and registers only these five.
            var container = new UnityContainerExtension();
            Container = container;
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterSingleton<IRegionManager, RegionManager>();
            container.RegisterSingleton<IDialogService, DialogService>();
            container.RegisterSingleton<IModuleCatalog, ModuleCatalog>();
            container.RegisterSingleton<IModuleManager, ModuleManager>();
            RegisterTypes(container);
            ConfigureModuleCatalog(container.Resolve<IModuleCatalog>());

            var shell = CreateShell();
            if (shell != null)
            {
                RegionManager.SetRegionManager(shell, container.Resolve<IRegionManager>());
                MainWindow = shell;
            }
            container.Resolve<IModuleManager>().Run();
            OnInitialized();
        }

        protected virtual void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        protected abstract Window CreateShell();

        /// <summary>Shows the shell.</summary>
        protected virtual void OnInitialized() => MainWindow?.Show();
    }
}
