// Stand-in of the Unity engine's Camera, written from the game's calls.
namespace UnityEngine
{
    /// <summary>Keeps its values; nothing is drawn.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The first enabled camera on an active object tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                    if (camera.enabled && camera.gameObject.tag == "MainCamera") return camera;
                return null;
            }
        }
    }
}
