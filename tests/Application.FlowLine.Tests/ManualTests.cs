using Application.Main.ViewModels;
using Application.Share.Events;
using Application.Share.Types;
using Cores.Ioc;
using Xunit;
using static Application.FlowLine.Tests.Line;

namespace Application.FlowLine.Tests;

public class ManualTests
{
    /// <summary>
    /// The toolbar (FunctionViewModel). Manual grading asks for the project password and the tray in dialogs (WPF
    /// windows) and then publishes ManulGradingEvent with the tray typed in: the test publishes that.
    /// </summary>
    [Fact]
    public void Toolbar_ManualTriggerReadsTheBarcodeOnceAndFreesTheFlag_ManualGradingGoesToTheGivenTray()
    {
        Leave();
        var read = Steps(ProcessEventType.ReadBarcodeProcess);
        var completed = Steps(ProcessEventType.CompletedProcess);
        var graded = Steps(ProcessEventType.GradingProcess);
        var toolbar = new FunctionViewModel();

        Plc.SetText(Barcode, "BC-MANU-01");
        toolbar.ScannTriggerCommand.Execute(null);
        Assert.True(Until(() => read.Count == 1));
        Assert.Equal("BC-MANU-01", read[0].Barcode);
        Assert.True(Until(() => !PrismProvider.ManulTriggerFlow));

        // The flag is free again: a second trigger is taken; with no barcode address it ends the cycle.
        var address = Project.BarcodeAddress;
        Project.BarcodeAddress = "";
        try
        {
            toolbar.ScannTriggerCommand.Execute(null);
            Assert.True(Until(() => completed.Count == 1));
        }
        finally
        {
            Project.BarcodeAddress = address;
        }
        Assert.Single(read);

        PrismProvider.EventAggregator.GetEvent<ManulGradingEvent>().Publish(2);
        Assert.True(Until(() => graded.Count == 1));
        Assert.Equal((PrismProvider.LanguageManager["手动分档"], 2), (graded[0].Barcode, graded[0].TrayNo));
    }
}
