// Stand-in of the Unity engine's TextAsset, written from the game's calls.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] content;

        internal TextAsset(string name, byte[] bytes) { this.name = name; content = bytes; }

        public byte[] bytes => content;
    }
}
