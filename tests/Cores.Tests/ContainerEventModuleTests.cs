/*
 * Tests the container, event and module helpers with small test types defined here. ScaleService
 * is exported under two interfaces and started automatically. Its only link to the rest of the
 * test is its subscription to ScaleChanged, which shows that the container keeps the started
 * instance alive. The RecordedModule subclasses write each register and init call into one static
 * list, so the order in which the module manager loads modules from their attributes can be read
 * back. BrokenModule names a dependency that no module declares. A separate test checks event
 * filtering, delivery on a background thread and parameterless events.
 */
using Cores.Events;
using Cores.Extensions;
using Cores.Ioc;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using Xunit;

namespace Cores.Tests;

public interface IScaleService { }

public interface IScaleReader { }

public class ScaleChanged : PubSubEvent<int> { }

/// <summary>An auto-started service that lives only on its subscription, as the modules' managers do.</summary>
[ExportedService(typeof(IScaleService), typeof(IScaleReader), AutoIntilize = true)]
public class ScaleService : IScaleService, IScaleReader
{
    /// <summary>
    /// Static counter across the process: the test expects exactly one construction, so only that
    /// one test may resolve the service.
    /// </summary>
    public static int Created;
    public static readonly List<int> Heard = new();

    public ScaleService(IEventAggregator ea)
    {
        Interlocked.Increment(ref Created);
        // Subscribe without keepSubscriberReferenceAlive holds the handler weakly, so the service
        // hears events only while something else keeps it alive.
        ea.GetEvent<ScaleChanged>().Subscribe(OnScaleChanged);
    }

    private void OnScaleChanged(int value)
    {
        // Locked because a subscriber may be invoked from threads other than the test's.
        lock (Heard) Heard.Add(value);
    }
}

/// <summary>
/// Transient lifetime: each Resolve builds a new instance.
/// </summary>
[ExportedService(Lifetime.Transient)]
public class TransientWork { }

public abstract class RecordedModule : IModule
{
    /// <summary>
    /// All modules write into this one shared list, so it records the overall loading order.
    /// </summary>
    public static readonly List<string> Steps = new();
    public void RegisterTypes(IContainerRegistry containerRegistry) => Steps.Add("register " + GetType().Name);
    public void OnInitialized(IContainerProvider containerProvider) => Steps.Add("init " + GetType().Name);
}

[Module(ModuleName = "RepositoryModule")]
public class RepositoryModule : RecordedModule { }

[Module(ModuleName = "LogModule", OnDemand = true)]
[ModuleDependency("RepositoryModule")]
public class LogsModule : RecordedModule { }

[Module(ModuleName = "MainModule", OnDemand = true)]
[ModuleDependency("LogModule")]
[ModuleDependency("RepositoryModule")]
public class MainModule : RecordedModule { }

/// <summary>
/// BrokenModule's dependency name matches no module in the assembly, so loading it must fail.
/// </summary>
[Module(ModuleName = "BrokenModule", OnDemand = true)]
[ModuleDependency("NowhereModule")]
public class BrokenModule : RecordedModule { }

public class ContainerEventModuleTests
{
    [Fact]
    public void ExportedServices_AreRegisteredFromAnAssembly_AndAutoIntilizeOnesAreCreatedOnceAndStaySubscribed()
    {
        var container = new UnityContainerExtension();
        var ea = new EventAggregator();
        container.RegisterInstance<IEventAggregator>(ea);
        container.RegisterAssembly(typeof(ScaleService).Assembly);

        // Called twice on purpose: automatic start-up must not build a second ScaleService.
        container.InitilizaAssembly(typeof(ScaleService).Assembly);
        container.InitilizaAssembly(typeof(ScaleService).Assembly);
        Assert.Equal(1, ScaleService.Created);
        // Both interfaces resolve to the same single instance.
        Assert.Same(container.Resolve<IScaleService>(), container.Resolve<IScaleReader>());
        Assert.NotSame(container.Resolve<TransientWork>(), container.Resolve<TransientWork>());

        // The collection runs before the publish, so the handler is still reached only if the
        // container holds the service.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        ea.GetEvent<ScaleChanged>().Publish(7);
        Assert.Equal(new[] { 7 }, ScaleService.Heard);
    }

    [Fact]
    public void PublishedEvent_ReachesItsSubscribers_Filtered_AndOnABackgroundThreadWhereAsked()
    {
        var ea = new EventAggregator();
        var state = ea.GetEvent<StateNessage>();
        var filtered = new List<string>();
        var background = new TaskCompletionSource<int>();
        state.Subscribe(s => filtered.Add(s), ThreadOption.PublisherThread, true, s => s.StartsWith("PLC"));
        // BackgroundThread delivery runs the handler off the publishing thread; the completion
        // source records that thread's id, and the wait is capped at 5 seconds.
        state.Subscribe(_ => background.TrySetResult(Environment.CurrentManagedThreadId), ThreadOption.BackgroundThread, true, null);
        var language = 0;
        ea.GetEvent<SetLanguageEvent>().Subscribe(() => language++);

        state.Publish("PLC online");
        state.Publish("scanner online");
        ea.GetEvent<SetLanguageEvent>().Publish();

        Assert.Equal(new[] { "PLC online" }, filtered);
        Assert.True(background.Task.Wait(5000));
        Assert.NotEqual(Environment.CurrentManagedThreadId, background.Task.Result);
        Assert.Equal(1, language);
    }

    [Fact]
    public void Modules_LoadInDependencyOrderFromTheirAttributes_AndAMissingDependencyIsReported()
    {
        var catalog = new ModuleCatalog();
        catalog.AddModules(typeof(MainModule).Assembly);
        var manager = new ModuleManager(catalog, new UnityContainerExtension());

        // Loading MainModule first loads RepositoryModule and then LogModule, each registered
        // before it is initialised. The later LoadModule("LogModule") adds nothing, because that
        // module is already loaded.
        manager.LoadModule("MainModule");
        manager.LoadModule("LogModule");
        Assert.Equal(new[] { "register RepositoryModule", "init RepositoryModule", "register LogsModule", "init LogsModule",
            "register MainModule", "init MainModule" }, RecordedModule.Steps);

        // ThrowsAny leaves the exception type open and checks only that the message names the
        // missing module.
        var error = Assert.ThrowsAny<Exception>(() => manager.LoadModule("BrokenModule"));
        Assert.Contains("NowhereModule", error.Message);
    }
}
