/*
 * Drives whole module cycles through the flow line against simulated PLC registers, an MES
 * endpoint and a scan gun. An arrival sets InPosition, and the loop reads a barcode from the PLC
 * or the scanner. It may then ask MES for a tray and stops at the grading page, where Grade
 * publishes FeedbackProcess with what that page would send. The cycle then writes the six
 * registers from VirId to Release and stores a BarcodeRecord. The loop and the fixtures live
 * across tests, so each test first resets the registers, the barcode table and the tray counts,
 * and turns MES or scanner flags back off in finally.
 */
using Application.Share.Models;
using Application.Share.Types;
using Cores.Ioc;
using Newtonsoft.Json.Linq;
using Prirelin.Net.Entities.Records;
using Xunit;
using static Application.FlowLine.Tests.Line;

namespace Application.FlowLine.Tests;

public class CycleTests
{
    /// <summary>
    /// What the grading page publishes for the module: its handler (IngredientViewModel) names MessageBox and cannot
    /// be compiled on Linux, so the test hands on its result: the next virtual id, the tray (MES's; for a read barcode the
    /// first not full, tray 1, whatever tray the loop's context still holds), the layer after the tray's count (tray 1
    /// holds 4, tray 2 holds 3), that layer's ingredient.
    /// </summary>
    private static void Grade(ProcessContext context, int virtualId)
    {
        if (context.CurrentEvent != ProcessEventType.GradingProcess) context.TrayNo = 1;
        (context.VirtualId, context.Layer) = (virtualId, context.TrayNo == 1 ? 5 : 4);
        (context.IngredientAngle, context.IngredientFlip, context.IngredientRotate) = ("11", "1", "0");
        // Publishing the same context object at FeedbackProcess resumes the cycle, and the
        // register values checked later come from the fields set just above.
        Publish(context, ProcessEventType.FeedbackProcess);
    }

    [Fact]
    public void Cycle_WithMesOff_RunsFromArrivalToRelease()
    {
        Leave();
        var read = Steps(ProcessEventType.ReadBarcodeProcess);
        var done = Steps(ProcessEventType.UploadCompleteProcess);
        // Empties the barcode table so that Count() == 1 below can only mean this cycle's row.
        PrismProvider.DB.Deleteable<BarcodeRecord>().Where(m => m.Id > 0).ExecuteCommand();
        // Sets the tray counts, tray 1 at 4 and tray 2 at 3, that Grade's layer choice and the
        // expected layers depend on.
        MesTests.Counts();
        // Zeroes the six registers from VirId through Release, so the comparison below sees only
        // what this cycle writes.
        Array.Clear(Plc.Registers, VirId, 6);
        // Cleared so that the log match below can only come from this cycle.
        lock (LogLines) LogLines.Clear();

        Plc.SetText(Barcode, "BC-CYCL-01");
        Plc.Registers[InPosition] = 1;
        Assert.True(Until(() => read.Count == 1));
        Assert.Equal("BC-CYCL-01", read[0].Barcode);
        // The read barcode reaches the grading page: the loop logs why its handler could not run here.
        Assert.True(Until(() => { lock (LogLines) return LogLines.Any(m => m.Contains("PresentationFramework")); }));
        Grade(read[0], 21);

        Assert.True(Until(() => done.Count == 1));
        // Read in order as virtual id 21, tray 1, angle 11, flip 1, rotate 0 and release 1,
        // matching the values Grade set.
        Assert.Equal(new ushort[] { 21, 1, 11, 1, 0, 1 }, Plc.Registers[VirId..(Release + 1)]);
        Assert.True(done[0].ReleaseModule);
        Assert.True(Until(() => PrismProvider.DB.Queryable<BarcodeRecord>().Count() == 1));
        var row = PrismProvider.DB.Queryable<BarcodeRecord>().First();
        // Layer 5 because tray 1 held 4 when the read barcode context was graded.
        Assert.Equal(("BC-CYCL-01", 1, 5, 21), (row.Barcode, row.TrayNo, row.Layer, row.VirtualId));
        Leave();
    }

