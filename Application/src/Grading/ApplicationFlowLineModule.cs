/*
 * Prism module, loaded only on demand, that registers the types of its own assembly and attaches
 * the in-position and release views to their named regions.
 */
using Cores.Extensions;
using Application.FlowLine.Views;
using Prism.Ioc;
using System.Reflection;
using Prism.Modularity;
using Prism.Regions;

namespace Application.Grading
{
    [Module(ModuleName = "ApplicationFlowLineModule", OnDemand = true)]
    public class ApplicationFlowLineModule : IModule
    {
        /// <summary>
        /// 模块初始化完成后，运行该方法
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Runs the Cores assembly initialisation after RegisterTypes has registered the same
            // assembly's types.
            containerProvider.InitilizaAssembly(Assembly.GetExecutingAssembly());
            var regionManager = containerProvider.Resolve<IRegionManager>();
            // Prism view discovery creates and inserts each view when the named region appears, so
            // the regions need not exist yet.
            regionManager.RegisterViewWithRegion<FlowInPositionView>("InPositionRegion");
            regionManager.RegisterViewWithRegion<FlowLineReleaseView>("ReleaseRegion");

        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterAssembly(Assembly.GetExecutingAssembly());
        }
    }
}
