/*
 * Wraps one unmanaged grayscale frame. The buffer is freed by UnmanagedArray2D's finalizer, not by
 * this class.
 */
using Cores.Models;

namespace Hardware.Cameras
{
    /// <summary>
    /// 一帧 8 位灰度图像
    /// </summary>
    public class Mono8Photo
    {
        public Mono8Photo(UnmanagedArray2D<Mono8> image)
        {
            Image = image;
        }

        public UnmanagedArray2D<Mono8> Image { get; }
    }
}
