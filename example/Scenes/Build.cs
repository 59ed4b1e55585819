using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// What the scene builders share: objects with components, UI pieces and blank placeholder art
    /// (an empty Mesh, a plain Material), as the engine's scene and prefab files would give them.
    /// </summary>
    public static class Build
    {
        /// <summary>Layers: 0 the level's objects and ground, 8 the bike's bodies, 9 the rider's limbs.</summary>
        public const int BikeLayer = 8, RiderLayer = 9;

        public static GameObject Obj(string name, Transform parent = null, params Type[] components)
        {
            var go = new GameObject(name, components);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static T Add<T>(string name, Transform parent = null) where T : Component
        {
            return Obj(name, parent, typeof(T)).GetComponent<T>();
        }

        public static RectTransform Ui(string name, Transform parent)
        {
            return (RectTransform)Obj(name, parent, typeof(RectTransform)).transform;
        }

        public static Text Text(string name, Transform parent, string text = "")
        {
            Text t = Ui(name, parent).gameObject.AddComponent<Text>();
            t.text = text;
            return t;
        }

        public static Image Image(string name, Transform parent)
        {
            return Ui(name, parent).gameObject.AddComponent<Image>();
        }

        /// <summary>A button; onClick, when given, is its click entry, as the scene file's.</summary>
        public static Button Button(string name, Transform parent, UnityAction onClick = null)
        {
            RectTransform rect = Ui(name, parent);
            rect.gameObject.AddComponent<Image>();
            Button button = rect.gameObject.AddComponent<Button>();
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>Sets a private [SerializeField] field, as the scene file does.</summary>
        public static void SetField(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        public static Material Material(string name)
        {
            return new Material(Shader.Find("Standard")) { name = name };
        }

        public static Mesh Mesh(string name)
        {
            return new Mesh { name = name };
        }

        /// <summary>A renderer with its own placeholder mesh and material.</summary>
        public static MeshRenderer Renderer(GameObject go, Material material = null)
        {
            go.AddComponent<MeshFilter>().sharedMesh = Mesh(go.name);
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material ?? Material(go.name);
            return renderer;
        }

        public static LayerMask Layers(params int[] layers)
        {
            int mask = 0;
            foreach (int layer in layers) mask |= 1 << layer;
            return mask;
        }
    }
}
