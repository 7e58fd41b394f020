using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Application.Record.Views;

/// <summary>
/// 记录区：主功能页按 "RecordView" 导航到 RecordRegion 的就是 ResultView
/// </summary>
[Module(ModuleName = "ApplicationRecordModule", OnDemand = true)]
public class ApplicationRecordModule : IModule
{
    public void OnInitialized(IContainerProvider containerProvider)
    {
        containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion<ResultView>("RecordRegion");
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterForNavigation<ResultView>("RecordView");
    }
}
