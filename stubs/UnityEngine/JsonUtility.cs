// Stands in for UnityEngine.JsonUtility, written over Newtonsoft.Json with Unity's rules: only fields
// (public, or non-public with [SerializeField], not [NonSerialized]) of supported types; null arrays and
// lists are written as [], null strings as "", null [Serializable] class fields as default objects;
// enums as integers; no dictionaries; FromJson keeps constructor values for keys missing from the JSON.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// ToJson hands the object to Write, which recurses through arrays, lists and [Serializable]
    /// objects to emit Unity-shaped JSON. FromJson takes the other path: Parse turns the text into
    /// a JObject, New builds the instance, and Populate and Read fill its fields. Both directions
    /// take their field lists from Fields, which caches them per type, and use Supported and
    /// ElementType to decide which fields and element types take part.
    /// </summary>
    public static class JsonUtility
    {
        private const int MaxDepth = 10;
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> fieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) { return ""; }
            StringWriter text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (JsonTextWriter writer = new JsonTextWriter(text))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                writer.IndentChar = ' ';
                Write(writer, obj, obj.GetType(), 0);
            }
            return text.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (type == null) { throw new ArgumentNullException(nameof(type)); }
            JObject data = Parse(json);
            // Unity throws when asked to create a type derived from MonoBehaviour or
            // ScriptableObject, but this stub has no such check. It creates any type, falling back
            // to an uninitialized object when there is no parameterless constructor.
            object obj = New(type);
            Populate(data, obj, 0);
            return obj;
        }

        // ---------------------------------------------------------------- writing
        private static void Write(JsonWriter writer, object value, Type type, int depth)
        {
            if (type == typeof(string)) { writer.WriteValue((string)value ?? ""); }
            else if (type.IsEnum) { writer.WriteValue(Convert.ChangeType(value, Enum.GetUnderlyingType(type))); }
            else if (type == typeof(char)) { writer.WriteValue((int)(char)value); }
            else if (type.IsPrimitive) { writer.WriteValue(value); }
            else if (ElementType(type) is Type element)
            {
                writer.WriteStartArray();
                if (value != null) { foreach (object item in (IEnumerable)value) { Write(writer, item, element, depth + 1); } }
                writer.WriteEndArray();
            }
            else
            {
                value ??= New(type);
                writer.WriteStartObject();
                foreach (FieldInfo field in Fields(type))
                {
                    if (depth >= MaxDepth && !field.FieldType.IsValueType) { continue; }
                    writer.WritePropertyName(field.Name);
                    Write(writer, field.GetValue(value), field.FieldType, depth + 1);
                }
                writer.WriteEndObject();
            }
        }

        // ---------------------------------------------------------------- reading
        private static JObject Parse(string json)
        {
            if (string.IsNullOrEmpty(json)) { throw new ArgumentException("JSON parse error: The document is empty."); }
            JToken token;
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json.TrimStart('\uFEFF'))))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    token = JToken.ReadFrom(reader);
                }
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            return token as JObject ?? throw new ArgumentException("JSON must represent an object type.");
        }

        private static void Populate(JObject data, object obj, int depth)
        {
            foreach (FieldInfo field in Fields(obj.GetType()))
            {
                if (!data.TryGetValue(field.Name, out JToken token) || (depth >= MaxDepth && !field.FieldType.IsValueType)) { continue; }
                try { field.SetValue(obj, Read(token, field.FieldType, field.GetValue(obj), depth + 1)); }
                catch (Exception) { /* a value of the wrong kind leaves the field as it was */ }
            }
        }

        private static object Read(JToken token, Type type, object current, int depth)
        {
            if (token.Type == JTokenType.Null) { return current; }
            if (type == typeof(string) || type.IsPrimitive || type.IsEnum) { return token is JValue ? token.ToObject(type) : current; }
            if (ElementType(type) is Type element)
            {
                if (!(token is JArray array)) { return current; }
                IList list = type.IsArray ? Array.CreateInstance(element, array.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < array.Count; i++)
                {
                    object item = Read(array[i], element, null, depth + 1) ?? (element == typeof(string) ? "" : New(element));
                    if (type.IsArray) { list[i] = item; } else { list.Add(item); }
                }
                return list;
            }
            if (!(token is JObject data)) { return current; }
            object obj = current ?? New(type);
            Populate(data, obj, depth);
            return obj;
        }

        // ---------------------------------------------------------------- type rules
        private static FieldInfo[] Fields(Type type) => fieldCache.GetOrAdd(type, t =>
        {
            List<Type> chain = new List<Type>();
            for (Type c = t; c != null && c != typeof(object) && c != typeof(ValueType); c = c.BaseType) { chain.Insert(0, c); }
            return chain.SelectMany(c => c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly && Supported(f.FieldType))
                .ToArray();
        });

        private static bool Supported(Type type)
        {
            if (type == typeof(string) || type.IsPrimitive || type.IsEnum) { return type != typeof(IntPtr) && type != typeof(UIntPtr); }
            if (ElementType(type) is Type element) { return ElementType(element) == null && Supported(element); }
            if (type.IsAbstract || type.IsInterface || type.IsPointer || type.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(type)) { return false; }
            if (type.Namespace != null && type.Namespace.StartsWith("System")) { return false; }
            if (type.Namespace == "UnityEngine" && type.IsValueType) { return true; }
            return (type.Attributes & TypeAttributes.Serializable) != 0;
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray) { return type.GetArrayRank() == 1 ? type.GetElementType() : null; }
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }

        private static object New(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
