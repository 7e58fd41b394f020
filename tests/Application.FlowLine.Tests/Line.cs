using System.Net;
using System.Net.Sockets;
using System.Text;
using Application.Config.ViewModels;
using Application.FlowLine.Services;
using Application.GradingModule.ViewModels;
using Application.Mes;
using Application.Scanner.Services;
using Application.Share.Events;
using Application.Share.Models;
using Application.Share.Prisms;
using Application.Share.Types;
using Cores.Extensions;
using Cores.Https;
using Cores.Ioc;
using MesKeeper.Tests;
using Prirelin.Net.Entities.Ingredients;
using Prirelin.Net.Entities.Projects;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Xunit;

namespace Application.FlowLine.Tests;

/// <summary>
/// The grading line as the start and its modules build it: the Share tests' station (the program's services, the
/// repository module on a database in a user folder of its own; one per process, as the poll loop), the enabled
/// project pointed at a loopback PLC, scanner and MES server, and the services the modules start.
/// </summary>
static class Line
{
    public static readonly ModbusPeer Plc = new();
    public static readonly HttpPeer MesServer = new();
    public static readonly ScannerPeer ScanGun = new();
    public static readonly List<string> LogLines = new();
    private static readonly List<(ProcessEventType[] Kinds, List<ProcessContext> Sink)> _sinks = new();
    private static readonly Lazy<IContainerExtension> _container = new(Start);

    public static IContainerExtension Container => _container.Value;

    public static ProjectConfig Project => ProjectInfo.Project!;

    /// <summary>Registers of the project below (Modbus holding registers).</summary>
    public const int Heartbeat = 1, InPosition = 2, Barcode = 10, Position1 = 30, Position2 = 31, Tray1Act = 40, Tray1Max = 41,
        Tray2Act = 42, Tray2Max = 43, VirId = 50, TrayNo = 51, Angle = 52, Flip = 53, Rotate = 54, Release = 55;

    private static IContainerExtension Start()
    {
        var container = Share.Tests.Station.Container;
        container.AddHttpInvoker();
        // Subscribed before every service, so each published step reaches the tests' lists (on Linux the grading
        // page's handler, subscribed last, throws: it cannot be compiled here).
        PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Subscribe(c => { lock (_sinks) foreach (var (kinds, sink) in _sinks) if (kinds.Contains(c.CurrentEvent)) lock (sink) sink.Add(c); }, true);
        PrismProvider.EventAggregator.GetEvent<LogEvent>().Subscribe(l => { lock (LogLines) LogLines.Add(l.Message); }, true);
        // Assemblies holding WPF types cannot list their types here (PresentationFramework does not load on
        // Linux); on Windows they list them, and none holds a [DeviceType] protocol catalog.
        PrismProvider.Assemblies.RemoveAll(a => { try { a.GetTypes(); return false; } catch { return true; } });

        var project = new ProjectConfig
        {
            ProjectName = "line", IsEnabled = true, FlowLineDeviceIp = "127.0.0.1", FlowLineDevicePort = Plc.Port,
            FlowLineDeviceType = "Plc", FlowLineDeviceName = "ModbusTcp", FlowLineEndianType = "ABCD",
            FLHbAddr = $"{Heartbeat}", FLHbInterval = 100, FLInpositionAddr = $"{InPosition}", BarcodeAddress = $"{Barcode}", BarcodeLength = 10,
            FLVirIdAddr = $"{VirId}", FLTrayNoAddr = $"{TrayNo}", FLAngleAddr = $"{Angle}", FLFlipAddr = $"{Flip}", FLRotateAddr = $"{Rotate}",
            FLFeedbackAddr = $"{Release}", VirIdEnabled = true, AngleEnabled = true, FlipEnabled = true, RotateEnabled = true,
            DataWriteFailedCount = 3, DataWriteFailedDelayMs = 100, MaxTrays = 2, LayerFailedCount = 1, QueueGradingEnabled = true,
            Line = "L1", MesRequestUrl = MesServer.Url + "mes/request", FullTrayRequestFlag = true, FullTrayRequestUrl = MesServer.Url + "mes/full", WksId = "W1",
            ScannerIp = "127.0.0.1", ScannerPort = ScanGun.Port, ScannerCmd = "LON", ScannerTimeout = 500, ScannerTrialCount = 2,
        };
        var db = PrismProvider.DB;
        db.Insertable(project).ExecuteCommand();
        db.Insertable(new List<FlowLinePosition>
        {
            new() { ProjectConfigId = project.Id, Index = 1, Name = "P1", VirtualAddr = $"{Position1}" },
            new() { ProjectConfigId = project.Id, Index = 2, Name = "P2", VirtualAddr = $"{Position2}" },
        }).ExecuteCommand();
        db.Insertable(new List<GradingTray>
        {
            new() { ProjectConfigId = project.Id, DeviceIndex = 1, Index = 1, Name = "T1", ActualCountAddr = $"{Tray1Act}", MaxCountAddr = $"{Tray1Max}", IsPacking = true },
            new() { ProjectConfigId = project.Id, DeviceIndex = 1, Index = 2, Name = "T2", ActualCountAddr = $"{Tray2Act}", MaxCountAddr = $"{Tray2Max}", IsPacking = true },
            new() { ProjectConfigId = project.Id, DeviceIndex = 2, Index = 2, Name = "B2" },
        }).ExecuteCommand();
        db.Insertable(new List<Ingredient>
        {
            new() { ProjectId = project.Id, LayerNo = "1", Angle = "11", Flip = "1", Rotate = "0" },
            new() { ProjectId = project.Id, LayerNo = "2", Angle = "12", Flip = "0", Rotate = "1" },
        }).ExecuteCommand();
        ProjectInfo.OnUpdateProject();

        // The start's registration; then the modules: ApplicationMesModule as the module manager loads it;
        // ApplicationFlowLineModule and ApplicationScannerModule also put their views (WPF) in regions, so here only
        // their RegisterAssembly and InitilizaAssembly, which start their [ExportedService(AutoIntilize = true)] classes.
        container.Register<Interfaces.ILineStateService, LineStateService>();
        var modules = new[] { typeof(FlowLineManager).Assembly, typeof(ScannerManager).Assembly };
        foreach (var assembly in modules) container.RegisterAssembly(assembly);
        foreach (var assembly in modules) container.InitilizaAssembly(assembly);
        var catalog = new ModuleCatalog();
        catalog.AddModule(typeof(ApplicationMesModule));
        new ModuleManager(catalog, container).LoadModule("ApplicationMesModule");
        // The grading page's view model, made by IngredientView's view-model locator.
        container.Resolve<IngredientViewModel>();
        // The queue-grading panel's view model, made by QueueGradingView's view-model locator.
        container.Resolve<QueueGradingViewModel>();
        Project.QueueGradingEnabled = false;
        return container;
    }

