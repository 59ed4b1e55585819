// Stand-in of the Unity engine's joints (Joint, ConfigurableJoint, HingeJoint, JointDrive, SoftJointLimit), written from the game's calls.
namespace UnityEngine
{
    /// <summary>
    /// Unity's enum is Locked, Limited, Free, numbered 0, 1, 2; this one has no Locked and numbers
    /// Limited 0 and Free 1, so int casts differ.
    /// </summary>
    public enum ConfigurableJointMotion { Limited, Free }

    public struct JointDrive
    {
        public float positionSpring;
        public float positionDamper;
        public float maximumForce;
    }

    public struct SoftJointLimit
    {
        public float limit;
    }

    /// <summary>Joints keep their values; no solver drives the bodies (see Physics.Simulate).</summary>
    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 connectedAnchor;
        public Vector3 axis = Vector3.right;
    }

    public class ConfigurableJoint : Joint
    {
        public Vector3 secondaryAxis = Vector3.up;
        public Quaternion targetRotation = Quaternion.identity;
        public Vector3 targetPosition;
        public Vector3 targetAngularVelocity;
        public JointDrive angularXDrive = new JointDrive { maximumForce = float.MaxValue };
        public JointDrive angularYZDrive = new JointDrive { maximumForce = float.MaxValue };
        public SoftJointLimit lowAngularXLimit;
        public SoftJointLimit highAngularXLimit;
        public SoftJointLimit angularYLimit;
        public SoftJointLimit angularZLimit;
        public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularZMotion = ConfigurableJointMotion.Free;
    }

    public class HingeJoint : Joint { }
}
