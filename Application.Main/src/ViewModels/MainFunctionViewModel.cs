/*
 * Backs the main function view. On creation it fills eight regions with their views, starts a
 * one-second timer showing how long the view model has existed, and loads the current project.
 * UpdateProject pushes out the project's name, password and scanner setting, and it runs again on
 * every UpdateProjectEvent. A language change reformats the name and password from the last loaded
 * project, and the timer text picks up the new language on its next tick.
 */
using Prirelin.Net.Entities.Projects;
using Prirelin.Net.Entities.Queues;
using Prirelin.Net.Entities.Records;
using Prirelin.Net.Repositories;
using CommunityToolkit.Mvvm.ComponentModel;
using Cores.Helpers;
using Cores.Ioc;
using Cores.Languages;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Windows.Input;
using System.Windows.Threading;
using Application.Main.Views;

namespace Application.Main.ViewModels
{
    public class MainFunctionViewModel : ObservableObject
    {
        /// <summary>
        /// This is captured at construction, so the run time counts from when this view model was
        /// built, not from process start.
        /// </summary>
        private DateTime _startTime = DateTime.Now;

        private DispatcherTimer _timer = new DispatcherTimer();

        private string _runTime;
        public string RunTime
        {
            get => _runTime;
            set
            {
                if (string.Equals(_runTime, value, StringComparison.Ordinal)) return;
                _runTime = value;
                OnPropertyChanged(nameof(RunTime));
            }
        }


        private string _projectName = "无";
        public string ProjectName
        {
            get => _projectName;
            set
            {
                if (string.Equals(_projectName, value, StringComparison.Ordinal)) return;
                _projectName = value;
                OnPropertyChanged(nameof(ProjectName));
            }
        }
        private ProjectConfig _projectData;

        public ProjectConfig ProjectData
        {
            get { return _projectData; }
            set
            {
                if (object.Equals(_projectData, value)) return;
                _projectData = value;
                // Announcing LoadedEventCommand as well makes bindings fetch a new command after
                // each project change.
                OnPropertyChanged(nameof(LoadedEventCommand));
                OnPropertyChanged(nameof(ProjectData));
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private readonly ILanguageManager _languageManager;
        public MainFunctionViewModel(ILanguageManager languageManager)
        {
            #region 启动时默认打开子功能页面 

            //启动时默认打开日志功能
            //启动日志--》扫描功能--》分档功能--》流道功能--》原料功能
            PrismProvider.RegionManager.RequestNavigate("LogRegion", "LogFuncView");
            PrismProvider.RegionManager.RequestNavigate("ScannerRegion", "ScannerView");
            PrismProvider.RegionManager.RequestNavigate("GradingRegion", "GradingView");
            PrismProvider.RegionManager.RequestNavigate("FlowLineRegion", "FlowLineView");
            PrismProvider.RegionManager.RequestNavigate("IngredientRegion", "IngredientView");
            PrismProvider.RegionManager.RequestNavigate("RecordRegion", "RecordView");
            PrismProvider.RegionManager.RequestNavigate("HardwareRegion", "InitializeView");
            PrismProvider.RegionManager.RequestNavigate("QueueGradingRegion", "QueueGradingView");
            #endregion

            #region 使用计时器显示启动时间
            _timer.Tick += _timer_Tick;
            // DispatcherTimer ticks on the dispatcher thread, so RunTime can be set directly for
            // the UI.
            _timer.Interval = new TimeSpan(0, 0, 1);
            _timer.Start();
            #endregion

            UpdateProject();

            //菜单更新当前项目事件
            PrismProvider.EventAggregator.GetEvent<Share.Events.UpdateProjectEvent>().Subscribe(() =>
            {
                UpdateProject();
            });

            _languageManager = languageManager;

            //语言切换事件
            PrismProvider.EventAggregator.GetEvent<Cores.Events.SetLanguageEvent>().Subscribe(() =>
            {
                // With no project loaded, the name and password keep their last values. Otherwise
                // a missing ExtraProperty yields the built-in default here, where UpdateProject
                // leaves null, and manual grading treats the two alike.
                if (_projectData != null)
                {
                    // A blank name falls back to 无; for the password only the first colon splits,
                    // so "a:b:c" yields "b:c".
                    ProjectName = string.IsNullOrWhiteSpace(_projectData?.ProjectName)
                    ? "无"
                    : _projectData.ProjectName;

                    // ExtraProperty is expected as "key:password"; the text after the first colon
                    // is the password, and a value without a colon is the password itself.
                    PrismProvider.ProjectPassword = string.IsNullOrEmpty(_projectData?.ExtraProperty)
                        ? "P@ssword"
                        : _projectData.ExtraProperty[(_projectData.ExtraProperty.IndexOf(':') + 1)..];
                }
            });
        }

        /// <summary>
        /// 加载后执行
        /// </summary>
        public ICommand LoadedEventCommand
        {
            get
            {
                // Republishing when the view loads lets subscribers created after construction,
                // such as FunctionViewModel, still get the scanner setting.
                return new DelegateCommand<MainFunctionView>((view) =>
                {
                    if (ProjectData != null)
                    {
                        PrismProvider.EventAggregator.GetEvent<Share.Events.ScannFuncEvent>().Publish(ProjectData.ScannerEnabled);
                    }
                });
            }
        }

        /// <summary>
        /// After 1 day, 2 hours, 3 minutes and 4 seconds the text reads " 1天-2时-3分-4秒", with each
        /// unit looked up in the current language. Hours stays between 0 and 23 because whole days
        /// go to Days.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            // 获取当前时间与启动时间的差值
            TimeSpan elapsedTime = DateTime.Now - _startTime;

            // 格式化差值并更新 UI
            RunTime = $" {elapsedTime.Days}{_languageManager["天"]}-{elapsedTime.Hours}{_languageManager["时"]}-{elapsedTime.Minutes}{_languageManager["分"]}-{elapsedTime.Seconds}{_languageManager["秒"]}";
        }

        /// <summary>
        /// 更新辅助函数
        /// </summary>
        public void UpdateProject()
        {
            ProjectData = Share.Prisms.ProjectInfo.Project;  //更新当前项目
            if (ProjectData == null)
            {
                // When no current project exists, the enabled one is loaded; the name below is
                // that project's, or "无" when there is none.
                ProjectData = Share.Prisms.ProjectInfo.OnUpdateProject();
            }
            // ProjectData?. covers a null project, so the name becomes 无 when no project is found
            // or the name is blank.
            ProjectName = string.IsNullOrWhiteSpace(ProjectData?.ProjectName)
            ? "无"
            : ProjectData.ProjectName;
            // Manual grading asks for the loaded project's password (the text after the first
            // colon of "p:password") from its load on, not only after a language change.
            PrismProvider.ProjectPassword = string.IsNullOrEmpty(ProjectData?.ExtraProperty)
                ? null
                : ProjectData.ExtraProperty[(ProjectData.ExtraProperty.IndexOf(':') + 1)..];

            // Without a project nothing is published, so ShowScannFunction keeps its previous
            // value, which starts as true.
            if (ProjectData != null)
            {
                PrismProvider.EventAggregator.GetEvent<Share.Events.ScannFuncEvent>().Publish(ProjectData.ScannerEnabled);
            }
        }
    }
}
