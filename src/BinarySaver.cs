using System.Collections.Generic;
using System.IO;
using System.Linq;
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
            return new BinaryFormatter().Deserialize(stream);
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
