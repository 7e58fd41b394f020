/*
 * Tests shared building blocks. LoggerService turns a call into a LogEvent whose text follows the
 * screen language. QueueGradingInfo is a static per-tray queue, built by InitInfos and updated by
 * ClearLineTrayInfo. ProjectInfo caches the enabled project and its trays, and that cache changes
 * only when OnUpdateProject is called. ProcessContext keeps its step and lists through DeepCopy
 * and through Mapster's Adapt.
 */
using Application.Share.Events;
using Application.Share.Loggers;
using Application.Share.Models;
using Application.Share.Prisms;
using Application.Share.Types;
using Cores.Enums;
using Cores.Extensions;
using Cores.Ioc;
using Mapster;
using Prirelin.Net.Entities.Projects;
using Xunit;

namespace Application.Share.Tests;

public class ShareTests
{
    [Fact]
    public void LoggerInfo_ReachesTheLogEventSubscribers_InTheLanguageOfTheScreen()
    {
        // Building the station sets up PrismProvider, whose event aggregator and language manager
        // this test uses.
        _ = Station.Container;
        var heard = new List<LogModel>();
        PrismProvider.EventAggregator.GetEvent<LogEvent>().Subscribe(heard.Add, true);

        // While the language is Chinese, the first text is published, along with the logger and
        // callsite arguments.
        LoggerService.LoggerInfo("【配方】处理完毕", "BC-0001", "Calculate", "【Ingre】Process done");
        PrismProvider.LanguageManager.Set(LanguageType.EN);
        // With English set, enMessage replaces the message.
        LoggerService.LoggerInfo("【MES】请求成功", "BC-0002", enMessage: "【MES】Request OK");
        // With English set but no enMessage given, the Chinese text is published as it is.
        LoggerService.LoggerInfo("【相机1】初始化失败");
        // The language manager is a singleton shared by the whole process, so the test sets
        // Chinese back for the tests after it.
        PrismProvider.LanguageManager.Set(LanguageType.CN);

        Assert.Equal(3, heard.Count);
        Assert.Equal(("【配方】处理完毕", "Info", "BC-0001", "Calculate"), (heard[0].Message, heard[0].Level, heard[0].Logger, heard[0].Callsite));
        Assert.NotNull(heard[0].LoggedTime);
        Assert.Equal(("【MES】Request OK", "BC-0002"), (heard[1].Message, heard[1].Logger));
        Assert.Equal("【相机1】初始化失败", heard[2].Message);
    }

    [Fact]
    public void QueueGradingInfo_KeepsEachTraysQueue_FromInitToClearLine()
    {
        Assert.Null(QueueGradingInfo.GetTrayInfo(1));
        // Trays are given in the order 2, 1, yet GetTrayInfos lists them by tray number. Tray 1
        // with value 5 starts at layer 0 and is not full; tray 2 with value 0 starts full.
        QueueGradingInfo.InitInfos(new Dictionary<int, int> { [2] = 0, [1] = 5 });

        Assert.True(QueueGradingInfo.InitDone);
        Assert.Equal(new[] { 1, 2 }, QueueGradingInfo.GetTrayInfos().Select(m => m.TrayNo));
        Assert.Equal((0, false), (QueueGradingInfo.GetTrayInfo(1)!.Layer, QueueGradingInfo.GetTrayInfo(1)!.IsFull));
        Assert.True(QueueGradingInfo.GetTrayInfo(2)!.IsFull);
        Assert.Null(QueueGradingInfo.GetTrayInfo(3));

        // ClearLineTrayInfo(tray, layer, max): tray 1 at layer 5 of 5 becomes full, while tray 2
        // at layer 3 of 10 does not.
        QueueGradingInfo.ClearLineTrayInfo(1, 5, 5);
        QueueGradingInfo.ClearLineTrayInfo(2, 3, 10);
        // The 99 never shows up in GetTrayInfos, so the object GetTrayInfo returns is not the
        // stored entry.
        QueueGradingInfo.GetTrayInfo(1)!.Layer = 99;

        var infos = QueueGradingInfo.GetTrayInfos();
        Assert.Equal((5, true), (infos[0].Layer, infos[0].IsFull));
        Assert.Equal((3, false), (infos[1].Layer, infos[1].IsFull));
    }

