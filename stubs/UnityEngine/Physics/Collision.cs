// Stand-in of the Unity engine's contact data (Collision, ContactPoint, RaycastHit), written from the game's calls.
namespace UnityEngine
{
    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        /// <summary>Points out of the other collider, towards this one.</summary>
        public Vector3 normal { get; internal set; }
        public Collider otherCollider { get; internal set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    /// <summary>What one side of a contact learns about the other. PhysicsHost makes them.</summary>
    public class Collision
    {
        ContactPoint[] contactPoints = new ContactPoint[0];

        /// <summary>The other collider.</summary>
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        /// <summary>The other collider's attached Rigidbody, or null.</summary>
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Vector3 impulse { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }

        /// <summary>A new array on each call, like the engine.</summary>
        public ContactPoint[] contacts
        {
            get => (ContactPoint[])contactPoints.Clone();
            internal set => contactPoints = value ?? new ContactPoint[0];
        }
    }
}
