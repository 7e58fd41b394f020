/*
 * Checks the log purge of DatabaseManager on its two triggers: the hourly timer, driven here by
 * invoking the private TimerCallback through reflection, and a LogClearEvent carrying a cut-off
 * date. Each test seeds Log rows of known ages through Modules.SeedLogs, runs a purge, and counts
 * what is left by message, while results and failures are observed through LogEvent messages. The
 * timer purge takes its keep-days from SystemConfig, writing a default when none is stored, and
 * deletes a capped number of rows per run; the event purge has no cap.
 */
using System.Reflection;
using Application.Databases.Services;
using Application.Share.Events;
using Cores.Ioc;
using Prirelin.Net.Entities.Logs;
using Prirelin.Net.Entities.Systems;
using Xunit;

namespace Application.Modules.Tests;

public class DatabaseManagerTests
{
    /// <summary>What the module's timer calls one minute after the start and then every hour.</summary>
    private static void HourlyRun(DatabaseManager manager)
        => typeof(DatabaseManager).GetMethod("TimerCallback", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(manager, new object?[] { null });

    [Fact]
    public void HourlyPurge_StoresSevenDaysWhenNothingIsSet_DeletesAtMostTenThousandOlderRowsPerRun_ThenFollowsTheStoredDays()
    {
        var manager = Modules.Container.Resolve<DatabaseManager>();
        var db = PrismProvider.DB;
        db.Deleteable<SystemConfig>().Where(m => m.Id > 0).ExecuteCommand();
        db.Deleteable<Log>().Where(m => m.Id > 0).ExecuteCommand();
        // 10003 rows eight days old, which is three more than the 10000 one run may delete.
        Modules.SeedLogs(10003, "eight days", DateTime.Now.AddDays(-8));
        Modules.SeedLogs(2, "six days", DateTime.Now.AddDays(-6));
        var logs = new List<string?>();
        PrismProvider.EventAggregator.GetEvent<LogEvent>().Subscribe(l => logs.Add(l.Message), true);

        HourlyRun(manager);
        // With no config row, the first run writes 7 keep-days, so six-day rows stay while
        // eight-day rows go, 10000 of them, leaving 3.
        Assert.Equal(7, db.Queryable<SystemConfig>().First().LogKeepDays);
        Assert.Equal(3, Modules.CountLogs("eight days"));
        Assert.Equal(2, Modules.CountLogs("six days"));
        Assert.Contains("【日志清除】清除日志数量:10000条", logs);

        HourlyRun(manager);
        // The second run removes the 3 eight-day rows left over from the capped first run.
        Assert.Equal(0, Modules.CountLogs("eight days"));
        Assert.Equal(2, Modules.CountLogs("six days"));
        // The second run reuses the stored row instead of adding another default.
        Assert.Single(db.Queryable<SystemConfig>().ToList());

        // Five keep-days make the six-day rows old enough to delete, while the four-day row stays.
        db.Updateable<SystemConfig>().SetColumns(it => new SystemConfig { LogKeepDays = 5 }).Where(m => m.Id > 0).ExecuteCommand();
        Modules.SeedLogs(1, "four days", DateTime.Now.AddDays(-4));
        HourlyRun(manager);
        Assert.Equal(0, Modules.CountLogs("six days"));
        Assert.Equal(1, Modules.CountLogs("four days"));
    }

    [Fact]
    public void APurgeTheDatabaseFails_IsLoggedAndThrowsNothing_FromTheTimerOrFromTheScreen()
    {
        var manager = Modules.Container.Resolve<DatabaseManager>();
        var logs = new List<string?>();
        PrismProvider.EventAggregator.GetEvent<LogEvent>().Subscribe(l => logs.Add(l.Message), true);
        var db = PrismProvider.DB;
        // Renaming the table makes every Log query fail; finally renames it back so later tests
        // find it.
        db.Ado.ExecuteCommand("ALTER TABLE [Log] RENAME TO [LogAway]");
        try
        {
            HourlyRun(manager);
            PrismProvider.EventAggregator.GetEvent<LogClearEvent>().Publish(DateTime.Now);
        }
        finally
        {
            db.Ado.ExecuteCommand("ALTER TABLE [LogAway] RENAME TO [Log]");
        }
        // One error message per trigger, and reaching this line shows that neither call threw.
        Assert.Equal(2, logs.Count(l => l?.StartsWith("【日志清除】清除日志出错") == true));
    }

    [Fact]
    public void OnRequestPurge_FromLogClearEvent_DeletesEveryRowOlderThanTheDateInOneRun()
    {
        // Resolved only so that the manager exists and is subscribed to LogClearEvent.
        Modules.Container.Resolve<DatabaseManager>();
        PrismProvider.DB.Deleteable<Log>().Where(m => m.Id > 0).ExecuteCommand();
        Modules.SeedLogs(10003, "ten days", DateTime.Now.AddDays(-10));
        Modules.SeedLogs(2, "two days", DateTime.Now.AddDays(-2));

        // As the settings screen's clear buttons publish it.
        PrismProvider.EventAggregator.GetEvent<LogClearEvent>().Publish(DateTime.Now.AddDays(-5));

        // All 10003 rows go in one publish, beyond the timer's 10000 cap; the counts are checked
        // right after Publish without waiting.
        Assert.Equal(0, Modules.CountLogs("ten days"));
        Assert.Equal(2, Modules.CountLogs("two days"));
    }
}
