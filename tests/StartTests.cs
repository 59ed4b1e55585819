/*
 * Checks the game's start: scene zero registering, logging in, choosing the ad provider and
 * opening the menu, and how start-up copes with a local server that answers only with error pages.
 * It also walks the menu's screen states with Back and Escape and checks the first level loaded
 * with a saved outfit. StartAgainstErrorPages points LevelFileManager.url at a local HttpListener,
 * boots the scenes again and steps the engine frame by frame while answering requests, so the
 * count it returns covers a fixed number of frames.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class StartTests : GameTest
    {
        /// <summary>
        /// Reads the private adsProvider field by reflection; the tests expect 0 after a normal
        /// start and 1 after an unreadable settings reply.
        /// </summary>
        static int AdsProvider => (int)typeof(AdsController).GetField("adsProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AdsController.Instance);

        /// <summary>The game started again against a server on this machine that answers every
        /// request with an error page, as HTTP 200 or 500; gives how many requests came in two seconds.</summary>
        static int StartAgainstErrorPages(int status)
        {
            // Port 0 lets the system pick a free port; the listener is stopped so HttpListener can
            // take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var server = new HttpListener();
            // The assignment also points the game's own requests at this server.
            server.Prefixes.Add(LevelFileManager.url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/");
            free.Stop();
            server.Start();
            // Booting after url is set makes the start-up requests come here.
            Scenes.Boot();
            int requests = 0;
            Task<HttpListenerContext> next = server.GetContextAsync();
            // Runs 120 engine frames; before each frame, the inner loop answers every request
            // already waiting, starts listening again and counts the one answered.
            for (int frame = 0; frame < 120; frame++, Engine.Frame(), Thread.Sleep(5))
                for (; next.IsCompleted; next = server.GetContextAsync(), requests++)
                {
                    // Every reply is the same small HTML body with the given status.
                    next.Result.Response.StatusCode = status;
                    next.Result.Response.OutputStream.Write(Encoding.UTF8.GetBytes("<html>Error</html>"));
                    next.Result.Response.Close();
                }
            server.Stop();
            return requests;
        }

        [Fact]
        public void SceneZeroRegistersLogsInAndOpensTheMenu()
        {
            LevelFileManager files = LevelFileManager.Instance;
            // A uid above zero shows the registration answered.
            Assert.True(files.dataRecieved.d.uid > 0);
            Assert.True(File.Exists(files.path + "player.dat"));
            // Waits for the settings reply to choose provider 0.
            Until(() => AdsProvider == 0);
            Assert.Equal("MainMenu", Menu.Instance.gameObject.scene.name);
            Assert.Equal("MOTO DELIGHT (v.1.0)", Menu.Instance.appText.text);
            Assert.Equal("MainMenu ShowIn", Menu.Instance.menuAnimator.CurrentStateName(0));
            // The replies, which carry the pass and session, are not copied to the clipboard.
            Assert.Empty(GUIUtility.systemCopyBuffer);
            Assert.Empty(Engine.Exceptions);

            // Error pages: unreadable settings choose AppLovin, an unreadable login reply ends that
            // request, and failed requests are asked again only after a while.
            Assert.Equal(3, StartAgainstErrorPages(200));
            Assert.Equal(1, AdsProvider);
            Assert.Empty(Engine.Exceptions);
            // A 500 status gives the same count as a 200 page.
            Assert.Equal(3, StartAgainstErrorPages(500));
        }

        [Fact]
        public void MenuScreensBackAndEscapeWalkTheStatesAndExitAsksFirst()
        {
            Do("MainCanvas/HomePanel/PlayButton OnSubmit");
            Do("MainCanvas/PlayPanel/LevelsButton OnSubmit");
            Do("MainCanvas/LevelsPanel/EasyButton OnSubmit");
            Assert.Equal(Menu.MenuState.Easy, Menu.Instance.menuState);
            Assert.Equal("MainMenu Easy", Menu.Instance.menuAnimator.CurrentStateName(0));
            Do("MainCanvas/EasyPanel/BackButton OnSubmit");
            Assert.Equal(Menu.MenuState.Levels, Menu.Instance.menuState);
            Do("key Escape");
            // Two Escapes go back from Levels to Play and then to Home.
            Do("key Escape");
            Assert.Equal(Menu.MenuState.Home, Menu.Instance.menuState);
            Assert.Equal("MainMenu Play Back", Menu.Instance.menuAnimator.CurrentStateName(0));

            bool quit = false;
            Application.quitting += () => quit = true;
            // From Home, Escape only opens the exit question; quitting waits for Yes.
            Do("key Escape");
            Assert.Equal(Menu.MenuState.Exit, Menu.Instance.menuState);
            Assert.False(quit);
            Do("MainCanvas/ExitPanel/YesButton OnSubmit");
            Assert.True(quit);
        }

        [Fact]
        public void FirstPlayLoadsEasyOneWithTheSavedOutfitAndTheLevelsObjects()
        {
            PlayerPrefs.SetInt("CurrentBike", 2);
            // The wheels key is prefixed with the bike index, so this sets wheels 1 for bike 2.
            PlayerPrefs.SetInt("2CurrentWheels", 1);
            PlayerPrefs.SetInt("CurrentHelmet", 3);
            PlayerPrefs.SetInt("CurrentUpBody", 1);
            Ride("MainCanvas/HomePanel/PlayButton OnSubmit");

            InGameController game = InGameController.Instance;
            Assert.Equal("easy1-F", Level.Instance.level.name);
            Assert.Equal("Bike2", game.currentBike.name);
            // With bike 2 chosen, Bike0 is hidden.
            Assert.False(Find("Bikes/Bike0").activeSelf);
            Assert.Same(game.bikeWheels[2].FrontWheelsMeshes[1], game.bikeWheels[2].FrontWheelMeshFilter.sharedMesh);
            Assert.Same(game.helmetsMeshes[3], game.currentHelmet);
            Assert.Same(game.UpperBodyMeshes[1], game.currentBike.Find("Frame/Character/UpperBody").GetComponent<SkinnedMeshRenderer>().sharedMesh);
            // Every object of the level data got a game object.
            Assert.Equal(Level.Instance.level.levelObjects.Count, Level.Instance.levelGameObjects.Count);
            Assert.Equal(3, Objectives.Instance.GetLevelStarsCount());
            Assert.True(Find("Level/Forest").activeSelf);
            Assert.True(game.freezed);
            Assert.Equal("easy1-F", game.levelNameText.text);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
