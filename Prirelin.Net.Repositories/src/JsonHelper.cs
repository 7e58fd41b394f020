/*
 * Reads and writes whole objects as JSON files using Newtonsoft.Json. Load returns default(T) for
 * a missing file and otherwise deserializes the file's full text. Save serializes compactly unless
 * indented is true, then overwrites the file.
 */
using System.IO;

namespace Prirelin.Net.Repositories
{
   public static class JsonHelper
    {
        public static T Load<T>(string fileName)
        {
            // 文件不存在返回为空
            if (!File.Exists(fileName))
            {
                // For reference types this is null, so callers must check the result.
                return default(T);
            }

            return Desrialize<T>(File.ReadAllText(fileName));
        }

        public static T Desrialize<T>(string content)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(content);
        }

        // 保存
        public static void Save(object obj, string fileName, bool indented = false)
        {
            var content = Serialze(obj, indented);
            File.WriteAllText(fileName, content);
        }

        private static string Serialze(object obj, bool indented)
        {
            var fomart = indented ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None;
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, fomart);
        }


    }
}
