/*
 * Prism module, loaded on demand, that adds the log feature to the shell. Prism calls
 * RegisterTypes first, which registers the assembly's types, the live log view for navigation and
 * the history view as a dialog. OnInitialized then initializes the assembly through the container
 * and places the live log view into the region named LogRegion.
 */
using Application.Logs.ViewModels;
using Application.Share.Attributes;
using Application.Logs.Views;
using Cores.Extensions;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Navigation;
using Prism.Regions;

namespace Application.Logs
{
    [Module(ModuleName = "ApplicationLogModule", OnDemand = true)]
    [MenuItem(IsParent = true, Header = "日志功能", IconCode = "\uE8A7")]
    public class ApplicationLogsModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            containerProvider.InitilizaAssembly(System.Reflection.Assembly.GetExecutingAssembly());

            //日志页面
            var regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion<LogFuncView>("LogRegion");
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterAssembly(System.Reflection.Assembly.GetExecutingAssembly());

            //日志功能
            containerRegistry.RegisterForNavigation<LogFuncView>();

            //日志查询
            containerRegistry.RegisterDialog<LogHistoryView>();

        }
    }
}
