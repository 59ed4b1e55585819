// Stand-in of the Unity engine's Debug, written from the game's calls.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(Text(message));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + Text(message));
        public static void LogError(object message) => Console.WriteLine("Error: " + Text(message));

        // Lines are drawn only in the editor's scene view; there is none here.
        public static void DrawLine(Vector3 start, Vector3 end) { }

        static string Text(object message) => message == null ? "Null" : message.ToString();
    }
}
