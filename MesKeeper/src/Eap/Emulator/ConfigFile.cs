/*
 * Reads EapEmulator.json from the application folder on every call and binds it into a ConfigFile.
 * Each failing stage (missing file, empty text, text that is not JSON, JSON that cannot be bound)
 * throws its own message.
 */
using Apewer;
using System;
using System.IO;

namespace MesKeeper.Eap.Emulator
{
    [Serializable]
    public sealed class ConfigFile
    {
        /// <summary>
        /// Can stay null after a successful load; callers must check it.
        /// </summary>
        public VirtualID VirtualID { get; set; }

        public static ConfigFile Load()
        {

            string path = Path.Combine(Apewer.RuntimeUtility.ApplicationPath, "EapEmulator.json");
            //
            if (!Apewer.StorageUtility.FileExists(path))
            {
                throw new Exception("配置文件 EapEmulator.json 不存在。");
            }
            //
            string json = Apewer.StorageUtility.ReadFile(path, true).Text();
            if (json.IsEmpty()) { throw new Exception("配置文件 EapEmulator.json 内容为空。"); }
            //
            Apewer.Json configJson = Apewer.Json.From(json);
            if (configJson is null) { throw new Exception("配置文件 EapEmulator.json 不是 JSON 格式。"); }
            //
            ConfigFile config = configJson.Object<ConfigFile>();
            //
            if (config == null) { throw new Exception("配置文件 EapEmulator.json 格式无效。"); }
            //
            return config;
        }
    }
}
