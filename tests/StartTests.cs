using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void J1_SceneZeroRegistersLogsInAndOpensTheMenu()
        {
            LevelFileManager files = LevelFileManager.Instance;
            Assert.True(files.dataRecieved.d.uid > 0);
            Assert.True(File.Exists(files.path + "player.dat"));
            Until(() => (int)typeof(AdsController).GetField("adsProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AdsController.Instance) == 0);
            Assert.Equal("MainMenu", Menu.Instance.gameObject.scene.name);
            Assert.Equal("MOTO DELIGHT (v.1.0)", Menu.Instance.appText.text);
            Assert.Equal("MainMenu ShowIn", Menu.Instance.menuAnimator.CurrentStateName(0));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void J2_MenuScreensBackAndEscapeWalkTheStatesAndExitAsksFirst()
        {
            Do("MainCanvas/HomePanel/PlayButton OnSubmit");
            Do("MainCanvas/PlayPanel/LevelsButton OnSubmit");
            Do("MainCanvas/LevelsPanel/EasyButton OnSubmit");
            Assert.Equal(Menu.MenuState.Easy, Menu.Instance.menuState);
            Assert.Equal("MainMenu Easy", Menu.Instance.menuAnimator.CurrentStateName(0));
            Do("MainCanvas/EasyPanel/BackButton OnSubmit");
            Assert.Equal(Menu.MenuState.Levels, Menu.Instance.menuState);
            Do("key Escape");
            Do("key Escape");
            Assert.Equal(Menu.MenuState.Home, Menu.Instance.menuState);
            Assert.Equal("MainMenu Play Back", Menu.Instance.menuAnimator.CurrentStateName(0));

            bool quit = false;
            Application.quitting += () => quit = true;
            Do("key Escape");
            Assert.Equal(Menu.MenuState.Exit, Menu.Instance.menuState);
            Assert.False(quit);
            Do("MainCanvas/ExitPanel/YesButton OnSubmit");
            Assert.True(quit);
        }

        [Fact]
        public void J3_FirstPlayLoadsEasyOneWithTheSavedOutfitAndTheLevelsObjects()
        {
            PlayerPrefs.SetInt("CurrentBike", 2);
            PlayerPrefs.SetInt("2CurrentWheels", 1);
            PlayerPrefs.SetInt("CurrentHelmet", 3);
            PlayerPrefs.SetInt("CurrentUpBody", 1);
            Ride("MainCanvas/HomePanel/PlayButton OnSubmit");

            InGameController game = InGameController.Instance;
            Assert.Equal("easy1-F", Level.Instance.level.name);
            Assert.Equal("Bike2", game.currentBike.name);
            Assert.False(Find("Bikes/Bike0").activeSelf);
            Assert.Same(game.bikeWheels[2].FrontWheelsMeshes[1], game.bikeWheels[2].FrontWheelMeshFilter.sharedMesh);
            Assert.Same(game.helmetsMeshes[3], game.currentHelmet);
            Assert.Same(game.UpperBodyMeshes[1], game.currentBike.Find("Frame/Character/UpperBody").GetComponent<SkinnedMeshRenderer>().sharedMesh);
            Assert.Equal(Level.Instance.level.levelObjects.Count, Level.Instance.levelGameObjects.Count);
            Assert.Equal(3, Objectives.Instance.GetLevelStarsCount());
            Assert.True(Find("Level/Forest").activeSelf);
            Assert.True(game.freezed);
            Assert.Equal("easy1-F", game.levelNameText.text);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
