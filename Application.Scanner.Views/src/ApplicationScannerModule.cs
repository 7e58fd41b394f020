using System.Reflection;
using Cores.Extensions;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Application.Scanner.Views;

/// <summary>
/// 扫码区：主功能页导航到 ScannerRegion 的 ScannerView；扫码枪的读取（ScannerManager）随模块启动
/// </summary>
[Module(ModuleName = "ApplicationScannerModule", OnDemand = true)]
public class ApplicationScannerModule : IModule
{
    public void OnInitialized(IContainerProvider containerProvider)
    {
        containerProvider.InitilizaAssembly(Assembly.GetExecutingAssembly());
        containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion<ScannerView>("ScannerRegion");
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterAssembly(Assembly.GetExecutingAssembly());
        containerRegistry.RegisterForNavigation<ScannerView>();
    }
}
