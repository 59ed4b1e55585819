/*
 * Exercises the user-level screens against a level server reached over HTTP. OtherPlayer registers
 * and logs in a second account, uploads copies of the bundled default level and votes on them.
 * Each test then drives the game's interface by path commands and checks the New, Top, Search and
 * Favourite lists, downloading and playing, rating after a finish, and uploading from the editor.
 * Level names carry a random tag so that rows from earlier runs do not match. Server replies
 * arrive asynchronously, so steps wait with Until before asserting, and every test ends by
 * checking that the engine logged no exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class OnlineTests : GameTest
    {
        /// <summary>
        /// Path prefix of the list rows; a row index and a child name are appended, e.g. Rows + 0 +
        /// "/NameText" names the first row's name label.
        /// </summary>
        const string Rows = "MainCanvas/UserCreatedPanel/List/Viewport/Content/";

        /// <summary>
        /// Evaluated on each access, so after Restart it follows whatever Menu.Instance is current.
        /// </summary>
        static UserLevelsList List => Menu.Instance.userLevelsList;

        /// <summary>Another player on the level server stand-in, uploading and voting as the game does.</summary>
        class OtherPlayer
        {
            /// <summary>
            /// One client is shared by all OtherPlayer instances; the session travels in each
            /// request's own Cookie header.
            /// </summary>
            static readonly HttpClient http = new HttpClient();
            /// <summary>
            /// Stays null during the constructor's register and login calls, so those requests go
            /// out without a Cookie header.
            /// </summary>
            readonly string sid;

            public OtherPlayer()
            {
                // Registers under a fresh random device id; the login that follows uses the uid
                // and pass from this reply, and ToString accepts uid whether it arrives as a JSON
                // number or a string.
                JsonElement d = Post("player/register", Form(("device-id", Guid.NewGuid().ToString())));
                d = Post("player/login", Form(("uid", d.GetProperty("uid").ToString()), ("pass", d.GetProperty("pass").GetString())));
                sid = d.GetProperty("sid").GetString();
            }

            /// <summary>Uploads a level whose file is named after it; gives its id.</summary>
            public int Upload(string name)
            {
                // Each upload starts again from the bundled default level; the -0D suffix matches
                // the file name the download test expects under Download.
                var level = (Level.LevelClass)BinarySaver.LoadResources("Levels/Def/default");
                level.name = name + "-0D";
                // The same text is sent both as the level name and as the name to save under.
                var form = new MultipartFormDataContent { { new StringContent(name), "level-name" }, { new StringContent(name), "save_as" } };
                // The level's binary form goes as a file part called new-level, with the file name
                // level.
                form.Add(new ByteArrayContent(BinarySaver.GetBinary(level)), "new-level", "level");
                // The new level's id is read from the first entry of the reply's files array.
                return Post("file/upload", form).GetProperty("files")[0].GetProperty("id").GetInt32();
            }

            public void Vote(int id, int vote) => Post("file/vote", Form(("file_id", id + ""), ("vote", vote + "")));

            static FormUrlEncodedContent Form(params (string, string)[] fields) =>
                new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)));

            /// <summary>
            /// Sends synchronously and blocks on the body, so each helper call is finished before
            /// the test goes on to drive the game.
            /// </summary>
            JsonElement Post(string route, HttpContent content)
            {
                var request = new HttpRequestMessage(HttpMethod.Post, ServerUrl + route) { Content = content };
                if (sid != null) request.Headers.Add("Cookie", "session=" + sid);
                using JsonDocument reply = JsonDocument.Parse(http.Send(request).Content.ReadAsStringAsync().Result);
                // Fails the test at the call whose reply has a non-empty m.e array.
                Assert.Equal(0, reply.RootElement.GetProperty("m").GetProperty("e").GetArrayLength());
                // Clone keeps the element usable after the using declaration disposes the
                // JsonDocument on return.
                return reply.RootElement.GetProperty("d").Clone();
            }
        }

        /// <summary>
        /// The first eight hex digits of a new Guid, which keeps each run's level names distinct.
        /// </summary>
        static string Tag() => Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>The User Created screen; the menu's New list, asked for when the menu opens,
        /// comes once the login has given a session.</summary>
        static void OpenUserLevels()
        {
            Do("MainCanvas/PlayPanel/UserCreatedButton OnSubmit");
            // Returns only once at least one New entry exists, so callers can read row 0 at once;
            // with no levels on the server this would keep waiting.
            Until(() => List.listNew.Count > 0);
        }

        /// <summary>The player drags the list to its bottom.</summary>
        static void ScrollDown() => Do("scroll MainCanvas/UserCreatedPanel/List 0");

        /// <summary>
        /// Reads the Text of one child of a row, e.g. Row(0, "RatingText") gives the first row's
        /// rating label; the row has to be built for Find to reach it.
        /// </summary>
        static string Row(int row, string text) => Find(Rows + row + "/" + text).GetComponent<Text>().text;

        [Fact]
        public void NewTopAndSearchListTheSharedLevelsAPageAtATime()
        {
            var other = new OtherPlayer();
            string tag = Tag();
            // Twelve uploads numbered 0 to 11, so New fills one page of ten and two entries of a
            // second page; upload 0 is the oldest.
            int[] ids = Enumerable.Range(0, 12).Select(k => other.Upload(tag + " " + k)).ToArray();
            // Only upload 3 gets a vote, which is what puts it first in Top.
            other.Vote(ids[3], 5);
            // A new player's first start: the menu asks for its list before the login has answered.
            Environment.SetEnvironmentVariable("GAME_DATA", Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString()));
            Restart();
            OpenUserLevels();

            // The first page holds ten entries, newest first, so upload 11 is row 0.
            Assert.Equal(10, List.listNew.Count);
            Assert.Equal(tag + " 11", Row(0, "NameText"));
            ScrollDown();
            Until(() => List.listNew.Count > 10);
            // The second page adds the two oldest, 1 and then 0, at indexes 10 and 11.
            Assert.Equal(tag + " 1", List.listNew[10].levelName);
            Assert.Equal(tag + " 0", List.listNew[11].levelName);
            // Page 2 shows once the player drags up and down again.
            Do("scroll MainCanvas/UserCreatedPanel/List 0.5");
            ScrollDown();
            // The last entry of the list must also be drawn as the last row.
            Assert.Equal(List.listNew[List.listNew.Count - 1].levelName, Row(List.listNew.Count - 1, "NameText"));

            Do("MainCanvas/UserCreatedPanel/TopButtons/SortTopButton OnSubmit");
            Until(() => List.listTop.Count > 0);
            // The voted upload 3 leads Top, with its single vote of 5 shown as 5.0.
            Assert.Equal(tag + " 3", Row(0, "NameText"));
            Assert.Equal("5.0", Row(0, "RatingText"));

            // The search text is the full name of upload 7, which no other upload matches.
            Find("MainCanvas/UserCreatedPanel/TopButtons/SearchField").GetComponent<InputField>().text = tag + " 7";
            Do("MainCanvas/UserCreatedPanel/TopButtons/SearchButton OnSubmit");
            Until(() => List.listSearch.Count > 0);
            // The extra half second gives any later reply time to arrive, so Single checks the
            // settled list.
            Wait(0.5f);
            Assert.Equal(tag + " 7", Assert.Single(List.listSearch).levelName);
            Assert.Equal(tag + " 7", Row(0, "NameText"));

            // Top keeps its own page count after the one-page search: its end asks for page 2.
            Do("MainCanvas/UserCreatedPanel/TopButtons/SortTopButton OnSubmit");
            ScrollDown();
            Until(() => List.listTop.Count > 10);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void DownloadStoresAndPlaysTheLevelWhichStaysUnderFavouriteAcrossRestarts()
        {
            var other = new OtherPlayer();
            string name = "Dune " + Tag();
            int id = other.Upload(name);
            // A vote of 4 gives the level a rating that must travel with it into the game.
            other.Vote(id, 4);
            Restart();
            OpenUserLevels();
            // As the newest upload, it is row 0 of New.
            Assert.Equal(name, Row(0, "NameText"));

            Ride(Rows + "0/DownloadButton OnSubmit");
            // Downloading stores the level file under the Download folder and loads it as the
            // current level.
            Assert.True(File.Exists(LevelFileManager.Instance.path + "Download/" + name + "-0D.lvl"));
            Assert.Equal(name + "-0D", Level.Instance.level.name);
            // levelID and levelVote carry the server id and the rating into the game scene.
            Assert.Equal(id, SceneToScene.levelID);
            Assert.Equal(4f, SceneToScene.levelVote);

            Restart();
            Do("MainCanvas/PlayPanel/UserCreatedButton OnSubmit");
            // After the restart no server list is awaited here; Favourite must still show the
            // downloaded level as row 0.
            Do("MainCanvas/UserCreatedPanel/TopButtons/SortFavouriteButton OnSubmit");
            Assert.Equal(name, Row(0, "NameText"));
            Ride(Rows + "0/PlayButton OnSubmit");
            Assert.Equal(name + "-0D", Level.Instance.level.name);
            Assert.Equal(id, SceneToScene.levelID);
            Assert.Equal(4f, SceneToScene.levelVote);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void FinishingASharedLevelKeepsItsBestTimeAndRatingItSendsTheVote()
        {
            var other = new OtherPlayer();
            string name = "Ridge " + Tag();
            int id = other.Upload(name);
            // The other player's vote of 2; after this player's own vote the count shown is (2).
            other.Vote(id, 2);
            Restart();
            OpenUserLevels();
            // Downloads and loads the level of row 0 through the menu, passing the row as the
            // argument.
            Ride("Menu DownloadUserLevel @" + Rows + "0");

            Do("InGameController Accelerate");
            Wait(1.5f);
            // After about 1.5 s of riding the finish is touched; the best time must be saved in
            // player.dat within 0.1 s of that.
            Do("touch Finish Bikes/Bike0/Frame");
            var saved = (LevelFileManager.d)BinarySaver.Load(LevelFileManager.Instance.path + "player.dat");
            Assert.Equal(id, saved.loadedUserLevels[0].id);
            Assert.InRange(saved.loadedUserLevels[0].bestTime, 1.4f, 1.6f);

            InGameController game = InGameController.Instance;
            // Pressing the fourth star fills four stars and disables the buttons while the vote is
            // on its way.
            Do("InGameCanvas/RatePanel/Rate4 OnSubmit");
            Assert.Equal(4, game.rateButtons.Count(b => b.transform.Find("StarFill").GetComponent<Image>().enabled));
            Assert.False(game.rateButtons[0].enabled);
            // Once the status text shows, every rating button is enabled again.
            Until(() => game.rateStatus.enabled);
            Assert.All(game.rateButtons, b => Assert.True(b.enabled));

            // Back in the menu the list, asked again, counts the vote.
            Do("InGameController Quit");
            Until(() => Scene == "MainMenu" && Menu.Instance != null);
            OpenUserLevels();
            Assert.Equal(name, Row(0, "NameText"));
            // Two votes are counted: the other player's and this player's.
            Assert.Equal("(2)", Row(0, "VotesCountText"));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AStaleSessionLogsInAgainAndTheNextTabSwitchListsPageByPage()
        {
            var other = new OtherPlayer();
            foreach (int k in Enumerable.Range(0, 11)) other.Vote(other.Upload("Stale " + k), 5); // the top 11
            // Waits a second before the session is spoiled and Top is asked for.
            Wait(1f);
            Do("MainCanvas/PlayPanel/UserCreatedButton OnSubmit");
            LevelFileManager.Instance.dataRecieved.d.sid = "stale"; // as after a server restart
            Do("MainCanvas/UserCreatedPanel/TopButtons/SortTopButton OnSubmit");
            // Waits until logging in again has given a new, non-empty session.
            Until(() => LevelFileManager.Instance.dataRecieved.d.sid != "stale" && !string.IsNullOrEmpty(LevelFileManager.Instance.dataRecieved.d.sid));
            Wait(0.5f);
            // The Top request that met the stale session leaves Top empty, and nothing asks again
            // on its own.
            Assert.Empty(List.listTop);

            // Switching to New and back to Top asks again, now with a full first page of ten.
            Do("MainCanvas/UserCreatedPanel/TopButtons/SortNewButton OnSubmit");
            Do("MainCanvas/UserCreatedPanel/TopButtons/SortTopButton OnSubmit");
            Until(() => List.listTop.Count == 10);
            ScrollDown();
            Until(() => List.listTop.Count > 10);
            // All eleven have a vote of 5, and the first upload, Stale 0, comes eleventh, on the
            // second page.
            Assert.Equal("Stale 0", List.listTop[10].levelName);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheEditorUploadsTheLevelUnderItsNameAndItComesFirstInNew()
        {
            string name = "Up" + Tag();
            Do("MainCanvas/HomePanel/EditorButton OnSubmit");
            // Adds a new level, which opens the Editor scene.
            Do("MainCanvas/EditorPanel/List/Viewport/Content/AddLevelButton OnSubmit");
            Until(() => Scene == "Editor" && Level.Instance != null);
            Wait(0.2f);
            Text status = Find("EditorCanvas/UploadStatus").GetComponent<Text>();

            Do("EditorCanvas/Buttons/Upload OnSubmit"); // not named yet: the server answers error 1
            // Waits for any status text, then requires the failure message.
            Until(() => status.text != "");
            Assert.Equal("Upload failed", status.text);

            Find("EditorCanvas/EditorPanel/LevelNameInputField").GetComponent<InputField>().text = name;
            // Renaming saves the level under its new name before the upload.
            Do("EditorCanvas/Buttons/Rename OnSubmit");
            Do("EditorCanvas/Buttons/AddBox OnSubmit"); // placed after the last save
            Do("EditorCanvas/Buttons/Upload OnSubmit");
            // The upload now succeeds under the new name.
            Until(() => status.text == "Level uploaded");

            Do("InGameController Quit");
            Until(() => Scene == "MainMenu" && Menu.Instance != null);
            OpenUserLevels();
            Assert.Equal(name, Row(0, "NameText"));
            Ride(Rows + "0/DownloadButton OnSubmit");
            // The downloaded copy holds the box added after the last save, so the upload sent the
            // level as edited.
            Assert.Contains(Level.Instance.levelGameObjects, o => o.name == "Box");
            Assert.Empty(Engine.Exceptions);
        }
    }
}
