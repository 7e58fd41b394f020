/*
 * Writes a sorting position by opening a Process, writing the position and then the completion
 * signal in that order, and disposing the Process afterward.
 */
using Apewer;

namespace MesKeeper.Eap.Sorting
{
    /// <summary>
    /// 下发指令和调整参数。
    /// </summary>
    public sealed class Command
    {
        /// <summary>
        /// 写入分档的档位。
        /// </summary>
        /// <param name="position">档位编码。</param>
        public static void WritePosition(int position)
        {
            Logger.Write("EapSorting", "WritePosition", $"Position = {position}");
            using (var process = new Process())
            {
                process.WritePosition(position);
                process.WriteComplete();
            }
        }
    }
}
