/*
 * Prism module that loads only on request: it registers this assembly's types, six dialogs and one
 * navigable view, then places the queue grading view into its named region once the container is
 * ready.
 */
using Application.Config.Views;
using Application.Share.Attributes;
using Cores.Extensions;
using Cores.Ioc;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System.Reflection;

namespace Application.Config;

[Module(ModuleName = nameof(ApplicationConfigModule), OnDemand = true)]
[MenuItem(IsParent = true, Header = "系统功能", IconCode = "\uE8A7")]
public class ApplicationConfigModule : IModule
{
    public void OnInitialized(IContainerProvider containerProvider)
    {
        // Prism runs this after RegisterTypes, so everything registered there can already be
        // resolved while the assembly is initialized here.
        containerProvider.InitilizaAssembly(Assembly.GetExecutingAssembly());
        PrismProvider.RegionManager.RegisterViewWithRegion<QueueGradingView>("QueueGradingRegion");
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterAssembly(Assembly.GetExecutingAssembly());
        containerRegistry.RegisterDialog<ConfigView>();
        containerRegistry.RegisterDialog<ProjectConfigView>();
        containerRegistry.RegisterDialog<ProjectView>();
        containerRegistry.RegisterDialog<GradingTrayInfoView>();
        containerRegistry.RegisterDialog<FlowLineInfoView>();
        containerRegistry.RegisterDialog<HelpView>();
        containerRegistry.RegisterForNavigation<QueueGradingView>();
    }
}
