/*
 * Serializes entity objects to JSON through Newtonsoft.Json. Each entity is written as a flat
 * object built from the key/value pairs that the entity enumerates itself, not from its public
 * properties. CanConvert chooses the types by name suffix and by inheritance. CanRead is false, so
 * the serializer uses this converter only for writing.
 */
using Newtonsoft.Json;
using System.Reflection;

namespace Briraria.Delo.Utils.Json
{
    internal class JsonEntityConverter : Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// This is a shared empty argument array for the parameterless reflective call in
        /// WriteJson.
        /// </summary>
        private static object?[] _args = new object[] { };
        public override bool CanRead => false;

        public override bool CanConvert(Type objectType)
        {
            if (!objectType.Name.EndsWith("_Entity", StringComparison.Ordinal)) //HACK!!! use "_" to identify our internal types...
                return false;

            // The loop climbs to the topmost ancestor below object. For a chain Order_Entity → X →
            // EntityBase → object, it stops on EntityBase.
            while (objectType.BaseType != typeof(object) && objectType.BaseType is not null)
                objectType = objectType.BaseType;

            return objectType.Name == "EntityBase";
        }

        public override object ReadJson(JsonReader reader, Type objectType, object? existingValue,
            JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            // This calls a non-public, parameterless instance GetEnumerator on the value. The cast
            // gives null if the result is not a sequence of string/object pairs.
            var e = value!.GetType().GetMethod("GetEnumerator", BindingFlags.Instance | BindingFlags.NonPublic)!
                .Invoke(value, _args) as IEnumerable<KeyValuePair<string, object?>>;

            writer.WriteStartObject();

            foreach (var p in e!)
            {
                var n = p.Key;
                writer.WritePropertyName(n);

                var v = p.Value;
                if (v is not null)
                {
                    var t = v.GetType();
                    // A DateTime becomes its sortable "s" string, and an enum becomes its
                    // underlying integer. A generic value is written by the serializer itself, so
                    // continue skips the WriteValue below.
                    if (t == typeof(DateTime))
                    {
                        v = $"{v:s}";
                    }
                    else if (t.IsEnum)
                    {
                        v = Convert.ChangeType(v, Enum.GetUnderlyingType(t));
                    }
                    else if (t.IsGenericType)
                    {
                        serializer.Serialize(writer, v);
                        continue;
                    }
                }

                writer.WriteValue(v);
            }

            writer.WriteEndObject();
        }
    }
}
