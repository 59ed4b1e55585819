// Stand-in of the Unity engine's Application, written from the game's calls.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string version => "1.0";

        // The folder named by GAME_DATA, else <temp>/game-data; read on every call so a test
        // can point it elsewhere between runs.
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "game-data");
                dir = Path.GetFullPath(dir);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        // Raised by Quit(); the host decides what quitting means.
        public static event Action quitting;

        public static void Quit()
        {
            Console.WriteLine("Application.Quit");
            quitting?.Invoke();
        }
    }
}
