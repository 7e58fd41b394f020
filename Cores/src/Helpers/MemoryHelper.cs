namespace Cores.Helpers
{
    public static class MemoryHelper
    {
        /// <summary>
        /// Copies count bytes from src to dest.
        /// </summary>
        public static unsafe void CopyMemory(IntPtr dest, IntPtr src, int count)
        {
            Buffer.MemoryCopy(src.ToPointer(), dest.ToPointer(), count, count);
        }
    }
}
