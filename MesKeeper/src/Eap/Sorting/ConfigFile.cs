using System;
using Apewer;

namespace MesKeeper.Eap.Sorting
{
    /// <summary>
    /// 分档机程序配置文件。
    /// </summary>
    public sealed class ConfigFile
    {
        private const string FileName = "EapSorting.json";

        /// <summary>
        /// 载入配置文件。
        /// </summary>
        public static ConfigFile Load()
        {
            var path = StorageUtility.CombinePath(RuntimeUtility.ApplicationPath, FileName);
            var data = StorageUtility.ReadFile(path, true);
            var json = Json.From(TextUtility.Text(data));
            if (!json) return null;
            return json.Object<ConfigFile>();
        }

        /// <summary>
        /// 获取 GetGradingInfo 接口（模组分档 - 获取A料）的网络地址。
        /// </summary>
        public string GetGradingInfo { get; set; }

        /// <summary>
        /// 产线名称。
        /// </summary>
        public string Line { get; set; }

        /// <summary>
        /// PLC 变量。写入分档结果的档位。
        /// </summary>
        public PlcVariable PlcPosition { get; set; }

        /// <summary>
        /// 档位数量。
        /// </summary>
        public int PositionCount { get; set; }
    }
}
