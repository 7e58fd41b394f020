/*
 * A one-byte grayscale pixel with sequential layout and a fixed size of 1.
 */
namespace Cores.Models
{
    /// <summary>
    /// 8 位灰度像素
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 1)]
    public struct Mono8
    {
        public byte Value;
    }
}
