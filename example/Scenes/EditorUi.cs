/*
 * Build fills the editor canvas with a Buttons panel whose buttons each call one LevelEditor
 * method through an onClick listener. It adds the upload status text and a root minimap camera,
 * then gives the editor its selection material and, by reflection, its private minimap and status
 * fields.
 */
using UnityEngine;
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
        /// <summary>
        /// Each name yields a button "Add&lt;name&gt;", so AddStar calls AddObject("Star").
        /// </summary>
        static readonly string[] prefabNames =
            { "Star", "Checkpoint", "Box", "Ramp", "WindArea", "JumpOff", "Spikes", "HingePlatform", "KillerWhale", "Wheel" };
        /// <summary>
        /// The array order is the index SetLocation receives: Desert 0, Arctic 1, Forest 2.
        /// </summary>
        static readonly string[] locations = { "Desert", "Arctic", "Forest" };

        public static void Build(Transform editorCanvas, LevelEditor editor)
        {
            RectTransform buttons = B.Ui("Buttons", editorCanvas);
            foreach (string prefabName in prefabNames)
                B.Button("Add" + prefabName, buttons, () => editor.AddObject(prefabName));
            B.Button("MoveForward", buttons, () => editor.MoveForward(1));
            B.Button("MoveBack", buttons, () => editor.MoveForward(-1));
            B.Button("MoveUp", buttons, () => editor.MoveUp(1));
            B.Button("MoveDown", buttons, () => editor.MoveUp(-1));
            B.Button("Duplicate", buttons, editor.Duplicate);
            B.Button("Delete", buttons, editor.Delete);
            B.Button("SwitchType", buttons, editor.SwitchType);
            B.Button("RotateY", buttons, editor.RotateY);
            B.Button("ToggleGravity", buttons, editor.ToggleGravity);
            B.Button("ToggleSnap", buttons, editor.ToggleSnap);
            for (int i = 0; i < locations.Length; i++)
            {
                // A copy per pass: otherwise the lambdas would share i and all call SetLocation(3)
                // once the loop ends.
                int index = i;
                B.Button(locations[i], buttons, () => editor.SetLocation(index));
            }
            B.Button("Save", buttons, editor.SaveLevel);
            B.Button("Rename", buttons, editor.Rename);
            B.Button("Reset", buttons, editor.ResetLevel);
            B.Button("TestingGravity", buttons, editor.ToggleTestingGravity);
            B.Button("TestRide", buttons, editor.TestRide);
            B.Button("Upload", buttons, editor.Upload);

            Text status = B.Text("UploadStatus", editorCanvas);
            Camera minimap = B.Add<Camera>("MinimapCamera");
            // LookRotation(Vector3.left) turns the camera's forward to -x.
            minimap.transform.rotation = Quaternion.LookRotation(Vector3.left);

            editor.selectedObjectMaterial = B.Material("Selected");
            // The names must match the private fields exactly; GetField returns null for a wrong
            // name, and SetValue then throws.
            B.SetField(editor, "minimapCamera", minimap);
            B.SetField(editor, "uploadStatusText", status);
        }
    }
}
