using Prism.Ioc;
using Prism.Modularity;

namespace Application.Initialize
{
    /// <summary>
    /// The module name ApplicationMainModule depends on for hardware initialisation. 017's services (this folder's
    /// older FlowLineManager among them) are registered and started once, by ApplicationFlowLineModule; nothing
    /// fills "HardwareRegion" ("InitializeView" exists nowhere), so there is nothing more to do here.
    /// </summary>
    [Module(ModuleName = "ApplicationInitializeModule", OnDemand = true)]
    public class ApplicationInitializeModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
