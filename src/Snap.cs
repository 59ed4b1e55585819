using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The editor's snap points of an object: children that other objects snap to.
/// </summary>
public class Snap : MonoBehaviour
{
    public bool isActive;
    public List<GameObject> snapPoints = new List<GameObject>();

    public void ActivateSnapping()
    {
        isActive = true;
        SetSnapPoints(true);
    }

    public void DeActivateSnapping()
    {
        isActive = false;
        SetSnapPoints(false);
    }

    public void ShowSnapPoints()
    {
        SetSnapPoints(true);
    }

    void SetSnapPoints(bool active)
    {
        foreach (GameObject point in snapPoints)
        {
            point.SetActive(active);
        }
    }
}
