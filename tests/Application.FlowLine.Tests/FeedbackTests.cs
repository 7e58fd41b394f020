using Application.FlowLine.Interfaces;
using Application.FlowLine.Interfaces.Dtos;
using Application.FlowLine.ViewModels;
using Application.Share.Events;
using Application.Share.Models;
using Application.Share.Prisms;
using Application.Share.Types;
using Cores.Ioc;
using Prism.Events;
using Xunit;
using static Application.FlowLine.Tests.Line;

namespace Application.FlowLine.Tests;

public class FeedbackTests
{
    private static ProcessContext Graded(string barcode)
    {
        var context = new ProcessContext { Barcode = barcode, VirtualId = 321, TrayNo = 2, Layer = 1, IngredientAngle = "11", IngredientFlip = "1", IngredientRotate = "0" };
        return context;
    }

    private static ushort[] Written => Plc.Registers[VirId..(Release + 1)];

    [Fact]
    public void Feedback_WritesEachValueWithReadBack_ReleasesTheModule_ClearsTheLineState_AndPublishesUploadComplete()
    {
        Leave();
        var lineState = Container.Resolve<ILineStateService>();
        var arrived = Steps(ProcessEventType.ReadBarcodeProcess);
        var done = Steps(ProcessEventType.UploadCompleteProcess);
        Array.Clear(Plc.Registers, VirId, 6);
        Plc.SetText(Barcode, "BC-FEED-01");
        Project.BarcodeCheckFlag = true;
        try
        {
            // With the barcode check on, the module's arrival is the line state in the database.
            Assert.True(lineState.UpdateLineStateAsync(new LineStateDto(true, "BC-FEED-01")).Result);
            Assert.True(Until(() => arrived.Count == 1));
            Publish(Graded("BC-FEED-01"), ProcessEventType.FeedbackProcess);
            Assert.True(Until(() => done.Count == 1));
            Assert.Equal(new ushort[] { 321, 2, 11, 1, 0, 1 }, Written);
            Assert.True(done[0].ReleaseModule);
            Assert.Equal(("BC-FEED-01", 321, 2), (done[0].Barcode, done[0].VirtualId, done[0].TrayNo));
            Assert.False(lineState.GetLineStateAsync().Result.ModuleInPosition);
            Leave();
        }
        finally
        {
            Project.BarcodeCheckFlag = false;
        }
    }

    [Fact]
    public void Feedback_EachReleasedModuleAddsOneToItsTraysQueue_FullAtItsMaximum_AFailedReleaseAddsNone()
    {
        // The queue panel sets the queues from the loop's first tray report; here they start again, tray 2 holding 2.
        Assert.True(Until(() => QueueGradingInfo.InitDone));
        QueueGradingInfo.InitInfos(new Dictionary<int, int> { [1] = 10, [2] = 2 });
        Publish(Graded("BC-QUEUE-01"), ProcessEventType.FeedbackProcess);
        Assert.True(Until(() => QueueGradingInfo.GetTrayInfo(2)!.Layer == 1));
        Publish(Graded("BC-QUEUE-02"), ProcessEventType.FeedbackProcess);
        Assert.True(Until(() => QueueGradingInfo.GetTrayInfo(2)!.Layer == 2));
        Assert.True(QueueGradingInfo.GetTrayInfo(2)!.IsFull);
        Assert.Equal((0, false), (QueueGradingInfo.GetTrayInfo(1)!.Layer, QueueGradingInfo.GetTrayInfo(1)!.IsFull));

        // The flow line's step for a release that failed leaves the queue; the next module on the full tray is layer 1
        // of a new one, as the grading page counts it.
        Publish(new ProcessContext { Barcode = "BC-QUEUE-03", TrayNo = 2, ReleaseModule = false }, ProcessEventType.UploadCompleteProcess);
        Assert.Equal(2, QueueGradingInfo.GetTrayInfo(2)!.Layer);
        Publish(new ProcessContext { Barcode = "BC-QUEUE-03", TrayNo = 2, ReleaseModule = true }, ProcessEventType.UploadCompleteProcess);
        Assert.Equal((1, false), (QueueGradingInfo.GetTrayInfo(2)!.Layer, QueueGradingInfo.GetTrayInfo(2)!.IsFull));
    }

    [Fact]
    public void Feedback_RetriesAReadBackThatDiffers_FailsTheReleaseWithThePlcOffline_AndStopsWithoutATrayAddress()
    {
        _ = Container;
        var done = Steps(ProcessEventType.UploadCompleteProcess);
        var hb = Project.FLHbAddr;
        Project.FLHbAddr = "";
        try
        {
            // The PLC misses three writes: each virtual-id write is read back unchanged and written again, three times in all.
            Array.Clear(Plc.Registers, VirId, 6);
            Thread.Sleep(300);
            Plc.DropWrites = 3;
            Publish(Graded("BC-FEED-02"), ProcessEventType.FeedbackProcess);
            Assert.True(Until(() => done.Count == 1));
            Assert.Equal(new ushort[] { 0, 2, 11, 1, 0, 1 }, Written);
            Assert.Equal(0, Plc.DropWrites);
            Assert.True(done[0].ReleaseModule);
        }
        finally
        {
            Plc.DropWrites = 0;
            Project.FLHbAddr = hb;
        }

        int port = Project.FlowLineDevicePort;
        Project.FlowLineDevicePort = WellaVia.Tests.Peer.ClosedPort();
        try
        {
            Publish(Graded("BC-FEED-03"), ProcessEventType.FeedbackProcess);
            Assert.True(Until(() => done.Count == 2, 20));
            Assert.False(done[1].ReleaseModule);
        }
        finally
        {
            Project.FlowLineDevicePort = port;
        }

        var trayAddr = Project.FLTrayNoAddr;
        Project.FLTrayNoAddr = "";
        try
        {
            Publish(Graded("BC-FEED-04"), ProcessEventType.FeedbackProcess);
            Thread.Sleep(1500);
            Assert.Equal(2, done.Count);
        }
        finally
        {
            Project.FLTrayNoAddr = trayAddr;
        }
    }

