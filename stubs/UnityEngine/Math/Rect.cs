// Stand-in of the Unity engine's Rect: real math, written from the game's calls.
namespace UnityEngine
{
    public struct Rect
    {
        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        // Moving the minimum edge keeps the maximum edge in place, like the engine.
        public float xMin { get => x; set { float xMax = x + width; x = value; width = xMax - value; } }
        public float yMin { get => y; set { float yMax = y + height; y = value; height = yMax - value; } }
    }
}
