using Prism.Ioc;
using Prism.Modularity;

namespace Application.Menu
{
    /// <summary>
    /// The module name ApplicationMainModule depends on for its menus. The side menu is built from the
    /// [MenuItem] classes of every referenced assembly, so there is nothing to register.
    /// </summary>
    [Module(ModuleName = "ApplicationMenuModule", OnDemand = true)]
    public class ApplicationMenuModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
