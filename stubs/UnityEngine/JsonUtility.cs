// Stand-in for UnityEngine.JsonUtility (Unity engine): fills an object's public and [SerializeField] fields from JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
                Fill(objectToOverwrite, doc.RootElement);
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly)
                        yield return f;
        }

        static void Fill(object target, JsonElement json)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
                if (json.TryGetProperty(f.Name, out JsonElement value))
                    f.SetValue(target, Convert(value, f.FieldType, f.GetValue(target)));
        }

        static object Convert(JsonElement value, Type type, object current)
        {
            if (type == typeof(string)) return value.ValueKind == JsonValueKind.Null ? null : value.GetString();
            if (type == typeof(bool)) return value.GetBoolean();
            if (type.IsEnum) return value.ValueKind == JsonValueKind.String ? Enum.Parse(type, value.GetString()) : Enum.ToObject(type, value.GetInt32());
            if (type.IsPrimitive) return System.Convert.ChangeType(value.GetDouble(), type);
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                object[] items = value.EnumerateArray().Select(e => Convert(e, element, null)).ToArray();
                Array array = Array.CreateInstance(element, items.Length);
                for (int i = 0; i < items.Length; i++) array.SetValue(items[i], i);
                return array;
            }
            if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement e in value.EnumerateArray()) list.Add(Convert(e, type.GetGenericArguments()[0], null));
                return list;
            }
            // Any other field type is filled as a nested object, with no check for the
            // [Serializable] attribute that Unity requires of nested custom classes.
            object target = current ?? Activator.CreateInstance(type, true);
            Fill(target, value);
            return target;
        }
    }
}
