/*
 * Immutable camera settings: the constructor sets the id, image size and position once, and the
 * properties only read them. CameraId may be null.
 */
namespace Hardware.Cameras
{
    /// <summary>
    /// 相机配置：相机 Id（"自定义名-序列号" 或序列号）、图像宽高与位置
    /// </summary>
    public class CameraConfig
    {
        public CameraConfig(string? cameraId, int width, int height, CameraPosition position)
        {
            CameraId = cameraId;
            Width = width;
            Height = height;
            Position = position;
        }

        public string? CameraId { get; }

        public int Width { get; }

        public int Height { get; }

        public CameraPosition Position { get; }
    }
}
