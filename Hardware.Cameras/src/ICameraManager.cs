/*
 * Contract for three camera slots, each with its own camera property, initialized flag and grab
 * event. Trigger and Close default to 未定义, which CameraPosition documents as all cameras.
 * SetGrabEvent attaches a handler by position.
 */
namespace Hardware.Cameras
{
    /// <summary>
    /// 管理三台相机：初始化、触发、关闭与抓图回调
    /// </summary>
    public interface ICameraManager
    {
        ICamera? Camera1 { get; set; }
        ICamera? Camera2 { get; set; }
        ICamera? Camera3 { get; set; }

        bool Initialized1 { get; }
        bool Initialized2 { get; }
        bool Initialized3 { get; }

        event Action<Mono8Photo>? OnGrabbed1;
        event Action<Mono8Photo>? OnGrabbed2;
        event Action<Mono8Photo>? OnGrabbed3;

        List<string>? GetCameraIds();

        bool Init(CameraConfig? config1, CameraConfig? config2, CameraConfig? config3);

        bool Trigger(CameraPosition cameraIndex = CameraPosition.未定义);

        void Close(CameraPosition cameraIndex = CameraPosition.未定义);

        void SetGrabEvent(CameraPosition cameraIndex, Action<Mono8Photo> grabAction);
    }
}
