using Application.Main.ViewModels;
using Application.Share.Events;
using Application.Share.Models;
using Application.Share.Types;
using Cores.Ioc;
using Prism.Events;
using Xunit;

namespace Application.Main.Tests;

public class ToolbarTests
{
    [Fact]
    public void ScanButtons_PublishTheStepsTheirSubscribersTake_ASecondTriggerIsRefused_AndTheProjectButtonOpensProjectView()
    {
        var toolbar = Start.Container.Resolve<FunctionViewModel>();
        var ea = PrismProvider.EventAggregator;
        var steps = new List<ProcessEventType>();
        var logs = new List<string?>();
        // The subscribers' filters: the flow line's poll loop takes ManualTriggerProcess (Application FlowLineManager), the
        // grading calculation takes PlateFinished with MES off (Application.GradingModule IngredientViewModel).
        ea.GetEvent<ProcessEvent>().Subscribe(c => steps.Add(c.CurrentEvent), ThreadOption.PublisherThread, true,
            c => c.CurrentEvent is ProcessEventType.ManualTriggerProcess or ProcessEventType.PlateFinished);
        ea.GetEvent<LogEvent>().Subscribe(l => logs.Add(l.Message), true);
        PrismProvider.ManulTriggerFlow = false;

        toolbar.ScannTriggerCommand.Execute(null);
        toolbar.ScannManulCommand.Execute(null);
        Assert.Equal(new[] { ProcessEventType.ManualTriggerProcess, ProcessEventType.PlateFinished }, steps);
        Assert.True(PrismProvider.ManulTriggerFlow);

        // Until the poll loop has taken the first trigger (it clears the flag), another one is refused.
        toolbar.ScannTriggerCommand.Execute(null);
        Assert.Equal(2, steps.Count);
        Assert.Equal("【触发流程】手动触发流程失败。。。", logs.Last());
        PrismProvider.ManulTriggerFlow = false;

        toolbar.ProjectCommand.Execute(null);
        Assert.Equal("ProjectView", Start.Dialogs.Shown.Last().Name);

        // The scan buttons show as the project's scanner setting says.
        ea.GetEvent<ScannFuncEvent>().Publish(false);
        Assert.False(toolbar.ShowScannFunction);
    }
}