    [Fact]
    public void Cycle_WithMesOn_RunsFromArrivalThroughMesToRelease()
    {
        Leave();
        var graded = Steps(ProcessEventType.GradingProcess);
        var done = Steps(ProcessEventType.UploadCompleteProcess);
        var posts = new List<string>();
        // MES offers only tray "2", so the graded context arrives with TrayNo 2 and Grade gives it
        // layer 4, since tray 2 holds 3.
        MesServer.Handler = (_, body) => { lock (posts) posts.Add(body); return MesTests.Answer("2"); };
        PrismProvider.DB.Deleteable<BarcodeRecord>().Where(m => m.Id > 0).ExecuteCommand();
        MesTests.Counts();
        Array.Clear(Plc.Registers, VirId, 6);
        Project.MesRequestEnabled = true;
        try
        {
            Plc.SetText(Barcode, "BC-CYCL-02");
            Plc.Registers[InPosition] = 1;
            Assert.True(Until(() => graded.Count == 1));
            // posts[0] is the MES tray request, and its serialNbr must be the barcode the PLC
            // showed.
            Assert.Equal("BC-CYCL-02", (string)JObject.Parse(posts[0])["serialNbr"]!);
            Assert.Equal(("BC-CYCL-02", 2), (graded[0].Barcode, graded[0].TrayNo));
            Grade(graded[0], 22);

            Assert.True(Until(() => done.Count == 1));
            Assert.Equal(new ushort[] { 22, 2, 11, 1, 0, 1 }, Plc.Registers[VirId..(Release + 1)]);
            Assert.True(Until(() => PrismProvider.DB.Queryable<BarcodeRecord>().Count() == 1));
            var row = PrismProvider.DB.Queryable<BarcodeRecord>().First();
            Assert.Equal(("BC-CYCL-02", 2, 4), (row.Barcode, row.TrayNo, row.Layer));
            Leave();
        }
        finally
        {
            // Turned off in finally so that a failed assertion does not leave MES requests on for
            // later tests.
            Project.MesRequestEnabled = false;
        }
    }

    [Fact]
    public void ScannerMode_ReadsTheScannerOnArrival_RetriesANoRead_AndTheScannedBarcodeGoesOnToMes()
    {
        Leave();
        // With MES off, the scanned barcode is observed on PlateFinished contexts.
        var scanned = Steps(ProcessEventType.PlateFinished);
        var graded = Steps(ProcessEventType.GradingProcess);
        var posts = new List<string>();
        MesServer.Handler = (_, body) => { lock (posts) posts.Add(body); return MesTests.Answer("1"); };
        MesTests.Counts();
        lock (ScanGun.Commands) ScanGun.Commands.Clear();
        Project.ScannerEnabled = true;
        try
        {
            // The first reading is NoRead, so the module needs a second trigger, and each trigger
            // shows up as one LON command.
            lock (ScanGun.Readings) { ScanGun.Readings.Enqueue("NoRead"); ScanGun.Readings.Enqueue("SC-0000001"); }
            Plc.Registers[InPosition] = 1;
            Assert.True(Until(() => scanned.Count == 1));
            Assert.Equal("SC-0000001", scanned[0].Barcode);
            lock (ScanGun.Commands) Assert.Equal(new[] { "LON", "LON" }, ScanGun.Commands);
            Leave();

            Project.MesRequestEnabled = true;
            // MES is on now and answers "1", so the context goes to tray 1; posts.Single confirms
            // one request in the whole test, because the first cycle ran with MES off.
            lock (ScanGun.Readings) ScanGun.Readings.Enqueue("SC-0000002");
            Plc.Registers[InPosition] = 1;
            Assert.True(Until(() => graded.Count == 1));
            Assert.Equal(("SC-0000002", 1), (graded[0].Barcode, graded[0].TrayNo));
            Assert.Equal("SC-0000002", (string)JObject.Parse(posts.Single())["serialNbr"]!);
            Leave();

            // A scanner that stays silent: ScannerTrialCount reads, each ScannerTimeout long, and the module waits.
            lock (ScanGun.Commands) ScanGun.Commands.Clear();
            Plc.Registers[InPosition] = 1;
            // With the reading queue empty, two LON commands means every trial has been used up;
            // the sleep and the unchanged counts (2, 1) show that no further step started.
            Assert.True(Until(() => { lock (ScanGun.Commands) return ScanGun.Commands.Count == 2; }));
            Thread.Sleep(1500);
            Assert.Equal((2, 1), (scanned.Count, graded.Count));
            Leave();
        }
        finally
        {
            (Project.ScannerEnabled, Project.MesRequestEnabled) = (false, false);
        }
    }
}
