using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The editor's catalogue of level objects, grouped in categories; Level.CreateObject looks a prefab
/// up here by name.
/// </summary>
public class PrefabsHolder : MonoBehaviour
{
    [Serializable]
    public class Prefab
    {
        public string name;
        public Transform prefab;
    }

    [Serializable]
    public class PrefabCategory
    {
        public string name;
        public List<Prefab> prefabs = new List<Prefab>();
    }

    public List<PrefabCategory> prefabCategories = new List<PrefabCategory>();
}
