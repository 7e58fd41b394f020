/*
 * Checks the camera status panel's view model against camera state reports on the shared test
 * station. The first test stores a project with cameras 1 and 3 enabled, refreshes the project
 * info, builds the panel, then loads the camera modules so their reports reach it. The second test
 * publishes StateEvent reports directly. Together they pin down which reports change a camera's
 * state and time, and which leave them.
 */
using Application.Images.ViewModels;
using Application.Share.Events;
using Application.Share.Models;
using Application.Share.Prisms;
using Application.Share.Types;
using Cores.Ioc;
using Hardware.Cameras.HK.None;
using Hardware.PhotoMachine;
using Prirelin.Net.Entities.Projects;
using Prism.Modularity;
using Xunit;

namespace Application.Views.Tests;

/// <summary>
/// The camera status panel (CameraView's view model, built by the container as the view's AutoWire does)
/// fed by the cameras as the start loads their modules, on the Share tests' station.
/// </summary>
public class CameraPanelTests
{
    [Fact]
    public void CameraPanel_ShowsEachCamerasStateAsTheCamerasReportIt()
    {
        var container = Share.Tests.Station.Container;
        PrismProvider.DB.Insertable(new ProjectConfig
        {
            ProjectName = "panel", IsEnabled = true, Camera1Width = 640, Camera1Height = 480,
            Camera1Enabled = true, Camera1Name = "Top-00123", Camera3Enabled = true, Camera3Name = "00125",
        }).ExecuteCommand();
        ProjectInfo.OnUpdateProject();
        // Resolved before the modules load, so the panel already exists when the cameras report.
        var panel = container.Resolve<CameraViewModel>();

        var catalog = new ModuleCatalog();
        catalog.AddModule(typeof(CamerasHkModule));
        catalog.AddModule(typeof(PhotoMachineModule));
        new ModuleManager(catalog, container).LoadModule("PhotoMachineModule");

        // Cameras 1 and 3 are enabled and not found: offline, with the time it was seen; camera 2 is off.
        Assert.Equal(("掉线", "等待", "掉线"), (panel.State1, panel.State2, panel.State3));
        // The report's time must parse and lie within a minute of now.
        Assert.True(DateTime.TryParse(panel.DateTime1Str, out var seen) && (DateTime.Now - seen).TotalMinutes < 1);
        Assert.Equal("", panel.DateTime2Str);
        Assert.NotEqual("", panel.DateTime3Str);
    }

    [Fact]
    public void CameraPanel_KeepsItsStateOnAnEmptyReport_AndAClearWithAStateResetsAllThree()
    {
        // Touching the station builds the container and sets PrismProvider, whose event aggregator
        // the panel made with new relies on.
        _ = Share.Tests.Station.Container;
        var panel = new CameraViewModel();
        var state = PrismProvider.EventAggregator.GetEvent<StateEvent>();
        state.Publish(new StateEventArg { StateName = StateNameType.CameraState2, State = "在线" });
        state.Publish(new StateEventArg { StateName = StateNameType.CameraState2, State = "" });
        Assert.Equal("在线", panel.State2);
        var time = panel.DateTime2Str;
        Assert.NotEqual("", time);

        // A clear with an empty State leaves state and time as they were; only the clear with a
        // State below resets all three.
        state.Publish(new StateEventArg { StateName = StateNameType.CameraClear, State = "" });
        Assert.Equal(("在线", time), (panel.State2, panel.DateTime2Str));

        state.Publish(new StateEventArg { StateName = StateNameType.CameraClear, State = "1" });
        Assert.Equal(("等待", "等待", "等待"), (panel.State1, panel.State2, panel.State3));
        Assert.Equal(("", "", ""), (panel.DateTime1Str, panel.DateTime2Str, panel.DateTime3Str));
    }
}
