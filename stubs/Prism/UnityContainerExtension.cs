// Stand-in for the Prism library, written from the repo's callers: the container adapter
// (Prism.Unity), handing every registration and resolution on to the Unity container.
using Prism.Ioc;
using Unity;
using Unity.Lifetime;

namespace Prism.Unity
{
    public class UnityContainerExtension : IContainerExtension
    {
        /// <summary>
        /// The stub keeps its own Unity container, with no constructor taking one and no Instance
        /// property, unlike Prism's adapter.
        /// </summary>
        private readonly IUnityContainer _container = new UnityContainer();

        public UnityContainerExtension()
        {
            _container.RegisterInstance<IContainerExtension>(this);
            _container.RegisterInstance<IContainerProvider>(this);
            _container.RegisterInstance<IContainerRegistry>(this);
            ContainerLocator.Current = this;
        }

        public IContainerRegistry Register(Type from, Type to) => Map(from, to, new TransientLifetimeManager());
        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom => Register(typeof(TFrom), typeof(TTo));
        public IContainerRegistry Register<T>(Func<IContainerProvider, T> factory) => Factory(factory, new TransientLifetimeManager());
        public IContainerRegistry RegisterSingleton(Type from, Type to) => Map(from, to, new ContainerControlledLifetimeManager());
        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom => RegisterSingleton(typeof(TFrom), typeof(TTo));
        public IContainerRegistry RegisterSingleton<T>(Func<IContainerProvider, T> factory) => Factory(factory, new ContainerControlledLifetimeManager());

        /// <summary>One instance per container scope (the root container: one instance); open generics allowed.</summary>
        public IContainerRegistry RegisterScoped(Type from, Type to) => Map(from, to, new HierarchicalLifetimeManager());

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            _container.RegisterInstance(type, instance);
            return this;
        }

        public IContainerRegistry RegisterInstance<T>(T instance) => RegisterInstance(typeof(T), instance!);

        /// <summary>
        /// Failures surface as Unity's own exception; Prism wraps them in
        /// ContainerResolutionException and resolves in the current scope, which this stub lacks.
        /// </summary>
        public object Resolve(Type type) => _container.Resolve(type);
        public T Resolve<T>() => (T)Resolve(typeof(T));

        private IContainerRegistry Map(Type from, Type to, ITypeLifetimeManager lifetime)
        {
            _container.RegisterType(from, to, lifetime);
            return this;
        }

        private IContainerRegistry Factory<T>(Func<IContainerProvider, T> factory, IFactoryLifetimeManager lifetime)
        {
            _container.RegisterFactory(typeof(T), _ => factory(this), lifetime);
            return this;
        }
    }
}
