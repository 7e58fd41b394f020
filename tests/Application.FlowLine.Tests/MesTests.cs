/*
 * Exercises two MES exchanges: the tray request sent when a barcode is read, and the full-tray
 * report sent when a packing tray fills. Each test sets the local MES endpoint's replies through
 * MesServer.Handler. Answer builds the reply shape the line parses, and Counts puts the PLC tray
 * counts in a known state and waits for the loop to report them, so the tray the line picks
 * depends only on the test. Cycles are started by publishing contexts at ReadBarcodeProcess or
 * UploadCompleteProcess rather than through the PLC. Project flags and registers changed by a test
 * are put back in finally.
 */
using Application.Share.Events;
using Application.Share.Models;
using Application.Share.Types;
using Cores.Ioc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prirelin.Net.Entities.Records;
using Xunit;
using static Application.FlowLine.Tests.Line;

namespace Application.FlowLine.Tests;

public class MesTests
{
    /// <summary>
    /// sep_pos_list carries the trays MES offers. The expected Power and WorkSheetNo are derived
    /// from mod_power and msg, and the work-sheet number is read out of msg rather than sent as a
    /// field of its own.
    /// </summary>
    public static string Answer(params string[] trays)
        => JsonConvert.SerializeObject(new { status = 1, msg = "ok", data = new { sep_pos_list = trays, mod_power = "455", msg = "工单:WO-7|A" } });

    /// <summary>
    /// The line's counts: no module on the positions, tray 1 holding 4 of 10 and tray 2 3 of 10, as the loop reports
    /// them (twice: the first report may come from a pass begun before they were set).
    /// </summary>
    public static void Counts()
    {
        (Plc.Registers[Position1], Plc.Registers[Position2]) = (0, 0);
        (Plc.Registers[Tray1Act], Plc.Registers[Tray1Max], Plc.Registers[Tray2Act], Plc.Registers[Tray2Max]) = (4, 10, 3, 10);
        var reports = 0;
        // The second argument keeps the subscription's reference alive; Prism would otherwise hold
        // this capturing lambda weakly, and it could be collected before a report arrives.
        PrismProvider.EventAggregator.GetEvent<GradingEvent>().Subscribe(_ => Interlocked.Increment(ref reports), true);
        Assert.True(Until(() => reports >= 2));
    }

    [Fact]
    public void MesRequest_PostsBarcodeLineAndTrays_AndPicksTheTray_InNormalAndInABSideMode()
    {
        var graded = Steps(ProcessEventType.GradingProcess);
        var posts = new List<(string Path, string Body)>();
        MesServer.Handler = (path, body) => { lock (posts) posts.Add((path, body)); return Answer("1", "2"); };
        Counts();
        Project.MesRequestEnabled = true;
        try
        {
            // Only the barcode is set, so the tray, power and work sheet checked below can only
            // come from the MES reply.
            Publish(new ProcessContext { Barcode = "BC-MES-001" }, ProcessEventType.ReadBarcodeProcess);
            Assert.True(Until(() => graded.Count == 1));
            var request = JObject.Parse(posts[0].Body);
            Assert.Equal(("/mes/request", "BC-MES-001", "L1"), (posts[0].Path, (string)request["serialNbr"]!, (string)request["useLine"]!));
            // fullPosition lists every tray with its count from Counts (4 and 3) and isfull false,
            // since neither count reaches its maximum of 10.
            Assert.Equal(new[] { ("1", 4, false), ("2", 3, false) }, request["fullPosition"]!.Select(p => ((string)p["position"]!, (int)p["quantity"]!, (bool)p["isfull"]!)));
            // Normal mode: of the trays MES offers, the fullest one not full.
            var g = graded[0];
            // Tray 1: both trays are offered and not full, and tray 1 holds 4 against tray 2's 3.
            Assert.Equal(("BC-MES-001", 1, "455", "WO-7", true, "ok"), (g.Barcode, g.TrayNo, g.Power, g.WorkSheetNo, g.MesRequestResult, g.Description));

            // A/B-side mode, one module a side in turn: A (tray 1, the fuller), then B (tray 2, the B-side tray).
            (Project.MulSideMode, Project.MainASide, Project.ASideQty, Project.BSideQty) = (true, true, 1, 1);
            Publish(new ProcessContext { Barcode = "BC-MES-002" }, ProcessEventType.ReadBarcodeProcess);
            Assert.True(Until(() => graded.Count == 2));
            Publish(new ProcessContext { Barcode = "BC-MES-003" }, ProcessEventType.ReadBarcodeProcess);
            Assert.True(Until(() => graded.Count == 3));
            // Skip(1) drops the normal-mode result, leaving the A-side module in tray 1 and then
            // the B-side module in tray 2.
            Assert.Equal(new[] { 1, 2 }, graded.Skip(1).Select(c => c.TrayNo));
        }
        finally
        {
            (Project.MesRequestEnabled, Project.MulSideMode) = (false, false);
        }
    }

