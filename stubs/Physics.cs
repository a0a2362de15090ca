// Stand-in for the Unity engine, written for this project: physics part.
// No simulation: bodies do not move by physics. The ray and overlap queries answer from the
// colliders in the scene, and a body is told when one of its colliders begins to touch another.
using System;
using System.Collections.Generic;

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

        // The enabled colliders of active scene objects on the mask's layers.
        static List<Collider> Colliders(int layerMask)
        {
            Collider.all.RemoveAll(c => c.destroyed);
            var found = new List<Collider>();
            foreach (Collider c in Collider.all)
                if (c.Live && (layerMask & (1 << c.gameObject.layer)) != 0) found.Add(c);
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        { return Raycast(new Ray(origin, direction), out RaycastHit hit, maxDistance, layerMask); }
        public static bool Raycast(Ray ray, float maxDistance = Inf, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        { return Raycast(ray, out RaycastHit hit, maxDistance, layerMask); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        { return SphereCast(ray, 0f, out hitInfo, maxDistance, layerMask); }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Inf, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        { return Cast(ray, 0f, maxDistance, layerMask, false); }

        public static bool SphereCast(Ray ray, float radius, float maxDistance = Inf, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        { return SphereCast(ray, radius, out RaycastHit hit, maxDistance, layerMask); }
        // The nearest hit.
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        {
            hitInfo = default(RaycastHit);
            foreach (RaycastHit hit in Cast(ray, radius, maxDistance, layerMask, false))
                if (hitInfo.collider == null || hit.distance < hitInfo.distance) hitInfo = hit;
            return hitInfo.collider != null;
        }

        // Every hit, and the colliders that the sphere overlaps at its start: at distance 0, at the
        // point zero, the normal against the sweep.
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Inf, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        { return Cast(ray, radius, maxDistance, layerMask, true); }
        static RaycastHit[] Cast(Ray ray, float radius, float maxDistance, int layerMask, bool atStart)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders(layerMask))
                if (c.Cast(ray, radius, maxDistance, out RaycastHit hit)) hits.Add(hit);
                else if (atStart && c.Overlaps(ray.origin, radius)) hits.Add(new RaycastHit { normal = -ray.direction, collider = c });
            return hits.ToArray();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        { return OverlapSphere(position, radius, layerMask).Length > 0; }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = Q)
        { return Colliders(layerMask).FindAll(c => c.Overlaps(position, radius)).ToArray(); }

        // Two boxes overlap unless one of the 15 axes of the separating-axis test parts them.
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = Def, QueryTriggerInteraction queryTriggerInteraction = Q)
        {
            var box = new Vector3[8];
            for (int i = 0; i < 8; i++) box[i] = center + orientation * Vector3.Scale(halfExtents, Collider.Corner(i) * 2f);
            foreach (Collider c in Colliders(layerMask))
                if (!Parted(box, c.Corners())) return true;
            return false;
        }
        static bool Parted(Vector3[] a, Vector3[] b)
        {
            var axes = new List<Vector3>();
            Vector3[] ea = { a[1] - a[0], a[2] - a[0], a[4] - a[0] }, eb = { b[1] - b[0], b[2] - b[0], b[4] - b[0] };
            axes.AddRange(ea);
            axes.AddRange(eb);
            foreach (Vector3 x in ea) foreach (Vector3 y in eb) axes.Add(Vector3.Cross(x, y));
            foreach (Vector3 axis in axes)
            {
                if (axis.sqrMagnitude < 1e-10f) continue;
                Vector2 pa = Project(a, axis.normalized), pb = Project(b, axis.normalized);
                if (pa.y <= pb.x + 1e-4f || pb.y <= pa.x + 1e-4f) return true;
            }
            return false;
        }

        // After each fixed step: the scripts of a body (a Rigidbody's object) are sent OnCollisionEnter
        // when one of its colliders begins to overlap another enabled collider, and so are the other's
        // body's, once until they part.
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        internal static void Touches()
        {
            List<Collider> live = Colliders(AllLayers);
            var corners = new Vector3[live.Count][];
            var boxes = new Bounds[live.Count];
            var bodies = new Rigidbody[live.Count];
            for (int i = 0; i < live.Count; i++)
            {
                corners[i] = live[i].Corners();
                Vector3 lo = corners[i][0], hi = lo;
                foreach (Vector3 p in corners[i]) { lo = Vector3.Min(lo, p); hi = Vector3.Max(hi, p); }
                boxes[i] = new Bounds((lo + hi) * 0.5f, hi - lo);
                bodies[i] = live[i].Body;
            }
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                if (bodies[i] == null) continue;
                for (int j = 0; j < live.Count; j++)
                {
                    // Two bodies are met once, from the first of them.
                    if (bodies[j] == bodies[i] || (bodies[j] != null && j < i)) continue;
                    if (!Meet(boxes[i], boxes[j])) continue;
                    // A touch holds while the two boxes meet; a new one needs the shapes to overlap.
                    var pair = (live[i], live[j]);
                    bool held = touching.Contains(pair);
                    if (!held && Parted(corners[i], corners[j])) continue;
                    now.Add(pair);
                    if (held) continue;
                    Touch(bodies[i], live[j], bodies[j], boxes[i], boxes[j]);
                    if (bodies[j] != null) Touch(bodies[j], live[i], bodies[i], boxes[j], boxes[i]);
                }
            }
            touching = now;
        }
        static bool Meet(Bounds a, Bounds b)
        {
            Vector3 d = a.center - b.center, e = a.extents + b.extents - new Vector3(1e-4f, 1e-4f, 1e-4f);
            return Math.Abs(d.x) < e.x && Math.Abs(d.y) < e.y && Math.Abs(d.z) < e.z;
        }
        // The contact: amid where the two boxes meet, its normal along the axis they meet least on,
        // from the other toward this body.
        static void Touch(Rigidbody body, Collider other, Rigidbody otherBody, Bounds mine, Bounds theirs)
        {
            Vector3 lo = Vector3.Max(mine.min, theirs.min), hi = Vector3.Min(mine.max, theirs.max), n = new Vector3();
            int axis = 0;
            for (int k = 1; k < 3; k++) if (hi[k] - lo[k] < hi[axis] - lo[axis]) axis = k;
            n[axis] = mine.center[axis] < theirs.center[axis] ? -1f : 1f;
            var hit = new Collision { collider = other, body = otherBody, contacts = new[] { new ContactPoint { point = (lo + hi) * 0.5f, normal = n } } };
            foreach (Component c in body.gameObject.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Engine.Send(mb, "OnCollisionEnter", hit);
        }
        static Vector2 Project(Vector3[] points, Vector3 axis)
        {
            float lo = Inf, hi = float.NegativeInfinity;
            foreach (Vector3 p in points) { float d = Vector3.Dot(p, axis); lo = Math.Min(lo, d); hi = Math.Max(hi, d); }
            return new Vector2(lo, hi);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    // A collider is a box: in its object's space (a BoxCollider) or the world's (its bounds); a
    // sphere collider is a sphere. Queries grow the shape by their radius; a ray that starts inside
    // a shape does not hit it.
    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();
        public bool enabled = true;

        public Collider() { all.Add(this); }

        // A plain collider (what a placeholder makes when asked for one) is a point, which holds nothing.
        internal bool Live
        {
            get { return enabled && !destroyed && gameObject.activeInHierarchy && !transform.root.gameObject.asset && Box.size != Vector3.zero; }
        }

        // The body it moves with: the nearest Rigidbody on its object or above it.
        internal Rigidbody Body
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    foreach (Component c in t.gameObject.components) if (c is Rigidbody rb && !rb.destroyed) return rb;
                return null;
            }
        }

        // World-space box; a plain collider is a point at its position.
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        // The box and the space it is in (null for the world's).
        internal virtual Transform Frame { get { return null; } }
        internal virtual Bounds Box { get { return bounds; } }

        internal static Vector3 Corner(int i)
        {
            return new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
        }
        internal Vector3[] Corners()
        {
            Bounds box = Box;
            Transform frame = Frame;
            // The first corner and the three edges from it, in the world: the others follow.
            Vector3 lo = box.min, o = frame != null ? frame.TransformPoint(lo) : lo;
            var edges = new Vector3[3];
            for (int k = 0; k < 3; k++)
            {
                Vector3 to = lo;
                to[k] += box.size[k];
                edges[k] = (frame != null ? frame.TransformPoint(to) : to) - o;
            }
            var pts = new Vector3[8];
            for (int i = 0; i < 8; i++) pts[i] = o + ((i & 1) != 0 ? edges[0] : Vector3.zero) + ((i & 2) != 0 ? edges[1] : Vector3.zero) + ((i & 4) != 0 ? edges[2] : Vector3.zero);
            return pts;
        }
        // The box grown by the radius, in the box's space (the radius taken axis by axis there).
        void Grown(Transform frame, float radius, out Vector3 lo, out Vector3 hi)
        {
            Vector3 r = new Vector3(radius, radius, radius);
            if (frame != null)
            {
                Vector3 s = frame.lossyScale;
                r = new Vector3(Over(radius, s.x), Over(radius, s.y), Over(radius, s.z));
            }
            Bounds box = Box;
            lo = box.min - r;
            hi = box.max + r;
        }
        static float Over(float r, float s) { return s == 0f ? 0f : r / Math.Abs(s); }

        internal virtual bool Overlaps(Vector3 p, float radius)
        {
            Transform frame = Frame;
            if (frame != null) p = frame.InverseTransformPoint(p);
            Grown(frame, radius, out Vector3 lo, out Vector3 hi);
            return p.x >= lo.x && p.x <= hi.x && p.y >= lo.y && p.y <= hi.y && p.z >= lo.z && p.z <= hi.z;
        }

        // Where the ray enters the shape grown by radius, within maxDistance.
        internal virtual bool Cast(Ray ray, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Transform frame = Frame;
            Vector3 o = ray.origin, d = ray.direction;
            if (frame != null) { o = frame.InverseTransformPoint(ray.origin); d = frame.InverseTransformPoint(ray.origin + ray.direction) - o; }
            Grown(frame, radius, out Vector3 lo, out Vector3 hi);
            float tin = float.NegativeInfinity, tout = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > tin) { tin = t1; axis = i; }
                tout = Math.Min(tout, t2);
            }
            if (axis < 0 || tin < 0f || tin > tout || tin > maxDistance) return false;
            var n = new Vector3();
            n[axis] = d[axis] > 0f ? -1f : 1f;
            if (frame != null) n = (frame.TransformPoint(n) - frame.TransformPoint(Vector3.zero)).normalized;
            hit = new RaycastHit { point = ray.origin + ray.direction * tin, normal = n, distance = tin, collider = this };
            return true;
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return Live && Cast(ray, 0f, maxDistance, out hitInfo);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);
        internal override Transform Frame { get { return transform; } }
        internal override Bounds Box { get { return new Bounds(center, size); } }
        // Added beside a mesh, the box takes the mesh's bounds.
        internal void Fit()
        {
            MeshFilter[] filters = GetComponents<MeshFilter>();
            if (filters.Length == 0 || filters[0].sharedMesh == null || filters[0].sharedMesh.vertices.Length == 0) return;
            Vector3[] v = filters[0].sharedMesh.vertices;
            Vector3 lo = v[0], hi = v[0];
            foreach (Vector3 p in v)
            {
                lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
                hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
            }
            center = (lo + hi) * 0.5f;
            size = hi - lo;
        }
        public override Bounds bounds
        {
            get
            {
                var pts = new Vector3[8];
                for (int i = 0; i < 8; i++) pts[i] = center + Vector3.Scale(size, Corner(i));
                return Renderer.WorldBox(transform, pts);
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        Vector3 Center { get { return transform.TransformPoint(center); } }
        float Radius
        {
            get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
        }
        public override Bounds bounds
        {
            get { return new Bounds(Center, new Vector3(Radius, Radius, Radius) * 2f); }
        }
        internal override bool Overlaps(Vector3 p, float r) { return (p - Center).magnitude <= Radius + r; }
        internal override bool Cast(Ray ray, float r, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            float big = Radius + r;
            Vector3 oc = ray.origin - Center;
            float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - big * big, disc = b * b - c;
            if (c <= 0f || disc < 0f) return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f || t > maxDistance) return false;
            Vector3 point = ray.origin + ray.direction * t;
            hit = new RaycastHit { point = point, normal = (point - Center).normalized, distance = t, collider = this };
            return true;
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

    // What was touched: the other's body, or its collider where it has none.
    public class Collision
    {
        public Collider collider;
        internal Rigidbody body;
        public ContactPoint[] contacts = new ContactPoint[0];
        public GameObject gameObject { get { return body != null ? body.gameObject : collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return gameObject != null ? gameObject.transform : null; } }
        public ContactPoint GetContact(int index) { return contacts[index]; }
    }
}
