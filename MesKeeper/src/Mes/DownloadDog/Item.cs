using System;

namespace MesKeeper.Mes.DownloadDog
{
    /// <summary>
    /// Replace defaults to true so that items built from JSON without the field overwrite existing
    /// files.
    /// </summary>
    [Serializable]
    internal class Item
    {
        /// <summary>
        /// 下载地址。
        /// <para>下载该地址的文件。</para>
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 本地路径。
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// 文件大小。
        /// <para>单位为字节。</para>
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// 如果下载目标已经存在，是否执行替换操作。
        /// </summary>
        public bool Replace { get; set; }

        public Item()
        {
            Replace = true;
        }
    }
}
