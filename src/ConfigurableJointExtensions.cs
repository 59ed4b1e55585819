using UnityEngine;

public static class ConfigurableJointExtensions
{
    /// <summary>
    /// Sets the joint's targetRotation so that its body is driven to targetLocalRotation, given the
    /// local rotation the body had when the joint was set up. targetRotation is expressed in the
    /// joint's own space, built from its axis and secondaryAxis.
    /// </summary>
    public static void SetTargetRotationLocal(this ConfigurableJoint joint, Quaternion targetLocalRotation, Quaternion startLocalRotation)
    {
        Vector3 right = joint.axis;
        Vector3 forward = Vector3.Cross(joint.axis, joint.secondaryAxis).normalized;
        Vector3 up = Vector3.Cross(forward, right).normalized;
        Quaternion worldToJointSpace = Quaternion.LookRotation(forward, up);
        Quaternion resultRotation = Quaternion.Inverse(worldToJointSpace);
        resultRotation *= Quaternion.Inverse(targetLocalRotation) * startLocalRotation;
        resultRotation *= worldToJointSpace;
        joint.targetRotation = resultRotation;
    }
}