    [Fact]
    public void MesRequest_TwoModulesReadCloseTogether_EachGoesOnWithItsOwnBarcode()
    {
        var graded = Steps(ProcessEventType.GradingProcess);
        // The 300 ms delay holds the first request open while the second barcode is published, so
        // the two requests overlap.
        MesServer.Handler = (_, _) => { Thread.Sleep(300); return Answer("1", "2"); };
        Counts();
        Project.MesRequestEnabled = true;
        try
        {
            Publish(new ProcessContext { Barcode = "BC-MES-021" }, ProcessEventType.ReadBarcodeProcess);
            Publish(new ProcessContext { Barcode = "BC-MES-022" }, ProcessEventType.ReadBarcodeProcess);
            Assert.True(Until(() => graded.Count == 2));
            // Order() is used because the replies may finish in either order; the check is that
            // each barcode comes back once, not one barcode twice.
            Assert.Equal(new[] { "BC-MES-021", "BC-MES-022" }, graded.Select(c => c.Barcode).Order());
        }
        finally
        {
            Project.MesRequestEnabled = false;
        }
    }

    [Fact]
    public void MesRequest_RetriesABadOrEmptyAnswer_ThenSendsTheModuleToTrayError()
    {
        var errors = Steps(ProcessEventType.TrayErrorWait);
        var graded = Steps(ProcessEventType.GradingProcess);
        int calls = 0;
        Counts();
        Project.MesRequestEnabled = true;
        try
        {
            // Three bad replies are tried: an HTML page, an empty body, and valid JSON whose only
            // tray "x" is no tray of the line. The first two expect one description and the third
            // expects another.
            foreach (var (answer, description) in new[] { ("<html>busy</html>", "MES请求失败"), ("", "MES请求失败"), (Answer("x"), "档位分配失败") })
            {
                calls = 0;
                MesServer.Handler = (_, _) => { Interlocked.Increment(ref calls); return answer; };
                Publish(new ProcessContext { Barcode = "BC-MES-011" }, ProcessEventType.ReadBarcodeProcess);
                Assert.True(Until(() => errors.Count == 1));
                // Each bad reply is requested three times before the module goes to TrayErrorWait,
                // and TrayNo 0 shows that no tray was assigned.
                Assert.Equal((3, description, 0), (calls, errors[0].Description, errors[0].TrayNo));
                // Cleared so that the next round's error is again errors[0]; calls is reset at the
                // top of each round.
                errors.Clear();
            }
            // None of the bad replies let a module reach grading.
            Assert.Empty(graded);
        }
        finally
        {
            Project.MesRequestEnabled = false;
        }
    }