    /// <summary>Waits up to the given seconds for the condition.</summary>
    public static bool Until(Func<bool> condition, double seconds = 10)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end) return false;
            Thread.Sleep(20);
        }
        return true;
    }

    /// <summary>Collects the published process steps of the given kinds, from now on.</summary>
    public static List<ProcessContext> Steps(params ProcessEventType[] kinds)
    {
        _ = Container;
        var sink = new List<ProcessContext>();
        lock (_sinks) _sinks.Add((kinds, sink));
        return sink;
    }

    /// <summary>Publishes a step as its publisher does.</summary>
    public static void Publish(ProcessContext context, ProcessEventType step)
    {
        context.SetNextProcess(step);
        PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Publish(context);
    }

    /// <summary>The module leaves: in-position 0 (the register, or the line state), seen by the loop.</summary>
    public static void Leave()
    {
        _ = Container;
        Plc.Registers[InPosition] = 0;
        var seen = new List<string>();
        PrismProvider.EventAggregator.GetEvent<InPositionDisplayEvent>().Subscribe(v => { lock (seen) seen.Add(v); }, true);
        Assert.True(Until(() => { lock (seen) return seen.Count(v => v == "0") >= 2; }));
    }
}

/// <summary>A barcode scanner on 127.0.0.1: answers each command it receives with the next queued reading, or stays silent.</summary>
public sealed class ScannerPeer
{
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    public readonly Queue<string> Readings = new();
    public readonly List<string> Commands = new();

    public ScannerPeer()
    {
        _listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                using var client = _listener.AcceptTcpClient();
                var stream = client.GetStream();
                var buffer = new byte[64];
                int n;
                try
                {
                    while ((n = stream.Read(buffer)) > 0)
                    {
                        lock (Commands) Commands.Add(Encoding.ASCII.GetString(buffer, 0, n));
                        lock (Readings) if (Readings.Count > 0) stream.Write(Encoding.ASCII.GetBytes(Readings.Dequeue() + "\r\n"));
                    }
                }
                catch (IOException) { }
            }
        }) { IsBackground = true }.Start();
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
}
