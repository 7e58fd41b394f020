using System.Reflection;
using System.Runtime.CompilerServices;
using Application.Main.ViewModels;
using Application.Share.Prisms;
using Cores.Enums;
using Cores.Ioc;
using Cores.Languages;
using Prirelin.Net.Entities.Projects;
using Xunit;

namespace Application.Main.Tests;

public class RunTimeTests
{
    /// <summary>
    /// MainFunctionViewModel's constructor builds a DispatcherTimer (WPF) and cannot run here. The timer calls
    /// _timer_Tick every second: the view model is made without its constructor, given the start time and the
    /// language manager its constructor keeps, and ticked as the timer does.
    /// </summary>
    [Fact]
    public void RunTimeCounter_ShowsTheTimeSinceTheMainTabOpened_InTheChosenLanguage()
    {
        var languages = Start.Container.Resolve<ILanguageManager>();
        var page = (MainFunctionViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainFunctionViewModel));
        var fields = BindingFlags.NonPublic | BindingFlags.Instance;
        typeof(MainFunctionViewModel).GetField("_startTime", fields)!.SetValue(page, DateTime.Now - new TimeSpan(1, 2, 3, 4));
        typeof(MainFunctionViewModel).GetField("_languageManager", fields)!.SetValue(page, languages);
        void Tick() => typeof(MainFunctionViewModel).GetMethod("_timer_Tick", fields)!.Invoke(page, new object?[] { null, EventArgs.Empty });

        Tick();
        Assert.Equal(" 1天-2时-3分-4秒", page.RunTime);

        languages.Set(LanguageType.EN);
        try
        {
            Tick();
            Assert.Equal(" 1d-2h-3min-4s", page.RunTime);
        }
        finally
        {
            languages.Set(LanguageType.CN);
        }
    }

    /// <summary>UpdateProject, which the page runs when it is made and on every UpdateProjectEvent.</summary>
    [Fact]
    public void ProjectLoad_ShowsTheProjectsName_AndManualGradingAsksForItsPassword()
    {
        _ = Start.Container;
        var project = typeof(ProjectInfo).GetProperty(nameof(ProjectInfo.Project))!;
        var before = project.GetValue(null);
        project.SetValue(null, new ProjectConfig { ProjectName = "main", ExtraProperty = "p:s3cret" });
        try
        {
            var page = (MainFunctionViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainFunctionViewModel));
            page.UpdateProject();
            Assert.Equal(("main", "s3cret"), (page.ProjectName, PrismProvider.ProjectPassword));
        }
        finally
        {
            project.SetValue(null, before);
            PrismProvider.ProjectPassword = null;
        }
    }
}
