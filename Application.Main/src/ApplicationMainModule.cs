/*
 * Sets up the main window content with Prism. The work view is registered for MainRegion, the
 * function view for FunctionRegion, the work view is made navigable, and LangView becomes a
 * dialog. Prism calls RegisterTypes before OnInitialized. Because the module is on demand, it
 * loads only when requested, after every module named in its dependency attributes.
 */
using Cores.Ioc;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Application.Main
{
    [Module(ModuleName = nameof(ApplicationMainModule), OnDemand = true)]
    [ModuleDependency("ApplicationGradingProductModule")]
    [ModuleDependency("ApplicationInitializeModule")]
    [ModuleDependency("ApplicationMesModule")]
    [ModuleDependency("ApplicationRecordModule")]
    [ModuleDependency("ApplicationFlowLineModule")]
    [ModuleDependency("ApplicationGradingModule")]
    [ModuleDependency("ApplicationScannerModule")]
    [ModuleDependency("ApplicationLogModule")]
    [ModuleDependency("ApplicationMenuModule")]
    [ModuleDependency("ApplicationRepositoryModule")]
    public class ApplicationMainModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            //主界面
            var regionManager = containerProvider.Resolve<IRegionManager>();
            // RegisterViewWithRegion creates the view when the region appears, so the region does
            // not need to exist yet.
            regionManager.RegisterViewWithRegion<Views.MainWorkView>("MainRegion");

            //主功能界面
            PrismProvider.RegionManager.RegisterViewWithRegion<Views.FunctionView>("FunctionRegion");
        }
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<Views.MainWorkView>();
            containerRegistry.RegisterDialog<Views.LangView>();
        }
    }
}
