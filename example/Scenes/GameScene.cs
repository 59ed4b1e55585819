/*
 * Build assembles a scene in a fixed order: EventManager, four bikes under Bikes with shared
 * LevelObjectSettings, the Finish gate, and the main camera with prefab holder, follow, blur and
 * skidmark components. Next come the InGameController with per-bike mesh lists and the level list,
 * the in-game canvas, the editor canvas and LevelEditor when editor is true, and the Level last.
 * InGameCanvas builds the in-game UI, attaches its helper components to the controller's object
 * and returns the pause panel's objective texts. Build passes those texts to the Level, along with
 * the editor's name field, which is null in the Game scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using B = Example.Build;

namespace Example
{
    /// <summary>
    /// The "Game" scene (ride a level) and the "Editor" scene (the same, plus the level editor on
    /// the camera and its canvas). Main objects: EventManager, Level (LevelObjects, Desert/Arctic/
    /// Forest with Ground), Bikes/Bike0..Bike3 (Bike3 the bicycle), Finish, MainCamera,
    /// InGameController (with Timer, Objectives, PromoRight, VisualTrack, Tutorial,
    /// StarsScoreIngame, EveryplayController, BikeTricksController) and InGameCanvas (the in-game
    /// UI and its Animator); the Editor scene adds EditorCanvas.
    /// </summary>
    public static class GameScene
    {
        /// <summary>
        /// Parallel to levelCosts: index i pairs a name with a cost, so "medium1-D" costs 5. Both
        /// arrays must keep the same length, since the loop below reads levelCosts at levelNames'
        /// index.
        /// </summary>
        static readonly string[] levelNames = { "easy1-F", "easy2-D", "easy3-A", "medium1-D", "hard1-A" };
        static readonly int[] levelCosts = { 0, 0, 2, 5, 8 };

        public static void Build(bool editor)
        {
            B.Add<EventManager>("EventManager");

            Transform bikesRoot = B.Obj("Bikes").transform;
            var bikes = new List<Transform>();
            // Bike0 to Bike3 all go under the one Bikes root.
            for (int i = 0; i < Bikes.Count; i++) bikes.Add(Bikes.Bike(i, bikesRoot));
            // The settings sit on the Bikes root, take Bike0's renderer and a bike-layer mask of
            // 256 (1 << 8), and forbid deleting and duplicating.
            LevelObjectSettings bikesSettings = bikesRoot.gameObject.AddComponent<LevelObjectSettings>();
            bikesSettings.bike = true;
            bikesSettings.rend = bikes[0].Find("BikeRenderer").GetComponent<Renderer>();
            bikesSettings.ragdollLayerMask = B.Layers(B.BikeLayer);
            bikesSettings.delete = bikesSettings.duplicate = false;

            // The finish gate stands 60 along +z, the direction the bikes ride.
            Prefabs.Gate("Finish", true).transform.position = new Vector3(0, 0, 60);

            GameObject camera = B.Obj("MainCamera", null, typeof(Camera));
            // The MainCamera tag lets Unity's main-camera lookup find this camera.
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(10, 5, 0);
            Prefabs.Fill(camera.AddComponent<PrefabsHolder>());
            // Follows Bike0's camera target, found by the Frame/CamTarget path that Bikes creates.
            camera.AddComponent<CameraFollow>().target = bikes[0].Find("Frame/CamTarget");
            camera.AddComponent<SetupRT>().blurMaterial = B.Material("Blur");
            Skidmarks skidmarks = camera.AddComponent<Skidmarks>();
            skidmarks.material = B.Material("Skidmark");
            // Mask 1 selects layer 0, the ground and the level's objects.
            skidmarks.layerMask = B.Layers(0);

            InGameController game = B.Add<InGameController>("InGameController");
            game.bikes = bikes;
            // For each bike index: three front and three back wheel meshes (e.g.
            // "Bike2FrontWheel1") plus one upper body, lower body and helmet mesh, so list
            // position i belongs to Bike i.
            for (int i = 0; i < Bikes.Count; i++)
            {
                var wheels = new InGameController.BikeWheels { name = bikes[i].name };
                for (int k = 0; k < 3; k++)
                {
                    wheels.FrontWheelsMeshes.Add(B.Mesh("Bike" + i + "FrontWheel" + k));
                    wheels.BackWheelsMeshes.Add(B.Mesh("Bike" + i + "BackWheel" + k));
                }
                game.bikeWheels.Add(wheels);
                game.UpperBodyMeshes.Add(B.Mesh("UpperBody" + i));
                game.LowerBodyMeshes.Add(B.Mesh("LowerBody" + i));
                game.helmetsMeshes.Add(B.Mesh("Helmet" + i));
            }
            for (int i = 0; i < levelNames.Length; i++) game.inGameLevels.Add(new InGameController.InGameLevel(levelNames[i], levelCosts[i]));
            game.tutorialLevelsIndexes.AddRange(new[] { 0, 1, 2 });
            game.ragdollLayerMask = B.Layers(B.RiderLayer);
            game.gameObject.AddComponent<BikeTricksController>();
            game.gameObject.AddComponent<EveryplayController>();

            // The objective texts are kept here until the Level exists.
            List<Text> objectivesTexts = InGameCanvas(game);
            // Stays null unless the editor branch assigns it.
            InputField levelNameInputField = null;
            if (editor)
            {
                LevelEditor levelEditor = camera.AddComponent<LevelEditor>();
                game.levelEditor = levelEditor;
                RectTransform canvas = B.Ui("EditorCanvas", null);
                // editorCanvas is a private field, so it is set by reflection, as the scene file
                // does.
                B.SetField(game, "editorCanvas", canvas.gameObject.AddComponent<Canvas>());
                RectTransform panel = B.Ui("EditorPanel", canvas);
                levelNameInputField = B.Ui("LevelNameInputField", panel).gameObject.AddComponent<InputField>();
                EditorUi.Build(canvas, levelEditor);
            }

            // Last, so the other objects are awake when Level.Awake loads the level.
            Level level = B.Add<Level>("Level");
            B.Obj("LevelObjects", level.transform);
            foreach (string location in new[] { "Desert", "Arctic", "Forest" })
            {
                // Each location gets its own child named Ground; Program's Ground() picks the
                // active one by that name.
                GameObject ground = B.Obj("Ground", B.Obj(location, level.transform).transform, typeof(BoxCollider));
                ground.transform.localPosition = new Vector3(0, -0.5f, 0);
                // A 20 × 1 × 2000 box centred at y -0.5 has its top at y 0 and spans x -10..10 and
                // z -1000..1000 around the level origin.
                ground.GetComponent<BoxCollider>().size = new Vector3(20, 1, 2000);
            }
            level.level = new Level.LevelClass { name = "default-D" };
            level.objectivesText = objectivesTexts;
            level.levelNameInputField = levelNameInputField;
        }

        /// <summary>The in-game UI and the controller's helpers beside it; answers the pause
        /// panel's objective texts.</summary>
        static List<Text> InGameCanvas(InGameController game)
        {
            RectTransform canvas = B.Ui("InGameCanvas", null);
            B.SetField(game, "ingameCanvas", canvas.gameObject.AddComponent<Canvas>());
            game.inGameAnimator = canvas.gameObject.AddComponent<Animator>();
            game.inGameAnimator.AddLayerStates(1, "Empty", "InGame Wheelie Show", "InGame Wheelie Break", "InGame Stoppie Show",
                "InGame Stoppie Break", "InGame Airtime Show", "InGame Airtime Break", "InGame Backflip Show",
                "InGame Frontflip Show", "InGame PickStars Show");

            RectTransform inGame = B.Ui("InGamePanel", canvas);
            RectTransform controls = B.Ui("ControlButtons", inGame);
            // Two buttons share the name RestartButton, one under LeftHanded and one under
            // RightHanded, and both call ToCheckpoint; a path must name the hand, e.g.
            // InGameCanvas/InGamePanel/ControlButtons/RightHanded/RestartButton.
            foreach (string hand in new[] { "LeftHanded", "RightHanded" })
                B.Button("RestartButton", B.Ui(hand, controls), game.ToCheckpoint);
            B.Button("PauseButton", inGame, game.Pause);
            game.gameObject.AddComponent<Timer>().timerText = B.Text("Timer", inGame, "00:00:00");

            VisualTrack track = game.gameObject.AddComponent<VisualTrack>();
            track.track = B.Ui("Track", inGame);
            track.riderMarker = B.Ui("Rider", track.track);
            track.checkpointMarker = Assets.Build(() => B.Ui("CheckpointMarker", null));

            RectTransform tricks = B.Ui("Tricks", inGame);
            game.wheelieText = B.Text("Wheelie", tricks, "Wheelie");
            game.stoppieText = B.Text("Stoppie", tricks, "Stoppie");
            game.airtimeText = B.Text("Airtime", tricks, "Airtime");
            game.frontflipText = B.Text("Frontflip", tricks, "Frontflip");
            game.backflipText = B.Text("Backflip", tricks, "Backflip");
            // The pick-stars text keeps a trailing space after "Stars".
            game.pickStarsText = B.Text("PickStars", tricks, "Stars ");

            RectTransform stars = B.Ui("StarsScore", inGame);
            StarsScore starsScore = stars.gameObject.AddComponent<StarsScore>();
            starsScore.animator = stars.gameObject.AddComponent<Animator>();
            starsScore.starsText = B.Text("StarsText", stars);

            RectTransform pause = B.Ui("PausePanel", canvas);
            game.levelNameText = B.Text("LevelName", pause);
            game.starsFill = (RectTransform)B.Image("StarsFill", B.Ui("Vote", pause)).transform;
            game.gameObject.AddComponent<Objectives>();
            var objectivesTexts = new List<Text>();
            // Four objective texts and four star animators, matched by index: Objective0 with
            // Star0, up to Objective3 with Star3.
            game.starAnimator = new Animator[4];
            for (int i = 0; i < 4; i++)
            {
                objectivesTexts.Add(B.Text("Objective" + i, pause));
                game.starAnimator[i] = B.Ui("Star" + i, pause).gameObject.AddComponent<Animator>();
            }
            B.Button("Continue", pause, game.Continue);
            B.Button("Retry", pause, () => game.Retry());
            B.Button("Quit", pause, game.Quit);
            game.nextButton = B.Button("Next", pause, game.Next);
            // The Next button's children are its label, the unlock label, a break line and the
            // BuyUnlock group with its own text.
            game.nextText = B.Text("NextText", game.nextButton.transform, "Next").gameObject;
            game.unlockText = B.Text("Unlock", game.nextButton.transform, "Unlock").gameObject;
            game.unlockBreakLine = B.Image("UnlockBreakLine", game.nextButton.transform).gameObject;
            game.buyUnlock = B.Ui("BuyUnlock", game.nextButton.transform).gameObject;
            B.Text("UnlockText", game.buyUnlock.transform);
            B.Button("UnlockWithAd", pause, game.UnlockLevelWithAds);

            RectTransform rate = B.Ui("RatePanel", canvas);
            game.rateButtons = new Button[5];
            for (int i = 0; i < 5; i++)
            {
                // A fresh copy on each pass, so Rate1 to Rate5 send votes 1 to 5 rather than all
                // sharing the loop's final value.
                int vote = i + 1;
                game.rateButtons[i] = B.Button("Rate" + vote, rate, () => game.RateLevel(vote));
                // Each rate button has a StarFill image that starts disabled.
                B.Image("StarFill", game.rateButtons[i].transform).enabled = false;
            }
            game.rateTip = B.Text("RateTip", rate, "Rate this level");
            game.rateStatus = B.Text("RateStatus", rate, "Thanks!");
            // The thanks text and the loading indicator start hidden.
            game.rateStatus.enabled = false;
            game.rateLoading = B.Ui("RateLoading", rate).gameObject;
            game.rateLoading.SetActive(false);

            PromoRight promo = game.gameObject.AddComponent<PromoRight>();
            promo.panel = B.Ui("PromoRight", canvas).gameObject;
            promo.panel.SetActive(false);

            Tutorial tutorial = game.gameObject.AddComponent<Tutorial>();
            // The tutorial component starts disabled, and its three panels start inactive.
            tutorial.enabled = false;
            RectTransform tutorials = B.Ui("Tutorials", canvas);
            for (int i = 0; i < 3; i++)
            {
                tutorial.tutorials.Add(B.Ui("Tutorial" + i, tutorials).gameObject);
                tutorial.tutorials[i].SetActive(false);
            }

            StarsScoreIngame addStars = game.gameObject.AddComponent<StarsScoreIngame>();
            addStars.addPanel = B.Ui("AddStarsPanel", canvas).gameObject;
            addStars.animator = addStars.addPanel.AddComponent<Animator>();
            // The panel is deactivated after its animator is added.
            addStars.addPanel.SetActive(false);
            return objectivesTexts;
        }
    }
}
