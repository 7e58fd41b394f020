/*
 * Prism module loaded on demand that hands the executing assembly to RegisterAssembly while Prism
 * registers types, then to InitilizaAssembly once the container is built and the module is
 * initialized.
 */
using Cores.Extensions;
using Prism.Ioc;
using Prism.Modularity;
using System.Reflection;

namespace Application.Databases
{
    [Module(ModuleName = "ApplicationDataBaseModule", OnDemand = true)]
    public class ApplicationDataBaseModule : IModule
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
}
