// Stand-in of the Unity engine's JsonUtility, written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    // The engine's rules on top of Newtonsoft.Json: only fields (public, or marked [SerializeField]),
    // never properties, [NonSerialized]/static/readonly fields skipped, only field types the engine
    // serializes. After reading, arrays and lists are never null and nested [Serializable] objects
    // always exist. FromJsonOverwrite fills nested objects in place and replaces arrays and lists.
    public static class JsonUtility
    {
        const int MaxDepth = 10; // the engine's serialization depth limit

        static readonly JsonSerializer reader = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Auto,
            // A value of the wrong kind leaves the field as it was instead of failing the whole read.
            Error = (sender, args) => args.ErrorContext.Handled = true,
        });

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            object target = Create(type);
            Populate(json, target);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            Populate(json, objectToOverwrite);
        }

        static void Populate(string json, object target)
        {
            JToken token;
            try
            {
                using var parser = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
                token = JToken.ReadFrom(parser);
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            if (token.Type != JTokenType.Object) throw new ArgumentException("JSON must represent an object type.");
            using (var tokens = token.CreateReader()) reader.Populate(tokens, target);
            FixUp(target, 0);
        }

        static object Create(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
        }

        // Gives null arrays/lists empty ones and null nested objects new ones, all the way down.
        static void FixUp(object target, int depth)
        {
            if (target == null || depth >= MaxDepth || target.GetType().IsValueType) return;
            foreach (FieldInfo field in SerializedFields(target.GetType()))
            {
                Type t = field.FieldType;
                object value = field.GetValue(target);
                if (t.IsArray)
                {
                    if (value == null) field.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                    else FixItems((IList)value, t.GetElementType(), depth);
                }
                else if (IsList(t))
                {
                    if (value == null) field.SetValue(target, Create(t));
                    else FixItems((IList)value, t.GetGenericArguments()[0], depth);
                }
                else if (IsNestedClass(t))
                {
                    if (value == null) field.SetValue(target, value = Create(t));
                    FixUp(value, depth + 1);
                }
            }
        }

        static void FixItems(IList items, Type itemType, int depth)
        {
            if (!IsNestedClass(itemType)) return;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] == null) items[i] = Create(itemType);
                FixUp(items[i], depth + 1);
            }
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool IsNestedClass(Type t) => t.IsClass && t != typeof(string) && !t.IsArray && !IsList(t) && Supported(t);

        // The field types the engine writes: primitives, strings, enums, structs, [Serializable]
        // classes, and one-dimensional arrays or List<T> of those.
        static bool Supported(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && SupportedItem(t.GetElementType());
            if (IsList(t)) return SupportedItem(t.GetGenericArguments()[0]);
            return SupportedItem(t);
        }

        static bool SupportedItem(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray || IsList(t) || t.IsPointer || t.IsAbstract || t.IsInterface) return false;
            if (typeof(Delegate).IsAssignableFrom(t) || typeof(IDictionary).IsAssignableFrom(t)) return false;
            if (t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t);
        }

        internal static List<FieldInfo> SerializedFields(Type type)
        {
            var fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var own = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                        && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && Supported(f.FieldType));
                fields.InsertRange(0, own); // base class fields come first
            }
            return fields;
        }

        class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                SerializedFields(objectType).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                property.Ignored = false;
                Type t = property.PropertyType;
                if (t.IsArray || IsList(t)) property.ObjectCreationHandling = ObjectCreationHandling.Replace;
                return property;
            }
        }
    }
}
