using Prism.Ioc;
using Prism.Modularity;

namespace Application.Grading
{
    /// <summary>
    /// The module name ApplicationMainModule depends on for "GradingRegion"; no "GradingView" exists, and the
    /// grading calculation lives in ApplicationGradingProductModule, so there is nothing to register.
    /// </summary>
    [Module(ModuleName = "ApplicationGradingModule", OnDemand = true)]
    public class ApplicationGradingModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
