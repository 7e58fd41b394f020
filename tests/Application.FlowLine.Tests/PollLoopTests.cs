/*
 * Checks the PLC poll loop's own duties: toggling the heartbeat register, reporting the virtual
 * ids on P1 and P2 and the tray counts, and starting one ReadBarcodeProcess per arrival when
 * InPosition is set. Results are observed through events the loop publishes (FlowLineNodeEvent,
 * GradingEvent, FlowLineDisplayEvent) and through the Steps list. Each test sets registers first
 * and waits with Until, because the loop runs on its own and reports on later passes. Later cases
 * cover a repeated barcode, the ClearLineEvent pause, a tray configured beyond the slots, and an
 * unreachable PLC port that is then restored.
 */
using Application.Share.Events;
using Application.Share.Models;
using Application.Share.Types;
using Cores.Ioc;
using Prism.Events;
using Prirelin.Net.Entities.Projects;
using Prirelin.Net.Entities.Records;
using Xunit;
using static Application.FlowLine.Tests.Line;

namespace Application.FlowLine.Tests;

public class PollLoopTests
{
    [Fact]
    public void PollLoop_TogglesTheHeartbeat_ReportsIdsAndCounts_AndStartsTheChainOnArrival()
    {
        Leave();
        // Virtual id 7 is stored with tray 2 and layer 3, so the P1 report must take its tray and
        // layer from this record, while P2's id 0 reports zeros.
        PrismProvider.DB.Insertable(new VirtualIdRecord { VirId = 7, TrayNo = 2, Layer = 3, Barcode = "OLD" }).ExecuteCommand();
        Plc.Registers[Position1] = 7;
        Plc.Registers[Position2] = 0;
        (Plc.Registers[Tray1Act], Plc.Registers[Tray1Max], Plc.Registers[Tray2Act], Plc.Registers[Tray2Max]) = (4, 10, 10, 10);
        var nodes = new List<List<VirtualInfo>>();
        var trays = new List<List<TrayInfo>>();
        PrismProvider.EventAggregator.GetEvent<FlowLineNodeEvent>().Subscribe(v => { lock (nodes) nodes.Add(v.ToList()); }, true);
        // Copies each tray's fields when it is reported, so a later report cannot alter an earlier
        // snapshot.
        PrismProvider.EventAggregator.GetEvent<GradingEvent>().Subscribe(t => { lock (trays) trays.Add(t.Select(x => new TrayInfo { TrayNo = x.TrayNo, ActCount = x.ActCount, MaxCount = x.MaxCount }).ToList()); }, true);
        var barcodes = Steps(ProcessEventType.ReadBarcodeProcess);
        // One loop: the older manager, registered beside it and not started, alone reports the device as a StateEvent.
        var olderLoop = new List<StateEventArg>();
        // The filter admits only DeviceCommunication state events; none may arrive, because the
        // poll loop does not report the device this way.
        PrismProvider.EventAggregator.GetEvent<StateEvent>().Subscribe(olderLoop.Add, ThreadOption.PublisherThread, true, a => a.StateName == StateNameType.DeviceCommunication);

        var beats = new HashSet<ushort>();
        // Two distinct values seen in the register mean the heartbeat changed at least once.
        Assert.True(Until(() => { beats.Add(Plc.Registers[Heartbeat]); return beats.Count == 2; }));
        Assert.True(Until(() => { lock (nodes) return nodes.Count > 0; }));
        lock (nodes)
            Assert.Equal(new[] { ("P1", 7, 2, 3), ("P2", 0, 0, 0) }, nodes.Last().Select(v => (v.Name, v.VirtualId, v.TrayNo, v.Layer)));
        Assert.True(Until(() => { lock (trays) return trays.Count > 0; }));
        lock (trays)
            Assert.Equal(new[] { (1, 4, 10, false), (2, 10, 10, true) }, trays.Last().OrderBy(t => t.TrayNo).Select(t => (t.TrayNo, t.ActCount, t.MaxCount, t.Full)));

        Plc.SetText(Barcode, "BC-POLL-01");
        Plc.Registers[InPosition] = 1;
        Assert.True(Until(() => barcodes.Count > 0));
        // The pause leaves time for a second cycle to start if one arrival were counted twice,
        // which Assert.Single then rules out.
        Thread.Sleep(500);
        Leave();
        // A module standing in position starts one cycle, with the barcode read from the PLC.
        Assert.Equal("BC-POLL-01", Assert.Single(barcodes).Barcode);
        Assert.Empty(olderLoop);
    }

