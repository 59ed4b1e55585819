// Stand-in of the Unity engine's contact reporting: the messages its physics engine sends when colliders touch, written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The host's part of the physics engine. No solver finds contacts here, so the host
    /// (the start's commands, the tests) says when two colliders touch and these methods send the
    /// messages the engine would: to each collider's object, and to the object of its attached
    /// Rigidbody when that is another object. Enter and Stay are not sent while either collider is
    /// disabled or inactive, as the engine does not report such contacts.</summary>
    public static class PhysicsHost
    {
        public static void TriggerEnter(Collider trigger, Collider other) => Trigger("OnTriggerEnter", trigger, other, true);
        public static void TriggerStay(Collider trigger, Collider other) => Trigger("OnTriggerStay", trigger, other, true);

        /// <summary>self touches other; normal points out of other towards self, impulse is the
        /// impulse of the contact.</summary>
        public static void CollisionEnter(Collider self, Collider other, Vector3 impulse, Vector3 normal, Vector3 point) =>
            Collide("OnCollisionEnter", self, other, impulse, normal, point);

        public static void CollisionStay(Collider self, Collider other, Vector3 impulse, Vector3 normal, Vector3 point) =>
            Collide("OnCollisionStay", self, other, impulse, normal, point);

        static readonly List<(Collider self, Collider other, Vector3 normal)> resting = new List<(Collider, Collider, Vector3)>();

        /// <summary>self comes to rest on other: OnCollisionStay at self's position every physics
        /// step, as the engine reports a lasting contact, until Release.</summary>
        public static void Rest(Collider self, Collider other, Vector3 normal)
        {
            resting.RemoveAll(c => c.self == self && c.other == other);
            resting.Add((self, other, normal));
            CollisionStay(self, other, Vector3.zero, normal, self.transform.position);
        }

        /// <summary>The lasting contact ends: OnCollisionExit.</summary>
        public static void Release(Collider self, Collider other)
        {
            resting.RemoveAll(c => c.self == self && c.other == other);
            CollisionExit(self, other);
        }

        /// <summary>Reports the lasting contacts of a physics step.</summary>
        internal static void Step()
        {
            resting.RemoveAll(c => !c.self || !c.other);
            foreach (var (self, other, normal) in resting.ToArray())
                CollisionStay(self, other, Vector3.zero, normal, self.transform.position);
        }

        /// <summary>The contact ends: a Collision without contact points to both sides.</summary>
        public static void CollisionExit(Collider self, Collider other)
        {
            if (!self || !other) return;
            Send(self, "OnCollisionExit", Describe(other, self, Vector3.zero, new ContactPoint[0]));
            Send(other, "OnCollisionExit", Describe(self, other, Vector3.zero, new ContactPoint[0]));
        }

        static void Trigger(string message, Collider trigger, Collider other, bool needsEnabled)
        {
            if (!trigger || !other || (needsEnabled && (!Touching(trigger) || !Touching(other)))) return;
            Send(trigger, message, other);
            Send(other, message, trigger);
        }

        static void Collide(string message, Collider self, Collider other, Vector3 impulse, Vector3 normal, Vector3 point)
        {
            if (!self || !other || !Touching(self) || !Touching(other)) return;
            var mine = new ContactPoint { point = point, normal = normal, otherCollider = other };
            var theirs = new ContactPoint { point = point, normal = -normal, otherCollider = self };
            Send(self, message, Describe(other, self, impulse, new[] { mine }));
            Send(other, message, Describe(self, other, impulse, new[] { theirs }));
        }

        /// <summary>What `receiver` learns about `other`: relativeVelocity is the other body's
        /// velocity minus the receiver's.</summary>
        static Collision Describe(Collider other, Collider receiver, Vector3 impulse, ContactPoint[] contacts) => new Collision
        {
            collider = other,
            impulse = impulse,
            relativeVelocity = Velocity(other) - Velocity(receiver),
            contacts = contacts
        };

        static Vector3 Velocity(Collider c)
        {
            Rigidbody body = c.attachedRigidbody;
            return body != null ? body.velocity : Vector3.zero;
        }

        static bool Touching(Collider c) => c.enabled && c.gameObject.activeInHierarchy;

        static void Send(Collider to, string message, object argument)
        {
            to.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            Rigidbody body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject)
                body.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
        }
    }
}
