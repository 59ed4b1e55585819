using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// Saves and loads serializable objects as binary files under the persistent data path, and reads
/// the ones shipped as TextAssets in Resources.
/// </summary>
public static class BinarySaver
{
    public static string pathForDocumentsFile(string filename)
    {
        return Path.Combine(Application.persistentDataPath, filename);
    }

    public static bool Exist(string path)
    {
        return File.Exists(path);
    }

    public static void Save(object obj, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, GetBinary(obj));
    }

    public static object Load(string path)
    {
        return GetObject(File.ReadAllBytes(path));
    }

    public static byte[] GetBinary(object obj)
    {
        using (var stream = new MemoryStream())
        {
            new BinaryFormatter().Serialize(stream, obj);
            return stream.ToArray();
        }
    }

    public static object GetObject(byte[] bytes)
    {
        using (var stream = new MemoryStream(bytes))
        {
            return new BinaryFormatter { Binder = new GameTypesBinder() }.Deserialize(stream);
        }
    }

    /// <summary>
    /// Level and player files hold only the game's own types and lists of them, so a file,
    /// downloaded or not, that names any other type is refused before anything is made from it.
    /// </summary>
    class GameTypesBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            Assembly game = typeof(BinarySaver).Assembly;
            if (type != null && (type.Assembly == game || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && type.GetGenericArguments()[0].Assembly == game))
            {
                return type;
            }
            throw new SerializationException("Not a type of the game's files: " + typeName);
        }
    }

    public static object LoadResources(string resourcePath)
    {
        return GetObject(Resources.Load<TextAsset>(resourcePath).bytes);
    }

    public static void Delete(string path)
    {
        File.Delete(path);
    }

    public static void Rename(string oldPath, string newPath)
    {
        if (oldPath != newPath && File.Exists(oldPath))
        {
            File.Move(oldPath, newPath, true);
        }
    }

    /// <summary>
    /// File names with their extension, for example "Jump-20261213101010PMD.lvl".
    /// </summary>
    public static List<string> GetFiles(string path, string searchPattern)
    {
        if (!Directory.Exists(path))
        {
            return new List<string>();
        }
        return Directory.GetFiles(path, searchPattern).Select(Path.GetFileName).OrderBy(n => n).ToList();
    }

    /// <summary>
    /// Names of the TextAssets in a Resources folder, for example "easy1-F".
    /// </summary>
    public static List<string> GetTextResources(string folderPath)
    {
        return Resources.LoadAll<TextAsset>(folderPath).Select(t => t.name).ToList();
    }
}
