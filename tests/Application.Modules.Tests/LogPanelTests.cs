using System.Reflection;
using System.Runtime.CompilerServices;
using Application.Logs.ViewModels;
using Application.Share.Events;
using Cores.Ioc;
using Prirelin.Net.Entities.Logs;
using Xunit;

namespace Application.Modules.Tests;

public class LogPanelTests
{
    /// <summary>
    /// The panel's view model as the view's locator builds it. A published LogEvent reaches Log through the WPF
    /// dispatcher, which does not run here, so each line is handed to Log as the dispatcher would.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static (List<string?> Shown, List<string?> ShownAfterHiding) Panel()
    {
        var panel = Share.Tests.Station.Container.Resolve<LogFuncViewModel>();
        var log = typeof(LogFuncViewModel).GetMethod("Log", BindingFlags.NonPublic | BindingFlags.Instance)!;
        var ea = PrismProvider.EventAggregator;
        Assert.Equal("日志功能启动", Assert.Single(panel.LogList).Message);

        ea.GetEvent<LogLimitEvent>().Publish(-1);
        for (var i = 1; i <= 205; i++)
            log.Invoke(panel, new object[] { new LogModel { Message = $"line {i}", Level = "Info", Logger = "BC-LIVE", Callsite = "panel" } });
        var shown = panel.LogList.Select(l => l.Message).ToList();

        ea.GetEvent<LogEnableEvent>().Publish(false);
        log.Invoke(panel, new object[] { new LogModel { Message = "hidden", Level = "Info", Logger = "BC-LIVE", Callsite = "panel" } });
        log.Invoke(panel, new object[] { new LogModel { Message = "PLC offline", Level = "Error", Logger = "BC-LIVE", Callsite = "panel" } });
        return (shown, panel.LogList.Select(l => l.Message).ToList());
    }

    [Fact]
    public void LivePanel_KeepsAtMost200LinesNewestFirst_AndWritesEveryLineToTheDatabaseAndTheLogFile()
    {
        var (shown, shownAfterHiding) = Panel();
        // The panel's LogEvent subscription names the dispatcher: let it go with the panel.
        GC.Collect();
        GC.WaitForPendingFinalizers();

        Assert.Equal(200, shown.Count);
        Assert.Equal("line 205", shown[0]);
        Assert.Equal("line 6", shown[^1]);
        Assert.Equal(shown, shownAfterHiding);
        var stored = PrismProvider.DB.Queryable<Log>().Where(m => m.Logger == "BC-LIVE").ToList();
        Assert.Equal(207, stored.Count);
        Assert.Equal(206, stored.Count(m => (m.Level, m.Callsite) == ("Info", "panel")));
        Assert.Contains(stored, m => m.Message == "hidden");

        NLog.LogManager.Flush();
        var file = Path.Combine(AppContext.BaseDirectory, "DataLogs", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        Assert.Contains("Info panel line 205", File.ReadAllText(file));
        // An Error line reaches the file with its text.
        Assert.Contains("Error panel PLC offline", File.ReadAllText(file));
    }
}
