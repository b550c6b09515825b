/*
 * Newtonsoft.Json converter for dvec2, dvec3, ivec2 and ivec3 and their nullable forms. A
 * serializer it is registered with writes these as compact arrays and reads both arrays and x/y/z
 * objects back.
 */
using System;
using System.Linq;
using GlmSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// Writes GlmSharp vectors as JSON arrays ([x, y, z]). Reads arrays and also objects with x, y, z members,
    /// the form a serializer without this converter writes.
    /// </summary>
    public class GlmSharpJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Nullable forms are unwrapped, so dvec2? is accepted as well as dvec2.
            var type = Nullable.GetUnderlyingType(objectType) ?? objectType;
            return type == typeof(dvec2) || type == typeof(dvec3) || type == typeof(ivec2) || type == typeof(ivec3);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JToken token = value switch
            {
                dvec2 v => new JArray(v.x, v.y),
                dvec3 v => new JArray(v.x, v.y, v.z),
                ivec2 v => new JArray(v.x, v.y),
                ivec3 v => new JArray(v.x, v.y, v.z),
                _ => throw new JsonSerializationException($"Unexpected type {value?.GetType()}")
            };
            token.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            // A JSON null reads back as null.
            if (token.Type == JTokenType.Null)
                return null;
            // Array items are read as doubles. In object form a missing or null x, y or z becomes
            // 0, so {"x":1} reads as dvec2(1, 0). An array with fewer items than the target's
            // components makes the indexing below throw.
            var c = token is JArray array
                ? array.Select(n => (double)n).ToArray()
                : new[] { "x", "y", "z" }.Select(n => (double?)token[n] ?? 0).ToArray();
            var type = Nullable.GetUnderlyingType(objectType) ?? objectType;
            if (type == typeof(dvec2)) return new dvec2(c[0], c[1]);
            if (type == typeof(dvec3)) return new dvec3(c[0], c[1], c[2]);
            // Integer vectors truncate toward zero, so [2.7, -1.9] reads as ivec2(2, -1). Any
            // other type falls through to ivec3, the only remaining type CanConvert accepts.
            if (type == typeof(ivec2)) return new ivec2((int)c[0], (int)c[1]);
            return new ivec3((int)c[0], (int)c[1], (int)c[2]);
        }
    }
}
