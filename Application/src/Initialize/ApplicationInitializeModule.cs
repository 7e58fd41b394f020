using Application.Images.Views;
using Prism.Ioc;
using Prism.Modularity;

namespace Application.Initialize
{
    /// <summary>
    /// The module name ApplicationMainModule depends on for hardware initialisation: the main page asks for
    /// "InitializeView" in "HardwareRegion", which shows Application.Images' camera status panel. This assembly's services (this folder's
    /// older FlowLineManager among them) are registered and started once, by ApplicationFlowLineModule.
    /// </summary>
    [Module(ModuleName = "ApplicationInitializeModule", OnDemand = true)]
    public class ApplicationInitializeModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<CameraView>("InitializeView");
        }
    }
}