    [Fact]
    public void PollLoop_ReportsTheTrayCounts_WhenAConfiguredTrayIsNumberedBeyondTheSlots()
    {
        Leave();
        // A third tray in the project, which has two slots (MaxTrays 2): the two slots are still reported.
        var configured = Project.GradingTrays;
        // Addresses 44 and 45 belong to the third tray only, and the expected reports still hold
        // exactly trays 1 and 2.
        Project.GradingTrays = configured!.Append(new GradingTray { Index = 3, Name = "T3", ActualCountAddr = "44", MaxCountAddr = "45" }).ToList();
        try
        {
            // Lets passes run with the three-tray list before the subscription below starts
            // collecting.
            Thread.Sleep(300);
            var trays = new List<List<TrayInfo>>();
            PrismProvider.EventAggregator.GetEvent<GradingEvent>().Subscribe(t => { lock (trays) trays.Add(t.Select(x => new TrayInfo { TrayNo = x.TrayNo, ActCount = x.ActCount, MaxCount = x.MaxCount }).ToList()); }, true);
            (Plc.Registers[Tray1Act], Plc.Registers[Tray1Max], Plc.Registers[Tray2Act], Plc.Registers[Tray2Max]) = (5, 10, 6, 10);
            // Any rather than Last, because reports taken before the new counts were written may
            // still arrive.
            Assert.True(Until(() => { lock (trays) return trays.Any(l => l.OrderBy(t => t.TrayNo).Select(t => (t.TrayNo, t.ActCount, t.MaxCount)).SequenceEqual(new[] { (1, 5, 10), (2, 6, 10) })); }));
        }
        finally
        {
            Project.GradingTrays = configured;
        }
    }

    [Fact]
    public void PollLoop_RereadsARepeatedBarcode_WaitsWhileTheLineIsCleared_AndReportsAnOfflinePlc()
    {
        Leave();
        var barcodes = Steps(ProcessEventType.ReadBarcodeProcess);
        Plc.SetText(Barcode, "BC-POLL-02");
        Plc.Registers[InPosition] = 1;
        Assert.True(Until(() => barcodes.Count == 1));
        Leave();

        // The next module shows the same barcode: it is read again, a second later, until the PLC has the new one.
        Plc.Registers[InPosition] = 1;
        // barcodes[1] turning out to be BC-POLL-03 shows that, during this wait, the repeated
        // BC-POLL-02 started no cycle.
        Thread.Sleep(1500);
        Plc.SetText(Barcode, "BC-POLL-03");
        Assert.True(Until(() => barcodes.Count == 2));
        Assert.Equal("BC-POLL-03", barcodes[1].Barcode);
        Leave();

        // While the line is cleared, an arrival starts nothing; afterwards the module still there counts as arrived.
        PrismProvider.EventAggregator.GetEvent<ClearLineEvent>().Publish(true);
        Plc.SetText(Barcode, "BC-POLL-04");
        Plc.Registers[InPosition] = 1;
        // 2.5 s with a module in position and no new cycle while the line is cleared.
        Thread.Sleep(2500);
        Assert.Equal(2, barcodes.Count);
        PrismProvider.EventAggregator.GetEvent<ClearLineEvent>().Publish(false);
        // After the clear ends, the module that is still standing starts its cycle without a new
        // InPosition write.
        Assert.True(Until(() => barcodes.Count == 3));
        Assert.Equal("BC-POLL-04", barcodes[2].Barcode);
        Leave();

        var states = new List<string>();
        PrismProvider.EventAggregator.GetEvent<FlowLineDisplayEvent>().Subscribe(s => { lock (states) states.Add(s); }, true);
        int port = Project.FlowLineDevicePort;
        // Pointing the loop at a closed port makes every PLC connection attempt fail.
        Project.FlowLineDevicePort = WellaVia.Tests.Peer.ClosedPort();
        try
        {
            Assert.True(Until(() => { lock (states) return states.Contains(PrismProvider.LanguageManager["掉线"]); }));
        }
        finally
        {
            Project.FlowLineDevicePort = port;
        }
        // The pause lets a pass that was already failing finish, so the states collected next come
        // only from passes after the port was restored; a second without the offline text shows
        // the loop recovered.
        Thread.Sleep(300);
        lock (states) states.Clear();
        Thread.Sleep(1000);
        lock (states) Assert.DoesNotContain(PrismProvider.LanguageManager["掉线"], states);
    }
}
