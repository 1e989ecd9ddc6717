// Stand-in for the Unity engine's physics, which can't run here: bodies gain gravity and move by their
// velocity at each fixed step; no collisions are detected (a run delivers them with SendMessage) and
// joints keep their values without being solved.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// AddForce in Force mode changes velocity at once, scaled by Time.fixedDeltaTime, whereas
    /// Unity holds the force until its next physics step; this ForceMode also lacks Unity's
    /// Acceleration mode.
    /// </summary>
    public enum ForceMode { Force, Impulse, VelocityChange }

    public enum QueryTriggerInteraction { Collide }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public Vector3 velocity;
        public Vector3 angularVelocity; // radians per second
        public bool isKinematic;
        public bool useGravity = true;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            if (mode == ForceMode.Force) velocity += force / mass * Time.fixedDeltaTime;
            else if (mode == ForceMode.Impulse) velocity += force / mass;
            else velocity += force;
        }

        // The force is given in the body's own axes.
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            AddForce(transform.rotation * force, mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return velocity + Vector3.Cross(angularVelocity, worldPoint - transform.position);
        }

        /// <summary>
        /// Drag and angularVelocity are ignored here, so a body neither slows nor turns, unlike in
        /// Unity.
        /// </summary>
        internal void Step(float deltaTime)
        {
            if (isKinematic) return;
            if (useGravity) velocity += Physics.gravity * deltaTime;
            transform.position += velocity * deltaTime;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        // Enabled colliders on active objects whose layer is in the mask and whose position lies
        // within radius of the segment from point0 to point1.
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<Collider> hits = new List<Collider>();
            Vector3 axis = point1 - point0;
            foreach (GameObject obj in EngineLoop.objects)
            {
                if (obj.destroyed || !obj.activeInHierarchy || (layerMask & (1 << obj.layer)) == 0) continue;
                foreach (Component component in obj.components)
                {
                    Collider collider = component as Collider;
                    if (collider == null || !collider.enabled) continue;
                    // Each collider counts only as the point at its transform, unlike Unity, which
                    // tests the collider's whole shape against the capsule.
                    Vector3 p = collider.transform.position;
                    float t = axis.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p - point0, axis) / axis.sqrMagnitude) : 0f;
                    if (Vector3.Distance(p, point0 + axis * t) <= radius) hits.Add(collider);
                }
            }
            return hits.ToArray();
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
    }

    public class WheelCollider : Collider
    {
        public float steerAngle;
        public float motorTorque;
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;

        public ContactPoint(Vector3 point, Vector3 normal) { this.point = point; this.normal = normal; }
    }

    // What a run hands to OnCollisionEnter / OnCollisionStay: the other collider and the contacts.
    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;

        public Collision(Collider collider, params ContactPoint[] contacts)
        {
            this.collider = collider;
            this.contacts = contacts;
        }

        public GameObject gameObject { get { return collider.gameObject; } }
    }

    public struct JointLimits
    {
        public float min;
        public float max;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor;
        public Vector3 connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
    }

    public class HingeJoint : Joint
    {
        public JointLimits limits;
        public bool useSpring;
    }

    public class SpringJoint : Joint
    {
        public float spring;
        public float damper;
        public float minDistance;
        public float maxDistance;
    }

    public class FixedJoint : Joint
    {
    }
}