    [Fact]
    public void ProjectInfo_LoadsTheEnabledProjectWithItsTrays_AndTheUpdateBeforeTheEventRefreshesIt()
    {
        _ = Station.Container;
        var db = PrismProvider.DB;
        db.Deleteable<ProjectConfig>().Where(m => m.Id > 0).ExecuteCommand();
        var first = new ProjectConfig { ProjectName = "A", IsEnabled = true };
        var second = new ProjectConfig { ProjectName = "B" };
        db.Insertable(new List<ProjectConfig> { first, second }).ExecuteCommand();
        db.Insertable(new List<GradingTray>
        {
            new GradingTray { ProjectConfigId = first.Id, DeviceIndex = 1, Index = 2 },
            new GradingTray { ProjectConfigId = first.Id, DeviceIndex = 2, Index = 1 },
            new GradingTray { ProjectConfigId = first.Id, DeviceIndex = 1, Index = 1 },
        }).ExecuteCommand();

        // OnUpdateProject returns the enabled project and caches that same object. Its trays are
        // ordered by Index and split by DeviceIndex: the two device-1 trays go to GradingTrays and
        // the one device-2 tray goes to Grading2Trays.
        var loaded = ProjectInfo.OnUpdateProject();
        Assert.Same(loaded, ProjectInfo.Project);
        Assert.Equal("A", loaded!.ProjectName);
        Assert.Equal(new[] { 1, 2 }, loaded.GradingTrays!.Select(t => t.Index));
        Assert.Single(loaded.Grading2Trays!);

        // Enabling another project as the project list does: the database, then the reload, then the event.
        var heard = new List<string?>();
        PrismProvider.EventAggregator.GetEvent<UpdateProjectEvent>().Subscribe(() => heard.Add(ProjectInfo.Project?.ProjectName));
        db.Updateable<ProjectConfig>().SetColumns(it => new ProjectConfig() { IsEnabled = false }).Where(it => it.Id > 0).ExecuteCommand();
        db.Updateable<ProjectConfig>().SetColumns(it => new ProjectConfig() { IsEnabled = true }).Where(it => it.Id == second.Id).ExecuteCommand();
        // Changing the database alone leaves the cached project as it was.
        Assert.Equal("A", ProjectInfo.Project!.ProjectName);
        // The reload has to come before the publish: subscribers read ProjectInfo.Project in their
        // handler, and publishing first would make them see "A".
        ProjectInfo.OnUpdateProject();
        PrismProvider.EventAggregator.GetEvent<UpdateProjectEvent>().Publish();
        Assert.Equal(new[] { "B" }, heard);

        db.Updateable<ProjectConfig>().SetColumns(it => new ProjectConfig() { IsEnabled = false }).Where(it => it.Id > 0).ExecuteCommand();
        // When no project is enabled, the reload returns null.
        Assert.Null(ProjectInfo.OnUpdateProject());
    }

    [Fact]
    public void ProcessContext_KeepsItsStepAndLists_ThroughDeepCopyAndAdapt()
    {
        var context = new ProcessContext { Barcode = "BC-0003", TrayNo = 2 };
        context.TrayInfos.Add(new TrayInfo { TrayNo = 2, ActCount = 3, FlowLineCount = 2, MaxCount = 5 });
        context.VirtualInfos.Add(new VirtualInfo { VirtualId = 7 });
        // SetNextProcess sets the step that CurrentEvent reports, and both copies carry it.
        context.SetNextProcess(ProcessEventType.FeedbackProcess);

        var copy = context.DeepCopy();
        var adapted = context.Adapt<ProcessContext>();

        Assert.Equal((ProcessEventType.FeedbackProcess, "BC-0003", 2), (copy.CurrentEvent, copy.Barcode, copy.TrayNo));
        // With ActCount 3 and FlowLineCount 2 against MaxCount 5, the copied tray reports Full.
        Assert.True(copy.TrayInfos.Single().Full);
        Assert.Equal(7, copy.VirtualInfos.Single().VirtualId);
        Assert.Equal(ProcessEventType.FeedbackProcess, adapted.CurrentEvent);
        Assert.Equal(7, adapted.VirtualInfos.Single().VirtualId);
    }
}
