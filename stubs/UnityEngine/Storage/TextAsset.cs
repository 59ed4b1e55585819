// Stand-in of the Unity engine's TextAsset, written from the game's calls.
using System;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] content;

        internal TextAsset(string name, byte[] bytes) { this.name = name; content = bytes; }

        public byte[] bytes => content;

        // Decoded as UTF-8; a leading byte order mark is dropped.
        public string text
        {
            get
            {
                bool bom = content.Length >= 3 && content[0] == 0xEF && content[1] == 0xBB && content[2] == 0xBF;
                return bom ? Encoding.UTF8.GetString(content, 3, content.Length - 3) : Encoding.UTF8.GetString(content);
            }
        }

        public override string ToString() => text;
    }
}
