/*
 * Initialized holds the last DoInit result, and a failed DoClose leaves it unchanged. Subclasses
 * raise frames only through InvokeOnGrabbed, because a derived class cannot invoke the event
 * directly.
 */
namespace Hardware.Cameras
{
    /// <summary>
    /// 相机基类：Init/Close 调用具体相机的 DoInit/DoClose 并记下初始化状态，抓到的图像经 InvokeOnGrabbed 发出
    /// </summary>
    public abstract class CameraBase : ICamera
    {
        protected CameraBase(CameraConfig? cameraConfig)
        {
            // The null-forgiving operator stores a null config as it is, so CameraConfig can be
            // null.
            CameraConfig = cameraConfig!;
        }

        public CameraConfig CameraConfig { get; }

        public bool Initialized { get; private set; }

        public event Action<Mono8Photo>? OnGrabbed;

        public bool Init()
        {
            Initialized = DoInit();
            return Initialized;
        }

        public bool Close()
        {
            var closed = DoClose();
            if (closed)
                Initialized = false;
            return closed;
        }

        public abstract bool DoInit();

        public abstract bool DoClose();

        public abstract bool Trigger();

        protected void InvokeOnGrabbed(Mono8Photo photo)
        {
            OnGrabbed?.Invoke(photo);
        }
    }
}
