/*
 * Assembles the main menu scene around one Menu instance, storing what it makes in Menu's fields
 * and lists so Menu holds every screen, garage item and button. Build adds the EventManager and
 * the Menu first, then the camera, the garage and the canvas with one panel per screen. Each
 * helper receives the menu and binds its buttons to Menu methods, either as delegates or by method
 * name with an argument. The cost arrays decide how many bikes, wheel sets, helmets and bodies the
 * garage holds. The list helpers set each list's elementPrefab template.
 */
using UnityEngine;
using UnityEngine.UI;
using B = Example.Build;

namespace Example
{
    /// <summary>
    /// The "MainMenu" scene: the menu camera, the garage (the 4 bikes with their 3 wheel sets and
    /// the rider with helmet and clothes) and MainCanvas with a panel per menu screen, the level
    /// lists, the user levels list, the editor's list and the star counter. Buttons call the Menu
    /// as the scene file's onClick entries would.
    /// </summary>
    public static class MainMenuScene
    {
        /// <summary>
        /// Each array's length is the number of items of that kind, and each entry is the cost of
        /// the item at that index. Index 0 costs 0 in all four, so bike 2 costs 20 and wheel set 1
        /// on any bike costs 5. bodyCosts prices both the upper and the lower bodies.
        /// </summary>
        static readonly int[] bikeCosts = { 0, 10, 20, 15 }, wheelCosts = { 0, 5, 8 }, helmetCosts = { 0, 3, 5, 8 }, bodyCosts = { 0, 4, 6, 9 };

        public static void Build()
        {
            B.Add<EventManager>("EventManager");
            // The Menu is created before anything that binds to it, because every button, list and
            // garage item below is wired to this instance.
            Menu menu = B.Add<Menu>("Menu");

            GameObject cam = B.Obj("MainCamera", null, typeof(Camera), typeof(Animator), typeof(SetupRT));
            cam.tag = "MainCamera";
            cam.GetComponent<SetupRT>().blurMaterial = B.Material("Blur");
            // The Animator is read back from the camera so that Menu can drive the camera
            // animations and the behaviours can be added to it.
            menu.camAnimator = cam.GetComponent<Animator>();
            // The camera controller's idle states start at a random frame and pick a random variant.
            menu.camAnimator.AddBehaviour(new RandomStartFrame { paremeter = "StartFrame" });
            menu.camAnimator.AddBehaviour(new RandomAnimation { paremeter = "Idle", animationsCount = 3 });

            // Garage fills menu.bikes, the helmet and body lists, their materials and ikPositions
            // before any UI exists.
            Garage(menu);

            Transform canvas = B.Obj("MainCanvas", null, typeof(RectTransform), typeof(Canvas), typeof(Animator)).transform;
            menu.menuAnimator = canvas.GetComponent<Animator>();
            menu.logoAnimator = B.Ui("Logo", canvas).gameObject.AddComponent<Animator>();
            // Tapping anywhere on the screen calls BreakLogo. It is created before the panels.
            menu.screenTapButton = B.Button("ScreenTapButton", canvas, menu.BreakLogo);
            menu.songTimes = new[] { 0f, 8.6f };

            Transform home = B.Ui("HomePanel", canvas);
            menu.appText = B.Text("AppText", home);
            B.Button("PlayButton", home, menu.Play);
            B.Button("EditorButton", home, menu.Editor);
            B.Button("SettingsButton", home, menu.Settings);
            // ExitPanel is built with B.Ui, not Panel, so it gets no BackButton. Its No button
            // calls Back instead, while DeletePanel and ResetPanel use their own No handlers.
            Transform exit = B.Ui("ExitPanel", canvas);
            B.Button("YesButton", exit, menu.Exit);
            B.Button("NoButton", exit, menu.Back);

            // Panel adds a BackButton bound to menu.Back, so every screen built through it can
            // return without its own code.
            Transform play = Panel("PlayPanel", canvas, menu);
            B.Button("LevelsButton", play, menu.Levels);
            B.Button("UserCreatedButton", play, menu.UserCreated);
            B.Button("CustomizeButton", play, menu.Customization);

            Transform levels = Panel("LevelsPanel", canvas, menu);
            B.Button("EasyButton", levels, menu.Easy);
            B.Button("MediumButton", levels, menu.Medium);
            B.Button("HardButton", levels, menu.Hard);
            // One card template is built and shared by all three built-in level lists.
            RectTransform levelElement = LevelElement();
            // The trailing numbers become the list's levelCosts in order: Easy gets 0, 0, 2,
            // Medium only 5 and Hard only 8. levelLists receives the lists in Easy, Medium, Hard
            // order, so index 0 is Easy.
            menu.levelLists.Add(LevelsList(Panel("EasyPanel", canvas, menu), "Levels/Easy/", levelElement, 0, 0, 2));
            menu.levelLists.Add(LevelsList(Panel("MediumPanel", canvas, menu), "Levels/Medium/", levelElement, 5));
            menu.levelLists.Add(LevelsList(Panel("HardPanel", canvas, menu), "Levels/Hard/", levelElement, 8));

            // UserLevels and EditorList also receive the menu, because their rows bind buttons to
            // Menu methods by name.
            menu.userLevelsList = UserLevels(Panel("UserCreatedPanel", canvas, menu), menu);
            menu.levelsEditorList = EditorList(Panel("EditorPanel", canvas, menu), menu);
            Transform delete = B.Ui("DeletePanel", canvas);
            B.Button("YesButton", delete, menu.DeleteYes);
            B.Button("NoButton", delete, menu.DeleteNo);

            Transform settings = Panel("SettingsPanel", canvas, menu);
            B.Button("SfxButton", settings, menu.ToogleSFX);
            B.Button("MusicButton", settings, menu.ToogleMusic);
            B.Button("HandButton", settings, menu.ToogleHand);
            B.Button("ResetButton", settings, menu.Reset);
            B.Button("AboutButton", settings, menu.About);
            // AboutPanel has nothing but the BackButton that Panel gives it.
            Panel("AboutPanel", canvas, menu);
            Transform reset = B.Ui("ResetPanel", canvas);
            B.Button("YesButton", reset, menu.ResetYes);
            B.Button("NoButton", reset, menu.ResetNo);

            // The customization tabs, arrows and select button are all stored on menu, so Menu can
            // switch icons and texts on them.
            Customization(Panel("CustomizationPanel", canvas, menu), menu);
            Stars(canvas, menu);
        }

