using System.Runtime.InteropServices;

namespace Cores.Models
{
    /// <summary>
    /// A width × height buffer of T in unmanaged memory, freed with the object.
    /// </summary>
    public class UnmanagedArray2D<T> where T : unmanaged
    {
        public UnmanagedArray2D(int width, int height, bool clear)
        {
            Width = width;
            Height = height;
            Length = width * height;
            Header = Marshal.AllocHGlobal(Length * Marshal.SizeOf<T>());
            if (clear)
            {
                unsafe { new Span<byte>(Header.ToPointer(), Length * Marshal.SizeOf<T>()).Clear(); }
            }
        }

        ~UnmanagedArray2D()
        {
            Marshal.FreeHGlobal(Header);
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// Number of elements.
        /// </summary>
        public int Length { get; }

        public IntPtr Header { get; }
    }
}
