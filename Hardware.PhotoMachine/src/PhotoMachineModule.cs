/*
 * Prism module, loaded on demand after CamerasHkModule, that registers this assembly's types and
 * the image service, then initializes the assembly once the container is built.
 */
using Cores.Extensions;
using Prism.Ioc;
using Prism.Modularity;
using System.Reflection;
using Core.ImageTools;

namespace Hardware.PhotoMachine
{
    [Module(ModuleName = "PhotoMachineModule", OnDemand = true)]
    [ModuleDependency("CamerasHkModule")]
    public class PhotoMachineModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Prism calls this after RegisterTypes, so every registration above is already in
            // place.
            containerProvider.InitilizaAssembly(Assembly.GetExecutingAssembly());
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterAssembly(Assembly.GetExecutingAssembly());
            containerRegistry.Register<IImageService, ImageService>();
        }
    }
}
