using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Application.Scanner.Views;

/// <summary>
/// 扫码区：主功能页导航到 ScannerRegion 的 ScannerView
/// </summary>
[Module(ModuleName = "ApplicationScannerModule", OnDemand = true)]
public class ApplicationScannerModule : IModule
{
    public void OnInitialized(IContainerProvider containerProvider)
    {
        containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion<ScannerView>("ScannerRegion");
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterForNavigation<ScannerView>();
    }
}
