using Application.Share.Attributes;
using Cores.Extensions;
using Prism.Ioc;
using Prism.Modularity;
using System.Reflection;

namespace Application.Mes;

/// <summary>
/// MES 的请求与满托上报服务；条码绑定记录页在本组菜单下
/// </summary>
[Module(ModuleName = "ApplicationMesModule", OnDemand = true)]
[MenuItem(IsParent = true, Header = "条码绑定功能", IconCode = "\xE8A7")]
public class ApplicationMesModule : IModule
{
    public void OnInitialized(IContainerProvider containerProvider)
    {
        containerProvider.InitilizaAssembly(Assembly.GetExecutingAssembly());
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterAssembly(Assembly.GetExecutingAssembly());
    }
}
