using System.Reflection;
using Application.GradingModule.ViewModels;
using Application.Share.Events;
using Application.Share.Prisms;
using Cores.Ioc;
using Prirelin.Net.Entities.Projects;
using Xunit;

namespace Application.Modules.Tests;

public class IngredientTests
{
    private static int Call(IngredientViewModel vm, string method, int a, int b)
        => (int)typeof(IngredientViewModel).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(vm, new object[] { a, b })!;

    /// <summary>
    /// The calculation itself is the ProcessEvent handler, which names MessageBox and so cannot run here; what runs
    /// around it: the project it works on, and the layer rules it calls.
    /// </summary>
    [Fact]
    public void Ingredient_LoadsTheEnabledProjectOnUpdate_AndItsLayerRulesWrapAtTheTraysMaxCount()
    {
        _ = Share.Tests.Station.Container;
        var db = PrismProvider.DB;
        db.Deleteable<ProjectConfig>().Where(m => m.Id > 0).ExecuteCommand();
        db.Deleteable<GradingTray>().Where(m => m.Id > 0).ExecuteCommand();
        ProjectInfo.OnUpdateProject();
        var vm = Share.Tests.Station.Container.Resolve<IngredientViewModel>();
        Assert.Null(vm.ProjectData);

        var project = db.Insertable(new ProjectConfig { ProjectName = "grading", IsEnabled = true }).ExecuteReturnEntity();
        foreach (var index in new[] { 2, 1 })
            db.Insertable(new GradingTray { ProjectConfigId = project.Id, DeviceIndex = 1, Index = index, Name = $"tray {index}" }).ExecuteCommand();
        PrismProvider.EventAggregator.GetEvent<UpdateProjectEvent>().Publish();
        Assert.Equal("grading", vm.ProjectData?.ProjectName);
        Assert.Equal(new[] { 1, 2 }, vm.ProjectData!.GradingTrays.Select(t => t.Index));

        // GetNextLayer(count, maxCount): the layer after count, wrapped once at maxCount; 0 = no wrapping.
        Assert.Equal(1, Call(vm, "GetNextLayer", 0, 5));
        Assert.Equal(5, Call(vm, "GetNextLayer", 4, 5));
        Assert.Equal(1, Call(vm, "GetNextLayer", 5, 5));
        Assert.Equal(8, Call(vm, "GetNextLayer", 7, 0));
        // GetNextQueueLayer(trayNo, maxCount): after the tray's queue count; a tray with no queue starts at 1.
        QueueGradingInfo.InitInfos(new Dictionary<int, int> { [1] = 4, [2] = 4 });
        QueueGradingInfo.ClearLineTrayInfo(1, 2, 4);
        QueueGradingInfo.ClearLineTrayInfo(2, 4, 4);
        Assert.Equal(3, Call(vm, "GetNextQueueLayer", 1, 4));
        Assert.Equal(1, Call(vm, "GetNextQueueLayer", 2, 4));
        Assert.Equal(1, Call(vm, "GetNextQueueLayer", 9, 4));
    }
}
