// Stand-in of the Unity engine's TextEditor and GUIUtility.systemCopyBuffer, written from the game's calls.
using System;

namespace UnityEngine
{
    public class TextEditor
    {
        string content = "";

        public string text { get => content; set { content = value ?? ""; cursorIndex = selectIndex = Math.Min(cursorIndex, content.Length); } }
        public int cursorIndex { get; set; }
        public int selectIndex { get; set; }
        public bool hasSelection => cursorIndex != selectIndex;

        public string SelectedText => hasSelection
            ? content.Substring(Math.Min(cursorIndex, selectIndex), Math.Abs(cursorIndex - selectIndex))
            : "";

        public void SelectAll()
        {
            cursorIndex = 0;
            selectIndex = content.Length;
        }

        // Copies the selection, if any, to the clipboard.
        public void Copy()
        {
            if (hasSelection) GUIUtility.systemCopyBuffer = SelectedText;
        }
    }

    public static class GUIUtility
    {
        // An in-memory clipboard.
        public static string systemCopyBuffer { get; set; } = "";
    }
}
