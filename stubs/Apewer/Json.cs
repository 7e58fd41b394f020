// Stand-in for Apewer's Json and IToJson, written from the callers in Prirelin.Wpf.Barcodes, Cores, Application and MesKeeper, on Newtonsoft.Json.
using System;
using System.Collections;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Apewer
{

    /// <summary>An object that gives its own JSON form.</summary>
    public interface IToJson
    {
        Json ToJson();
    }

    /// <summary>A JSON value: an object, an array or a plain value.</summary>
    public class Json
    {

        private JToken _token;

        /// <summary>An empty object.</summary>
        public Json() { _token = new JObject(); }

        private Json(JToken token) { _token = token ?? JValue.CreateNull(); }

        internal JToken Token { get => _token; }

        public static Json NewObject() => new Json();

        /// <summary>Parses JSON text; null when the text is empty or not JSON.</summary>
        public static Json From(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            try
            {
                using (var reader = new JsonTextReader(new System.IO.StringReader(text)) { DateParseHandling = DateParseHandling.None })
                {
                    var token = JToken.ReadFrom(reader);
                    while (reader.Read()) { if (reader.TokenType != JsonToken.Comment) return null; }
                    return new Json(token);
                }
            }
            catch (JsonException) { return null; }
        }

        /// <summary>Serializes the public properties of an entity (or takes its own JSON when it is IToJson); lower gives lower-case names; depth limits the nesting (-1 for none).</summary>
        public static Json From(object entity, bool lower = false, int depth = -1, bool force = false)
        {
            if (entity == null) return null;
            if (entity is Json json) return json;
            if (entity is IToJson toJson) return toJson.ToJson();
            if (entity is string text) return From(text);
            var serializer = new JsonSerializer
            {
                ReferenceLoopHandling = force ? ReferenceLoopHandling.Ignore : ReferenceLoopHandling.Error,
                ContractResolver = lower ? new LowerResolver() : new DefaultContractResolver(),
            };
            serializer.Converters.Add(new ToJsonConverter());
            var token = JToken.FromObject(entity, serializer);
            if (depth >= 0) Cut(token, depth);
            return new Json(token);
        }

        private static void Cut(JToken token, int depth)
        {
            if (!(token is JContainer container)) return;
            if (depth == 0) { container.RemoveAll(); return; }
            foreach (var child in container.Children().ToArray())
            {
                Cut(child is JProperty p ? p.Value : child, depth - 1);
            }
        }

        private class LowerResolver : DefaultContractResolver
        {
            protected override string ResolvePropertyName(string name) => name.ToLowerInvariant();
        }

        private class ToJsonConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(IToJson).IsAssignableFrom(objectType) || objectType == typeof(Json);
            public override bool CanRead => false;
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => throw new NotSupportedException();
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var json = value is Json j ? j : ((IToJson)value).ToJson();
                if (json == null) writer.WriteNull(); else json._token.WriteTo(writer);
            }
        }

        public bool IsObject { get => _token.Type == JTokenType.Object; }

        public bool IsArray { get => _token.Type == JTokenType.Array; }

        /// <summary>The property's value as text; null when absent or null.</summary>
        public string this[string name]
        {
            get
            {
                var token = (_token as JObject)?[name];
                if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined) return null;
                if (token is JValue value) return Convert.ToString(value.Value, System.Globalization.CultureInfo.InvariantCulture).ToLowerIfBoolean(value);
                return token.ToString(Formatting.None);
            }
        }

        /// <summary>The property as Json; null when absent.</summary>
        public Json GetProperty(string name)
        {
            var token = (_token as JObject)?[name];
            return token == null || token.Type == JTokenType.Null ? null : new Json(token);
        }

        /// <summary>Sets a property of this object to a value, a Json or an entity.</summary>
        public void SetProperty(string name, object value)
        {
            if (!(_token is JObject obj)) return;
            if (value == null) obj[name] = JValue.CreateNull();
            else if (value is Json json) obj[name] = json._token;
            else if (value is IToJson toJson) obj[name] = toJson.ToJson()?._token ?? JValue.CreateNull();
            else if (value is string || value.GetType().IsPrimitive || value is decimal || value is DateTime) obj[name] = new JValue(value);
            else obj[name] = From(value)._token;
        }

        /// <summary>Deserializes to T; the default when it does not fit. Property names match in any case.</summary>
        public T Object<T>(bool ignoreCase = true)
        {
            try { return _token.ToObject<T>(); }
            catch (Exception) { return default; }
        }

        /// <summary>Deserializes an array to T[]; null when it does not fit.</summary>
        public T[] Array<T>(bool ignoreCase = true)
        {
            if (!IsArray) return null;
            try { return _token.ToObject<T[]>(); }
            catch (Exception) { return null; }
        }

        /// <summary>Property names changed to camel case, recursively.</summary>
        internal Json Camel()
        {
            return new Json(Camel(_token));
        }

        private static JToken Camel(JToken token)
        {
            switch (token)
            {
                case JObject obj:
                    var result = new JObject();
                    foreach (var p in obj.Properties())
                    {
                        var name = p.Name.Length > 0 ? char.ToLowerInvariant(p.Name[0]) + p.Name.Substring(1) : p.Name;
                        result[name] = Camel(p.Value);
                    }
                    return result;
                case JArray array:
                    return new JArray(array.Select(Camel));
                default:
                    return token.DeepClone();
            }
        }

        public override string ToString() => _token.ToString(Formatting.None);

        /// <summary>False for null, JSON null and empty objects or arrays.</summary>
        public static implicit operator bool(Json json)
        {
            if (json is null) return false;
            switch (json._token.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined: return false;
                case JTokenType.Object:
                case JTokenType.Array: return json._token.HasValues;
                default: return true;
            }
        }

    }

    internal static class JsonText
    {
        /// <summary>Booleans read as "true"/"false", as JSON writes them.</summary>
        internal static string ToLowerIfBoolean(this string text, Newtonsoft.Json.Linq.JValue value) => value.Type == Newtonsoft.Json.Linq.JTokenType.Boolean ? text.ToLowerInvariant() : text;
    }

}
