/*
 * Blocks the calling thread for the given number of milliseconds.
 */
using System.Threading;

namespace WellaVia
{
    /// <summary>
    /// 通用辅助方法（在WellaVia命名空间内优先于全局的Extensions）
    /// </summary>
    public static class Extensions
    {
        public static void Sleep(int ms)
        {
            Thread.Sleep(ms);
        }
    }
}
