/*
 * JSON helpers over Newtonsoft.Json that serialize and deserialize. DeepCopy serializes the value
 * and then deserializes it, so only the state the serializer writes survives the copy.
 */
using Newtonsoft.Json;

namespace Cores.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// 深拷贝（JSON 往返）
        /// </summary>
        public static T DeepCopy<T>(this T obj)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
        }

        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T ConvertStringByJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
