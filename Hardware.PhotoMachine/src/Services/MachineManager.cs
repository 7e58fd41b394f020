/*
 * Sets up the cameras from the current project's settings when constructed, and closes them when
 * the application-close event is published. The project is copied into a ProjectConfig, with a
 * second attempt through ProjectInfo.OnUpdateProject when the first copy is null. Each enabled
 * camera gets a config, and each disabled one passes null to the camera manager's Init.
 */
using System.Threading.Tasks;
using Application.Share.Events;
using Application.Share.Loggers;
using Application.Share.Prisms;
using Prirelin.Net.Entities.Projects;
using Cores.Ioc;
using Hardware.Cameras;
using Prism.Events;
using Mapster;

namespace Hardware.PhotoMachine.Services
{
    [ExportedService(AutoIntilize = true)]
    public class MachineManager
    {
        private readonly ICameraManager _cameraManager;


        private ProjectConfig _project;

        public MachineManager(ICameraManager cameraManager)
        {
            _cameraManager = cameraManager;
            UpdateProject();

            PrismProvider.EventAggregator.GetEvent<CloseAppEvent>().Subscribe(res =>
            {
                // The null-conditional call skips the close when no camera manager was supplied.
                _cameraManager?.Close();
            });
        }

        public void UpdateProject()
        {
            // This blocks the calling thread, including the constructor, for one second before the
            // project is read.
            Task.Delay(1000).Wait();

            _project = ProjectInfo.Project.Adapt<ProjectConfig>();
            if (_project is null)
            {
                _project = ProjectInfo.OnUpdateProject().Adapt<ProjectConfig>();
                if (_project is null)
                {
                    LoggerService.LoggerInfo("项目为空，无法初始化相机");
                    // The cameras are left uninitialized and _project stays null.
                    return;
                }
            }

            CameraConfig config1 = _project.Camera1Enabled ? new CameraConfig(_project.Camera1Name, _project.Camera1Width, _project.Camera1Height, CameraPosition.Left) : null;
            CameraConfig config2 = _project.Camera2Enabled ? new CameraConfig(_project.Camera2Name, _project.Camera1Width, _project.Camera1Height, CameraPosition.Left) : null;
            CameraConfig config3 = _project.Camera3Enabled ? new CameraConfig(_project.Camera3Name, _project.Camera1Width, _project.Camera1Height, CameraPosition.Left) : null;

            bool init = _cameraManager.Init(config1, config2, config3);
            LoggerService.LoggerInfo($"海康相机初始化结果:{(init ? "成功" : "失败")}");
        }
    }
}
