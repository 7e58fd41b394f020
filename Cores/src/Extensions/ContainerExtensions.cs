using System.Reflection;
using Cores.Ioc;
using Prism.Ioc;

namespace Cores.Extensions
{
    public static class ContainerExtensions
    {
        /// <summary>
        /// Instances made by InitilizaAssembly; held here so that services living only on their subscriptions stay alive.
        /// </summary>
        private static readonly List<object> _initialized = new List<object>();

        /// <summary>
        /// Registers each [ExportedService] class of the assembly under its listed service types (or itself) with its lifetime.
        /// A singleton is one instance for all its service types.
        /// </summary>
        public static void RegisterAssembly(this IContainerRegistry registry, Assembly assembly)
        {
            foreach (var type in LoadableTypes(assembly).Where(t => t.IsClass && !t.IsAbstract))
            {
                var attribute = type.GetCustomAttribute<ExportedServiceAttribute>();
                if (attribute is null)
                    continue;
                var serviceTypes = attribute.ServiceTypes.Length == 0 ? new[] { type } : attribute.ServiceTypes;
                switch (attribute.Lifetime)
                {
                    case Lifetime.Singleton:
                        registry.RegisterSingleton(type, type);
                        foreach (var serviceType in serviceTypes.Where(s => s != type))
                            registry.Register(serviceType, type);
                        break;
                    case Lifetime.Scoped:
                        foreach (var serviceType in serviceTypes)
                            registry.RegisterScoped(serviceType, type);
                        break;
                    default:
                        foreach (var serviceType in serviceTypes)
                            registry.Register(serviceType, type);
                        break;
                }
            }
        }

        /// <summary>
        /// Creates every [ExportedService(AutoIntilize = true)] class of the assembly and keeps it alive.
        /// </summary>
        public static void InitilizaAssembly(this IContainerProvider provider, Assembly assembly)
        {
            foreach (var type in LoadableTypes(assembly))
            {
                var attribute = type.GetCustomAttribute<ExportedServiceAttribute>();
                if (attribute is null || !attribute.AutoIntilize)
                    continue;
                var instance = provider.Resolve(attribute.Lifetime == Lifetime.Singleton || attribute.ServiceTypes.Length == 0 ? type : attribute.ServiceTypes[0]);
                lock (_initialized)
                {
                    if (!_initialized.Contains(instance))
                        _initialized.Add(instance);
                }
            }
        }

        /// <summary>
        /// The assembly's types; where some cannot be loaded (a view whose framework is missing), the others.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t is not null)!;
            }
        }
    }
}