        /// <summary>A menu screen with its Back button.</summary>
        static Transform Panel(string name, Transform canvas, Menu menu)
        {
            // Every panel is a direct child of the canvas. The Back button is its first child.
            Transform panel = B.Ui(name, canvas);
            B.Button("BackButton", panel, menu.Back);
            return panel;
        }

        /// <summary>The bikes, each with its wheel sets and the IK slots of the rider's hands and
        /// feet, and the rider whose helmet and clothes are swapped.</summary>
        static void Garage(Menu menu)
        {
            // Bikes and rider share the Garage root.
            Transform garage = B.Obj("Garage").transform;
            menu.bikeMaterial = B.Material("Bike");
            menu.wheelsMaterial = B.Material("Wheels");
            menu.helmetMaterial = B.Material("Helmet");
            menu.upBodyMaterial = B.Material("UpBody");
            menu.lowBodyMaterial = B.Material("LowBody");
            // The same IKPositions object is stored in menu and filled here. Slot i of each
            // per-bike array belongs to bike i, and the rider's own hand and foot transforms are
            // set after the loop.
            Menu.IKPositions ik = menu.ikPositions = new Menu.IKPositions();

            for (int i = 0; i < bikeCosts.Length; i++)
            {
                GameObject bike = B.Obj("Bike" + i, garage);
                B.Renderer(bike, menu.bikeMaterial);
                var item = new Menu.Item { item = bike.transform, itemCost = bikeCosts[i] };
                // Each bike gets its own front and back wheel object for every wheel set. With 3
                // sets, a bike has 6 wheel objects and 3 ItemParts, each pairing one front with
                // one back at that set's cost.
                for (int j = 0; j < wheelCosts.Length; j++)
                {
                    GameObject front = B.Obj("FrontWheel" + j, bike.transform), back = B.Obj("BackWheel" + j, bike.transform);
                    B.Renderer(front, menu.wheelsMaterial);
                    B.Renderer(back, menu.wheelsMaterial);
                    item.itemParts.Add(new Menu.ItemParts { items = new[] { front.transform, back.transform }, itemCost = wheelCosts[j] });
                }
                menu.bikes.Add(item);
                // The IK children have the same names on every bike and are told apart only by
                // their array index, which matches the bike's index in menu.bikes.
                ik.Hand_L_Positions[i] = B.Obj("Hand_L_Position", bike.transform).transform;
                ik.Hand_R_Positions[i] = B.Obj("Hand_R_Position", bike.transform).transform;
                ik.Foot_L_Positions[i] = B.Obj("Foot_L_Position", bike.transform).transform;
                ik.Foot_R_Positions[i] = B.Obj("Foot_R_Position", bike.transform).transform;
            }

            Transform rider = B.Obj("Rider", garage).transform;
            GameObject helmet = B.Obj("Helmet", rider);
            B.Renderer(helmet, menu.helmetMaterial);
            // The helmet items below carry a mesh and a cost rather than an object, unlike the
            // bikes. This filter on the single helmet object is what Menu holds for them.
            menu.helmetMeshFilter = helmet.GetComponent<MeshFilter>();
            // Upper and lower bodies are SkinnedMeshRenderers with their own shared materials,
            // stored on menu beside the body item lists.
            menu.upBodyMR = B.Add<SkinnedMeshRenderer>("UpBody", rider);
            menu.upBodyMR.sharedMaterial = menu.upBodyMaterial;
            menu.lowBodyMR = B.Add<SkinnedMeshRenderer>("LowBody", rider);
            menu.lowBodyMR.sharedMaterial = menu.lowBodyMaterial;
            ik.Hand_L = B.Obj("Hand_L", rider).transform;
            ik.Hand_R = B.Obj("Hand_R", rider).transform;
            ik.Foot_L = B.Obj("Foot_L", rider).transform;
            ik.Foot_R = B.Obj("Foot_R", rider).transform;
            for (int i = 0; i < helmetCosts.Length; i++)
                menu.helmets.Add(new Menu.Item { itemMesh = B.Mesh("Helmet" + i), itemCost = helmetCosts[i] });
            // Upper and lower bodies share bodyCosts and index, so UpBody2 and LowBody2 both cost
            // 6.
            for (int i = 0; i < bodyCosts.Length; i++)
            {
                menu.upBodies.Add(new Menu.Item { itemMesh = B.Mesh("UpBody" + i), itemCost = bodyCosts[i] });
                menu.lowBodies.Add(new Menu.Item { itemMesh = B.Mesh("LowBody" + i), itemCost = bodyCosts[i] });
            }
        }

