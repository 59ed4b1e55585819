using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Example;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A player's start: the level server stand-in on a free local port, a fresh data folder, the
    /// game's static state as a new process has it, scene 0 loaded and the menu up.
    /// </summary>
    public abstract class GameTest
    {
        static WebApplication server;
        protected static string ServerUrl;

        protected GameTest()
        {
            if (server == null)
            {
                server = LevelServer.LevelServerApp.Create(new[] { "--urls", "http://127.0.0.1:0" });
                server.StartAsync().Wait();
                ServerUrl = server.Urls.First() + "/";
            }
            Environment.SetEnvironmentVariable("GAME_DATA", Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString()));
            LevelFileManager.url = ServerUrl;
            Restart();
        }

        /// <summary>The player starts the game (again, on the same data): a new process's static
        /// state, scene 0, then the menu up and logged in.</summary>
        protected static void Restart()
        {
            foreach (FieldInfo f in typeof(SceneToScene).GetFields(BindingFlags.Static | BindingFlags.Public))
                f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            Scenes.Boot();
            Until(() => Menu.Instance != null && !string.IsNullOrEmpty(LevelFileManager.Instance.dataRecieved.d.sid));
        }

        /// <summary>Runs frames until the condition holds, letting real time pass for the network.</summary>
        protected static void Until(Func<bool> condition, float seconds = 15f)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
                Engine.Frame();
                Thread.Sleep(1);
            }
        }

        /// <summary>A typed command of the start, as the player's input.</summary>
        protected static void Do(string command) => Example.Program.Run(command);

        protected static void Wait(float seconds) => Engine.Run(seconds);

        /// <summary>A command that loads the Game scene, then the level's first frames.</summary>
        protected static void Ride(string command)
        {
            Do(command);
            Until(() => Scene == "Game" && InGameController.Instance != null);
            Wait(0.5f);
        }

        protected static GameObject Find(string path) => Example.Program.Find(path);

        protected static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
    }
}
