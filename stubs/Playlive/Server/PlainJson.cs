// Part of the Playlive stand-in server: JSON as the wire would carry it. Free-form values come back
// as plain data (string, long, double, bool, Dictionary<string, object>, List<object>).
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selrolor.Playlive.Server
{
    public static class PlainJson
    {
        public static readonly JsonSerializerOptions Options = CreateOptions();

        static JsonSerializerOptions CreateOptions()
        {
            var o = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };
            o.Converters.Add(new ObjectConverter());
            return o;
        }

        public static string Serialize(object value) { return JsonSerializer.Serialize(value, value == null ? typeof(object) : value.GetType(), Options); }

        public static T Deserialize<T>(string json) { return JsonSerializer.Deserialize<T>(json, Options); }

        /// <summary>A deep copy, as if the value had been sent over the wire.</summary>
        public static T Copy<T>(T value)
        {
            if (value == null) return default(T);
            return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, typeof(T), Options), Options);
        }

        public static object Parse(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                return ToPlain(doc.RootElement);
        }

        public static object ToPlain(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var d = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = ToPlain(p.Value);
                    return d;
                case JsonValueKind.Array:
                    var l = new List<object>();
                    foreach (JsonElement x in e.EnumerateArray()) l.Add(ToPlain(x));
                    return l;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long n) ? (object)n : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        class ObjectConverter : JsonConverter<object>
        {
            public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                using (JsonDocument doc = JsonDocument.ParseValue(ref reader))
                    return ToPlain(doc.RootElement);
            }

            public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
            {
                if (value == null || value.GetType() == typeof(object)) { writer.WriteNullValue(); return; }
                JsonSerializer.Serialize(writer, value, value.GetType(), options);
            }
        }
    }
}
