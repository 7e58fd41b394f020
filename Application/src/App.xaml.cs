using System.Windows;
using Application.Config;
using Application.Databases;
using Application.FlowLine.Interfaces;
using Application.FlowLine.Services;
using Application.GradingModule;
using Application.Logs;
using Application.Main;
using Application.Mes;
using Application.Record.Views;
using Application.Scanner.Views;
using Application.Share.Prisms;
using Application.Views;
using Cores.Dialogs.Views;
using Cores.Https;
using Cores.Ioc;
using Cores.Languages;
using Cores.Liscenses;
using Hardware.Cameras.HK.None;
using Hardware.PhotoMachine;
using Prirelin.Net.Repositories;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;

namespace Application
{
    /// <summary>
    /// The grading program's start: the services the modules resolve, the catalog of every module assembly,
    /// PrismProvider and the shell, then the modules loaded, the enabled project before ApplicationMainModule and
    /// the cameras after it.
    /// </summary>
    public partial class App : PrismApplication
    {
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<ILicenseService, LicenseService>();
            containerRegistry.RegisterSingleton<ILanguageManager, LanguageManager>();
            containerRegistry.AddHttpInvoker();
            containerRegistry.Register<ILineStateService, LineStateService>();
            containerRegistry.RegisterDialog<InputMessageView>();
        }

        /// <summary>
        /// Names, OnDemand and dependencies come from each module's attributes.
        /// </summary>
        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            moduleCatalog.AddModules(
                typeof(App).Assembly,
                typeof(ApplicationConfigModule).Assembly,
                typeof(ApplicationDataBaseModule).Assembly,
                typeof(ApplicationGradingProductModule).Assembly,
                typeof(ApplicationLogsModule).Assembly,
                typeof(ApplicationMainModule).Assembly,
                typeof(ApplicationMesModule).Assembly,
                typeof(ApplicationRecordModule).Assembly,
                typeof(ApplicationScannerModule).Assembly,
                typeof(PrirelinNetRepositoriesModule).Assembly,
                typeof(CamerasHkModule).Assembly,
                typeof(PhotoMachineModule).Assembly);
        }

        protected override Window CreateShell()
        {
            // Fills PrismProvider's statics from the container before any module needs them.
            Container.Resolve<PrismProvider>();
            return Container.Resolve<MainView>();
        }

        /// <summary>
        /// Shows the shell first, so the licence dialog that the main view opens has a visible owner.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            var modules = Container.Resolve<IModuleManager>();
            modules.LoadModule(nameof(ApplicationConfigModule));
            modules.LoadModule(nameof(ApplicationDataBaseModule));
            // The main module's services read the enabled project as they are created.
            ProjectInfo.OnUpdateProject();
            modules.LoadModule(nameof(ApplicationMainModule));
            // The cameras report their state once, as they start: after the main page, so its camera panel hears it.
            modules.LoadModule(nameof(PhotoMachineModule));
        }
    }
}
