// Stand-in for the Unity engine, written for this project: physics part.
// There is no physics world: every query reports no hit, and bodies and colliders only keep the
// values set on them.
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        const float Inf = float.PositiveInfinity;
        const int Def = DefaultRaycastLayers;
        const QueryTriggerInteraction Q = QueryTriggerInteraction.UseGlobal;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        { return false; }
        public static bool Raycast(Ray ray, float maxDistance = Inf, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        { return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        { hitInfo = default(RaycastHit); return false; }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Inf, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        { return new RaycastHit[0]; }

        public static bool SphereCast(Ray ray, float radius, float maxDistance = Inf, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        { return false; }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        { hitInfo = default(RaycastHit); return false; }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Inf, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        { return new RaycastHit[0]; }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        { return false; }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        { hitInfo = default(RaycastHit); return false; }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        { return false; }
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        { return false; }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = Q)
        { return new Collider[0]; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public class Collider : Component
    {
        public bool enabled = true;


        // World-space box; a plain collider is a point at its position.
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        // No physics world, so a ray never hits.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);
        public override Bounds bounds
        {
            get
            {
                var pts = new Vector3[8];
                for (int i = 0; i < 8; i++)
                    pts[i] = center + new Vector3(((i & 1) == 0 ? -0.5f : 0.5f) * size.x,
                        ((i & 2) == 0 ? -0.5f : 0.5f) * size.y, ((i & 4) == 0 ? -0.5f : 0.5f) * size.z);
                return Renderer.WorldBox(transform, pts);
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public override Bounds bounds
        {
            get { return new Bounds(transform.TransformPoint(center), new Vector3(radius, radius, radius) * 2f); }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;
        public float drag;
        public RigidbodyConstraints constraints;
        Vector3 torque;

        // Forces are only added up; nothing moves the body.
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { this.torque += torque; }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts = new ContactPoint[0];
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public ContactPoint GetContact(int index) { return contacts[index]; }
    }
}