        /// <summary>A horizontal scroll list: List/Viewport/Content.</summary>
        static RectTransform ScrollList(Transform panel, out RectTransform content)
        {
            // content is handed back through the out parameter for callers that place children
            // straight into it, as EditorList does. LevelsList discards it.
            RectTransform list = B.Ui("List", panel);
            RectTransform viewport = B.Ui("Viewport", list);
            // The built-in and editor lists get a 1200 by 500 viewport, while the user levels list
            // builds its own at 600 by 500.
            viewport.sizeDelta = new Vector2(1200, 500);
            content = B.Ui("Content", viewport);
            return list;
        }

        /// <summary>The card of a built-in level: tap to play or buy; Lock shows its cost.</summary>
        static RectTransform LevelElement() => Assets.Build(() =>
        {
            // The card is built without a parent, so the function returns it as a stand-alone
            // template rather than a canvas child.
            Button element = B.Button("LevelElement", null);
            RectTransform rect = (RectTransform)element.transform;
            rect.sizeDelta = new Vector2(300, 400);
            B.Text("LevelName", rect);
            // CostText is nested under the Lock image.
            B.Text("CostText", B.Image("Lock", rect).transform);
            B.Text("StarsText", rect);
            return rect;
        });

        static LevelsList LevelsList(Transform panel, string folder, RectTransform element, params int[] costs)
        {
            LevelsList list = ScrollList(panel, out _).gameObject.AddComponent<LevelsList>();
            list.folder = folder;
            // The costs come straight from the params array. Calls with fewer numbers add fewer
            // entries, and a call with none adds nothing.
            list.levelCosts.AddRange(costs);
            list.elementPrefab = element;
            return list;
        }

