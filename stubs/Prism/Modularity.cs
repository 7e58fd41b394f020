// Stand-in for the Prism library, written from the repo's callers: modules (Prism.Modularity)
// named and ordered by [Module] and [ModuleDependency], loaded at start or on demand.
using System.Reflection;
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
        void OnInitialized(IContainerProvider containerProvider);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public string? ModuleName { get; set; }
        public bool OnDemand { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(string moduleName) => ModuleName = moduleName;

        public string ModuleName { get; }
    }

    public sealed class ModuleInfo
    {
        public ModuleInfo(Type moduleType)
        {
            var attribute = moduleType.GetCustomAttribute<ModuleAttribute>();
            ModuleType = moduleType;
            ModuleName = attribute?.ModuleName ?? moduleType.Name;
            OnDemand = attribute?.OnDemand ?? false;
            DependsOn = moduleType.GetCustomAttributes<ModuleDependencyAttribute>().Select(d => d.ModuleName).ToList();
        }

        public Type ModuleType { get; }
        public string ModuleName { get; }
        public bool OnDemand { get; }
        public IReadOnlyList<string> DependsOn { get; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }
        IModuleCatalog AddModule(Type moduleType);
        IModuleCatalog AddModules(params Assembly[] assemblies);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> _modules = new();

        public IEnumerable<ModuleInfo> Modules => _modules;

        public IModuleCatalog AddModule(Type moduleType)
        {
            var info = new ModuleInfo(moduleType);
            // Adding the same type again is ignored, and a name clash throws
            // InvalidOperationException at once. Prism's catalog checks names when it is
            // initialized and throws DuplicateModuleException.
            var same = _modules.FirstOrDefault(m => m.ModuleName == info.ModuleName);
            if (same == null) _modules.Add(info);
            else if (same.ModuleType != moduleType)
                throw new InvalidOperationException($"Module name '{info.ModuleName}' is used by both {same.ModuleType} and {moduleType}.");
            return this;
        }

        /// <summary>Adds every concrete IModule class of the assemblies.</summary>
        public IModuleCatalog AddModules(params Assembly[] assemblies)
        {
            foreach (var type in assemblies.SelectMany(LoadableTypes))
                if (typeof(IModule).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract) AddModule(type);
            return this;
        }

        /// <summary>An assembly's types; where some cannot be loaded (a view whose framework is missing), the others.</summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.OfType<Type>();
            }
        }
    }

    public interface IModuleManager
    {
        void Run();
        void LoadModule(string moduleName);
    }

    public class ModuleManager : IModuleManager
    {
        private readonly IModuleCatalog _catalog;
        private readonly IContainerExtension _container;
        private readonly HashSet<string> _loaded = new();

        public ModuleManager(IModuleCatalog catalog, IContainerExtension container)
        {
            _catalog = catalog;
            _container = container;
        }

        /// <summary>Loads every module that is not on demand.</summary>
        public void Run()
        {
            foreach (var module in _catalog.Modules.Where(m => !m.OnDemand).ToList()) LoadModule(module.ModuleName);
        }

        /// <summary>Loads the module after its dependencies, each module once: RegisterTypes, then OnInitialized.</summary>
        public void LoadModule(string moduleName)
        {
            lock (_loaded)
            {
                var order = new List<ModuleInfo>();
                Order(moduleName, null, order, new HashSet<string>());
                foreach (var info in order)
                {
                    // An exception from a module propagates unchanged, and earlier modules in the
                    // order are already recorded as loaded. Prism wraps such failures in
                    // ModuleInitializeException.
                    var module = (IModule)_container.Resolve(info.ModuleType);
                    module.RegisterTypes(_container);
                    module.OnInitialized(_container);
                    _loaded.Add(info.ModuleName);
                }
            }
        }

        /// <summary>Lists the modules still to load, dependencies first; fails before any is loaded.</summary>
        private void Order(string name, string? requiredBy, List<ModuleInfo> order, HashSet<string> visiting)
        {
            if (_loaded.Contains(name) || order.Any(m => m.ModuleName == name)) return;
            // A missing module or dependency throws InvalidOperationException here, and so does a
            // cycle further down. Prism throws ModuleNotFoundException and
            // CyclicDependencyFoundException for these cases.
            var info = _catalog.Modules.FirstOrDefault(m => m.ModuleName == name)
                ?? throw new InvalidOperationException(requiredBy == null
                    ? $"Module '{name}' is not in the module catalog."
                    : $"Module '{name}', a dependency of module '{requiredBy}', is not in the module catalog.");
            if (!visiting.Add(name))
                throw new InvalidOperationException($"Module '{name}' depends on itself through its dependencies.");
            foreach (var dependency in info.DependsOn) Order(dependency, name, order, visiting);
            order.Add(info);
        }
    }
}
