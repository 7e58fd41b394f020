/*
 * Registers this assembly with Prism as an on-demand module. RegisterTypes runs the Cores assembly
 * registration helper and registers IngredientView for navigation. OnInitialized then runs the
 * Cores initialization helper on the same assembly and places IngredientView in the
 * "IngredientRegion" region.
 */
using Cores.Extensions;
using Application.GradingModule.Views;
using Cores.Ioc;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System.Reflection;
namespace Application.GradingModule;

[Module(ModuleName = nameof(ApplicationGradingProductModule), OnDemand = true)]
public class ApplicationGradingProductModule
    : IModule
{
    public void OnInitialized(IContainerProvider containerProvider)
    {
        containerProvider.InitilizaAssembly(Assembly.GetExecutingAssembly());
        containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion<IngredientView>("IngredientRegion");
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterAssembly(Assembly.GetExecutingAssembly());
        containerRegistry.RegisterForNavigation<IngredientView>();
    }
}
