/*
 * Prism module, loaded only on demand, that passes this camera assembly to container extensions:
 * first to register its types, then to initialize it once the container is built.
 */
using Cores.Extensions;
using Prism.Ioc;
using Prism.Modularity;
using System.Reflection;

namespace Hardware.Cameras.HK.None;
[Module(ModuleName = "CamerasHkModule", OnDemand = true)]
public class CamerasHkModule : IModule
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
