/*
 * Camera contract: init, close and trigger return success flags, and frames arrive through
 * OnGrabbed.
 */
namespace Hardware.Cameras
{
    /// <summary>
    /// 一台相机
    /// </summary>
    public interface ICamera
    {
        bool Initialized { get; }

        event Action<Mono8Photo>? OnGrabbed;

        bool Init();

        bool Close();

        bool Trigger();
    }
}
