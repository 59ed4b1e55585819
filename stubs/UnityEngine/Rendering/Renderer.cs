// Stand-in of the Unity engine's renderers (Renderer, MeshRenderer, SkinnedMeshRenderer), written from the game's calls.
using System;

namespace UnityEngine
{
    /// <summary>Keeps its material and enabled state; nothing is drawn.</summary>
    public class Renderer : Component
    {
        bool enabledFlag = true;
        Material shared;
        /// <summary>The instance `material` made or was given for this renderer; a copy of the
        /// renderer does not own it.</summary>
        [NonSerialized] Material owned;

        public bool enabled { get => enabledFlag; set => enabledFlag = value; }

        public Material sharedMaterial
        {
            get => shared;
            set { shared = value; owned = null; }
        }

        /// <summary>The renderer's own material: on first access a copy of the shared one, named
        /// "&lt;name&gt; (Instance)", which then becomes the shared one too, like the engine.
        /// Null when the renderer has no material.</summary>
        public Material material
        {
            get
            {
                if (shared == null) return null;
                if (owned == null || shared != owned)
                {
                    owned = new Material(shared) { name = shared.name + " (Instance)" };
                    shared = owned;
                }
                return owned;
            }
            set { shared = owned = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }
}
