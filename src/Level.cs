/*
 * Holds the current level as serializable data and keeps it in step with the scene objects the
 * editor places. GetLevel copies the bike, finish, camera and every tracked object into level, and
 * SetLevelObjects goes the other way, destroying placed objects and recreating them from prefabs
 * by name. Saving, loading, reset and renaming go through LevelFileManager.Instance, with the
 * location kept as the last letter of the level's name. Awake loads a level named by SceneToScene
 * before Start shows the matching location and name. levelGameObjects is the shared list that
 * create, duplicate, delete, save and rebuild read or change.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Level : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it points at the most recently awakened Level.
    /// </summary>
    public static Level Instance;

    [Serializable]
    public enum LevelLocation { Desert, Arctic, Forest }
    [Serializable]
    public enum ObjectType { Standard, Breakable, TimeBreakable, Elastic }
    [Serializable]
    public enum ObjectiveType { ReachFinish, BeatTime, CollectStars, FinishSafely }

    /// <summary>
    /// The saved form of a level, holding only plain serializable types so it can be written and
    /// read by LevelFileManager.
    /// </summary>
    [Serializable]
    public class LevelClass
    {
        public LevelLocation levelLocation = new LevelLocation();

        public string name = string.Empty;
        public MyVector bikePos;
        public MyQuaternion bikeRot;
        public MyVector finishPos;
        public MyQuaternion finishRot;
        public MyVector editorCameraPos;
        public List<LevelObject> levelObjects = new List<LevelObject>();
        public List<Objective> objectives = new List<Objective>();

    }

    [Serializable]
    public class LevelObject
    {
        public string name;
        public MyVector pos;
        public MyQuaternion rot;
        /// <summary>
        /// Kept apart from rot and handed to LevelObjectSettings.SetYRotation when the object is
        /// recreated.
        /// </summary>
        public float rotY;
        public bool gravity;
        public ObjectType type;

        public LevelObject(string n, MyVector p, MyQuaternion r, bool g, float rY, ObjectType t = ObjectType.Standard)
        {
            name = n;
            pos = p;
            rot = r;
            gravity = g;
            rotY = rY;
            type = t;
        }
    }

    [Serializable]
    public class Objective
    {
        public ObjectiveType objectiveType;
        /// <summary>
        /// For a CollectStars objective SaveLevelToFile overwrites this with the number of stars,
        /// so it holds a count there rather than a time.
        /// </summary>
        public int timeToBeat;
        public bool isDone = new bool();
    }

    /// <summary>
    /// Plain serializable copy of a Vector3; the helpers at the end of the class convert in both
    /// directions.
    /// </summary>
    [Serializable]
    public class MyVector
    {
        public float x;
        public float y;
        public float z;

        public MyVector(float a, float b, float c)
        {
            x = a;
            y = b;
            z = c;
        }
    }

    [Serializable]
    public class MyQuaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public MyQuaternion(float a, float b, float c, float d)
        {
            x = a;
            y = b;
            z = c;
            w = d;
        }
    }

    public LevelClass level;
    private PrefabsHolder prefabsHolder;
    private LevelEditor levelEditor;
    private Transform levelObjectsHolder;
    /// <summary>
    /// Order matters: index 0, 1 and 2 must stay Desert, Arctic and Forest, as added in Awake and
    /// used by both location switches.
    /// </summary>
    private List<GameObject> levelLocations = new List<GameObject>();
    public InputField levelNameInputField;

    [HideInInspector]
    public Transform bikes;
    [HideInInspector]
    public Transform finish;
    public List<GameObject> levelGameObjects = new List<GameObject>();
    public List<Text> objectivesText = new List<Text>();
    /// <summary>
    /// Counted by GetLevel and read right after by SaveLevelToFile.
    /// </summary>
    int starsCount;

    /// <summary>
    /// Finds its scene objects by fixed names, so each of LevelObjects, Bikes, Finish, Desert,
    /// Arctic and Forest must exist or a lookup fails here.
    /// </summary>
    private void Awake()
    {
        Instance = this;

        prefabsHolder = Camera.main.GetComponent<PrefabsHolder>();
        levelEditor = Camera.main.GetComponent<LevelEditor>();
        levelObjectsHolder = transform.Find("LevelObjects");
        bikes = GameObject.Find("Bikes").transform;
        finish = GameObject.Find("Finish").transform;
        levelLocations.Add(transform.Find("Desert").gameObject);
        levelLocations.Add(transform.Find("Arctic").gameObject);
        levelLocations.Add(transform.Find("Forest").gameObject);

        // Loading in Awake means the level data is in place before Start applies the location and
        // name.
        if (!string.IsNullOrEmpty(SceneToScene.fileNameToLoad))
        {
            LoadLevelFromFile(SceneToScene.fileNameToLoad);
        }
    }

    private void Start()
    {
        // Runs after the possible load in Awake, so the environment shown matches the loaded
        // level.
        GetLevelLocation();

        // The editor's name field shows the level's name.
        if (levelNameInputField != null)
        {
            levelNameInputField.text = GetLevelName();
        }
    }

    /// <summary>
    /// Searches every category in order for a prefab whose name equals name; with no match nothing
    /// is created and nothing is added to levelGameObjects.
    /// </summary>
    public void CreateObject(Vector3 position, Quaternion rotation, string name, bool setSettings = false, bool gravity = false, float rotY = 0, ObjectType type = ObjectType.Standard, bool selectAfterCreate = true)
    {
        for (int i = 0; i < prefabsHolder.prefabCategories.Count; i++)
        {
            for (int k = 0; k < prefabsHolder.prefabCategories[i].prefabs.Count; k++)
            {
                if (prefabsHolder.prefabCategories[i].prefabs[k].name == name)
                {
                    var obj = Instantiate(prefabsHolder.prefabCategories[i].prefabs[k].prefab, position, rotation);
                    obj.name = name;
                    obj.SetParent(levelObjectsHolder);
                    if (selectAfterCreate)
                    {
                        levelEditor.SelectCreatedObject(obj);
                    }
                    
                    // Only set when rebuilding from saved data, so gravity, type and Y rotation
                    // come back as saved instead of the prefab defaults.
                    if (setSettings)
                    {
                        var objSettings = obj.GetComponent<LevelObjectSettings>();
                        objSettings.gravity = gravity;
                        objSettings.type = type;
                        objSettings.SetType();
                        objSettings.SetYRotation(rotY);
                    }
                    levelGameObjects.Add(obj.gameObject);
                    // Loading passes false, so the minimap is updated once by SetLevelObjects
                    // rather than once per object.
                    if (selectAfterCreate)
                    {
                        levelEditor.UpdateMinimap();
                    }
					
                    // Only the first match is created, even for a name in two categories.
                    return;
                }
            }
        }
    }

    public void DuplicateObject(Transform obj)
    {
        // The copy is nudged 0.5 up and 0.5 forward so it does not sit exactly inside the
        // original.
        Transform newObj = Instantiate(obj, obj.position + new Vector3(0, 0.5f, 0.5f), obj.rotation);
        newObj.name = obj.name;
        newObj.SetParent(levelObjectsHolder);
        // The copy becomes the selection, so it takes the editor's selection material.
        newObj.GetComponent<LevelObjectSettings>().rend.sharedMaterial = levelEditor.selectedObjectMaterial;
        levelEditor.SelectCreatedObject(newObj);
        levelGameObjects.Add(newObj.gameObject);
        levelEditor.UpdateMinimap();
    }

    /// <summary>
    /// Matches by instance ID; an object not in levelGameObjects is left alone and not destroyed.
    /// </summary>
    public void DeleteObject(GameObject obj)
    {
        int id = obj.GetInstanceID();
        for (int i = 0; i < levelGameObjects.Count; i++)
        {
            if (id == levelGameObjects[i].GetInstanceID())
            {
                Destroy(levelGameObjects[i]);
                levelGameObjects.RemoveAt(i);
                levelEditor.UpdateMinimap();
                break;
            }
        }
    }

    /// <summary>
    /// Despite the name this applies the stored location, turning off all three environments and
    /// turning on the one level.levelLocation names.
    /// </summary>
    public void GetLevelLocation()
    {
        foreach (var item in levelLocations) { item.SetActive(false); }
        switch (level.levelLocation)
        {
            case LevelLocation.Desert: levelLocations[0].SetActive(true); break;
            case LevelLocation.Arctic: levelLocations[1].SetActive(true); break;
            case LevelLocation.Forest: levelLocations[2].SetActive(true); break;
        }
    }

    /// <summary>
    /// Without forceChange a request for the current location does nothing, so no rename or save
    /// happens.
    /// </summary>
    public void SetLevelLocation(LevelLocation location, bool forceChange = false)
    {
        if (level.levelLocation == location && !forceChange)
        {
            return;
        }

        level.levelLocation = location;

        foreach (var item in levelLocations) { item.SetActive(false); }
        string newLevelName = string.Empty;
        if (!string.IsNullOrEmpty(level.name))
        {
            // Drops the old location letter, for example "Hill-1D" becomes "Hill-1", and the
            // switch below adds the new one to give "Hill-1A"; an empty name becomes just the
            // letter.
            newLevelName = level.name.Remove(level.name.Length - 1);
        }
        switch (level.levelLocation)
        {
            case LevelLocation.Desert: levelLocations[0].SetActive(true); newLevelName += "D"; break;
            case LevelLocation.Arctic: levelLocations[1].SetActive(true); newLevelName += "A"; break;
            case LevelLocation.Forest: levelLocations[2].SetActive(true); newLevelName += "F"; break;
        }

        // Called before level.name changes so the file manager still gets the old name alongside
        // the new one.
        LevelFileManager.Instance.ChangeLevelName(level.name, newLevelName);
        level.name = newLevelName;
        SaveLevelToFile();
    }

    /// <summary>
    /// Replaces the part before the first "-" and keeps the rest, so "Hill-1D" with "Dune" becomes
    /// "Dune-1D"; the name must contain "-", or IndexOf gives -1 and Remove throws.
    /// </summary>
    public void SetLevelName(string newName)
    {
        int lineIndex = level.name.IndexOf("-");

        string newLevelName = newName + level.name.Remove(0, lineIndex);
        LevelFileManager.Instance.ChangeLevelName(level.name, newLevelName);
        level.name = newLevelName;
        SaveLevelToFile();
    }

    /// <summary>
    /// Returns the part before the first "-", so "Hill-1D" gives "Hill"; like SetLevelName it
    /// throws if there is no "-".
    /// </summary>
    public string GetLevelName()
    {
        int lineIndex = level.name.IndexOf("-");
        return level.name.Substring(0, lineIndex);
    }


    /// <summary>
    /// Snapshots the scene into level, rebuilding levelObjects from scratch and counting placed
    /// objects named "Star"; every tracked object needs a LevelObjectSettings component.
    /// </summary>
    public void GetLevel()
    {
        level.bikePos = Vector3ToMyVector(bikes.position);
        level.bikeRot = QuaternionToMyQuaternion(bikes.rotation);
        level.finishPos = Vector3ToMyVector(finish.position);
        level.finishRot = QuaternionToMyQuaternion(finish.rotation);
        level.editorCameraPos = Vector3ToMyVector(Camera.main.transform.position);
        level.levelObjects.Clear();
        starsCount = 0;

        foreach (var item in levelGameObjects)
        {
            string objName = item.name;
            if (objName == "Star")
            {
                starsCount++;
            }
            MyVector objPos = Vector3ToMyVector(item.transform.position);
            MyQuaternion objRot = QuaternionToMyQuaternion(item.transform.rotation);
            LevelObjectSettings objSettings = item.GetComponent<LevelObjectSettings>();

            level.levelObjects.Add(new LevelObject(objName, objPos, objRot, objSettings.gravity, objSettings.rotationY, objSettings.type));
        }

    }

    /// <summary>
    /// Clears the tracked list and destroys the placed objects, then recreates them from level;
    /// Destroy takes effect at the end of the frame, so the old objects still exist until then.
    /// </summary>
    public void SetLevelObjects()
    {
        levelGameObjects.Clear();

        foreach (Transform item in levelObjectsHolder)
        {
            Destroy(item.gameObject);
        }

        bikes.position = MyVectorToVector3(level.bikePos);
        bikes.rotation = MyQuaternionToQuaternion(level.bikeRot);

        // The loaded pose is also recorded as the start pose kept by LevelObjectSettings.
        LevelObjectSettings bikeSettings = bikes.GetComponent<LevelObjectSettings>();
        bikeSettings.startLocalPosition = bikes.position;
        bikeSettings.startLocalRotation = bikes.rotation;
        

        finish.position = MyVectorToVector3(level.finishPos);
        finish.rotation = MyQuaternionToQuaternion(level.finishRot);

        LevelObjectSettings finishSettings = finish.GetComponent<LevelObjectSettings>();
        finishSettings.startLocalPosition = finish.position;
        finishSettings.startLocalRotation = finish.rotation;

        Camera.main.transform.position = MyVectorToVector3(level.editorCameraPos);

        foreach (var item in level.levelObjects)
        {
            CreateObject(MyVectorToVector3(item.pos), MyQuaternionToQuaternion(item.rot), item.name, true, item.gravity, item.rotY, item.type, false);
        }

        if (levelEditor != null)
        {
            levelEditor.UpdateMinimap();
        }


    }

    /// <summary>
    /// Refreshes level from the scene first, so whatever is saved reflects the current placement.
    /// </summary>
    public void SaveLevelToFile(string fullPath = "")
    {
        GetLevel();
        // With no stars placed the objective is left unchanged; otherwise only the first
        // CollectStars objective gets the count.
        if (level.objectives != null && starsCount > 0)
        {
            foreach (var item in level.objectives)
            {
                if (item.objectiveType == ObjectiveType.CollectStars)
                {
                    item.timeToBeat = starsCount;
                    break;
                }
            }
        }

        LevelFileManager.Instance.SaveLevel(level, string.Empty, fullPath);
    }

    /// <summary>
    /// The full-path flag is checked before the resources flag, so it wins when both are set;
    /// SetLevelObjects then builds the scene from level.
    /// </summary>
    public void LoadLevelFromFile(string levelName)
    {
        if (SceneToScene.loadFromFullPath)
            LevelFileManager.Instance.LoadFullPathLevel(levelName);
        else if (SceneToScene.loadFromResources)
        {
            LevelFileManager.Instance.LoadResourcesLevel(levelName);
        }
        else
        {
            LevelFileManager.Instance.LoadLevel(levelName);
        }
        SetLevelObjects();
    }

    /// <summary>
    /// Loads the default template but keeps the current name, then forces SetLevelLocation so the
    /// name's location letter is rewritten and the level is saved.
    /// </summary>
    public void ResetLevel()
    {
        string name = level.name;
        LevelFileManager.Instance.LoadResourcesLevel("Levels/Def/default");
        level.name = name;
        SetLevelObjects();
        SetLevelLocation(level.levelLocation, true);
    }

    public void UploadLevel()
    {
        LevelFileManager.Instance.UploadLevel(GetLevelName());
    }

    public Vector3 MyVectorToVector3(MyVector myVec)
    {
        return new Vector3(myVec.x, myVec.y, myVec.z);
    }

    public Quaternion MyQuaternionToQuaternion(MyQuaternion myQuat)
    {
        return new Quaternion(myQuat.x, myQuat.y, myQuat.z, myQuat.w);
    }

    public MyVector Vector3ToMyVector(Vector3 vec)
    {
        return new MyVector(vec.x, vec.y, vec.z);
    }

    public MyQuaternion QuaternionToMyQuaternion(Quaternion quat)
    {
        return new MyQuaternion(quat.x, quat.y, quat.z, quat.w);
    }

    /// <summary>
    /// Subscribes while enabled and unsubscribes in OnDisable, so the handler is never registered
    /// twice.
    /// </summary>
    private void OnEnable()
    {
        if (this.enabled == false) return;
        EventManager.StartListening("RebuildLevel", RebuildLevel);
    }

    private void OnDisable()
    {
        EventManager.StopListening("RebuildLevel", RebuildLevel);
    }

    /// <summary>
    /// Reactivates any placed object that was switched off, then raises "ResetObjects" for whatever
    /// listens to it.
    /// </summary>
    public void RebuildLevel()
    {
        foreach (var item in levelGameObjects)
        {
            if (!item.activeSelf)
            {
                item.SetActive(true);
            }
        }
        EventManager.TriggerEvent("ResetObjects");
    }
}
