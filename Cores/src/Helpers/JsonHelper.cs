using Newtonsoft.Json;

namespace Cores.Helpers
{
    /// <summary>
    /// Json助手
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// 从文件中加载
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static T? Load<T>(string fileName)
         {
            //如果文件不存在返回默认值
            if (!System.IO.File.Exists(fileName))
                return default(T?);

            // A missing file returns default(T), which is null for reference types. A file that
            // exists but holds invalid JSON throws from the deserializer instead.
            return Desrialize<T>(System.IO.File.ReadAllText(fileName));
        }

        /// <summary>
        /// 序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="content"></param>
        /// <returns></returns>
        public static T? Desrialize<T>(string content)
        {
            // Newtonsoft returns null for the JSON text "null" or for empty input. Callers must
            // handle a null result as well as a missing file.
            return JsonConvert.DeserializeObject<T?>(content);
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static void Save(object obj, string fileName, bool indented = false)
        {
            // The whole file is overwritten. When it already exists, its previous content is
            // replaced rather than merged.
            string content = Serialze(obj, indented);
            System.IO.File.WriteAllText(fileName, content);
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static string Serialze(object obj, bool indented)
        {
            // Indented output only makes the file easier to read. Both formats load back the same
            // way through Load.
            var format = indented ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None;
            return JsonConvert.SerializeObject(obj, format);
        }

    }
}
