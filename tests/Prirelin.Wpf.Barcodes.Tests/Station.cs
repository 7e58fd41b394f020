using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Cores.Https;
using Cores.Ioc;
using Cores.Languages;
using Cores.Liscenses;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Application.FlowLine.Interfaces;
using Application.FlowLine.Services;
using prirelin.net.vi.interfaces;
using Prirelin.Net.Entities.Systems;
using Prirelin.Net.Repositories;
using Prirelin.Wpf.Barcodes.Domains;
using Prirelin.Wpf.Barcodes.Interfaces;
using Prirelin.Wpf.Barcodes.Services;
using Prirelin.Wpf.Barcodes.Sockets;
using SqlSugar;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Prism.Unity;
using WellaVia.Tests;
using Xunit;

// PrismProvider's statics, Config and the DataLogs folder are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prirelin.Wpf.Barcodes.Tests;

/// <summary>
/// The services as App.RegisterTypes registers them (App is a WPF Application, which does not load here), the
/// logger aside, and PrismProvider set from them as CreateShell does; the database is a file in a folder of its own.
/// </summary>
public sealed class Station : IDisposable
{
    public readonly string Home = Directory.CreateTempSubdirectory("barcodes-").FullName;
    public readonly UnityContainerExtension Container = new();

    public Station()
    {
        Container.RegisterInstance<IEventAggregator>(new EventAggregator());
        Container.RegisterSingleton<IRegionManager, RegionManager>();
        Container.RegisterSingleton<IDialogService, DialogService>();
        Container.RegisterInstance<IConfigurationRoot>(new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json", true).Build());
        Container.RegisterInstance<ILogger>(NullLogger.Instance);
        Container.AddHttpInvoker();
        // AddSqlSugarClient scans Prirelin.Wpf.Barcodes's assembly for its tables and services, which fails here on the WPF types it
        // also holds: the same client (the id and time hook), tables and services, listed.
        Container.RegisterSingleton<ISqlSugarClient>(_ =>
        {
            var file = Path.Combine(Home, "galvevex.grading.sqlite");
            var db = new SqlSugarScope(new ConnectionConfig { DbType = DbType.Sqlite, ConnectionString = "Data Source=" + file, IsAutoCloseConnection = true },
                c => c.Aop.DataExecuting = Prirelin.Net.Repositories.RepositortExts.DataExecuting);
            db.CodeFirst.SetStringDefaultLength(191).InitTables(typeof(Log), typeof(ProjectConfig), typeof(ProjectResult), typeof(ProductionCount), typeof(LineState));
            return db;
        });
        Container.RegisterScoped(typeof(IRepository<>), typeof(SqlSugarRepository<>));
        Container.Register<ILogService, LogService>();
        Container.Register<IProjectConfigService, ProjectConfigService>();
        Container.Register<IProjectResultService, ProjectResultService>();
        Container.Register<IProductionCountService, ProductionCountService>();
        Container.Register<ILineStateService, LineStateService>();
        Container.AddRawTcpSocketService();
        Container.RegisterSingleton<ILicenseService, LicenseService>();
        Container.RegisterSingleton<ILanguageManager, LanguageManager>();
        Container.Resolve<PrismProvider>();
    }

    public T Get<T>() => Container.Resolve<T>();

    /// <summary>A view model whose constructor names a WPF type, made without running it, with the fields given.</summary>
    public static T Bare<T>(params (string Field, object Value)[] fields)
    {
        var model = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
        foreach (var (field, value) in fields)
            typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(model, value);
        return model;
    }

    public static object? Field(object model, string field) =>
        model.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(model);

    /// <summary>Runs a private method of a view model; returns what it throws (null when nothing).</summary>
    public static Exception? Call(object model, string method, params object[] args)
    {
        try
        {
            model.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(model, args);
            return null;
        }
        catch (TargetInvocationException e)
        {
            return e.InnerException;
        }
    }

    /// <summary>The method ran up to a call of one that names a WPF type (the on-screen log, a message box, a view).</summary>
    public static void StoppedAtWpf(Exception? e) =>
        Assert.StartsWith("PresentationFramework", Assert.IsType<FileNotFoundException>(e).FileName);

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        Directory.Delete(Home, true);
    }
}

/// <summary>A TCP barcode scanner on 127.0.0.1: answers its trigger command with its barcode, anything else with "NR".</summary>
public sealed class ScannerPeer(string trigger, string barcode) : Peer
{
    protected override void Serve(Socket socket)
    {
        var buffer = new byte[256];
        for (int n; (n = socket.Receive(buffer)) > 0;)
            socket.Send(Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(buffer, 0, n) == trigger ? barcode : "NR"));
    }
}

/// <summary>A device on 127.0.0.1 that takes what it is sent, never answers and keeps the connection open.</summary>
public sealed class SilentPeer : Peer
{
    protected override void Serve(Socket socket)
    {
        var buffer = new byte[256];
        while (socket.Receive(buffer) > 0) { }
    }
}
