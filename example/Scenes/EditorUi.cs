using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using B = Example.Build;

namespace Example
{
    /// <summary>
    /// The level editor's UI under the Editor scene's canvas: the Buttons panel (one button per
    /// LevelEditor handler, named after it), the upload status text, and the minimap camera
    /// looking at the level from the side; sets the LevelEditor's serialized fields.
    /// </summary>
    public static class EditorUi
    {
        static readonly string[] prefabNames =
            { "Star", "Checkpoint", "Box", "Ramp", "WindArea", "JumpOff", "Spikes", "HingePlatform", "KillerWhale", "Wheel" };
        static readonly string[] locations = { "Desert", "Arctic", "Forest" };

        public static void Build(Transform editorCanvas, LevelEditor editor)
        {
            RectTransform buttons = B.Ui("Buttons", editorCanvas);
            foreach (string prefabName in prefabNames)
                Button("Add" + prefabName, buttons, () => editor.AddObject(prefabName));
            Button("MoveForward", buttons, () => editor.MoveForward(1));
            Button("MoveBack", buttons, () => editor.MoveForward(-1));
            Button("MoveUp", buttons, () => editor.MoveUp(1));
            Button("MoveDown", buttons, () => editor.MoveUp(-1));
            Button("Duplicate", buttons, editor.Duplicate);
            Button("Delete", buttons, editor.Delete);
            Button("SwitchType", buttons, editor.SwitchType);
            Button("RotateY", buttons, editor.RotateY);
            Button("ToggleGravity", buttons, editor.ToggleGravity);
            Button("ToggleSnap", buttons, editor.ToggleSnap);
            for (int i = 0; i < locations.Length; i++)
            {
                int index = i;
                Button(locations[i], buttons, () => editor.SetLocation(index));
            }
            Button("Save", buttons, editor.SaveLevel);
            Button("Rename", buttons, editor.Rename);
            Button("Reset", buttons, editor.ResetLevel);
            Button("TestingGravity", buttons, editor.ToggleTestingGravity);
            Button("TestRide", buttons, editor.TestRide);
            Button("Upload", buttons, editor.Upload);

            Text status = B.Text("UploadStatus", editorCanvas);
            Camera minimap = B.Add<Camera>("MinimapCamera");
            minimap.transform.rotation = Quaternion.LookRotation(Vector3.left);

            editor.selectedObjectMaterial = B.Material("Selected");
            SetField(editor, "minimapCamera", minimap);
            SetField(editor, "uploadStatusText", status);
        }

        static void Button(string name, Transform parent, UnityAction onClick)
        {
            B.Button(name, parent).onClick.AddListener(onClick);
        }

        /// <summary>Sets a private [SerializeField] field, as the scene file does.</summary>
        static void SetField(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
