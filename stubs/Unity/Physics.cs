// Stands in for Unity: Physics, Rigidbody, colliders, Collision, ContactPoint, RaycastHit, WheelHit.
// There is no collision world: casts and overlaps hit nothing and no collision is ever reported. Each
// physics step (Host's fixed step) moves every non-kinematic body by its velocity and angular velocity,
// slowed by its drag, with gravity when useGravity; the plane y = 0 is the ground: a body falling onto it
// stops there, one below it does not fall. A body that moved is awake for PhysX's wake time (0.4 s).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }

    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return false;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return new Collider[0];
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) { return new Collider[0]; }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return new Collider[0];
        }

        // No broadphase exists here, so there is nothing to rebuild.
        public static void RebuildBroadphaseRegions(Bounds worldBounds, int subdivisions) { }

        internal static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();

        // One physics step of the active bodies, after FixedUpdate as in Unity.
        internal static void Step(float dt)
        {
            s_Bodies.RemoveAll(b => b.m_Destroyed);
            foreach (Rigidbody body in s_Bodies.ToArray())
            {
                if (body.gameObject.activeInHierarchy) body.Step(dt);
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider ? collider.attachedRigidbody : null; } }
    }

    public class PhysicMaterial : Object
    {
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 centerOfMass { get; set; }
        public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public float sleepThreshold { get; set; } = 0.005f;

        /// <summary>
        /// Setting position or rotation moves the transform at once, unlike Unity, where the
        /// transform follows only after the next physics step.
        /// </summary>
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        /// <summary>
        /// Moves the transform at once, unlike Unity, which carries the body to the target during
        /// the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

        // Steps a body stays awake after it last moved (PhysX's wake counter: 0.4 s of 0.02 s steps).
        const int k_WakeSteps = 20;
        Vector3 m_LastPosition;
        Quaternion m_LastRotation;
        int m_StillSteps;

        float Energy { get { return 0.5f * (velocity.sqrMagnitude + angularVelocity.sqrMagnitude); } }
        bool Moved { get { return transform.position != m_LastPosition || transform.rotation != m_LastRotation; } }

        // A body is asleep when it is kinematic, or has not moved for the wake time and its mass-normalised
        // kinetic energy is under the threshold.
        public bool IsSleeping()
        {
            return isKinematic || !Moved && m_StillSteps >= k_WakeSteps && Energy < sleepThreshold;
        }

        internal void Step(float dt)
        {
            if (!isKinematic)
            {
                Vector3 position = transform.position;
                Vector3 v = velocity;
                if (useGravity && position.y > 0f) v += Physics.gravity * dt;
                v *= Mathf.Clamp01(1f - drag * dt);
                Vector3 w = angularVelocity * Mathf.Clamp01(1f - angularDrag * dt);
                Vector3 next = position + v * dt;
                if (position.y >= 0f && next.y < 0f)
                {
                    next.y = 0f;
                    v.y = 0f;
                }
                velocity = v;
                angularVelocity = w;
                if (next != position) transform.position = next;
                if (w != Vector3.zero) transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * transform.rotation;
            }
            m_StillSteps = Moved || Energy >= sleepThreshold ? 0 : m_StillSteps + 1;
            m_LastPosition = transform.position;
            m_LastRotation = transform.rotation;
        }

        // The change one physics step of this force makes.
        Vector3 Change(Vector3 force, ForceMode mode)
        {
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force: return force / m * Time.fixedDeltaTime;
                case ForceMode.Acceleration: return force * Time.fixedDeltaTime;
                case ForceMode.Impulse: return force / m;
                default: return force;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // The velocity changes at once, unlike Unity, which applies added forces at the next
            // physics step. For example, a Force of (10, 0, 0) on a mass of 2 with a 0.02 s fixed
            // step adds 10 / 2 * 0.02 = 0.1 to velocity.x before any step runs.
            if (!isKinematic) velocity += Change(force, mode);
        }

        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.rotation * force, mode); }
        public void AddRelativeForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddRelativeForce(new Vector3(x, y, z), mode); }

        // The inertia tensor is taken as the mass on each axis.
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic) angularVelocity += Change(torque, mode);
        }

        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddTorque(new Vector3(x, y, z), mode); }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { AddTorque(transform.rotation * torque, mode); }
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddRelativeTorque(new Vector3(x, y, z), mode); }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public PhysicMaterial material { get { return sharedMaterial; } set { sharedMaterial = value; } }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        // The world-axis box around the collider's shape; empty while the collider is off, as in Unity.
        public Bounds bounds { get { return enabled && gameObject.activeInHierarchy ? Renderer.WorldBox(transform, LocalBounds) : new Bounds(); } }

        internal virtual Bounds LocalBounds { get { return new Bounds(); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds LocalBounds { get { return new Bounds(center, size); } }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        internal override Bounds LocalBounds { get { return sharedMesh ? sharedMesh.bounds : new Bounds(); } }
    }

    public struct WheelFrictionCurve
    {
        public float extremumSlip { get; set; }
        public float extremumValue { get; set; }
        public float asymptoteSlip { get; set; }
        public float asymptoteValue { get; set; }
        public float stiffness { get; set; }
    }

    public struct WheelHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Vector3 forwardDir { get; set; }
        public Vector3 sidewaysDir { get; set; }
        public float force { get; set; }
        public float forwardSlip { get; set; }
        public float sidewaysSlip { get; set; }
    }

    public class WheelCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float suspensionDistance { get; set; } = 0.3f;
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }
        /// <summary>
        /// rpm and isGrounded are fixed at 0 and false, unlike Unity, where they follow the
        /// simulated wheel. motorTorque and brakeTorque are kept but move nothing.
        /// </summary>
        public float rpm { get { return 0f; } }
        public bool isGrounded { get { return false; } }

        internal override Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.one * (radius * 2f)); } }

        public WheelFrictionCurve forwardFriction { get; set; } = new WheelFrictionCurve { extremumSlip = 0.4f, extremumValue = 1f, asymptoteSlip = 0.8f, asymptoteValue = 0.5f, stiffness = 1f };
        public WheelFrictionCurve sidewaysFriction { get; set; } = new WheelFrictionCurve { extremumSlip = 0.2f, extremumValue = 1f, asymptoteSlip = 0.5f, asymptoteValue = 0.75f, stiffness = 1f };

        // The wheel never touches ground here.
        public bool GetGroundHit(out WheelHit hit)
        {
            hit = new WheelHit();
            return false;
        }

        // With no ground the wheel hangs at full suspension travel, turned by its steer angle.
        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.position - transform.up * suspensionDistance;
            quat = transform.rotation * Quaternion.Euler(0f, steerAngle, 0f);
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }
        public float separation { get; internal set; }
    }

    public class Collision
    {
        internal ContactPoint[] m_Contacts = new ContactPoint[0];

        public Collider collider { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public Rigidbody rigidbody { get { return collider ? collider.attachedRigidbody : null; } }
        public Transform transform { get { return rigidbody ? rigidbody.transform : collider ? collider.transform : null; } }
        public GameObject gameObject { get { return collider ? collider.gameObject : null; } }
        public int contactCount { get { return m_Contacts.Length; } }

        public ContactPoint GetContact(int index) { return m_Contacts[index]; }

        public int GetContacts(ContactPoint[] contacts)
        {
            int n = Math.Min(contacts.Length, m_Contacts.Length);
            Array.Copy(m_Contacts, contacts, n);
            return n;
        }

        public int GetContacts(List<ContactPoint> contacts)
        {
            contacts.Clear();
            contacts.AddRange(m_Contacts);
            return m_Contacts.Length;
        }
    }
}
