// Stand-in of the Unity engine's JsonUtility, written from the game's calls.
using System;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    // Newtonsoft.Json fills the object's fields; nested objects are filled in place, so fields the
    // JSON lacks keep their values. After reading, arrays are never null and nested [Serializable]
    // objects always exist.
    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            T target = Activator.CreateInstance<T>();
            FromJsonOverwrite(json, target);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite);
            FixUp(objectToOverwrite);
        }

        // Gives null arrays empty ones and null nested objects new ones, all the way down.
        static void FixUp(object target)
        {
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type t = field.FieldType;
                object value = field.GetValue(target);
                if (t.IsArray)
                {
                    if (value == null) field.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                }
                else if (t.IsClass && t != typeof(string) && t.IsDefined(typeof(SerializableAttribute), false))
                {
                    if (value == null) field.SetValue(target, value = Activator.CreateInstance(t));
                    FixUp(value);
                }
            }
        }
    }
}
