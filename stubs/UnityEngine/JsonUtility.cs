// Stand-in for the Unity engine: JsonUtility. Like Unity's serializer it takes public fields and
// [SerializeField] private ones (numbers, strings, enums as numbers, lists, arrays and nested
// [Serializable] types), never properties or dictionaries, and calls ISerializationCallbackReceiver.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return Write(obj, obj.GetType()).ToJsonString(); }

        /// <summary>Throws on text that isn't a JSON object.</summary>
        public static T FromJson<T>(string json) { return (T)Read(JsonNode.Parse(json).AsObject(), typeof(T)); }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))));
        }

        private static Type ItemType(Type type) { return type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0]; }

        private static bool IsList(Type type) { return type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>); }

        private static JsonNode Write(object value, Type type)
        {
            if (type == typeof(string)) return JsonValue.Create((string)value ?? "");
            if (type.IsEnum) return JsonValue.Create(Convert.ToInt32(value));
            if (type.IsPrimitive) return JsonSerializer.SerializeToNode(value, type);
            // Nested lists and arrays are written and read too, which Unity's serializer does not
            // do.
            if (IsList(type))
                return new JsonArray(((IEnumerable)value ?? new object[0]).Cast<object>().Select(v => Write(v, ItemType(type))).ToArray());
            (value as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            var json = new JsonObject();
            // A field of any class is written as an object, whether or not its type is
            // [Serializable], while Unity skips fields whose type lacks that attribute.
            foreach (var field in Fields(type)) json[field.Name] = Write(field.GetValue(value), field.FieldType);
            return json;
        }

        private static object Read(JsonNode node, Type type)
        {
            if (type.IsEnum) return Enum.ToObject(type, node.GetValue<int>());
            if (type == typeof(string) || type.IsPrimitive) return node.Deserialize(type);
            if (IsList(type))
            {
                var items = node.AsArray().Select(n => Read(n, ItemType(type))).ToArray();
                var array = Array.CreateInstance(ItemType(type), items.Length);
                Array.Copy(items, array, items.Length);
                return type.IsArray ? array : Activator.CreateInstance(type, array);
            }
            var obj = Activator.CreateInstance(type, true);
            var json = node.AsObject();
            foreach (var field in Fields(type))
                if (json.TryGetPropertyValue(field.Name, out var value) && value != null)
                    field.SetValue(obj, Read(value, field.FieldType));
            (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return obj;
        }
    }
}
