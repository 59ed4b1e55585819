// Stand-in of the Unity engine's Material and Shader, written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A shader is only a name: Find gives one shader per name.</summary>
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        Shader() { }

        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader shader))
                shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    /// <summary>Keeps its shader and property values by name; nothing is drawn.</summary>
    public class Material : Object
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }

        /// <summary>A copy of source: its shader, name and property values.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        /// <summary>The "_Color" property; white until set, the usual shader default.</summary>
        public Color color
        {
            get => properties.TryGetValue("_Color", out object v) && v is Color c ? c : Color.white;
            set => properties["_Color"] = value;
        }

        public void SetFloat(string name, float value) => properties[name] = value;

        /// <summary>0 for a property never set.</summary>
        public float GetFloat(string name) => properties.TryGetValue(name, out object v) && v is float f ? f : 0f;

        public void SetVector(string name, Vector4 value) => properties[name] = value;

        /// <summary>Takes every property value of source; the shader stays.</summary>
        public void CopyPropertiesFromMaterial(Material source)
        {
            foreach (var pair in source.properties) properties[pair.Key] = pair.Value;
        }
    }
}