    [Fact]
    public void Feedback_AnAngleFlipOrRotateThatIsNoWholeNumber_IsNotWritten_AndFailsTheRelease()
    {
        _ = Container;
        var done = Steps(ProcessEventType.UploadCompleteProcess);
        var cases = new[]
        {
            (("1.5", "1", "1"), new ushort[] { 321, 2, 0, 1, 1, 1 }),
            (("11", "1.5", "1"), new ushort[] { 321, 2, 11, 0, 1, 1 }),
            (("11", "1", "1.5"), new ushort[] { 321, 2, 11, 1, 0, 1 }),
        };
        for (int i = 0; i < cases.Length; i++)
        {
            Array.Clear(Plc.Registers, VirId, 6);
            var context = Graded("BC-FEED-05");
            (context.IngredientAngle, context.IngredientFlip, context.IngredientRotate) = cases[i].Item1;
            Publish(context, ProcessEventType.FeedbackProcess);
            Assert.True(Until(() => done.Count == i + 1));
            Assert.Equal(cases[i].Item2, Written);
            Assert.False(done.Last().ReleaseModule);
        }
    }

    /// <summary>
    /// The older flow-line manager (Initialize), registered and not started by the program: made here on a PLC of its
    /// own, its loop connects there; then the program closes (the close handler's step that stops the loop and the
    /// waits; CloseAppEvent would stop the flow line too), and the release signal is written with read-back.
    /// </summary>
    [Fact]
    public void OlderManager_RetriesAFailedReleaseWriteWithReadBack_AndAReleaseFindingThePlcOfflineAfterTheCloseEnds()
    {
        _ = Container;
        using var plc = new MesKeeper.Tests.ModbusPeer();
        var online = new List<string>();
        var signs = new List<string>();
        PrismProvider.EventAggregator.GetEvent<StateEvent>().Subscribe(a => { lock (online) online.Add(a.State); }, ThreadOption.PublisherThread, true, a => a.StateName == StateNameType.DeviceCommunication);
        PrismProvider.EventAggregator.GetEvent<StateEvent>().Subscribe(a => { lock (signs) signs.Add(a.State); }, ThreadOption.PublisherThread, true, a => a.StateName == StateNameType.FLReleaseSign);
        var ended = Steps(ProcessEventType.EndtWork);
        int port = Project.FlowLineDevicePort;
        Project.FlowLineDevicePort = plc.Port;
        lock (LogLines) LogLines.Clear();
        var older = new Initialize.Services.FlowLineManager();
        try
        {
            Assert.True(Until(() => { lock (online) return online.Contains("在线"); }));
            Project.FlowLineDevicePort = port;
            older.CancelTask();
            Assert.True(Until(() => { lock (LogLines) return LogLines.Contains("【流水线】设备停止工作"); }));

            // The PLC misses the first write of the release signal (its read-back fails): the next one is read back and
            // the release succeeds.
            plc.DropWrites = 1;
            Publish(new ProcessContext { Barcode = "BC-OLD-01" }, ProcessEventType.ReleaseModuleEvent);
            Assert.Equal(1, plc.Registers[Release]);
            Assert.Equal(("1", 1), (signs.Last(), ended.Count));

            // The PLC drops the connection on the next write: the release, finding it offline, fails and ends.
            plc.Drop = true;
            var release = Task.Run(() => Publish(new ProcessContext { Barcode = "BC-OLD-02" }, ProcessEventType.ReleaseModuleEvent));
            Assert.True(release.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(("0", 2), (signs.Last(), ended.Count));
        }
        finally
        {
            older.CancelTask();
            Project.FlowLineDevicePort = port;
        }
    }

    [Fact]
    public void StatusViews_ShowTheModuleInPosition_ThenTheReleaseResult()
    {
        Leave();
        var inPosition = new FlowInPositionViewModel();
        var release = new FlowLineReleaseViewModel();
        var arrived = Steps(ProcessEventType.ReadBarcodeProcess);
        var done = Steps(ProcessEventType.UploadCompleteProcess);

        Plc.SetText(Barcode, "BC-VIEW-01");
        Plc.Registers[InPosition] = 1;
        Assert.True(Until(() => inPosition.State == "到位"));
        Assert.NotEmpty(inPosition.DateTimeStr);
        Assert.Equal("等待", release.State);
        Assert.True(Until(() => arrived.Count == 1));
        Publish(Graded("BC-VIEW-01"), ProcessEventType.FeedbackProcess);
        Assert.True(Until(() => release.State == "成功"));
        Assert.NotEmpty(release.DateTimeStr);

        Leave();
        Assert.Equal(("等待", ""), (inPosition.State, inPosition.DateTimeStr));
        // The next arrival sets the release panel back to waiting.
        Plc.SetText(Barcode, "BC-VIEW-02");
        Plc.Registers[InPosition] = 1;
        Assert.True(Until(() => release.State == "等待"));
        Leave();

        int port = Project.FlowLineDevicePort;
        Project.FlowLineDevicePort = WellaVia.Tests.Peer.ClosedPort();
        try
        {
            Publish(Graded("BC-VIEW-03"), ProcessEventType.FeedbackProcess);
            Assert.True(Until(() => release.State == "失败", 20));
        }
        finally
        {
            Project.FlowLineDevicePort = port;
        }
        GC.KeepAlive(inPosition);
    }
}