        /// <summary>
        /// This list is laid out by hand instead of with ScrollList because it needs a 600-wide
        /// viewport and content plus a vertical scrollbar.
        /// </summary>
        static UserLevelsList UserLevels(Transform panel, Menu menu)
        {
            RectTransform list = B.Ui("List", panel);
            RectTransform viewport = B.Ui("Viewport", list);
            viewport.sizeDelta = new Vector2(600, 500);
            RectTransform content = B.Ui("Content", viewport);
            content.sizeDelta = new Vector2(600, 0);
            Scrollbar scrollbar = B.Ui("Scrollbar Vertical", list).gameObject.AddComponent<Scrollbar>();
            // With a Scrollbar's default bottom-to-top direction, value 1 puts the handle at the
            // top.
            scrollbar.value = 1f;
            UserLevelsList users = list.gameObject.AddComponent<UserLevelsList>();
            // Moving the scrollbar calls RepositionVisualElements on the list by name, so renaming
            // that method breaks the link silently.
            scrollbar.onValueChanged.AddPersistentCall(users, "RepositionVisualElements");

            // The row template sits inactive in the list; Start moves it under Content and clones it.
            RectTransform row = B.Ui("Element", list);
            row.sizeDelta = new Vector2(600, 120);
            row.gameObject.SetActive(false);
            foreach (string text in new[] { "NumberText", "NameText", "RatingText" }) B.Text(text, row);
            B.Image("Fill", B.Ui("Stars", row));
            foreach (string text in new[] { "VotesCountText", "BestScoreText", "BestScore", "DateText" }) B.Text(text, row);
            B.Image("Downloading", row);
            // The Download and Play calls name Menu methods by string and pass the row as their
            // argument, so those names must stay in step with Menu.
            B.Button("DownloadButton", row).onClick.AddPersistentCall(menu, "DownloadUserLevel", row);
            B.Button("PlayButton", row).onClick.AddPersistentCall(menu, "PlayUserLevel", row);
            users.elementPrefab = row;
            // The loading row is a separate template with the same 600 by 120 size as the level
            // row.
            users.loadingElementPrefab = Assets.Build(() =>
            {
                RectTransform loading = B.Ui("LoadingElement", null);
                loading.sizeDelta = new Vector2(600, 120);
                B.Text("Text", loading, "Levels:");
                B.Text("CountText", loading);
                B.Image("Image", loading);
                return loading;
            });

            Transform top = B.Ui("TopButtons", panel);
            // Each sort button carries a SelectionLine image child.
            B.Image("SelectionLine", B.Button("SortNewButton", top, menu.OrderNew).transform);
            B.Image("SelectionLine", B.Button("SortTopButton", top, menu.OrderTop).transform);
            B.Image("SelectionLine", B.Button("SortFavouriteButton", top, menu.OrderFavourite).transform);
            B.Image("SelectionLine", B.Button("SortSearchButton", top, menu.OrderSearch).transform);
            InputField search = B.Ui("SearchField", top).gameObject.AddComponent<InputField>();
            // The lambda captures the search field, so Search always reads this one InputField.
            B.Button("SearchButton", top, () => menu.Search(search));
            return users;
        }

