// Stand-in of the Unity engine's Physics class (Simulate, SphereCast, CheckSphere), written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Not a solver: a step moves bodies by their velocities; queries test colliders by
    /// their world bounds.</summary>
    public static partial class Physics
    {
        /// <summary>Moves every active non-kinematic Rigidbody by velocity * step and turns it by
        /// angularVelocity * step, keeping frozen axes; no gravity, joints or contacts. All new
        /// poses are worked out before any is written, so a body under a moving body keeps its own
        /// world pose, as with the engine.</summary>
        public static void Simulate(float step)
        {
            var moves = new List<(Rigidbody body, Vector3 position, Quaternion rotation)>();
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                if (body.isKinematic) continue;
                var (position, rotation) = body.Step(step);
                moves.Add((body, position, rotation));
            }
            foreach (var (body, position, rotation) in moves)
            {
                body.transform.position = position;
                body.transform.rotation = rotation;
            }
            PhysicsHost.Step();
        }

        /// <summary>Sweeps a sphere from origin along direction up to maxDistance and gives the
        /// first collider's bounds it touches. As in the engine, a collider the sphere already
        /// overlaps at the start is not reported.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            bool found = false;
            foreach (Collider col in Candidates(layerMask))
            {
                Bounds box = col.bounds;
                // The distance from the sphere's centre to the box is convex along the path: find
                // its lowest point, then the first distance at which it comes within the radius.
                float Gap(float t) => (box.ClosestPoint(origin + dir * t) - (origin + dir * t)).magnitude;
                if (Gap(0f) <= radius) continue;
                // Beyond the box's far side along the path the gap only grows.
                float lo = 0f, hi = Mathf.Min(maxDistance, Vector3.Dot(box.center - origin, dir) + box.extents.magnitude);
                if (hi <= 0f) continue;
                for (int i = 0; i < 60; i++)
                {
                    float a = lo + (hi - lo) / 3f, b = hi - (hi - lo) / 3f;
                    if (Gap(a) <= Gap(b)) hi = b;
                    else lo = a;
                }
                float nearest = (lo + hi) * 0.5f;
                if (Gap(nearest) > radius) continue;
                lo = 0f;
                hi = nearest;
                for (int i = 0; i < 40; i++)
                {
                    float mid = (lo + hi) * 0.5f;
                    if (Gap(mid) <= radius) hi = mid;
                    else lo = mid;
                }
                if (found && hi >= hitInfo.distance) continue;
                found = true;
                hitInfo = new RaycastHit { point = box.ClosestPoint(origin + dir * hi), distance = hi, collider = col };
            }
            return found;
        }

        /// <summary>True when a sphere at position touches a collider's bounds.</summary>
        public static bool CheckSphere(Vector3 position, float radius, int layerMask)
        {
            foreach (Collider col in Candidates(layerMask))
                if ((col.bounds.ClosestPoint(position) - position).magnitude <= radius) return true;
            return false;
        }

        /// <summary>The scene's active, enabled, non-trigger colliders on the mask's layers.</summary>
        static IEnumerable<Collider> Candidates(int layerMask)
        {
            foreach (Collider col in Object.FindObjectsOfType<Collider>())
                if (col.enabled && !col.isTrigger && (layerMask & (1 << col.gameObject.layer)) != 0) yield return col;
        }
    }
}
