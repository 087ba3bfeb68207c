// Stand-in for UnityEngine.JsonUtility (the engine is not available here): public and [SerializeField]
// fields of [Serializable] objects, as the engine's serializer writes and reads them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static IEnumerable<FieldInfo> Fields(Type t)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))) yield return f;
        }

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var b = new StringBuilder();
            Write(b, obj, prettyPrint, 0);
            return b.ToString();
        }
        static void Write(StringBuilder b, object v, bool pretty, int depth)
        {
            string nl = pretty ? "\n" + new string(' ', 4 * (depth + 1)) : "", end = pretty ? "\n" + new string(' ', 4 * depth) : "";
            switch (v)
            {
                case null: b.Append("null"); return;
                case string s: b.Append(JsonSerializer.Serialize(s)); return;
                case bool x: b.Append(x ? "true" : "false"); return;
                case float f: b.Append(f.ToString("R", CultureInfo.InvariantCulture)); return;
                case double d: b.Append(d.ToString("R", CultureInfo.InvariantCulture)); return;
                case Enum e: b.Append(Convert.ToInt64(e)); return;
                case IConvertible c when v.GetType().IsPrimitive: b.Append(Convert.ToString(c, CultureInfo.InvariantCulture)); return;
                case IList l:
                    b.Append('[');
                    for (int i = 0; i < l.Count; i++) { if (i > 0) b.Append(','); b.Append(nl); Write(b, l[i], pretty, depth + 1); }
                    if (l.Count > 0) b.Append(end);
                    b.Append(']'); return;
            }
            // A field holding a UnityEngine.Object reference also reaches this branch and is
            // written as an object of its own serializable fields, whereas Unity writes such a
            // reference as an instanceID.
            b.Append('{');
            bool first = true;
            foreach (var f in Fields(v.GetType()))
            {
                if (!first) b.Append(',');
                first = false;
                b.Append(nl).Append('"').Append(f.Name).Append(pretty ? "\": " : "\":");
                Write(b, f.GetValue(v) ?? Default(f.FieldType), pretty, depth + 1);
            }
            if (!first) b.Append(end);
            b.Append('}');
        }
        static object Default(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (typeof(IList).IsAssignableFrom(t)) return Activator.CreateInstance(t);
            return null;
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            // Types derived from UnityEngine.Object are created here like any other type, while
            // Unity's FromJson rejects them with an ArgumentException and only fills them through
            // FromJsonOverwrite.
            object o = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, o);
            return o;
        }
        public static void FromJsonOverwrite(string json, object obj)
        {
            using (var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }))
                Fill(doc.RootElement, obj);
        }
        static void Fill(JsonElement e, object obj)
        {
            foreach (var f in Fields(obj.GetType()))
                if (e.TryGetProperty(f.Name, out JsonElement v)) f.SetValue(obj, Read(v, f.FieldType));
        }
        static object Read(JsonElement e, Type t)
        {
            if (e.ValueKind == JsonValueKind.Null) return null;
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ToString();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True;
            if (t.IsEnum) return Enum.ToObject(t, e.GetInt64());
            if (t.IsPrimitive) return Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
            if (t.IsArray)
            {
                var a = Array.CreateInstance(t.GetElementType(), e.GetArrayLength());
                int i = 0;
                foreach (var x in e.EnumerateArray()) a.SetValue(Read(x, t.GetElementType()), i++);
                return a;
            }
            if (typeof(IList).IsAssignableFrom(t))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in e.EnumerateArray()) l.Add(Read(x, t.GetGenericArguments()[0]));
                return l;
            }
            object o = Activator.CreateInstance(t, true);
            Fill(e, o);
            return o;
        }
    }
}
