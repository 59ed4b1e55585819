using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The ride's progress bar: a marker per checkpoint at its share of the way from the bike's start
/// to the finish, and the rider's marker moving with the bike's frame.
/// </summary>
public class VisualTrack : MonoBehaviour
{
    public static VisualTrack Instance;
    public RectTransform track;
    public RectTransform riderMarker;
    public RectTransform checkpointMarker;
    private List<RectTransform> checkpointMarkers = new List<RectTransform>();
    private Vector3 start;
    private Vector3 finish;

    void Awake()
    {
        Instance = this;
    }

    public void SetupTrack()
    {
        start = InGameController.Instance.startCheckpoint.transform.position;
        finish = Level.Instance.finish.position;
        List<Transform> checkpoints = InGameController.Instance.checkpoints;
        while (checkpointMarkers.Count < checkpoints.Count)
        {
            checkpointMarkers.Add(Instantiate(checkpointMarker, track));
        }
        for (int i = 0; i < checkpointMarkers.Count; i++)
        {
            checkpointMarkers[i].gameObject.SetActive(i < checkpoints.Count);
            if (i < checkpoints.Count)
            {
                Place(checkpointMarkers[i], checkpoints[i].position);
            }
        }
    }

    void Update()
    {
        Place(riderMarker, InGameController.Instance.frame.position);
    }

    /// <summary>
    /// The share is measured along the start-to-finish line, clamped to the bar.
    /// </summary>
    void Place(RectTransform marker, Vector3 position)
    {
        Vector3 way = finish - start;
        float share = way.sqrMagnitude > 0 ? Mathf.Clamp01(Vector3.Dot(position - start, way) / way.sqrMagnitude) : 0;
        marker.anchorMin = new Vector2(share, marker.anchorMin.y);
        marker.anchorMax = new Vector2(share, marker.anchorMax.y);
    }
}
