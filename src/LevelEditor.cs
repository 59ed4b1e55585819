using UnityEngine;

public class LevelEditor : MonoBehaviour
{
    public static LevelEditor Instance;
    public bool testingGravity;
    public Material selectedObjectMaterial;
    public void SelectCreatedObject(Transform obj) { }
    public void UpdateMinimap() { }
    public void LevelUploaded() { }
    public void LevelNotUploaded() { }
    public void TestingToEditor() { }
    public void Init() { }
}
