// Stand-in for the Prism library, written from the repo's callers: the container interfaces
// (Prism.Ioc) that modules and registration helpers use, with only the members they call.
using Prism.Navigation;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;
        IContainerRegistry Register<T>(Func<IContainerProvider, T> factory);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        IContainerRegistry RegisterSingleton<T>(Func<IContainerProvider, T> factory);
        IContainerRegistry RegisterScoped(Type from, Type to);
        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry RegisterInstance<T>(T instance);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);
        T Resolve<T>();
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
    }

    /// <summary>The container of the running program, for parts that XAML creates (view-model wiring).</summary>
    internal static class ContainerLocator
    {
        internal static IContainerProvider? Current { get; set; }
    }

    public static class ContainerRegistryExtensions
    {
        /// <summary>Makes the view reachable by RequestNavigate under the name (default: its type name).</summary>
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry, string? name = null)
        {
            ViewRegistry.Navigation[name ?? typeof(TView).Name] = typeof(TView);
            return registry;
        }

        /// <summary>Makes the view reachable by IDialogService.ShowDialog under the name (default: its type name).</summary>
        public static IContainerRegistry RegisterDialog<TView>(this IContainerRegistry registry, string? name = null)
        {
            ViewRegistry.Dialogs[name ?? typeof(TView).Name] = typeof(TView);
            return registry;
        }
    }
}
