/*
 * Drives the level editor through its buttons as a player would, then checks the level files it
 * writes and the menu list of cards built from them. Most steps go through Do with a path and a
 * handler name, and state is checked through Find and the Level and Menu singletons. AddLevel and
 * Opened carry each test from the home panel into the Editor scene and back to MainMenu, and each
 * waits for the scene to finish loading. Saved files are read back with BinarySaver.Load and cast
 * to Level.LevelClass to compare stored objects with what was placed. Every test ends by expecting
 * Engine.Exceptions to be empty.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class EditorTests : GameTest
    {
        /// <summary>
        /// Both prefixes end in '/' so that a card or button name can be appended. Cards are named
        /// after their level file, including ".lvl".
        /// </summary>
        const string List = "MainCanvas/EditorPanel/List/Viewport/Content/", Buttons = "EditorCanvas/Buttons/";

        /// <summary>
        /// The path is built by plain concatenation, so LevelFileManager.Instance.path must already
        /// end with a separator.
        /// </summary>
        static string LevelFile(string name) => LevelFileManager.Instance.path + name + ".lvl";

        /// <summary>
        /// Checks the Image's enabled flag, not whether the object is active. The Desert and Forest
        /// marks under a card are told apart this way.
        /// </summary>
        static bool Shown(string path) => Find(path).GetComponent<Image>().enabled;

        /// <summary>The player opens the editor list and adds a level; the Editor opens on it.</summary>
        static string AddLevel()
        {
            Do("MainCanvas/HomePanel/EditorButton OnSubmit");
            Do(List + "AddLevelButton OnSubmit");
            return Opened("Editor");
        }

        /// <summary>
        /// Until holds until the scene name matches and that scene's singleton exists:
        /// Menu.Instance for MainMenu, Level.Instance for any other scene. Then 0.2 s more pass.
        /// Opened gives null for MainMenu and the loaded level's name otherwise.
        /// </summary>
        static string Opened(string scene)
        {
            Until(() => Scene == scene && (scene == "MainMenu" ? Menu.Instance != null : Level.Instance != null));
            Wait(0.2f);
            return scene == "MainMenu" ? null : Level.Instance.level.name;
        }

        /// <summary>
        /// The index follows the order the objects were saved in, and the second test expects that
        /// order to match the order of placement.
        /// </summary>
        static Level.LevelObject Saved(string name, int index) => ((Level.LevelClass)BinarySaver.Load(LevelFile(name))).levelObjects[index];

        [Fact]
        public void TheEditorListAddsOpensAndDeletesOwnLevels()
        {
            string name = AddLevel();
            Assert.True(File.Exists(LevelFile(name)));
            // A new level's name ends in "D", and the test expects its card to show the Desert
            // mark.
            Assert.EndsWith("D", name);
            Do("InGameController Quit");
            Opened("MainMenu");
            // Quitting the editor lands on the editor list, not on the home panel.
            Assert.Equal("MainMenu Editor F", Menu.Instance.menuAnimator.CurrentStateName(0));
            Assert.True(Shown(List + name + ".lvl/Desert"));
            Assert.False(Shown(List + name + ".lvl/Forest"));

            Do(List + name + ".lvl/EditButton OnSubmit");
            Assert.Equal(name, Opened("Editor"));
            Do(Buttons + "Forest OnSubmit");
            Do("InGameController Quit");
            Opened("MainMenu");
            // Choosing Forest renames the file by swapping the last letter, so the card must be
            // looked up under the new name. For example, "abcD" becomes "abcF".
            string forest = name.Remove(name.Length - 1) + "F";
            Assert.True(Shown(List + forest + ".lvl/Forest"));
            Assert.False(Shown(List + forest + ".lvl/Desert"));

            // A second level, whose name puts its card after the first; deleting the first card
            // moves it into that place.
            AddLevel();
            // The name is typed straight into the field, then Rename applies it.
            Find("EditorCanvas/EditorPanel/LevelNameInputField").GetComponent<InputField>().text = "Zed";
            Do(Buttons + "Rename OnSubmit");
            Do("InGameController Quit");
            Opened("MainMenu");
            // Cast goes through Transform's enumerator, which skips destroyed children. Single
            // fails if no card, or more than one card, starts with "Zed".
            Transform content = Find(List.TrimEnd('/')).transform, zed = content.Cast<Transform>().Single(c => c.name.StartsWith("Zed"));
            Vector3 first = Find(List + forest + ".lvl").transform.localPosition;
            // The Zed card is expected to the right of the Forest card, since cards are laid out
            // along x by name.
            Assert.True(zed.localPosition.x > first.x);

            Do(List + forest + ".lvl/DeleteButton OnSubmit");
            // Delete only opens a confirmation, so the file must still exist until YesButton is
            // pressed.
            Assert.Equal("MainMenu Editor Delete", Menu.Instance.menuAnimator.CurrentStateName(0));
            Assert.True(File.Exists(LevelFile(forest)));
            Do("MainCanvas/DeletePanel/YesButton OnSubmit");
            Assert.False(File.Exists(LevelFile(forest)));
            // The expected 2 includes AddLevelButton, which lives in the same content as the
            // cards.
            Assert.Equal(2, content.childCount);
            // The remaining card takes over the deleted card's slot.
            Assert.Equal(first, zed.localPosition);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void PlacedObjectsAreSavedWithTheirSettingsUnderTheNameAndLocationGiven()
        {
            string name = AddLevel();
            Do(Buttons + "AddStar OnSubmit");
            // The star's spawn point is the reference for where the box ends up.
            Vector3 star = Find("Level/LevelObjects/Star").transform.position;
            Do(Buttons + "AddBox OnSubmit");
            Do(Buttons + "MoveForward OnSubmit");
            Do(Buttons + "MoveUp OnSubmit");
            // Duplicate adds a third object, and the Delete that follows removes that copy, so two
            // objects remain.
            Do(Buttons + "Duplicate OnSubmit");
            Assert.Equal(3, Level.Instance.levelGameObjects.Count);
            Do(Buttons + "Delete OnSubmit");
            // The original Box is selected again, because the buttons that follow act on the
            // selection.
            Do("MainCamera Select @Level/LevelObjects/Box");
            Do(Buttons + "ToggleSnap OnSubmit");
            Assert.True(Find("Level/LevelObjects/Box/SnapPoint").activeSelf);
            // Snap is toggled off again, so the save that follows holds only the type and gravity
            // changes.
            Do(Buttons + "ToggleSnap OnSubmit");
            Assert.False(Find("Level/LevelObjects/Box/SnapPoint").activeSelf);
            Do(Buttons + "SwitchType OnSubmit");
            Do(Buttons + "ToggleGravity OnSubmit");
            Do(Buttons + "Save OnSubmit");
            // The star is saved first and the box second, matching the order of placement.
            Assert.Equal(2, ((Level.LevelClass)BinarySaver.Load(LevelFile(name))).levelObjects.Count);
            Assert.Equal("Star", Saved(name, 0).name);
            Level.LevelObject box = Saved(name, 1);
            Assert.Equal(star + new Vector3(0, 1, 1), Level.Instance.MyVectorToVector3(box.pos));
            Assert.Equal(Level.ObjectType.Breakable, box.type);
            Assert.True(box.gravity);

            Find("EditorCanvas/EditorPanel/LevelNameInputField").GetComponent<InputField>().text = "Hill";
            Do(Buttons + "Rename OnSubmit");
            Do(Buttons + "Arctic OnSubmit");
            // Rename puts the given name in front, and Arctic swaps the last letter. For example,
            // "xD" renamed to "Hill" and set to Arctic gives "HillxA". The old file must be gone,
            // and the box's type must survive both steps.
            string renamed = "Hill" + name.Remove(name.Length - 1) + "A";
            Assert.False(File.Exists(LevelFile(name)));
            Assert.Equal(Level.ObjectType.Breakable, Saved(renamed, 1).type);

            Do("InGameController Quit");
            Opened("MainMenu");
            Do(List + renamed + ".lvl/EditButton OnSubmit");
            Assert.Equal(renamed, Opened("Editor"));
            // The input field shows only the given part of the name, without the generated rest.
            Assert.Equal("Hill", Find("EditorCanvas/EditorPanel/LevelNameInputField").GetComponent<InputField>().text);
            Assert.True(Find("Level/Arctic").activeSelf);
            GameObject loaded = Level.Instance.levelGameObjects[1];
            Assert.Equal(star + new Vector3(0, 1, 1), loaded.transform.position);
            Assert.Equal(Level.ObjectType.Breakable, loaded.GetComponent<LevelObjectSettings>().type);
            // A Breakable type is expected to enable the Breakable component on load.
            Assert.True(loaded.GetComponent<Breakable>().enabled);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TestRideAndBackPutsMovedObjectsBackAndResetEmptiesTheSavedLevel()
        {
            string name = AddLevel();
            Do(Buttons + "AddBox OnSubmit");
            Do(Buttons + "MoveForward OnSubmit");
            Do(Buttons + "ToggleGravity OnSubmit");
            GameObject box = Find("Level/LevelObjects/Box");
            Vector3 placed = box.transform.position, bike = Find("Bikes").transform.position;

            Do(Buttons + "TestRide OnSubmit");
            // During a test ride the editor component is switched off.
            Assert.False(LevelEditor.Instance.enabled);
            Do("InGameController Accelerate");
            // With gravity on, the box is no longer kinematic once the ride starts.
            Assert.False(box.GetComponent<Rigidbody>().isKinematic);
            box.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 5); // the bike knocks it away
            Wait(1f);
            Assert.NotEqual(placed, box.transform.position);
            // BackToEditor must return both the box and the bike to where they stood before the
            // ride, and make the box kinematic again.
            Do("InGameController BackToEditor");
            Assert.True(LevelEditor.Instance.enabled);
            Assert.Equal(InGameController.GameState.Editor, InGameController.Instance.gameState);
            Assert.Equal(placed, box.transform.position);
            Assert.Equal(bike, Find("Bikes").transform.position);
            Assert.True(box.GetComponent<Rigidbody>().isKinematic);

            // Arctic is picked first so that the Desert check after Reset shows the environment
            // being reset.
            Do(Buttons + "Arctic OnSubmit");
            Do(Buttons + "Reset OnSubmit");
            Assert.Empty(Level.Instance.levelGameObjects);
            Assert.Equal(0, Find("Level/LevelObjects").transform.childCount);
            Assert.True(Find("Level/Desert").activeSelf);
            // Reset also writes the emptied level to its file.
            Assert.Empty(((Level.LevelClass)BinarySaver.Load(LevelFile(name))).levelObjects);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
