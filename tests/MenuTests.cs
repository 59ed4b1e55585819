/*
 * Drives the main menu through its buttons: buying a locked level with stars, buying a bike and
 * wheels in the garage, opening the add-stars panel and watching a rewarded video, keeping
 * settings across a restart, and the full reset. Stars, purchases and choices live in PlayerPrefs.
 * Tests seed PlayerPrefs directly, press buttons with Do, then read PlayerPrefs back to see what
 * was charged, unlocked or chosen. The small helpers read a Text, an active state, an Animator
 * state per layer, whether a sound effect is playing and a mixer volume. Every test ends by
 * expecting Engine.Exceptions to be empty.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MenuTests : GameTest
    {
        const string Easy = "MainCanvas/EasyPanel/List/Viewport/Content/", Custom = "MainCanvas/CustomizationPanel/";

        static string Text(string path) => Find(path).GetComponent<Text>().text;

        static bool Active(string path) => Find(path).activeInHierarchy;

        static string State(string path, int layer) => Find(path).GetComponent<Animator>().CurrentStateName(layer);

        /// <summary>
        /// The AudioSource is found on a child of SoundManager named "Sfx " followed by the clip
        /// name.
        /// </summary>
        static bool Playing(string clip) => Find("SoundManager/Sfx " + clip).GetComponent<AudioSource>().isPlaying;

        /// <summary>
        /// Reads an exposed mixer parameter in decibels. Sound or music switched off is expected to
        /// read -80.
        /// </summary>
        static float Volume(string name)
        {
            SoundManager.Instance.mixer.GetFloat(name, out float volume);
            return volume;
        }

        [Fact]
        public void ALockedLevelIsBoughtWithStarsThenPlayed_TooFewStarsTakeNothing()
        {
            PlayerPrefs.SetInt("played", 1);
            Do("MainCanvas/HomePanel/PlayButton OnSubmit");
            Do("MainCanvas/PlayPanel/LevelsButton OnSubmit");
            Do("MainCanvas/LevelsPanel/EasyButton OnSubmit");
            Assert.True(Active(Easy + "easy3-A/Lock"));
            // The lock shows a cost of 2 stars.
            Assert.Equal("2", Text(Easy + "easy3-A/Lock/CostText"));

            // One star is one short of the cost, so the press must take nothing and leave the lock
            // in place.
            PlayerPrefs.SetInt("Stars", 1);
            Do(Easy + "easy3-A OnSubmit");
            Assert.Equal(1, PlayerPrefs.GetInt("Stars"));
            Assert.Equal(0, PlayerPrefs.GetInt("easy3Lock"));
            Assert.True(Active(Easy + "easy3-A/Lock"));
            // The refusal plays CantUpdate on animator layer 0, starts opening the add panel on
            // layer 1 and plays the CantPurchase sound.
            Assert.Equal("StarsScore CantUpdate", State("MainCanvas/StarsScore", 0));
            Assert.Equal("StarsScore OpenAddPanel", State("MainCanvas/StarsScore", 1));
            Assert.True(Playing("UI CantPurchase"));
            // 1.1 s is the same wait the third test uses for the panel to finish moving.
            Wait(1.1f);
            Assert.Equal(StarsScore.PanelState.Opened, StarsScore.Instance.addPanelState);

            PlayerPrefs.SetInt("Stars", 2);
            // With exactly 2 stars the cost is taken, 2 - 2 = 0. The "easy3Lock" key then holds 1,
            // which here means unlocked.
            Do(Easy + "easy3-A OnSubmit");
            Assert.Equal(0, PlayerPrefs.GetInt("Stars"));
            Assert.Equal("0", Text("MainCanvas/StarsScore/StarsText"));
            Assert.Equal(1, PlayerPrefs.GetInt("easy3Lock"));
            Assert.False(Active(Easy + "easy3-A/Lock"));
            Assert.Equal("StarsScore Update", State("MainCanvas/StarsScore", 0));

            // Once unlocked, pressing the same card starts the level.
            Ride(Easy + "easy3-A OnSubmit");
            Assert.Equal("easy3-A", Level.Instance.level.name);
            Assert.Equal("easy3-A", InGameController.Instance.levelNameText.text);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void BuyABikeAndWheels_OwnedItemsWaitForSelect_TooFewStarsRefused_BackRestoresTheChoice()
        {
            PlayerPrefs.SetInt("played", 1);
            // With 15 stars to spend, the bike costs 10 and the wheels 5, which leaves 0.
            PlayerPrefs.SetInt("Stars", 15);
            Do("MainCanvas/HomePanel/PlayButton OnSubmit");
            Do("MainCanvas/PlayPanel/CustomizeButton OnSubmit");
            Wait(0.5f);
            // NextButton moves from bike 0 to bike 1. The counter is 1-based out of four, so it
            // reads "2/4".
            Do(Custom + "NextButton OnSubmit");
            Wait(0.6f);
            Assert.True(Active("Garage/Bike1"));
            Assert.False(Active("Garage/Bike0"));
            Assert.Equal("2/4", Text(Custom + "CounterText"));
            Assert.Equal("10", Text(Custom + "SelectButton/Cost"));
            // One press both buys and chooses the bike: Bike1Lock and CurrentBike are both set to
            // 1.
            Do(Custom + "SelectButton OnSubmit");
            Assert.Equal(5, PlayerPrefs.GetInt("Stars"));
            Assert.Equal(1, PlayerPrefs.GetInt("Bike1Lock"));
            Assert.Equal(1, PlayerPrefs.GetInt("CurrentBike"));
            Assert.True(Active(Custom + "SelectButton/SelectedText"));

            Do(Custom + "Tabs/WheelsButton OnSubmit");
            Wait(1f);
            Do(Custom + "NextButton OnSubmit");
            Wait(1f);
            Assert.True(Active("Garage/Bike1/FrontWheel1"));
            Assert.Equal("5", Text(Custom + "SelectButton/Cost"));
            // Wheel keys carry the bike index in front, so bike 1's wheels are stored under
            // "1Wheels1Lock" and "1CurrentWheels".
            Do(Custom + "SelectButton OnSubmit");
            Assert.Equal(0, PlayerPrefs.GetInt("Stars"));
            Assert.Equal(1, PlayerPrefs.GetInt("1Wheels1Lock"));
            Assert.Equal(1, PlayerPrefs.GetInt("1CurrentWheels"));

            // Bike 0 is owned but not chosen: it waits for Select.
            Do(Custom + "Tabs/BikeButton OnSubmit");
            Wait(1f);
            // PrevButton goes back to bike 0, which is owned by default but not chosen.
            Do(Custom + "PrevButton OnSubmit");
            Wait(1f);
            Assert.True(Active("Garage/Bike0"));
            Assert.True(Active(Custom + "SelectButton/SelectText"));
            Assert.False(Active(Custom + "SelectButton/SelectedText"));
            Assert.Equal(1, PlayerPrefs.GetInt("CurrentBike"));

            // Bike 2 costs 20 of 0 stars: nothing taken, nothing owned or chosen.
            Do(Custom + "NextButton OnSubmit");
            Wait(1f);
            // Two presses of NextButton from bike 0 reach bike 2.
            Do(Custom + "NextButton OnSubmit");
            Wait(1f);
            // Bike 2 costs 20 with 0 stars left, so the press is refused.
            Do(Custom + "SelectButton OnSubmit");
            Assert.Equal(0, PlayerPrefs.GetInt("Stars"));
            Assert.Equal(0, PlayerPrefs.GetInt("Bike2Lock"));
            Assert.Equal(1, PlayerPrefs.GetInt("CurrentBike"));
            Assert.True(Active(Custom + "SelectButton/Cost"));
            Assert.Equal("StarsScore CantUpdate", State("MainCanvas/StarsScore", 0));
            Assert.True(Playing("UI CantPurchase"));

            // BackButton leaves the garage showing the chosen bike 1 with its wheels, not bike 2,
            // which was only browsed.
            Do(Custom + "BackButton OnSubmit");
            Wait(1f);
            Assert.Equal(Menu.MenuState.Play, Menu.Instance.menuState);
            Assert.True(Active("Garage/Bike1"));
            Assert.False(Active("Garage/Bike2"));
            Assert.True(Active("Garage/Bike1/FrontWheel1"));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AddStarsPanelAndBuyButtonOpenAndClose_AFinishedVideoGivesThreeStars()
        {
            StarsScore stars = StarsScore.Instance;
            Do("MainCanvas/StarsScore/AddButton OnSubmit");
            // The first press leaves the panel in Moving, and the next press is ignored until it
            // reaches Opened.
            Assert.Equal(StarsScore.PanelState.Moving, stars.addPanelState);
            Assert.Equal("StarsScore OpenAddPanel", State("MainCanvas/StarsScore", 1));
            Do("MainCanvas/StarsScore/AddButton OnSubmit"); // ignored while it moves
            Wait(1.1f);
            Assert.Equal(StarsScore.PanelState.Opened, stars.addPanelState);
            // A press while the panel is Opened closes it.
            Do("MainCanvas/StarsScore/AddButton OnSubmit");
            Wait(1.1f);
            Assert.Equal(StarsScore.PanelState.Closed, stars.addPanelState);
            Assert.Equal("StarsScore CloseAddPanel", State("MainCanvas/StarsScore", 1));

            // The buy button opens and closes the same way, through buyButtonState.
            Do("MainCanvas/StarsScore/AddPanel/BuyButton OnSubmit");
            Wait(1.1f);
            Assert.Equal(StarsScore.PanelState.Opened, stars.buyButtonState);
            Assert.Equal("StarsScore BuyButtonShow", State("MainCanvas/StarsScore", 1));
            Do("MainCanvas/StarsScore/AddPanel/BuyButton OnSubmit");
            Wait(1.1f);
            Assert.Equal(StarsScore.PanelState.Closed, stars.buyButtonState);

            try
            {
                // Advertisement.nextResult sets the outcome of the next video. The finally block
                // puts Finished back even when an assert fails.
                Advertisement.nextResult = ShowResult.Skipped;
                Do("MainCanvas/StarsScore/AddPanel/FreeStarsButton OnSubmit");
                Wait(0.2f);
                // A skipped video gives no stars.
                Assert.Equal(0, PlayerPrefs.GetInt("Stars"));
            }
            finally { Advertisement.nextResult = ShowResult.Finished; }
            Do("MainCanvas/StarsScore/AddPanel/FreeStarsButton OnSubmit");
            Wait(0.2f);
            // A finished video adds three stars to the 0 held.
            Assert.Equal(3, PlayerPrefs.GetInt("Stars"));
            Assert.Equal("3", Text("MainCanvas/StarsScore/StarsText"));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void SoundAndMusicOffAndLeftHandKeptAcrossARestart_TheNextRideIsLeftHanded()
        {
            Do("MainCanvas/HomePanel/SettingsButton OnSubmit");
            // Each button switches its setting. Sound and music off should drive both mixer
            // volumes to -80.
            Do("MainCanvas/SettingsPanel/SfxButton OnSubmit");
            Do("MainCanvas/SettingsPanel/MusicButton OnSubmit");
            Do("MainCanvas/SettingsPanel/HandButton OnSubmit");
            Assert.Equal(-80f, Volume("SfxVolume"));
            Assert.Equal(-80f, Volume("MusicVolume"));

            // Restart checks that the settings are kept rather than only applied for the session.
            Restart();
            Assert.Equal(-80f, Volume("SfxVolume"));
            Assert.Equal(-80f, Volume("MusicVolume"));

            // The hand setting shows only on the next ride: the left-handed controls are active
            // and the right-handed ones are not.
            Ride("MainCanvas/HomePanel/PlayButton OnSubmit");
            Assert.True(Active("InGameCanvas/InGamePanel/ControlButtons/LeftHanded"));
            Assert.False(Active("InGameCanvas/InGamePanel/ControlButtons/RightHanded"));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ResetWipesStarsBoughtItemsAndLevelLocks()
        {
            // Owned items and the unlocked level are seeded directly. Restart then makes the menu
            // load them, which the next two asserts confirm.
            PlayerPrefs.SetInt("Stars", 7);
            PlayerPrefs.SetInt("Bike1Lock", 1);
            PlayerPrefs.SetInt("CurrentBike", 1);
            PlayerPrefs.SetInt("1Wheels2Lock", 1);
            PlayerPrefs.SetInt("Helmet3Lock", 1);
            PlayerPrefs.SetInt("easy3Lock", 1);
            Restart();
            Assert.True(Active("Garage/Bike1"));
            Assert.False(Active(Easy + "easy3-A/Lock"));

            Do("MainCanvas/HomePanel/SettingsButton OnSubmit");
            Do("MainCanvas/SettingsPanel/ResetButton OnSubmit");
            // Reset asks for confirmation on ResetPanel, and YesButton carries it out. After a 1 s
            // wait, every seeded key is expected back at 0.
            Do("MainCanvas/ResetPanel/YesButton OnSubmit");
            Wait(1f);
            Assert.Equal(0, PlayerPrefs.GetInt("Stars"));
            Assert.Equal("0", Text("MainCanvas/StarsScore/StarsText"));
            Assert.Equal(0, PlayerPrefs.GetInt("Bike1Lock"));
            Assert.Equal(0, PlayerPrefs.GetInt("1Wheels2Lock"));
            Assert.Equal(0, PlayerPrefs.GetInt("Helmet3Lock"));
            Assert.Equal(0, PlayerPrefs.GetInt("CurrentBike"));
            Assert.Equal(0, PlayerPrefs.GetInt("easy3Lock"));
            // easy3-A must be locked again, while easy1-F is expected to show no lock even after
            // the reset.
            Assert.True(Active(Easy + "easy3-A/Lock"));
            Assert.False(Active(Easy + "easy1-F/Lock"));
            // The garage is expected to fall back to bike 0 once CurrentBike is 0.
            Assert.True(Active("Garage/Bike0"));
            Assert.False(Active("Garage/Bike1"));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
