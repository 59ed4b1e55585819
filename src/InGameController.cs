/*
 * Runs one ride of a motorbike level. On load it enables the saved bike, applies the saved wheel,
 * body and helmet meshes from PlayerPrefs, finds the rider rig under the bike, and sets up the
 * level panel, the next-level button and the chosen control layout. Start either hands the scene
 * to the level editor or calls Init, which collects checkpoints, records the start pose and
 * freezes the ride until the first control press calls Unfreeze. The freezed, paused, dead and
 * finished flags are shared by the input callbacks and the retry, checkpoint, pause and finish
 * paths, and Freeze fires a gravity toggle event, so Freeze and Unfreeze must alternate. Finish
 * turns met objectives into stars, and LoadLevel and Quit slow time to a stop before loading
 * another scene.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class InGameController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so with more than one instance in a scene the last one to wake is the one held
    /// here.
    /// </summary>
    public static InGameController Instance;

    /// <summary>
    /// Lists indexed by saved PlayerPrefs values: bikes and bikeWheels share bikeIndex, and the
    /// body and helmet lists each use their own saved index, so every saved index must be within
    /// its list.
    /// </summary>
    [Header ("Meshes")]
    public List <Transform> bikes = new List <Transform> ();
    public List <BikeWheels> bikeWheels = new List <BikeWheels> ();
    public List <Mesh> UpperBodyMeshes = new List <Mesh> ();
    public List <Mesh> LowerBodyMeshes = new List <Mesh> ();
    public List <Mesh> helmetsMeshes = new List <Mesh> ();

    [HideInInspector]
    public BikeMotor bikeMotor;
    [HideInInspector]
    //references to currently used mechanism
    public Ragdoll ragdoll;
    [HideInInspector]
    public BreakableBones breakableBones;
    [HideInInspector]
    public CharacterPhysicController characterPhysicController;
    [HideInInspector]
    public Transform pelvis;
    [HideInInspector]
    public Transform frame;
    [HideInInspector]
    public Transform camTarget;
    /// <summary>
    /// Found under the active bike in Awake and given the saved meshes; currentHelmet keeps the
    /// helmet mesh that was applied.
    /// </summary>
    [Header ("Character meshes")]
    private SkinnedMeshRenderer UpperBodyMeshRenderer;
    private SkinnedMeshRenderer LowerBodyMeshRenderer;
    private MeshFilter helmetMeshFilter;
    public Mesh currentHelmet;

    /// <summary>
    /// Saved selections read in Awake, each one an index into one of the mesh lists above.
    /// </summary>
    [HideInInspector]
    public int bikeIndex;
    [HideInInspector]
    public int wheelsIndex;
    [HideInInspector]
    public int helmetIndex;
    [HideInInspector]
    public int upBodyIndex;
    [HideInInspector]
    public int lowBodyIndex;
    /// <summary>
    /// Filled by Init with the level's direct children named "Checkpoint" and cleared first, so a
    /// second Init does not add duplicates.
    /// </summary>
    public List <Transform> checkpoints = new List <Transform> ();
    /// <summary>
    /// Positions in inGameLevels whose names start a tutorial; Init reads the first three entries
    /// whenever a level comes from resources, so the list needs at least three.
    /// </summary>
    public List <int> tutorialLevelsIndexes = new List<int>();
    /// <summary>
    /// Created in Awake and moved to the bike's pose by Init; ToCheckpoint compares lastCheckpoint
    /// with its transform to choose between a full restart and a checkpoint return.
    /// </summary>
    [HideInInspector]
    public GameObject startCheckpoint;
    [HideInInspector]
    public GameObject finish;
    [Header ("Animations")]
    public Animator inGameAnimator;
    /// <summary>
    /// Indexed by objective position in ShowLevelComplete, so it needs one entry for each objective
    /// of the level.
    /// </summary>
    public Animator [] starAnimator;
    /// <summary>
    /// Filled by SetUpNextButton with the next listed level; left empty when the current level is
    /// the last listed, which disables the next button.
    /// </summary>
    [HideInInspector]
    public string nextLevelName = string.Empty;
    [HideInInspector]
    public string nextFolderPath = string.Empty;
    private Transform level;
    private Transform levelObjectsHolder;
    [Header ("Various")]
    public GameState gameState;
    public LayerMask ragdollLayerMask;
    public Transform currentBike;
    public Transform lastCheckpoint;
    /// <summary>
    /// collectedStars is the pickup count shown on screen; ToCheckpoint sets it back to
    /// appliedStars, and Retry zeroes both.
    /// </summary>
    public int collectedStars;
    //this variable is an actual riders stars count
    public int appliedStars;
    /// <summary>
    /// Star total shown in the pickup pop-up, fetched from Objectives on the first pickup.
    /// </summary>
    public int starsToCollect;
    /// <summary>
    /// Counts checkpoint returns since the last full Retry; a FinishSafely objective passes only at
    /// zero.
    /// </summary>
    public int retries;
    /// <summary>
    /// freezed is set by Freeze and cleared by Unfreeze; paused blocks driving input and a second
    /// finish; dead follows the ragdoll events; finished is set by Finish and cleared once the
    /// run's time is tagged on the recording.
    /// </summary>
    public bool freezed;
    public bool paused;
    public bool dead;
    public bool finished;
    [Header ("LevelRating")]
    [SerializeField]
    public Button[] rateButtons;
    [SerializeField]
    public Text rateTip;
    [SerializeField]
    public Text rateStatus;
    [SerializeField]
    public GameObject rateLoading;
    [Header ("Purchases")]
    [SerializeField]
    public List <InGameLevel> inGameLevels = new List <InGameLevel>();

    [Header ("Level Ui")]
    [SerializeField]
    public Text levelNameText;
    [SerializeField]
    public RectTransform starsFill;
    [Header ("Pause Buttons")]
    [SerializeField]
    public Button nextButton;
    [SerializeField]
    public GameObject nextText;
    [SerializeField]
    public GameObject unlockText;
    [SerializeField]
    public GameObject unlockBreakLine;
    [SerializeField]
    public GameObject buyUnlock;
    [HideInInspector]
    public int nextLevelCost;
    [Header ("HandlingChange")]
    [HideInInspector]
    public int AccelValue;
    [HideInInspector]
    public int BrakeValue;
    [HideInInspector]
    public int LeanBackValue;
    [HideInInspector]
    public int LeanForwardValue;
    /// <summary>
    /// Limb inputs, 0 or 1, changed only while the rider is in ragdoll and handlingChange is set.
    /// </summary>
    [HideInInspector]
    public float armsControl;
    [HideInInspector]
    public float legsControl;
    /// <summary>
    /// Set by HandlingRestartDelay 0.5 seconds after a ragdoll; the coroutine handle below lets
    /// Dead, Retry and ToCheckpoint cancel a switch still pending.
    /// </summary>
    [HideInInspector]
    private bool handlingChange = false;
    private Coroutine handlingChangeCoroutine;
    [HideInInspector]

    [Header ("Editor Variables")]
    public LevelEditor levelEditor;
    [SerializeField]
    private Canvas ingameCanvas;
    [SerializeField]
    private Canvas editorCanvas;
    [HideInInspector]
    public bool blockHWButtons;

    [Header ("UIText")]       
        
    public Text wheelieText;
    public Text stoppieText;
    public Text airtimeText;
    public Text frontflipText;
    public Text backflipText;
    public Text pickStarsText;
    /// <summary>
    /// Each translation caches its label's text from the first message, so later messages rebuild
    /// "label value" from it instead of appending to text that already carries a value.
    /// </summary>
    private string wheelieTranslation;
    private string stoppieTranslation;
    private string airtimeTranslation;
    private string frontflipTranslation;
    private string backflipTranslation;
    private string pickStarsTranslation;
    /// <summary>
    /// RestartButton of the control layout Awake kept; Dead shows it unless the run is finished,
    /// and Retry and ToCheckpoint hide it.
    /// </summary>
    private GameObject toCheckpointButton;
    /// <summary>
    /// Set by SetUpNextButton from the saved lock key; Next loads at once when true and tries a
    /// purchase otherwise.
    /// </summary>
    private bool isNextUnlocked;
    /// <summary>
    /// In Editor, Update skips the hardware keys and the trick and pickup messages do nothing.
    /// </summary>
    public enum GameState
    {
        Game,
        Editor
    }

    /// <summary>
    /// Runs before any Start, so the bike, rig and UI references found here are in place when Start
    /// and Init use them.
    /// </summary>
    void Awake()
    {       
        Instance = this;

        //check for PlayerPrefs variables
        if (!PlayerPrefs.HasKey("CurrentBike"))
        {
            PlayerPrefs.SetInt("CurrentBike", 0);
        }

        // Every bike starts hidden and only the saved one is enabled again, so exactly one bike is
        // active.
        foreach (Transform t in bikes)
        {
            t.gameObject.SetActive(false);
        }
        //define all mechanisms and special bike components
        bikeIndex = PlayerPrefs.GetInt("CurrentBike");
        // The saved bike index must be below both bikes.Count and bikeWheels.Count, or these
        // lookups throw.
        currentBike = bikes[bikeIndex];
        currentBike.gameObject.SetActive(true);

        bikeMotor = currentBike.GetComponent<BikeMotor>();
        frame = currentBike.Find("Frame");
        // These paths tie the script to the bike prefab hierarchy; if a child is renamed, Find
        // returns null and the GetComponent call on it throws.
        ragdoll = currentBike.Find("Frame/Character").GetComponent<Ragdoll>();
        breakableBones = currentBike.Find("Frame/Character").GetComponent<BreakableBones>();
        characterPhysicController = currentBike.Find("Frame/Character").GetComponent<CharacterPhysicController>();
        pelvis = currentBike.Find("Frame/Character/Armature/Pelvis");
        camTarget = frame.Find("CamTarget");
        // Hands the bike's renderer to the LevelObjectSettings on the bike's parent object.
        currentBike.parent.GetComponent<LevelObjectSettings>().rend = currentBike.Find("BikeRenderer").GetComponent<Renderer>();

        //apply meshes changes

        #region Wheels

        bikeWheels[bikeIndex].FrontWheelMeshFilter = currentBike.Find("WheelFront/WheelFrontMesh").GetComponent<MeshFilter>();
        bikeWheels[bikeIndex].BackWheelMeshFilter = currentBike.Find("WheelBackPhysical/WheelBackMesh").GetComponent<MeshFilter>();

        // Wheel choice is stored per bike, e.g. bike 2 reads the key "2CurrentWheels", so each
        // bike keeps its own wheels.
        if (!PlayerPrefs.HasKey(bikeIndex.ToString() + "CurrentWheels"))
        {
            PlayerPrefs.SetInt(bikeIndex.ToString() + "CurrentWheels", 0);
        }

        wheelsIndex = PlayerPrefs.GetInt(bikeIndex.ToString()+"CurrentWheels");
        // Front and back meshes use the same index, so both wheel lists of a bike need an entry at
        // every saved index.
        bikeWheels[bikeIndex].FrontWheelMeshFilter.mesh = bikeWheels[bikeIndex].FrontWheelsMeshes[wheelsIndex];
        bikeWheels[bikeIndex].BackWheelMeshFilter.mesh = bikeWheels[bikeIndex].BackWheelsMeshes[wheelsIndex];

        #endregion Wheels

        #region BodyParts

        if (!PlayerPrefs.HasKey("CurrentUpBody"))
        {
            PlayerPrefs.SetInt("CurrentUpBody", 0);
        }
        if (!PlayerPrefs.HasKey("CurrentLowBody"))
        {
            PlayerPrefs.SetInt("CurrentLowBody", 0);
        }

        UpperBodyMeshRenderer = currentBike.Find("Frame/Character/UpperBody").GetComponent<SkinnedMeshRenderer>();
        LowerBodyMeshRenderer = currentBike.Find("Frame/Character/LowerBody").GetComponent<SkinnedMeshRenderer>();

        upBodyIndex = PlayerPrefs.GetInt("CurrentUpBody");
        lowBodyIndex = PlayerPrefs.GetInt("CurrentLowBody");
        UpperBodyMeshRenderer.sharedMesh = UpperBodyMeshes[upBodyIndex];
        LowerBodyMeshRenderer.sharedMesh = LowerBodyMeshes[lowBodyIndex];

        if (!PlayerPrefs.HasKey("CurrentHelmet"))
        {
            PlayerPrefs.SetInt("CurrentHelmet", 0);
        }
        helmetIndex = PlayerPrefs.GetInt("CurrentHelmet");
        helmetMeshFilter = pelvis.Find("Spine/Neck/Head/Helmet").GetComponent<MeshFilter>();
        currentHelmet = helmetsMeshes[helmetIndex];
        helmetMeshFilter.mesh = currentHelmet;

        #endregion BodyParts

        // The next-level button is set up only when no editor is attached.
        if (levelEditor == null)
            SetUpNextButton();

        //define level UI
        levelNameText.text = SceneToScene.levelName;
        // The fill width follows the level's vote: anchorMax.x = 0.2 × levelVote, so a vote of 3
        // gives 0.6 and a vote of 5 fills the whole bar.
        starsFill.anchorMax = new Vector2(0.2f * SceneToScene.levelVote, starsFill.anchorMax.y);
        starsFill.anchoredPosition = new Vector2(0, 0);

        //define starting checkpoint which is a point where bike starts each restart
        startCheckpoint = new GameObject();
        startCheckpoint.name = "StartCheckpoint";
        //define finish of the level
        finish = GameObject.Find("Finish");
        // A scene object named "Level" with a "LevelObjects" child must exist, or Init has nothing
        // to scan.
        level = GameObject.Find("Level").transform;
        levelObjectsHolder = level.Find("LevelObjects");


        // A saved 0 hides the left-handed set and keeps the right one; any other value does the
        // opposite. In both cases the kept set's RestartButton becomes toCheckpointButton and
        // starts hidden.
        if (!PlayerPrefs.HasKey("LeftOrRight"))
        {
            PlayerPrefs.SetInt("LeftOrRight", 0);
        }
        GameObject left = inGameAnimator.transform.Find("InGamePanel/ControlButtons/LeftHanded").gameObject;
        GameObject right = inGameAnimator.transform.Find("InGamePanel/ControlButtons/RightHanded").gameObject;
        if (PlayerPrefs.GetInt("LeftOrRight") == 0)
        {
            left.SetActive(false);
            toCheckpointButton = right.transform.Find("RestartButton").gameObject;
            toCheckpointButton.SetActive(false);
        }
        else
        {
            right.SetActive(false);
            toCheckpointButton = left.transform.Find("RestartButton").gameObject;
            toCheckpointButton.SetActive(false);
        }
    }
    /// <summary>
    /// In editor scenes the camera and game panel stay off and the state goes to Editor, leaving
    /// the switch to testing to Init's editor branch; otherwise the ride is prepared at once.
    /// </summary>
    void Start()
    {
        SoundManager.Instance.ChangeSnapshot("Default", 1);
        if (levelEditor != null)
        {
            CameraFollow.Instance.cameraFreezed = true;
            inGameAnimator.gameObject.SetActive(false);
            ToggleGameState(GameState.Editor);
        }
        else
        {
            ToggleGameState(GameState.Game);
            Init();
        }          
    }

    /// <summary>
    /// Prepares a ride from the bike's current pose: it freezes first so nothing moves while the
    /// pose is recorded, gathers checkpoints, makes the start the last checkpoint, then runs the
    /// editor, tutorial or plain setup and finally points the camera at the bike and builds the
    /// track.
    /// </summary>
    public void Init()
    {
        Freeze();

        //it generates level objects
        checkpoints.Clear();
        // Enumerating a Transform yields only its direct children, in hierarchy order.
        foreach (Transform t in levelObjectsHolder)
        {
            if (t.parent == levelObjectsHolder)
            {
                //if it's checkpoint it adds to the list
                if (t.name == "Checkpoint")
                {
                    checkpoints.Add(t);
                }
            }
        }

        //define last checkpoint as a bike current position
        startCheckpoint.transform.position = currentBike.position;
        startCheckpoint.transform.rotation = currentBike.rotation;
        // Because the start is now the last checkpoint, the first ToCheckpoint runs a full Retry.
        Checkpoint(startCheckpoint.transform);

        // Switch from editing to testing, undone by BackToEditor.
        if (levelEditor != null)
        {
            ToggleGameState(GameState.Game);
            CameraFollow.Instance.cameraFreezed = false;
            inGameAnimator.gameObject.SetActive(true);
            inGameAnimator.Play("InGame ShowUp");
            levelEditor.enabled = false;
            editorCanvas.enabled = false;
            ingameCanvas.enabled = true;
        }
        else if (SceneToScene.loadFromResources)
        {
            // Each tutorial level, found by name through tutorialLevelsIndexes, enables the
            // Tutorial component with its own set 0, 1 or 2; any other level leaves the component
            // as it was.
            if (SceneToScene.levelName == inGameLevels[tutorialLevelsIndexes[0]].levelName)
            {
                Tutorial tutor = GetComponent<Tutorial>();
                tutor.enabled = true;
                tutor.SetCurrentTutorials(0);
                tutor.ShowTutorial();
            }
            if (SceneToScene.levelName == inGameLevels[tutorialLevelsIndexes[1]].levelName)
            {
                Tutorial tutor = GetComponent<Tutorial>();
                tutor.enabled = true;
                tutor.SetCurrentTutorials(1);
                tutor.ShowTutorial();
            }
            if (SceneToScene.levelName == inGameLevels[tutorialLevelsIndexes[2]].levelName)
            {
                Tutorial tutor = GetComponent<Tutorial>();
                tutor.enabled = true;
                tutor.SetCurrentTutorials(2);
                tutor.ShowTutorial();
            }
        }

        CameraFollow.Instance.ChangeTarget(camTarget, frame.GetComponent<Rigidbody>());
        paused = false;

        VisualTrack.Instance.SetupTrack();

    }     
      
    /// <summary>
    /// Only the hardware keys are polled here, and not in the editor.
    /// </summary>
    void Update()
    {
        if (gameState == GameState.Editor)
        {
            return;
        }
        HardwareButtons();       

    }

    /// <summary>
    /// Stops the timer and fires ToggleGravity and Freeze. The gravity event is a toggle, so each
    /// Freeze must be matched by one Unfreeze, which is why callers check freezed first.
    /// </summary>
    public void Freeze()
    {
        freezed = true;
        Timer.Instance.StopTimer();
        EventManager.TriggerEvent("ToggleGravity");
        EventManager.TriggerEvent("Freeze");
    }

    /// <summary>
    /// Called by the first control press after a freeze; it also releases the camera that Pause or
    /// BackToEditor held.
    /// </summary>
    public void Unfreeze()
    {
        CameraFollow.Instance.cameraFreezed = false;
        freezed = false; 
        Timer.Instance.StartTimer();
        EventManager.TriggerEvent("ToggleGravity");
        EventManager.TriggerEvent("Unfreeze");
    }

    //called after finish
    public void Finish()
    {
        // paused stops a second finish trigger, and also a finish while the pause menu is open.
        if (paused) return;

        blockHWButtons = true;
        paused = true;
        finished = true;
        Timer.Instance.StopTimer();

        //show level complete panel
        if (levelEditor == null)
        {
            if (SceneToScene.loadFromResources)
            {               
                string name = Level.Instance.level.name;
                // Built-in levels: when AdsController.HadAd returns true, the complete panel opens
                // as the callback of an interstitial shown 1 second later, except for the level
                // named here; otherwise the ad delay is decremented and the panel opens at once.
                if (name != "easy1-F" && AdsController.Instance.HadAd())
                {
                    StartCoroutine(ShowAdDelayed(1f));
                }
                else
                {
                    AdsController.Instance.DecAdDelay();
                    ShowLevelComplete();
                }
            }
            else
            {
                // User-made levels save the finish time under their level ID, then take the same
                // ad branch with the user panel.
                LevelFileManager.Instance.SaveBestTime(Timer.Instance.time, SceneToScene.levelID);        
                if (AdsController.Instance.HadAd())
                {
                    StartCoroutine(ShowAdCustomDelayed(1f));
                }
                else
                {
                    AdsController.Instance.DecAdDelay();
                    ShowUserLevelFinished();
                }
            }
        }
        else
        {
            // Editor test finish: only the test panel, with no scoring or ad.
            inGameAnimator.Play("InGame Finished Test");
            PromoRight.Instance.Init();
        }

        // Layer 1 holds the trick and pickup pop-ups; setting it to Empty clears any pop-up left
        // under the panel.
        if (!inGameAnimator.GetCurrentAnimatorStateInfo(1).IsName("Empty"))
        {
            inGameAnimator.Play("Empty", 1);
        }
    }
    //show complete panel if it's non standard level
    private void ShowUserLevelFinished()
    {
        inGameAnimator.Play("InGame Finished UserCreated");
        PromoRight.Instance.Init();
    }

     /// <summary>
     /// Both delayed versions wait in scaled time, then pass the matching panel method as the
     /// interstitial's callback.
     /// </summary>
     private IEnumerator ShowAdDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        AdsController.Instance.ShowInterstitialAd(ShowLevelComplete);
    }

    private IEnumerator ShowAdCustomDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        AdsController.Instance.ShowInterstitialAd(ShowUserLevelFinished);

    }

    //function advertisement and complete panel
       private void ShowLevelComplete()
    {
        
       
        // Scores the run. Each objective that is not yet done and is met now gets marked through
        // SetObjectiveStatus(i), and the star with the same index animates; the number of newly
        // met objectives is then added to StarsScore, so objectives met on an earlier run add
        // nothing.
        inGameAnimator.Play("InGame Finished");
        PromoRight.Instance.Init();

        int appliedObjectives = 0;
        Level.LevelClass level = Level.Instance.level;
        List<Level.Objective> objectives = level.objectives;
        for (int i = 0; i < objectives.Count; i++)
        {
            if (objectives[i].objectiveType == Level.ObjectiveType.ReachFinish)
            {
                if (!objectives[i].isDone)
                {
                    Objectives.Instance.SetObjectiveStatus(i);
                    starAnimator[i].Play("Star ShowUp");
                    appliedObjectives++;
                    Debug.Log("ReachFinish!");
                }
            }
            else
            if (objectives[i].objectiveType == Level.ObjectiveType.BeatTime)
            {
                // BeatTime needs a strictly lower time, e.g. 41.9 against 42 passes and 42 does
                // not.
                if (!objectives[i].isDone && Timer.Instance.time < objectives[i].timeToBeat)
                {
                    Objectives.Instance.SetObjectiveStatus(i);
                    starAnimator[i].Play("Star ShowUp");
                    appliedObjectives++;
                    Debug.Log("BeatTime!");
                }
            }
            else
            if (objectives[i].objectiveType == Level.ObjectiveType.CollectStars)
            {
                // CollectStars uses timeToBeat as the star target and needs an exact match, e.g. a
                // target of 5 passes with 5 applied stars and fails with 4 or 6.
                if (!objectives[i].isDone && objectives[i].timeToBeat == appliedStars)
                {
                    Objectives.Instance.SetObjectiveStatus(i);
                    starAnimator[i].Play("Star ShowUp");
                    appliedObjectives++;
                    Debug.Log("CollectStars!");
                }
            }
            else
            if (objectives[i].objectiveType == Level.ObjectiveType.FinishSafely)
            {
                // FinishSafely passes only if the player made no checkpoint return since the last
                // full Retry.
                if (!objectives[i].isDone && retries == 0)
                {
                    Objectives.Instance.SetObjectiveStatus(i);
                    starAnimator[i].Play("Star ShowUp");
                    appliedObjectives++;
                    Debug.Log("FinishSafely!");
                }
            }
        }
        Objectives.Instance.UpdateObjectiveText();
        StarsScore.Instance.IncreaseStars(appliedObjectives);
    }

       /// <summary>
       /// Plays a single star's appear animation by index, the same animation ShowLevelComplete
       /// uses.
       /// </summary>
       public void AnimateStar(int index)
       {
           starAnimator[index].Play("Star ShowUp");
       }
    //called when bike goes through checkpoint triggers
    public void Checkpoint(Transform newCheckpoint)
    {
        // Each call replaces the respawn point; only the latest one is kept.
        lastCheckpoint = newCheckpoint;
    }

    public void GetStar()
    {
        ++appliedStars;
    }
    public void LoseStar()
    {
        --appliedStars;
    }

    /// <summary>
    /// Ignored while frozen or after finishing. When the last checkpoint is still the start, this
    /// runs a full Retry; otherwise it puts the bike at the checkpoint's pose, rebuilds the level,
    /// sets the pose again and counts a retry.
    /// </summary>
    public void ToCheckpoint()
    {
        if (freezed) return;
        if (finished) return;
        if (lastCheckpoint == startCheckpoint.transform)
        {
            Retry(true);
        }
        else
        {
            currentBike.position = lastCheckpoint.position;
            currentBike.rotation = lastCheckpoint.rotation;
        }

        SoundManager.Instance.PlaySfx("UI Click");
        if (handlingChangeCoroutine != null) StopCoroutine(handlingChangeCoroutine);
        handlingChange = false;
        toCheckpointButton.SetActive(false);
        CameraFollow.Instance.ResetZoom();

        // A full retry has frozen already; Freeze fires the gravity toggle event, so calling it again
        // would flip gravity back on.
        if (!freezed)
        {
            Freeze();
        }
        EventManager.TriggerEvent("RebuildLevel");

        Timer.Instance.StopTimer();
        if (lastCheckpoint == startCheckpoint.transform)
        {
            Timer.Instance.ResetTimer();
        }
        else
        {
            currentBike.position = lastCheckpoint.position;
            currentBike.rotation = lastCheckpoint.rotation;
        }
        breakableBones.FixBones();
        // The on-screen pickup count restarts from appliedStars.
        collectedStars = appliedStars;
        // A full retry has just set retries to 0 and stays a clean start.
        if (lastCheckpoint != startCheckpoint.transform)
        {
            ++retries;
        }

        // The ToCheckpoint event fires last, after the pose and bones are set.
        EventManager.TriggerEvent("ToCheckpoint");
        if (!inGameAnimator.GetCurrentAnimatorStateInfo(1).IsName("Empty"))
        {
            inGameAnimator.Play("Empty", 1);
        }
    }
 
    /// <summary>
    /// Freezes the ride and holds the camera, shows the pause panel for a built-in, user-made or
    /// editor-test level, and pauses the recording.
    /// </summary>
    public void Pause()
    {
       
      
        SoundManager.Instance.PlaySfx("UI Click");
        CameraFollow.Instance.cameraFreezed = true;
        // Pausing before the ride starts, or after a retry, finds the game frozen already.
        if (!freezed)
        {
            Freeze();
        }

        if (levelEditor == null)
        {
            if (SceneToScene.loadFromResources)
            {
                paused = true;
                inGameAnimator.Play("InGame Pause");
                
            }
            else
            {
                paused = true;
                inGameAnimator.Play("InGame Pause UserCreated");
               
            }
            Objectives.Instance.UpdateObjectiveText();
        }
        else
        {
            paused = true;
            inGameAnimator.Play("InGame Pause Test");
        }

        EveryplayController.Instance.Pause();

        if (!inGameAnimator.GetCurrentAnimatorStateInfo(1).IsName("Empty"))
        {
            inGameAnimator.Play("Empty", 1);
        }
    }

    /// <summary>
    /// Leaves a test ride for the editor, undoing Init's editor branch: the level is rebuilt before
    /// the editor's Init runs, and the timer is reset after a finished time is tagged.
    /// </summary>
    public void BackToEditor()
    {
        blockHWButtons = false;
        SoundManager.Instance.PlaySfx("UI Click Back");
        CameraFollow.Instance.cameraFreezed = true;

        if (!freezed)
        {
            Freeze();
        }
        inGameAnimator.Play("InGame HideUp");
        levelEditor.enabled = true;
        editorCanvas.enabled = true;
        ingameCanvas.enabled = false;
        levelEditor.TestingToEditor();
        ToggleGameState(GameState.Editor);

        EventManager.TriggerEvent("RebuildLevel");
        levelEditor.Init();
        if (finished)
        {
            // A finished run's time is tagged on the recording before it stops and the timer is
            // reset; finished is cleared so it is tagged once.
            EveryplayController.Instance.SetData(levelNameText.text, Timer.Instance.time + string.Empty);
            finished = false;
        }
        Timer.Instance.ResetTimer();
        EveryplayController.Instance.Stop();
        PromoRight.Instance.Hide();
    }

    /// <summary>
    /// Only hides the pause panel and resumes the recording; the ride stays frozen until the next
    /// control press calls Unfreeze.
    /// </summary>
    public void Continue()
    {
        SoundManager.Instance.PlaySfx("UI Click");
        if (levelEditor == null)
        {
            if (SceneToScene.loadFromResources)
            {
                inGameAnimator.Play("InGame UnPause");
            }
            else
            {
                inGameAnimator.Play("InGame UnPause UserCreated");
            }
        }
        else
        {
            inGameAnimator.Play("InGame UnPause Test");
        }
        paused = false;
        EveryplayController.Instance.Resume();

        PromoRight.Instance.Hide();
    }

    /// <summary>
    /// Finds the current level in inGameLevels and takes the next entry's name and cost. For the
    /// last entry, or a name not in the list, nextLevelName stays as it was, which is empty on the
    /// first call.
    /// </summary>
    public void SetUpNextButton()
    {
        for (int i = 0; i < inGameLevels.Count; i++)
        {
            //Check if exisit level list is bigger than level Array 
            if ((inGameLevels[i].levelName == SceneToScene.levelName) && (i != inGameLevels.Count - 1))
            {
                nextLevelName = inGameLevels[i+1].levelName;
                nextLevelCost = inGameLevels[i+1].levelCost;
            }
        }

        // No next level: the button is disabled and its label is dimmed to alpha 0.3.
        if (String.IsNullOrEmpty(nextLevelName))
        {
            nextButton.enabled = false;
            nextText.SetActive(true);
            unlockText.SetActive(false);
            buyUnlock.SetActive(false);
            Text txt = nextText.GetComponent<Text>();
            txt.color = new Color(txt.color.r, txt.color.g, txt.color.b, 0.3f);
        }
        else
        {
            // The first letter picks the folder, e.g. a name starting with m uses
            // "Levels/Medium/"; any other letter keeps the previous folder path.
            if (nextLevelName[0].ToString() == "e")
            {
                nextFolderPath = "Levels/Easy/";
            }
            else if (nextLevelName[0].ToString() == "m")
            {
                nextFolderPath = "Levels/Medium/";
            }
            else if (nextLevelName[0].ToString() == "h")
            {
                nextFolderPath = "Levels/Hard/";
            }

            // The lock key is the name without its last two characters, e.g. "m12ab" reads
            // "m12Lock". A stored 1 means unlocked, and a missing key reads as 0, so locked. Names
            // need at least two characters.
            string key = nextLevelName.Remove(nextLevelName.Length - 2);
            isNextUnlocked = (PlayerPrefs.GetInt(key + "Lock") == 1);

            if (isNextUnlocked)
            {
                nextButton.enabled = true;
                nextText.SetActive(true);
                unlockText.SetActive(false);
                buyUnlock.SetActive(false);
            }
            else
            {
                // A locked next level keeps the button enabled so Next can try a purchase, and the
                // buy label shows the cost.
                nextButton.enabled = true;
                nextText.SetActive(false);
                unlockText.SetActive(true);
                buyUnlock.SetActive(true);
                buyUnlock.transform.Find("UnlockText").GetComponent<Text>().text = nextLevelCost.ToString();
            }
        }
    }
    /// <summary>
    /// Tags a finished run on the recording and stops it, then loads the next level from resources
    /// if it is unlocked or once a purchase succeeds; a failed purchase stays in this scene.
    /// </summary>
    public void Next()
    {
        SoundManager.Instance.PlaySfx("UI Click");
        if (finished)
        {
            EveryplayController.Instance.SetData(levelNameText.text, Timer.Instance.time + string.Empty);
            finished = false;
        }
        EveryplayController.Instance.Stop();

        if (isNextUnlocked)
        {
            LoadLevel("Game", true, (nextFolderPath + nextLevelName), nextLevelName);
        }  
        else 
            if (PurchaseLevel())
            {
                LoadLevel("Game", true, (nextFolderPath + nextLevelName), nextLevelName);
            }          
    }

    /// <summary>
    /// The int argument is ignored and only matches the callback ShowRewardedAd takes. The unlock
    /// is stored, SetUpNextButton then sets isNextUnlocked to true, and the star total animates.
    /// </summary>
    public void UnlockLevel(int empty)
    {
        string key = nextLevelName.Remove(nextLevelName.Length - 2);
        PlayerPrefs.SetInt(key + "Lock", 1);
        SetUpNextButton();
        StarsScore.Instance.AnimateUpdate();
        SoundManager.Instance.PlaySfx("UI Purchase");
    }

    /// <summary>
    /// Unlocks when StarsScore.DecreaseStars(nextLevelCost) returns true. Otherwise it plays the
    /// can't-afford feedback, opens the add panel and returns false, so Next does not load.
    /// </summary>
    public bool PurchaseLevel()
    {
        if (StarsScore.Instance.DecreaseStars(nextLevelCost))
        {
            UnlockLevel(0);  
            return true;
        }
        else
        {
            StarsScore.Instance.AnimateCantUpdate();
            SoundManager.Instance.PlaySfx("UI CantPurchase");
            StarsScoreIngame.Instance.AnimateOpenAddPanel();
            return false;
        }
    }

    public void UnlockLevelWithAds()
    {
        AdsController.Instance.ShowRewardedAd(0, UnlockLevel);
    }

    /// <summary>
    /// Stores the target file, level name and source in SceneToScene's static fields, switches
    /// audio to the SoundOff snapshot and hands the scene change to Loading.
    /// </summary>
    public void LoadLevel(string sceneName, bool resourcesLoad, string fileName = "default", string levelName = "default")
    {
        
        SceneToScene.fileNameToLoad = fileName;
        SceneToScene.levelName = levelName;
        SceneToScene.loadFromResources = resourcesLoad;
        inGameAnimator.Play("InGame Loading");
        SoundManager.Instance.ChangeSnapshot("SoundOff", 1);
        StartCoroutine(Loading(inGameAnimator.GetCurrentAnimatorClipInfo(0).Length, sceneName));
    }

    /// <summary>
    /// Restarts the whole run from the start checkpoint. With toFirstCheckpointRetry true, which is
    /// how ToCheckpoint calls it, no panel animation is played and the promo panel is left alone.
    /// </summary>
    public void Retry(bool toFirstCheckpointRetry = false)
    {        
        SoundManager.Instance.PlaySfx("UI Click");
        blockHWButtons = false;
        if (handlingChangeCoroutine != null) StopCoroutine(handlingChangeCoroutine);
        handlingChange = false;
        toCheckpointButton.SetActive(false);
        CameraFollow.Instance.ResetZoom();

        // Freeze before RebuildLevel so the level rebuilds without running physics or the timer.
        // A retry from the pause menu finds the game frozen already, and a second Freeze would flip
        // the gravity toggle back.
        if (!freezed)
        {
            Freeze();
        }
        EventManager.TriggerEvent("RebuildLevel");

        Timer.Instance.StopTimer();        
        lastCheckpoint = startCheckpoint.transform;              
        breakableBones.FixBones();

        if (!toFirstCheckpointRetry)
        {
            if (levelEditor == null)
            {
                if (SceneToScene.loadFromResources)
                {
                    inGameAnimator.Play("InGame UnPause");
                }
                else
                {
                    inGameAnimator.Play("InGame UnPause UserCreated");
                }
            }
            else
            {
                inGameAnimator.Play("InGame UnPause Test");
            }
            PromoRight.Instance.Hide();
        }

        paused = false;
        ToggleGameState(GameState.Game);
       
        // Star counts and retries start again from zero, so objectives are judged on the new run
        // alone.
        appliedStars = 0;
        collectedStars = 0;
        retries = 0;

        // A finished run's time is tagged before the timer is reset.
        if (finished)
        {
            EveryplayController.Instance.SetData(levelNameText.text, Timer.Instance.time + string.Empty);
            finished = false;
        }
        Timer.Instance.ResetTimer();
        EveryplayController.Instance.Stop();

        // The Retry event fires last, after the timer, flags and bones are reset.
        EventManager.TriggerEvent("Retry");
    }

    /// <summary>
    /// Fills the chosen stars, e.g. stars = 3 with five buttons fills indices 0 to 2, disables
    /// every button until RateSuccessful enables them again, and sends the vote for the current
    /// level ID.
    /// </summary>
    public void RateLevel(int stars)
    {
        SoundManager.Instance.PlaySfx("UI Click");
        rateLoading.SetActive(true);
        for (int i = 0; i < rateButtons.Length; i++)
        {
            if (stars > i)
            {
                rateButtons[i].transform.Find("StarFill").GetComponent<Image>().enabled = true;
            }
            rateButtons[i].enabled = false;

        }
        LevelFileManager.Instance.VoteLevel(stars, SceneToScene.levelID);

    }

    /// <summary>
    /// Called once a vote is accepted: the buttons come back on, and the tip text gives way to the
    /// status text.
    /// </summary>
    public void RateSuccessful()
    {
        SoundManager.Instance.PlaySfx("UI Purchase");
        for (int i = 0; i < rateButtons.Length; i++)
        {
            rateButtons[i].enabled = true;
        }
        rateTip.enabled = false;
        rateStatus.enabled = true;
        rateLoading.SetActive(false);
    }

    /// <summary>
    /// Tags a finished run on the recording, stops it, mutes audio and slows time to a stop before
    /// loading the main menu.
    /// </summary>
    public void Quit()
    {
        SoundManager.Instance.PlaySfx("UI Click Back");
        inGameAnimator.Play("InGame Loading");
        SoundManager.Instance.ChangeSnapshot("SoundOff", 1);
        if (finished)
        {
            EveryplayController.Instance.SetData(levelNameText.text, Timer.Instance.time + string.Empty);
            finished = false;
        }
        EveryplayController.Instance.Stop();
        StartCoroutine(Loading(inGameAnimator.GetCurrentAnimatorClipInfo(0).Length, "MainMenu"));
        PromoRight.Instance.Hide();
        
    }

    /// <summary>
    /// Slows time to a stop before loading: timeScale = clamp01(remaining/initial + 0.05), e.g.
    /// halfway gives 0.55, and fixedDeltaTime is scaled along with it, so a base of 0.02 becomes
    /// 0.011. Time.deltaTime is scaled, so the wait stretches as time slows, and the 0.05 term
    /// keeps it from reaching zero. Both values are restored before LoadScene.
    /// </summary>
    IEnumerator Loading(float time, string sceneName)
    {      
        SetupRT.Instance.BlurOut(2);
        float initialTime = time;
        float globalDeltatime = Time.fixedDeltaTime;
        while (time > 0)
        {
            Time.timeScale = Mathf.Clamp01(time / initialTime + 0.05f);
            Time.fixedDeltaTime = globalDeltatime * Time.timeScale;
            time -= Time.deltaTime;
            yield return null;
        }
        Time.timeScale = 1;
        Time.fixedDeltaTime = globalDeltatime;
        SceneManager.LoadScene(sceneName);
    }

    /// <summary>
    /// Crash pop-up, shown only during a ride that has not finished.
    /// </summary>
    public void BrokenBonesMessage()
    {
        if (gameState == GameState.Game && !finished)
        {
            inGameAnimator.Play("InGame Crashed");
        }
    }

    //called when wheelie trick starts
    public void WheelieMessage(float wheelieTime)
    {
        if (gameState == GameState.Game && !finished)
        {
            if (String.IsNullOrEmpty(wheelieTranslation))
            {
                wheelieTranslation = wheelieText.text;
            }
            wheelieText.text = wheelieTranslation + " " + wheelieTime.ToString("F2");
            if (inGameAnimator.GetCurrentAnimatorStateInfo(1).IsName("InGame Wheelie Show"))
            {
                if (inGameAnimator.GetCurrentAnimatorStateInfo(1).normalizedTime > 0.9f)
                {
                    inGameAnimator.Play("InGame Wheelie Show", 1, 1f);
                }
            }
            else
            {
                inGameAnimator.Play("InGame Wheelie Show");
            }
        }
    }

    //called when stoppie trick starts
    public void StoppieMessage(float stoppieTime)
    {
        if (gameState == GameState.Game && !finished)
        {
            if (String.IsNullOrEmpty(stoppieTranslation))
            {
                stoppieTranslation = stoppieText.text;
            }
            stoppieText.text = stoppieTranslation + " " + stoppieTime.ToString("F2");
            if (inGameAnimator.GetCurrentAnimatorStateInfo(1).IsName("InGame Stoppie Show"))
            {
                if (inGameAnimator.GetCurrentAnimatorStateInfo(1).normalizedTime > 0.9f)
                {
                    inGameAnimator.Play("InGame Stoppie Show", 1, 1f);
                }
            }
            else
            {
                inGameAnimator.Play("InGame Stoppie Show");
            }
        }
    }

    //called when airtime trick starts 
    public void AirtimeMessage(float airTime)
    {
        if (gameState == GameState.Game && !finished)
        {           
            if (String.IsNullOrEmpty(airtimeTranslation))
            {
                airtimeTranslation = airtimeText.text;
            }
            airtimeText.text = airtimeTranslation + " " + airTime.ToString("F2");         
            if (inGameAnimator.GetCurrentAnimatorStateInfo(1).IsName("InGame Airtime Show"))
            {
                if (inGameAnimator.GetCurrentAnimatorStateInfo(1).normalizedTime > 0.9f)
                {
                    inGameAnimator.Play("InGame Airtime Show", 1, 1f);
                }
            }
            else
            {
                inGameAnimator.Play("InGame Airtime Show");
            }
        }
    }

    //called when backflip trick triggers
    public void BackflipMessage(int trickCount)
    {
        if (gameState == GameState.Game && !finished)
        {         
            if (String.IsNullOrEmpty(backflipTranslation))
            {
                backflipTranslation = backflipText.text;
            }
            backflipText.text = backflipTranslation + " x" + trickCount;
            if (inGameAnimator.GetCurrentAnimatorStateInfo(1).IsName("InGame Backflip Show"))
            {
                inGameAnimator.Play("InGame Backflip Show", 1, 0f);
            }
            else
            {
                inGameAnimator.Play("InGame Backflip Show");
            }
        }
    }

    //called when frontflip trick triggers
    public void FrontflipMessage(int trickCount)
    {
        if (gameState == GameState.Game && !finished)
        {
            if (gameState == GameState.Game && !finished)
            {
                if (String.IsNullOrEmpty(frontflipTranslation))
                {
                    frontflipTranslation = frontflipText.text;
                }
                frontflipText.text = frontflipTranslation + " x" + trickCount;
                if (inGameAnimator.GetCurrentAnimatorStateInfo(1).IsName("InGame Frontflip Show"))
                {
                    inGameAnimator.Play("InGame Frontflip Show", 1, 0f);
                }
                else
                {
                    inGameAnimator.Play("InGame Frontflip Show");
                }
            }
        }
    }

    /// <summary>
    /// Counts a pickup and shows the label followed directly by "collected/total", e.g. "label3/5",
    /// with no space added. The total is fetched from Objectives while it is zero and is not reset
    /// by Retry. A repeat pickup restarts the running pop-up at 80%.
    /// </summary>
    public void PickStarsMessage()
    {
        if (gameState == GameState.Game)
        {
            if (starsToCollect == 0)
            {
                starsToCollect = Objectives.Instance.GetLevelStarsCount();
            }
            ++collectedStars;          
            if (String.IsNullOrEmpty(pickStarsTranslation))
            {
                pickStarsTranslation = pickStarsText.text;
            }
            pickStarsText.text = pickStarsTranslation + collectedStars + "/" + starsToCollect;
            if (inGameAnimator.GetCurrentAnimatorStateInfo(1).IsName("InGame PickStars Show"))
            {
                inGameAnimator.Play("InGame PickStars Show", 1, 0.8f);
            }
            else
            {
                inGameAnimator.Play("InGame PickStars Show");              
            }
        }
    }

    /// <summary>
    /// Replaces whichever wheelie, stoppie or airtime pop-up is on layer 1 with its break
    /// animation; flip and pickup pop-ups are left alone.
    /// </summary>
    public void TrickBreakMessage()
    {
        if (inGameAnimator.GetCurrentAnimatorStateInfo(1).IsName("InGame Wheelie Show"))
        {
            inGameAnimator.Play("InGame Wheelie Break");
        }
        else
        if (inGameAnimator.GetCurrentAnimatorStateInfo(1).IsName("InGame Stoppie Show"))
        {
            inGameAnimator.Play("InGame Stoppie Break");
        }
        else
        if (inGameAnimator.GetCurrentAnimatorStateInfo(1).IsName("InGame Airtime Show"))
        {
            inGameAnimator.Play("InGame Airtime Break");
        }
    }

    //called when any trick triggers
    public void ApplyTrickValue(float value)
    {
        // Clamped to 0..maxBoostLevel, e.g. a boost of 0.8 with a max of 1 and a value of 0.5
        // gives 1; negative values drain it, down to 0.
        bikeMotor.boostLevel = Mathf.Clamp(bikeMotor.boostLevel + value, 0, bikeMotor.maxBoostLevel);
    }

    //disable or enable pc controll
    public void ToggleGameState(GameState newGameState)
    {
        // The event fires on every call, even when the state does not change.
        gameState = newGameState;
        EventManager.TriggerEvent("ToggleGameState");
    }

    //buttons callbacks
    public void Accelerate()
    {
        // Any control press starts a frozen ride. While riding, the press sets its input unless
        // the game is paused; in ragdoll, once handlingChange is set, it moves the rider's limbs
        // instead. Brake, LeanForward and LeanBack follow the same pattern.
        if (freezed)
        {
            Unfreeze();               
        }
        if (!dead)
        {

            if (!paused)
                AccelValue = 1;
        }
        else
        {           
            if (handlingChange == true)
            {
                characterPhysicController.SetLegsDown(1);
                legsControl = 1;
            }
        }
    }
    public void Brake()
    {
        if (freezed)
        {
            Unfreeze();
        }
        if (!dead)
        {
            if (!paused)
                BrakeValue = 1;
        }
        else
        {            
            if (handlingChange == true)
            {
                characterPhysicController.SetLegsUp(1);
                legsControl = 1;
            }
        }
    }
    public void LeanForward()
    {
        if (freezed)
        {
            Unfreeze();
        }
        if (!dead)
        {
            if (!paused)
                LeanForwardValue = 1;
        }
        else
        {          
            if (handlingChange == true)
            {
                characterPhysicController.SetArmsUp(1);
                armsControl = 1;
            }

        }
    }
    public void LeanBack()
    {
        if (freezed)
        {
            Unfreeze();
        }
        if (!dead)
        {
            if (!paused)
                LeanBackValue = 1;
        }
        else
        {            
            if (handlingChange == true)
            {
                characterPhysicController.SetArmsDown(1);
                armsControl = 1;
            }
        }
    }

    /// <summary>
    /// Releases a control by code: 0 accelerate, 1 brake, 2 lean forward, 3 lean back, 4 boost; any
    /// other value does nothing. Limb inputs are cleared only while handlingChange is set.
    /// </summary>
    public void ButtonUp(int value)
    {
        if (value == 0)
        {
            AccelValue = 0;
            if (handlingChange == true)
            {
                characterPhysicController.SetLegsDown(0);
                legsControl = 0;
            }
        }
        if (value == 1)
        {
            BrakeValue = 0;
            if (handlingChange == true)
            {
                characterPhysicController.SetLegsUp(0);
                legsControl = 0;
            }
        }
        if (value == 2)
        {
            LeanForwardValue = 0;
            if (handlingChange == true)
            {
                characterPhysicController.SetArmsUp(0);
                armsControl = 0;
            }
        }
        if (value == 3)
        {
            LeanBackValue = 0;
            if (handlingChange == true)
            {
                characterPhysicController.SetArmsDown(0);
                armsControl = 0;
            }
        }
        if (value == 4)
        {
            bikeMotor.DisableBoost();
        }
    }

    /// <summary>
    /// Grants limb control after the delay, measured in scaled time; Dead starts it and keeps its
    /// handle.
    /// </summary>
    IEnumerator HandlingRestartDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        handlingChange = true;
    }

    /// <summary>
    /// Starts a frozen ride like the other controls, and enables boost only while the rider is
    /// alive and the game is not paused.
    /// </summary>
    public void Boost()
    {
        if (freezed)
        {
            Unfreeze();
        }
        if (!dead && !paused)
            bikeMotor.EnableBoost();
    }

    void OnEnable()
    {        
        if (!this.enabled)
        {
            return;
        }
        // Subscribes to the ragdoll events; OnDisable removes the same handlers, so they stay
        // paired.
        EventManager.StartListening("ToRagdoll", Dead);
        EventManager.StartListening("FromRagdoll", UnDead);
    }

    void OnDisable()
    {        
        EventManager.StopListening("ToRagdoll", Dead);
        EventManager.StopListening("FromRagdoll", UnDead);
    }

    //if character is dead set bike values to 0
    void Dead()
    {
        // On ragdoll, all driving inputs and boost drop, and limb control is granted 0.5 seconds
        // later; a pending delay is cancelled first, so only one runs. The checkpoint button
        // appears unless the run is finished.
        dead = true;
        AccelValue = 0;
        BrakeValue = 0;
        LeanBackValue = 0;
        LeanForwardValue = 0;
        bikeMotor.DisableBoost();
        if (handlingChangeCoroutine != null) StopCoroutine(handlingChangeCoroutine);
        handlingChangeCoroutine = StartCoroutine(HandlingRestartDelay(0.5f));
        if (!finished)
        {
            toCheckpointButton.SetActive(true);
        }
    }

    void UnDead()
    {
        // Back on the bike, all four limb controls are released, so a limb input held during the
        // ragdoll does not carry over.
        dead = false;
        armsControl = 0;
        legsControl = 0;
        characterPhysicController.SetArmsDown(0);
        characterPhysicController.SetArmsUp(0);
        characterPhysicController.SetLegsDown(0);
        characterPhysicController.SetLegsUp(0);
    }

    void HardwareButtons()
    {
        // Blocked after a finish, so Escape cannot toggle the finish panel like a pause menu.
        if (blockHWButtons) return;
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (paused)
                Continue();
            else 
                Pause();
        }        
    }

    void OnApplicationFocus(bool focusStatus)
    {
        // Losing focus during an unpaused ride opens the pause menu; getting focus back does
        // nothing, so the player resumes by hand.
        if (!focusStatus)
        {
            if (gameState == GameState.Game && !paused) Pause();
        }
    }


    /// <summary>
    /// One entry of the ordered built-in level list: the order decides which level comes next, and
    /// levelCost is the price in stars to unlock that entry.
    /// </summary>
    [Serializable]
    public class InGameLevel
    {
        public string levelName;
        public int levelCost;

        public InGameLevel(string ln, int lc)
        {
            levelName = ln;
            levelCost = lc;
        }
    }


    /// <summary>
    /// Wheel options of one bike: both mesh lists use the same saved wheels index, and Awake fills
    /// the two filters for the active bike only.
    /// </summary>
    [Serializable]
    public class BikeWheels
    {
        //currently not used
        public string name;
        public List <Mesh> FrontWheelsMeshes = new List<Mesh>();
        public List <Mesh> BackWheelsMeshes = new List<Mesh>();
        //this meshfileds are used for instantiation
        [HideInInspector]
        public MeshFilter FrontWheelMeshFilter;
        [HideInInspector]
        public MeshFilter BackWheelMeshFilter;
    }
}