        static LevelsEditorList EditorList(Transform panel, Menu menu)
        {
            // The content from ScrollList is kept here because the Add button has to go inside it.
            LevelsEditorList list = ScrollList(panel, out RectTransform content).gameObject.AddComponent<LevelsEditorList>();
            // The first card of the list adds a level; the saved levels follow it.
            B.Button("AddLevelButton", content, menu.AddLevel);
            // The card template sits inactive in the list; the saved levels' cards are its clones.
            RectTransform element = B.Ui("LevelElement", list.transform);
            element.gameObject.SetActive(false);
            element.sizeDelta = new Vector2(300, 400);
            // The level name sits under a LevelNameMask object.
            Text name = B.Text("LevelName", B.Ui("LevelNameMask", element));
            name.gameObject.AddComponent<LocalizatronCall>().enabled = false;
            // The three location images all start disabled.
            foreach (string location in new[] { "Desert", "Arctic", "Forest" }) B.Image(location, element).enabled = false;
            B.Button("EditButton", element);
            // DeleteLevel is named by string and receives the card template.
            B.Button("DeleteButton", element).onClick.AddPersistentCall(menu, "DeleteLevel", element);
            list.elementPrefab = element;
            return list;
        }

        static void Customization(Transform panel, Menu menu)
        {
            Transform tabs = B.Ui("Tabs", panel);
            string[] tabNames = { "BikeButton", "WheelsButton", "HelmetButton", "UpBodyButton", "LowBodyButton" };
            var icons = new Image[tabNames.Length];
            for (int i = 0; i < tabNames.Length; i++)
            {
                // state copies i so that each lambda keeps its own index. Capturing i directly
                // would make all five tabs pass 5, its value after the loop.
                int state = i;
                icons[i] = B.Image("Icon", B.Button(tabNames[i], tabs, () => menu.CustomizationStateSwitch(state)).transform);
            }
            // The icon order follows tabNames, so bikeIcon is the tab that passes state 0 and
            // lowBodyIcon the one that passes 4.
            menu.bikeIcon = icons[0];
            menu.wheelsIcon = icons[1];
            menu.helmetIcon = icons[2];
            menu.upBodyIcon = icons[3];
            menu.lowBodyIcon = icons[4];

            menu.prevItemButton = B.Button("PrevButton", panel, menu.PrevItem);
            menu.nextItemButton = B.Button("NextButton", panel, menu.NextItem);
            menu.itemCounterText = B.Text("CounterText", panel);
            // The stored RectTransform is the parent of the star image, the cost text and the
            // SELECT and SELECTED texts created next.
            menu.selectButton = (RectTransform)B.Button("SelectButton", panel, menu.ItemSelect).transform;
            menu.selectStarImage = B.Image("StarImage", menu.selectButton).gameObject;
            menu.selectCostText = B.Text("Cost", menu.selectButton);
            // selectCost and selectCostText refer to the same object, one as a GameObject and one
            // as its Text.
            menu.selectCost = menu.selectCostText.gameObject;
            menu.selectText = B.Text("SelectText", menu.selectButton, "SELECT").gameObject;
            menu.selectedText = B.Text("SelectedText", menu.selectButton, "SELECTED").gameObject;
        }

        /// <summary>The star counter with its add-stars panel (a rewarded video, the buy button).</summary>
        static void Stars(Transform canvas, Menu menu)
        {
            StarsScore stars = B.Ui("StarsScore", canvas).gameObject.AddComponent<StarsScore>();
            stars.starsText = B.Text("StarsText", stars.transform);
            stars.animator = stars.gameObject.AddComponent<Animator>();
            // Registers six named states on the StarsScore animator.
            stars.animator.AddLayerStates(1, "StarsScore OpenAddPanel", "StarsScore CloseAddPanel", "StarsScore BikeOpenAddPanel",
                "StarsScore BikeCloseAddPanel", "StarsScore BuyButtonShow", "StarsScore BuyButtonHide");
            B.Button("AddButton", stars.transform, menu.AddPanel);
            // The add panel is a child of the star counter, and its buttons call Menu's
            // rewarded-video and buy handlers.
            Transform addPanel = B.Ui("AddPanel", stars.transform);
            B.Button("FreeStarsButton", addPanel, menu.FreeStarsRewardedVideo);
            B.Button("BuyButton", addPanel, menu.BuyButton);
        }
    }
}
