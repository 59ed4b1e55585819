// Stand-in of the Unity engine's SystemInfo, written from the game's calls.
using System;
using System.IO;

namespace UnityEngine
{
    public static class SystemInfo
    {
        // A GUID kept in the file device-id under persistentDataPath: stable per data folder.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "device-id");
                if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString());
                return File.ReadAllText(file);
            }
        }
    }
}
