/*
 * Each time the "ToggleGravity" event fires, sets this object's hinge joint connected anchor to
 * its current world position, listening only while enabled.
 */
using UnityEngine;

public class HingePlatform : MonoBehaviour
{
    private HingeJoint joint;

    private void OnEnable()
    {
        joint = GetComponent<HingeJoint>();
        if (!enabled)
            return;

        EventManager.StartListening("ToggleGravity", SetJointAnchor);
    }

    private void OnDisable()
    {
        EventManager.StopListening("ToggleGravity", SetJointAnchor);
    }

    private void SetJointAnchor()
    {
        joint.connectedAnchor = transform.position;
    }
}
