// Stand-in of the Unity engine's Rigidbody, written from the game's calls.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezeRotation = FreezeRotationX | FreezeRotationY | FreezeRotationZ
    }

    public enum RigidbodyInterpolation { None }

    /// <summary>Keeps the body's state; forces change its velocities at once (the engine applies
    /// them in the next step, which gives the same velocities after that step). Physics.Simulate
    /// moves it. There is no solver: no gravity, joints or contacts act on it.</summary>
    public class Rigidbody : Component
    {
        Vector3 linearVelocity;
        Vector3 spin;
        bool kinematic;
        public float mass = 1f;
        public RigidbodyConstraints constraints;
        public RigidbodyInterpolation interpolation;
        public float maxAngularVelocity = 7f;
        public Vector3 centerOfMass;

        /// <summary>A kinematic body has no velocity of its own: setting it is ignored, like the
        /// engine's.</summary>
        public Vector3 velocity
        {
            get => linearVelocity;
            set { if (!kinematic) linearVelocity = value; }
        }

        /// <summary>World space, radians per second.</summary>
        public Vector3 angularVelocity
        {
            get => spin;
            set { if (!kinematic) spin = value; }
        }

        /// <summary>Turning kinematic drops the velocities, as the engine does.</summary>
        public bool isKinematic
        {
            get => kinematic;
            set
            {
                kinematic = value;
                if (value) linearVelocity = spin = Vector3.zero;
            }
        }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>centerOfMass is in the body's space (position and rotation, no scale).</summary>
        internal Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (kinematic) return;
            linearVelocity += Change(force, mode);
        }

        /// <summary>The inertia tensor is taken as mass times identity, so a torque changes the
        /// angular velocity the way a force of that size changes the velocity.</summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (kinematic) return;
            spin += Change(torque, mode);
            ClampSpin();
        }

        /// <summary>The force, plus the torque (position - world centre of mass) x force.</summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            if (kinematic) return;
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        Vector3 Change(Vector3 f, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: return f * Time.fixedDeltaTime / mass;
                case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
                case ForceMode.Impulse: return f / mass;
                default: return f;
            }
        }

        internal void ClampSpin()
        {
            if (spin.magnitude > maxAngularVelocity) spin = spin.normalized * maxAngularVelocity;
        }

        /// <summary>Asleep when kinematic or when both speeds are below 0.005.</summary>
        public bool IsSleeping() => kinematic || (linearVelocity.magnitude < 0.005f && spin.magnitude < 0.005f);

        public void WakeUp() { }

        /// <summary>One step: frozen axes lose their velocity (position axes in world space,
        /// rotation axes in the body's space, as the engine's constraints are), then the body is
        /// moved by velocity * step and turned by angularVelocity * step. Returns the new pose;
        /// Physics.Simulate writes it.</summary>
        internal (Vector3 position, Quaternion rotation) Step(float step)
        {
            RigidbodyConstraints c = constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) linearVelocity.x = 0f;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) linearVelocity.y = 0f;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) linearVelocity.z = 0f;
            Quaternion rot = transform.rotation;
            if ((c & RigidbodyConstraints.FreezeRotation) != 0)
            {
                Vector3 local = Quaternion.Inverse(rot) * spin;
                if ((c & RigidbodyConstraints.FreezeRotationX) != 0) local.x = 0f;
                if ((c & RigidbodyConstraints.FreezeRotationY) != 0) local.y = 0f;
                if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) local.z = 0f;
                spin = rot * local;
            }
            ClampSpin();

            Vector3 pos = transform.position + linearVelocity * step;
            float angle = spin.magnitude * step;
            if (angle > 0f)
            {
                Quaternion q = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, spin / spin.magnitude) * rot;
                float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
                rot = new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
            }
            return (pos, rot);
        }
    }
}
