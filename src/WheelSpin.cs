using UnityEngine;

/// <summary>
/// On every gravity toggle, moves the hinge's connected anchor to the wheel's current position, so
/// the wheel spins where it now sits.
/// </summary>
public class WheelSpin : MonoBehaviour
{
    private HingeJoint joint;

    private void OnEnable()
    {
        // Fetched before the enabled check so the joint is ready for the handler.
        joint = GetComponent<HingeJoint>();
        if (!enabled)
            return;

        EventManager.StartListening("ToggleGravity", SetJointAnchor);
    }

    void OnDisable()
    {
        EventManager.StopListening("ToggleGravity", SetJointAnchor);
    }

    private void SetJointAnchor()
    {
        joint.connectedAnchor = transform.position;
    }
}
