// Stand-in for the Unity engine: plain physics. Sphere, axis-aligned box and capsule colliders,
// raycasts and overlaps with layer masks, trigger and collision messages each fixed step, and
// rigidbodies that move by their velocity. No gravity and no collision response.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Impulse }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float maxAngularVelocity = 7;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { velocity += force * Scale(mode); }

        /// <summary>
        /// Unity changes only the spin here, and it takes inertia into account, whereas this stub
        /// also pushes a sphere's velocity at once.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            var before = angularVelocity;
            angularVelocity += torque * Scale(mode);
            if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
            // A sphere rolls on the ground with the spin it gains.
            var sphere = GetComponent<SphereCollider>();
            if (sphere != null) velocity += Vector3.Cross(angularVelocity - before, Vector3.up) * sphere.radius;
        }

        /// <summary>
        /// Mass is taken as 1 and the frame's deltaTime is used, whereas Unity divides both modes
        /// by the mass and scales Force by the fixed time step.
        /// </summary>
        private float Scale(ForceMode mode) { return mode == ForceMode.Impulse ? 1 : Time.deltaTime; }
    }

    public abstract class Collider : Behaviour
    {
        public bool isTrigger;
        public Rigidbody attachedRigidbody { get { return GetComponent<Rigidbody>(); } }

        /// <summary>
        /// Transform scale is never applied to centres, radii or sizes, whereas Unity scales every
        /// collider shape by the object's scale.
        /// </summary>
        protected Vector3 World(Vector3 center) { return transform.position + transform.rotation * center; }

        /// <summary>The point of the collider nearest to the given one; the point itself when inside.</summary>
        public abstract Vector3 ClosestPoint(Vector3 position);

        protected static Vector3 Rounded(Vector3 core, Vector3 position, float radius)
        {
            var offset = position - core;
            return offset.magnitude <= radius ? position : core + offset.normalized * radius;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        public override Vector3 ClosestPoint(Vector3 position) { return Rounded(World(center), position, radius); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Vector3 ClosestPoint(Vector3 position)
        {
            var c = World(center);
            return new Vector3(Mathf.Clamp(position.x, c.x - size.x / 2, c.x + size.x / 2),
                Mathf.Clamp(position.y, c.y - size.y / 2, c.y + size.y / 2),
                Mathf.Clamp(position.z, c.z - size.z / 2, c.z + size.z / 2));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2;
        public int direction = 1;

        public override Vector3 ClosestPoint(Vector3 position)
        {
            var axis = transform.rotation * (direction == 0 ? Vector3.right : direction == 1 ? Vector3.up : Vector3.forward);
            var c = World(center);
            var half = Mathf.Max(0, height / 2 - radius);
            return Rounded(c + axis * Mathf.Clamp(Vector3.Dot(position - c, axis), -half, half), position, radius);
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;
    }

    public static class Physics
    {
        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        private static IEnumerable<Collider> Active(int layerMask)
        {
            return Engine.Live<Collider>().Where(c => c.enabled && !c.destroyed && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        /// <summary>Marches the ray by each collider's distance; a collider the ray starts in is not hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = -1)
        {
            // The default mask of -1 takes in every layer, including Ignore Raycast, whereas
            // Unity's default leaves that layer out.
            hitInfo = default(RaycastHit);
            direction = direction.normalized;
            foreach (var collider in Active(layerMask))
            {
                float t = 0;
                for (int i = 0; i < 64 && t <= maxDistance; i++)
                {
                    var p = origin + direction * t;
                    var gap = (collider.ClosestPoint(p) - p).magnitude;
                    if (gap < 1e-3f)
                    {
                        if (t > 0 && (hitInfo.collider == null || t < hitInfo.distance))
                            hitInfo = new RaycastHit { collider = collider, distance = t };
                        break;
                    }
                    t += gap;
                }
            }
            return hitInfo.collider != null;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            return Active(layerMask).Where(c => (c.ClosestPoint(position) - position).magnitude <= radius).ToArray();
        }

        internal static void Simulate(float deltaTime)
        {
            foreach (var body in Engine.Live<Rigidbody>().Where(b => b.gameObject.activeInHierarchy))
            {
                body.transform.position += body.velocity * deltaTime;
                if (body.angularVelocity.sqrMagnitude > 0)
                    body.transform.rotation = Quaternion.AngleAxis(body.angularVelocity.magnitude * deltaTime * Mathf.Rad2Deg, body.angularVelocity) * body.transform.rotation;
            }

            var colliders = Active(-1).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (a.gameObject == b.gameObject || a.attachedRigidbody == null && b.attachedRigidbody == null) continue;
                    if (!Touch(a, b, out var contact)) continue;
                    if (a.isTrigger || b.isTrigger)
                    {
                        var pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                        now.Add(pair);
                        var message = touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter";
                        Engine.SendAll(a.gameObject, message, b);
                        Engine.SendAll(b.gameObject, message, a);
                    }
                    else
                    {
                        // Solid contacts only ever send OnCollisionStay, whereas Unity also sends
                        // OnCollisionEnter and OnCollisionExit when contact starts and ends.
                        var points = new[] { new ContactPoint { point = contact } };
                        Engine.SendAll(a.gameObject, "OnCollisionStay", new Collision { collider = b, contacts = points });
                        Engine.SendAll(b.gameObject, "OnCollisionStay", new Collision { collider = a, contacts = points });
                    }
                }

            foreach (var (a, b) in touching.Where(p => !now.Contains(p) && p.Item1 != null && p.Item2 != null))
            {
                Engine.SendAll(a.gameObject, "OnTriggerExit", b);
                Engine.SendAll(b.gameObject, "OnTriggerExit", a);
            }
            touching = now;
        }

        private static bool Touch(Collider a, Collider b, out Vector3 contact)
        {
            if (b is SphereCollider) { var t = a; a = b; b = t; }
            if (a is SphereCollider sphere)
            {
                var c = sphere.transform.position + sphere.transform.rotation * sphere.center;
                contact = b.ClosestPoint(c);
                return (contact - c).magnitude <= sphere.radius + 0.01f;
            }
            // Two other shapes: alternate the nearest points until they meet or settle apart.
            var p = a.transform.position;
            contact = p;
            for (int i = 0; i < 16; i++)
            {
                contact = b.ClosestPoint(p);
                p = a.ClosestPoint(contact);
                if ((p - contact).magnitude < 0.01f) return true;
            }
            return false;
        }
    }
}
