using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tutorial panels of the tutorial levels, one per level; InGameController enables this and
/// picks the level's panel.
/// </summary>
public class Tutorial : MonoBehaviour
{
    public List<GameObject> tutorials = new List<GameObject>();
    private int current;

    public void SetCurrentTutorials(int index)
    {
        current = index;
    }

    public void ShowTutorial()
    {
        for (int i = 0; i < tutorials.Count; i++)
        {
            tutorials[i].SetActive(i == current);
        }
    }
}