    [Fact]
    public void FullTray_SavesThePackedBarcodesWithTheirBatch_PostsAFullTray_AndMarksTheRowsSent()
    {
        var posts = new List<(string Path, string Body)>();
        // An empty reply is used until the pallet reply below, which keeps the full tray unsent.
        MesServer.Handler = (path, body) => { lock (posts) posts.Add((path, body)); return ""; };
        var db = PrismProvider.DB;
        db.Deleteable<BarcodeRecord>().Where(m => m.Id > 0).ExecuteCommand();
        (Plc.Registers[Tray1Act], Plc.Registers[Tray1Max]) = (0, 2);
        try
        {
            // Released modules (the flow line's UploadCompleteProcess): layer 1 starts a batch, layer 2 joins it; a module
            // whose release failed (then triggered again by hand) is not packed.
            Publish(new ProcessContext { Barcode = "BC-FULL-01", TrayNo = 1, Layer = 1, VirtualId = 11 }, ProcessEventType.UploadCompleteProcess);
            Publish(new ProcessContext { Barcode = "BC-FULL-01", TrayNo = 1, Layer = 1, VirtualId = 11, ReleaseModule = true }, ProcessEventType.UploadCompleteProcess);
            // One row although two contexts were published, because the first lacked
            // ReleaseModule.
            Assert.True(Until(() => db.Queryable<BarcodeRecord>().Count() == 1));
            Publish(new ProcessContext { Barcode = "BC-FULL-02", TrayNo = 1, Layer = 2, VirtualId = 12, ReleaseModule = true }, ProcessEventType.UploadCompleteProcess);
            Assert.True(Until(() => db.Queryable<BarcodeRecord>().Count() == 2));
            var rows = db.Queryable<BarcodeRecord>().OrderBy(m => m.Id).ToList();
            Assert.Equal(new[] { ("BC-FULL-01", 1, 1, 11), ("BC-FULL-02", 1, 2, 12) }, rows.Select(r => (r.Barcode, r.TrayNo, r.Layer, r.VirtualId)));
            Assert.NotEmpty(rows[0].BatchNo);
            // Layer 2 joins the batch that layer 1 started, so both rows share one non-empty
            // BatchNo.
            Assert.Equal(rows[0].BatchNo, rows[1].BatchNo);
            // Released again before its tray is sent, a barcode is not stored twice.
            Publish(new ProcessContext { Barcode = "BC-FULL-02", TrayNo = 1, Layer = 2, VirtualId = 12, ReleaseModule = true }, ProcessEventType.UploadCompleteProcess);
            Assert.True(Until(() => { lock (LogLines) return LogLines.Any(l => l?.Contains("条码重复条码[BC-FULL-02]") == true); }));
            // The pause gives a wrongly stored duplicate time to appear before the count is
            // checked.
            Thread.Sleep(300);
            Assert.Equal(2, db.Queryable<BarcodeRecord>().Count());

            // The packing tray 1 is full (2 of 2): its batch is posted; an empty answer keeps the rows for the next report.
            Plc.Registers[Tray1Act] = 2;
            // Two or more posts show that, after the empty reply, the full tray was sent again on
            // a later report.
            Assert.True(Until(() => { lock (posts) return posts.Count >= 2; }));
            Assert.All(db.Queryable<BarcodeRecord>().ToList(), r => Assert.Equal(0, r.IsSent));
            // A reply carrying Data.Pallet_nbr is what marks the rows sent and stamps them with
            // PAL-9.
            MesServer.Handler = (path, body) => { lock (posts) posts.Add((path, body)); return "{\"Data\":{\"Pallet_nbr\":\"PAL-9\"}}"; };
            Assert.True(Until(() => db.Queryable<BarcodeRecord>().ToList().All(r => r.IsSent == 1)));
            Assert.All(db.Queryable<BarcodeRecord>().ToList(), r => Assert.Equal("PAL-9", r.PalletNbr));
            // posts[0] is the first full-tray attempt. It goes to /mes/full with WksId W1 and
            // lists the batch's barcodes in order under SerialNbr.
            var request = JObject.Parse(posts[0].Body);
            Assert.Equal(("/mes/full", "W1"), (posts[0].Path, (string)request["WksId"]!));
            Assert.Equal(new[] { "BC-FULL-01", "BC-FULL-02" }, request["SerialNbr"]!.Select(s => (string)s!));
        }
        finally
        {
            (Plc.Registers[Tray1Act], Plc.Registers[Tray1Max]) = (0, 10);
        }
    }

    [Fact]
    public void FullTray_AFullTrayThatNoTrayListHolds_IsNoPackingTray_AndRaisesNoUnhandledError()
    {
        var posts = new List<string>();
        MesServer.Handler = (path, _) => { lock (posts) posts.Add(path); return ""; };
        Counts();
        var caught = new Caught();
        var previous = SynchronizationContext.Current;
        // Installed around Publish so that an exception escaping an async void handler started on
        // this thread is recorded in caught.Errors instead of surfacing on the thread pool.
        SynchronizationContext.SetSynchronizationContext(caught);
        try
        {
            // Tray 3 full: above MaxTrays (2), and machine 2's list holds tray 2 only.
            PrismProvider.EventAggregator.GetEvent<GradingEvent>().Publish(new List<TrayInfo> { new() { TrayNo = 3, ActCount = 2, MaxCount = 2 } });
        }
        finally
        {
            // Restored in finally, so that even if Publish throws, later code on this thread runs
            // under its earlier context.
            SynchronizationContext.SetSynchronizationContext(previous);
        }
        Assert.Empty(caught.Errors);
        // No /mes/full post, because tray 3 is not treated as a packing tray.
        Assert.DoesNotContain("/mes/full", posts);
    }

    /// <summary>Where an async handler started on this thread hands an exception it did not catch.</summary>
    private sealed class Caught : SynchronizationContext
    {
        /// <summary>
        /// Filled under a lock, since callbacks may be posted from more than one thread.
        /// </summary>
        public readonly List<Exception> Errors = new();

        /// <summary>
        /// Runs each posted callback inline on the posting thread and records whatever it throws
        /// instead of letting it propagate.
        /// </summary>
        public override void Post(SendOrPostCallback d, object? state)
        {
            try { d(state); }
            catch (Exception e) { lock (Errors) Errors.Add(e); }
        }
    }
}
