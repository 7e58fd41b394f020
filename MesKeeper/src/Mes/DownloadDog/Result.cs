/*
 * Describes one finished download: the item, whether it succeeded, an error message on failure,
 * the local path and a Moment set to the local time at construction.
 */
using System;
using Apewer;

namespace MesKeeper.Mes.DownloadDog
{
    internal class Result
    {
        public Item Item { get; set; }

        /// <summary>
        /// 是否下载成功。
        /// </summary>
        public bool Success { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// 下载到本地的文件路径。
        /// </summary>
        public string LocalPath { get; set; }

        /// <summary>
        /// 下载完成的时间。
        /// </summary>
        public DateTime Moment { get; set; }

        public Result()
        {
            Moment = DateTime.Now;
        }
    }
}
