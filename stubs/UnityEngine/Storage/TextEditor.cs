// Stand-in of the Unity engine's TextEditor and GUIUtility.systemCopyBuffer, written from the game's calls.
namespace UnityEngine
{
    public class TextEditor
    {
        string selection = "";

        public string text { get; set; } = "";

        public void SelectAll() => selection = text;

        // Copies the selection, if any, to the clipboard.
        public void Copy()
        {
            if (selection.Length > 0) GUIUtility.systemCopyBuffer = selection;
        }
    }

    public static class GUIUtility
    {
        // An in-memory clipboard.
        public static string systemCopyBuffer { get; set; } = "";
    }
}
