/*
 * Selects one level object at a time by swapping its renderer's shared material for
 * selectedObjectMaterial and keeping the object's own material to give back on deselection. Each
 * edit button first checks that something is selected and that the object's LevelObjectSettings
 * flag allows that edit. Moves write the new pose back through the settings and refit the minimap
 * camera, which frames the bikes, the finish and every level object. Init puts the main camera at
 * the level's saved editor position, clears the selection and turns the minimap on, and OnDisable
 * turns it off. The level-wide buttons pass straight on to Level or InGameController.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The level editor on the Editor scene's main camera: selects level objects and changes them as
/// their LevelObjectSettings allow, and holds the editor's buttons' handlers.
/// </summary>
public class LevelEditor : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it refers to the editor that woke last.
    /// </summary>
    public static LevelEditor Instance;

    /// <summary>
    /// Flipped by ToggleTestingGravity and cleared by TestingToEditor.
    /// </summary>
    public bool testingGravity;
    public Material selectedObjectMaterial;
    [SerializeField]
    private Camera minimapCamera;
    [SerializeField]
    private Text uploadStatusText;

    /// <summary>
    /// selectedObject and selectedSettings are set and cleared together, and the edit methods test
    /// only selectedObject before using selectedSettings.
    /// </summary>
    private Transform selectedObject;
    private LevelObjectSettings selectedSettings;
    // The selected object's own material, given back when it is deselected.
    private Material selectedObjectOwnMaterial;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        Init();
    }

    void OnDisable()
    {
        minimapCamera.enabled = false;
    }

    public void Init()
    {
        Camera.main.transform.position = Level.Instance.MyVectorToVector3(Level.Instance.level.editorCameraPos);
        Deselect();
        minimapCamera.enabled = true;
        UpdateMinimap();
    }

    public void TestingToEditor()
    {
        testingGravity = false;
        Deselect();
    }

    public void SelectCreatedObject(Transform obj)
    {
        LevelObjectSettings settings = obj.GetComponent<LevelObjectSettings>();
        // This is the shared material, so the comparison below is a reference check against the
        // selection material asset.
        Material material = settings.rend.sharedMaterial;
        // A duplicate arrives already showing the selection material: it is a copy of the
        // selected object, so its own material is the selection's.
        if (material == selectedObjectMaterial)
        {
            material = selectedObjectOwnMaterial;
        }
        // Must come before the fields below are set, because it restores the previous selection's
        // material and clears selectedObject and selectedSettings.
        Deselect();

        // Set before the object's Start, so Start keeps it instead of the selection material.
        if (settings.startMaterial == null)
        {
            settings.startMaterial = material;
        }
        selectedObject = obj;
        selectedSettings = settings;
        selectedObjectOwnMaterial = material;
        settings.rend.sharedMaterial = selectedObjectMaterial;
    }

    /// <summary>
    /// With nothing selected it only clears the fields, and it leaves selectedObjectOwnMaterial as
    /// it is, which SelectCreatedObject reads when a duplicate arrives.
    /// </summary>
    private void Deselect()
    {
        if (selectedObject != null)
        {
            selectedSettings.rend.sharedMaterial = selectedObjectOwnMaterial;
        }
        selectedObject = null;
        selectedSettings = null;
    }

    public void UpdateMinimap()
    {
        // The box starts with zero size at the bikes and grows with each Encapsulate to take in
        // the finish and all level objects.
        Bounds bounds = new Bounds(Level.Instance.bikes.position, Vector3.zero);
        bounds.Encapsulate(Level.Instance.finish.position);
        foreach (var item in Level.Instance.levelGameObjects)
        {
            bounds.Encapsulate(item.transform.position);
        }

        // The level is seen from the side: the camera backs off along x until the largest extent
        // fits its field of view.
        float extent = Mathf.Max(bounds.extents.y, bounds.extents.z);
        // With a 60° field of view and an extent of 10, tan 30° is about 0.577, so the distance is
        // about 17.3. The camera then sits that far beyond the box's x face.
        float distance = extent / Mathf.Tan(minimapCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        minimapCamera.transform.position = bounds.center + Vector3.right * (distance + bounds.extents.x);
    }

    public void LevelUploaded()
    {
        Debug.Log("Level uploaded");
        uploadStatusText.text = "Level uploaded";
    }

    public void LevelNotUploaded()
    {
        Debug.Log("Upload failed");
        uploadStatusText.text = "Upload failed";
    }

    public void AddObject(string prefabName)
    {
        Vector3 cameraPosition = Camera.main.transform.position;
        // New objects go on x = 0 at the camera's height and depth, but never below 0.5. A camera
        // at y = -2 places the object at y 0.5.
        Vector3 position = new Vector3(0, Mathf.Max(cameraPosition.y, 0.5f), cameraPosition.z);
        Level.Instance.CreateObject(position, Quaternion.identity, prefabName);
    }

    public void Select(GameObject obj)
    {
        SelectCreatedObject(obj.transform);
    }

    public void MoveForward(float distance)
    {
        Move(Vector3.forward * distance);
    }

    public void MoveUp(float distance)
    {
        Move(Vector3.up * distance);
    }

    private void Move(Vector3 offset)
    {
        if (selectedObject == null || !selectedSettings.move)
            return;

        selectedObject.position += offset;
        // The Transform has already moved, and this passes the new pose on to the object's
        // settings.
        selectedSettings.SetPosionAndRotation(selectedObject.position, selectedObject.rotation);
        UpdateMinimap();
    }

    public void Duplicate()
    {
        if (selectedObject == null || !selectedSettings.duplicate)
            return;

        Level.Instance.DuplicateObject(selectedObject);
    }

    public void Delete()
    {
        if (selectedObject == null || !selectedSettings.delete)
            return;

        GameObject obj = selectedObject.gameObject;
        // Cleared before deleting, so that a later Deselect does not try to restore a material on
        // the deleted object.
        selectedObject = null;
        selectedSettings = null;
        Level.Instance.DeleteObject(obj);
    }

    public void SwitchType()
    {
        if (selectedObject == null || !selectedSettings.useType)
            return;

        // The material that SwitchType returns becomes the one Deselect restores, and it is shown
        // at once in place of the selection material.
        selectedObjectOwnMaterial = selectedSettings.SwitchType();
        selectedSettings.rend.sharedMaterial = selectedObjectOwnMaterial;
    }

    public void RotateY()
    {
        if (selectedObject == null || !selectedSettings.rotateY)
            return;

        selectedSettings.SwitchYRotation();
    }

    public void ToggleGravity()
    {
        if (selectedObject == null || !selectedSettings.useGravity)
            return;

        selectedSettings.SetGravity(!selectedSettings.gravity);
    }

    public void ToggleSnap()
    {
        if (selectedObject == null)
            return;

        // When CheckSnap reports snapping is on, this turns it off. Otherwise it turns snapping on
        // and shows the snap points.
        if (selectedSettings.CheckSnap())
            selectedSettings.DisableSnap();
        else
        {
            selectedSettings.EnableSnap();
            selectedSettings.ShowSnap();
        }
    }

    public void SetLocation(int index)
    {
        // The button's index is cast straight to LevelLocation without a range check, so it has to
        // follow the enum's order.
        Level.Instance.SetLevelLocation((Level.LevelLocation)index);
    }

    public void SaveLevel()
    {
        Level.Instance.SaveLevelToFile();
    }

    public void Rename()
    {
        Level.Instance.SetLevelName(Level.Instance.levelNameInputField.text);
    }

    public void ResetLevel()
    {
        Deselect();
        Level.Instance.ResetLevel();
    }

    public void ToggleTestingGravity()
    {
        testingGravity = !testingGravity;
        // Listeners registered under the event name "ToggleGravity" react to the new
        // testingGravity value.
        EventManager.TriggerEvent("ToggleGravity");
    }

    public void TestRide()
    {
        InGameController.Instance.Init();
    }

    /// <summary>Saves the level on screen first: the upload sends the last saved state.</summary>
    public void Upload()
    {
        SaveLevel();
        Level.Instance.UploadLevel();
    }
}
