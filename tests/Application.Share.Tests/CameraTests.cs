/*
 * Tests the camera side of the shared station. The first test stores a project with three camera
 * slots (slot 2 disabled) and reloads it, listens for per-slot state events and log lines, and
 * loads the photo machine module through a module manager. It checks which cameras were built and
 * what they reported when no device answers. It then clears the project and checks what the
 * machine manager logs. The second test registers only the photo machine module's types in a bare
 * container and checks that its image service stitches two images side by side.
 */
using Application.Share.Events;
using Application.Share.Models;
using Application.Share.Prisms;
using Application.Share.Types;
using Core.ImageTools;
using Cores.Ioc;
using Hardware.Cameras;
using Hardware.Cameras.HK.None;
using Hardware.PhotoMachine;
using Hardware.PhotoMachine.Services;
using OpenCvSharp;
using Prirelin.Net.Entities.Projects;
using Prism.Events;
using Prism.Modularity;
using Prism.Unity;
using Xunit;

namespace Application.Share.Tests;

public class CameraTests
{
    [Fact]
    public void CameraStartUp_FromTheProject_ReportsEachEnabledCameraThatIsNotFoundOffline_AndSkipsADisabledOne()
    {
        var container = Station.Container;
        var db = PrismProvider.DB;
        // Every project is deleted first so the enabled one inserted next is the only row the
        // project loader can pick up; the database client is shared by all tests in the process.
        db.Deleteable<ProjectConfig>().Where(m => m.Id > 0).ExecuteCommand();
        db.Insertable(new ProjectConfig
        {
            ProjectName = "cameras", IsEnabled = true, Camera1Width = 640, Camera1Height = 480,
            Camera1Enabled = true, Camera1Name = "Top-00123",
            Camera2Enabled = false, Camera2Name = "Side-00124",
            Camera3Enabled = true, Camera3Name = "00125",
        }).ExecuteCommand();
        // The cached project is reloaded before the modules start, so the cameras are built from
        // this row rather than from whatever an earlier test left.
        ProjectInfo.OnUpdateProject();

        // The camera status panel's subscriptions.
        var states = new List<string>();
        var ea = PrismProvider.EventAggregator;
        // Each subscription keeps its handler alive, runs it on the publishing thread and filters
        // one slot, so states is complete when LoadModule returns; the slot prefix lets one list
        // check both slot and order.
        ea.GetEvent<StateEvent>().Subscribe(a => states.Add("1 " + a.State), ThreadOption.PublisherThread, true, a => a.StateName == StateNameType.CameraState1);
        ea.GetEvent<StateEvent>().Subscribe(a => states.Add("2 " + a.State), ThreadOption.PublisherThread, true, a => a.StateName == StateNameType.CameraState2);
        ea.GetEvent<StateEvent>().Subscribe(a => states.Add("3 " + a.State), ThreadOption.PublisherThread, true, a => a.StateName == StateNameType.CameraState3);
        var logs = new List<string?>();
        ea.GetEvent<LogEvent>().Subscribe(l => logs.Add(l.Message), true);

        var catalog = new ModuleCatalog();
        catalog.AddModule(typeof(CamerasHkModule));
        catalog.AddModule(typeof(PhotoMachineModule));
        new ModuleManager(catalog, container).LoadModule("PhotoMachineModule");

        var cameras = container.Resolve<ICameraManager>();
        Assert.NotNull(cameras.Camera1);
        // The disabled slot gets no camera object; the enabled slots do, even though no device was
        // found, and their Initialized flags report the failure.
        Assert.Null(cameras.Camera2);
        Assert.NotNull(cameras.Camera3);
        Assert.False(cameras.Initialized1 || cameras.Initialized3);
        // Only the two enabled slots publish a state; slot 2 publishes nothing.
        Assert.Equal(new[] { "1 掉线", "3 掉线" }, states);
        Assert.Contains("【相机1】失败:【Top-00123】初始化失败, 未查询到相机", logs);
        Assert.Contains("【相机3】失败:【00125】初始化失败, 未查询到相机", logs);
        Assert.Equal("海康相机初始化结果:失败", logs.Last());

        // With no project left, the reloaded cache is empty, and UpdateProject logs that it cannot
        // initialise cameras instead of building any.
        db.Deleteable<ProjectConfig>().Where(m => m.Id > 0).ExecuteCommand();
        ProjectInfo.OnUpdateProject();
        container.Resolve<MachineManager>().UpdateProject();
        Assert.Equal("项目为空，无法初始化相机", logs.Last());
    }

    [Fact]
    public void ImageService_AsThePhotoMachineModuleRegistersIt_StitchesTwoImagesSideBySide()
    {
        // A fresh container with nothing else registered shows that the module's RegisterTypes
        // alone is enough to resolve IImageService.
        var container = new UnityContainerExtension();
        new PhotoMachineModule().RegisterTypes(container);
        var path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.png");
        // Mat takes rows before columns: 400×120 and 300×80.
        var images = new List<Mat> { new Mat(400, 120, MatType.CV_8UC1, new Scalar(30)), new Mat(300, 80, MatType.CV_8UC1, new Scalar(200)) };

        Assert.True(container.Resolve<IImageService>().WriteImagesToOne(images, "BC-0001", path));

        using var written = Cv2.ImRead(path, ImreadModes.Grayscale);
        // The width is the sum of the columns (120 + 80 = 200) and the height is the taller
        // image's 400 rows, with no extra rows for the remark.
        Assert.Equal((200, 400), (written.Cols, written.Rows));
        // At takes row then column: column 5 lies in the first image (columns 0–119) and column
        // 150 lies in the second (columns 120–199).
        Assert.Equal(30, written.At<byte>(5, 5));
        Assert.Equal(200, written.At<byte>(5, 150));
        File.Delete(path);
    }
}
