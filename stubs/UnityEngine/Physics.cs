// Stand-in for the Unity engine: colliders (box, sphere, capsule, terrain) kept in a grid, and the
// physics queries over them (raycast, overlap sphere/box/capsule) with layer masks.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Colliders go into a dirty set when added or when their shape or transform changes. Each
    /// query goes through Candidates, which first runs Refresh: every dirty collider's world shape
    /// and axis-aligned bounds are recomputed and the collider is filed into a 128 by 128 grid of
    /// 32-unit cells, covering x and z from -1024 to 3072 and clamping anything outside to the edge
    /// cells. Terrain colliders sit in a separate list that every query checks. Candidates visits
    /// the cells under the query box, uses a per-query stamp so each collider is seen once, filters
    /// by layer, bounds and the query's own test, and sorts the matches by id. Sphere and capsule
    /// rays and capsule overlaps are found by iteration, so a hit distance can fall short of the
    /// surface by up to a thousandth of a unit.
    /// </summary>
    public struct Ray
    {
        internal Vector3 origin, direction;
        internal Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        internal float distance;
        public Collider collider;
        public Transform transform => collider == null ? null : collider.transform;
    }

    public abstract class Collider : Component
    {
        internal bool registered, dirty = true;
        internal int stamp;
        internal Vector3 min, max;
        public bool isTrigger;
        internal bool Usable(int mask) => (mask & (1 << gameObjectRef.layer)) != 0 && gameObjectRef.activeInHierarchy;

        internal override void OnAdded() { registered = true; MarkDirty(); }
        internal override void OnDestroyed() { registered = false; Physics.Remove(this); }
        internal void MarkDirty()
        {
            if (!registered || (dirty && Physics.dirtySet.Contains(this))) return;
            dirty = true;
            Physics.dirtySet.Add(this);
        }
        internal override void CopyFrom(Component source, Dictionary<Object, Object> map) => isTrigger = ((Collider)source).isTrigger;

        // the world shape is cached while the collider's transform stays where it was
        internal abstract void UpdateShape();
        internal void Fresh() { if (dirty) Physics.Refresh(); }
        internal abstract void Bounds(out Vector3 lo, out Vector3 hi);
        public abstract Vector3 ClosestPoint(Vector3 position);
        internal abstract bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out float t);
        // distance from the collider's surface to a point (0 inside)
        internal float DistanceTo(Vector3 p) => Vector3.Distance(ClosestPoint(p), p);
    }

    public class BoxCollider : Collider
    {
        Vector3 boxCenter = Vector3.zero;
        public Vector3 center { get => boxCenter; set { boxCenter = value; MarkDirty(); } }
        Vector3 boxSize = Vector3.one;
        public Vector3 size { get => boxSize; set { boxSize = value; MarkDirty(); } }

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            var b = (BoxCollider)source;
            boxCenter = b.boxCenter; boxSize = b.boxSize;
        }

        Vector3 worldCenter, worldHalf;
        Quaternion worldRotation;
        internal override void UpdateShape()
        {
            Vector3 s = transform.lossyScale;
            worldCenter = transform.TransformPoint(center);
            worldRotation = transform.rotation;
            worldHalf = new Vector3(Math.Abs(boxSize.x * s.x), Math.Abs(boxSize.y * s.y), Math.Abs(boxSize.z * s.z)) / 2f;
        }

        // the box in world space: centre, rotation and half extents along its axes
        internal void World(out Vector3 c, out Quaternion r, out Vector3 half)
        {
            Fresh();
            c = worldCenter; r = worldRotation; half = worldHalf;
        }

        internal override void Bounds(out Vector3 lo, out Vector3 hi)
        {
            World(out Vector3 c, out Quaternion r, out Vector3 half);
            Shapes.BoxBounds(c, r, half, out lo, out hi);
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            World(out Vector3 c, out Quaternion r, out Vector3 half);
            return Shapes.ClosestOnBox(c, r, half, position);
        }

        internal override bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out float t)
        {
            World(out Vector3 c, out Quaternion r, out Vector3 half);
            return Shapes.RayBox(c, r, half, origin, dir, maxDistance, out t);
        }
    }

    public class SphereCollider : Collider
    {
        Vector3 sphereCenter = Vector3.zero;
        public Vector3 center { get => sphereCenter; set { sphereCenter = value; MarkDirty(); } }
        float sphereRadius = 0.5f;
        public float radius { get => sphereRadius; set { sphereRadius = value; MarkDirty(); } }

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            var s = (SphereCollider)source;
            sphereCenter = s.sphereCenter; sphereRadius = s.sphereRadius;
        }

        Vector3 worldCenter;
        float worldRadius;
        internal override void UpdateShape()
        {
            Vector3 s = transform.lossyScale;
            worldCenter = transform.TransformPoint(center);
            worldRadius = sphereRadius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }

        internal void World(out Vector3 c, out float r)
        {
            Fresh();
            c = worldCenter; r = worldRadius;
        }

        internal override void Bounds(out Vector3 lo, out Vector3 hi)
        {
            World(out Vector3 c, out float r);
            lo = c - new Vector3(r, r, r); hi = c + new Vector3(r, r, r);
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            World(out Vector3 c, out float r);
            Vector3 d = position - c;
            return d.magnitude <= r ? position : c + d.normalized * r;
        }

        internal override bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out float t) =>
            Shapes.RayCapsule(Center(), Center(), RadiusWorld(), origin, dir, maxDistance, out t);
        Vector3 Center() { World(out Vector3 c, out float _); return c; }
        float RadiusWorld() { World(out Vector3 _, out float r); return r; }
    }

    // a capsule along its local y axis
    public class CapsuleCollider : Collider
    {
        Vector3 capsuleCenter = Vector3.zero;
        public Vector3 center { get => capsuleCenter; set { capsuleCenter = value; MarkDirty(); } }
        float capsuleRadius = 0.5f, capsuleHeight = 2f;
        public float radius { get => capsuleRadius; set { capsuleRadius = value; MarkDirty(); } }
        public float height { get => capsuleHeight; set { capsuleHeight = value; MarkDirty(); } }

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            var c = (CapsuleCollider)source;
            capsuleCenter = c.capsuleCenter; capsuleRadius = c.capsuleRadius; capsuleHeight = c.capsuleHeight;
        }

        // the segment between the centres of the end spheres, and the radius, in world space
        Vector3 worldA, worldB;
        float worldRadius;
        internal override void UpdateShape()
        {
            Vector3 s = transform.lossyScale;
            worldRadius = capsuleRadius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            float half = Math.Max(0f, capsuleHeight * Math.Abs(s.y) / 2f - worldRadius);
            Vector3 c = transform.TransformPoint(center), axis = transform.rotation * Vector3.up;
            worldA = c - axis * half; worldB = c + axis * half;
        }

        internal void World(out Vector3 a, out Vector3 b, out float r)
        {
            Fresh();
            a = worldA; b = worldB; r = worldRadius;
        }

        internal override void Bounds(out Vector3 lo, out Vector3 hi)
        {
            World(out Vector3 a, out Vector3 b, out float r);
            Vector3 e = new Vector3(r, r, r);
            lo = Shapes.Min(a, b) - e; hi = Shapes.Max(a, b) + e;
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            World(out Vector3 a, out Vector3 b, out float r);
            Vector3 s = Shapes.ClosestOnSegment(a, b, position), d = position - s;
            return d.magnitude <= r ? position : s + d.normalized * r;
        }

        internal override bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out float t)
        {
            World(out Vector3 a, out Vector3 b, out float r);
            return Shapes.RayCapsule(a, b, r, origin, dir, maxDistance, out t);
        }
    }

    // the surface of the Terrain on the same object
    public class TerrainCollider : Collider
    {
        Terrain Terrain => GetComponent<Terrain>();
        internal override void UpdateShape() { }
        internal float Height(float x, float z) => Terrain.SampleHeight(x, z, transform.position);

        internal override void Bounds(out Vector3 lo, out Vector3 hi)
        {
            Vector3 size = Terrain.terrainData.size;
            lo = transform.position; hi = transform.position + size;
        }

        public override Vector3 ClosestPoint(Vector3 p)
        {
            float h = Height(p.x, p.z);
            return p.y <= h ? p : new Vector3(p.x, h, p.z);
        }

        /// <summary>
        /// The ray is sampled every 0.5 units and the crossing is then narrowed by 20 halvings, so
        /// a rise narrower than one step can be passed over, unlike Unity's exact heightfield test.
        /// </summary>
        internal override bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out float t)
        {
            t = 0f;
            Bounds(out Vector3 lo, out Vector3 hi);
            float step = 0.5f, prev = 0f;
            if (origin.y - Height(origin.x, origin.z) <= 0f) return false;
            for (float s = step; s <= maxDistance + step; s += step)
            {
                float d = Math.Min(s, maxDistance);
                Vector3 p = origin + dir * d;
                if (p.x < lo.x || p.z < lo.z || p.x > hi.x || p.z > hi.z)
                {
                    if ((dir.x > 0 && p.x > hi.x) || (dir.x < 0 && p.x < lo.x) || (dir.z > 0 && p.z > hi.z) || (dir.z < 0 && p.z < lo.z)) return false;
                    prev = d; continue;
                }
                if (p.y - Height(p.x, p.z) <= 0f)
                {
                    float a = prev, b = d;
                    for (int i = 0; i < 20; i++)
                    {
                        float m = (a + b) / 2f;
                        Vector3 q = origin + dir * m;
                        if (q.y - Height(q.x, q.z) <= 0f) b = m; else a = m;
                    }
                    t = b;
                    return true;
                }
                if (d >= maxDistance) break;
                prev = d;
                if (p.y > hi.y + 1f && dir.y >= 0f) return false;
            }
            return false;
        }
    }

    static class Shapes
    {
        internal static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        internal static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

        internal static void BoxBounds(Vector3 c, Quaternion r, Vector3 half, out Vector3 lo, out Vector3 hi)
        {
            Vector3 ax = r * new Vector3(half.x, 0, 0), ay = r * new Vector3(0, half.y, 0), az = r * new Vector3(0, 0, half.z);
            Vector3 e = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            lo = c - e; hi = c + e;
        }

        internal static Vector3 ClosestOnBox(Vector3 c, Quaternion r, Vector3 half, Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(r) * (p - c);
            v = new Vector3(Math.Clamp(v.x, -half.x, half.x), Math.Clamp(v.y, -half.y, half.y), Math.Clamp(v.z, -half.z, half.z));
            return c + r * v;
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            if (len < 1e-12f) return a;
            return a + ab * Math.Clamp(Vector3.Dot(p - a, ab) / len, 0f, 1f);
        }

        // smallest distance between a segment and a convex shape given by its distance function
        internal static float SegmentDistance(Vector3 a, Vector3 b, Func<Vector3, float> distance)
        {
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (distance(a + (b - a) * m1) <= distance(a + (b - a) * m2)) hi = m2; else lo = m1;
            }
            return Math.Min(distance(a + (b - a) * ((lo + hi) / 2f)), Math.Min(distance(a), distance(b)));
        }

        internal static bool RayBox(Vector3 c, Quaternion r, Vector3 half, Vector3 origin, Vector3 dir, float maxDistance, out float t)
        {
            Quaternion inv = Quaternion.Inverse(r);
            Vector3 o = inv * (origin - c), d = inv * dir;
            float tmin = 0f, tmax = maxDistance;
            float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z }, hh = { half.x, half.y, half.z };
            t = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dd[i]) < 1e-9f)
                {
                    if (oo[i] < -hh[i] || oo[i] > hh[i]) return false;
                    continue;
                }
                float t1 = (-hh[i] - oo[i]) / dd[i], t2 = (hh[i] - oo[i]) / dd[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            t = tmin;
            return true;
        }

        internal static bool RayCapsule(Vector3 a, Vector3 b, float radius, Vector3 origin, Vector3 dir, float maxDistance, out float t)
        {
            // march to the surface along the ray: the distance to a capsule is exact, so sphere tracing converges
            t = 0f;
            float travelled = 0f;
            for (int i = 0; i < 200 && travelled <= maxDistance; i++)
            {
                Vector3 p = origin + dir * travelled;
                float d = Vector3.Distance(ClosestOnSegment(a, b, p), p) - radius;
                if (d < 1e-3f) { t = travelled; return true; }
                travelled += d;
            }
            return false;
        }

        // separating axis test of two oriented boxes
        internal static bool BoxBox(Vector3 c1, Quaternion r1, Vector3 h1, Vector3 c2, Quaternion r2, Vector3 h2)
        {
            Vector3[] a = { r1 * Vector3.right, r1 * Vector3.up, r1 * Vector3.forward };
            Vector3[] b = { r2 * Vector3.right, r2 * Vector3.up, r2 * Vector3.forward };
            float[] ha = { h1.x, h1.y, h1.z }, hb = { h2.x, h2.y, h2.z };
            Vector3 d = c2 - c1;
            var axes = new List<Vector3>(a);
            axes.AddRange(b);
            foreach (Vector3 u in a)
                foreach (Vector3 v in b)
                {
                    Vector3 x = Vector3.Cross(u, v);
                    if (x.sqrMagnitude > 1e-8f) axes.Add(x.normalized);
                }
            foreach (Vector3 axis in axes)
            {
                float ra = 0f, rb = 0f;
                for (int i = 0; i < 3; i++) { ra += ha[i] * Math.Abs(Vector3.Dot(a[i], axis)); rb += hb[i] * Math.Abs(Vector3.Dot(b[i], axis)); }
                if (Math.Abs(Vector3.Dot(d, axis)) > ra + rb) return false;
            }
            return true;
        }
    }

    public static class Physics
    {
        const float Cell = 32f, Origin = -1024f;
        const int Cells = 128;
        static readonly List<Collider>[] grid = new List<Collider>[Cells * Cells];
        static readonly Dictionary<Collider, (int, int, int, int)> placed = new Dictionary<Collider, (int, int, int, int)>();
        internal static readonly HashSet<Collider> dirtySet = new HashSet<Collider>();
        static readonly List<TerrainCollider> terrains = new List<TerrainCollider>();
        static int queryStamp;

        static int CellOf(float v) => Math.Clamp((int)Math.Floor((v - Origin) / Cell), 0, Cells - 1);

        internal static void Remove(Collider c)
        {
            dirtySet.Remove(c);
            if (c is TerrainCollider tc) terrains.Remove(tc);
            else Unplace(c);
        }

        static void Unplace(Collider c)
        {
            if (!placed.TryGetValue(c, out var r)) return;
            for (int x = r.Item1; x <= r.Item2; x++)
                for (int z = r.Item3; z <= r.Item4; z++)
                    grid[x * Cells + z].Remove(c);
            placed.Remove(c);
        }

        internal static void Refresh()
        {
            if (dirtySet.Count == 0) return;
            foreach (Collider c in dirtySet)
            {
                c.dirty = false;
                if (c.destroyed) continue;
                c.UpdateShape();
                if (c is TerrainCollider tc) { if (!terrains.Contains(tc)) terrains.Add(tc); continue; }
                c.Bounds(out Vector3 lo, out Vector3 hi);
                c.min = lo; c.max = hi;
                var r = (CellOf(lo.x), CellOf(hi.x), CellOf(lo.z), CellOf(hi.z));
                if (placed.TryGetValue(c, out var old))
                {
                    if (old == r) continue;
                    Unplace(c);
                }
                for (int x = r.Item1; x <= r.Item2; x++)
                    for (int z = r.Item3; z <= r.Item4; z++)
                        (grid[x * Cells + z] ??= new List<Collider>()).Add(c);
                placed[c] = r;
            }
            dirtySet.Clear();
        }

        static readonly List<Collider> found = new List<Collider>();

        // the colliders whose bounds meet the box lo..hi, usable under the mask and passing the test, in creation order
        static List<Collider> Candidates(Vector3 lo, Vector3 hi, int mask, Func<Collider, bool> test)
        {
            Refresh();
            queryStamp++;
            found.Clear();
            foreach (TerrainCollider t in terrains)
                if (t.Usable(mask) && test(t)) found.Add(t);
            int x0 = CellOf(lo.x), x1 = CellOf(hi.x), z0 = CellOf(lo.z), z1 = CellOf(hi.z);
            for (int x = x0; x <= x1; x++)
                for (int z = z0; z <= z1; z++)
                {
                    List<Collider> cell = grid[x * Cells + z];
                    if (cell == null) continue;
                    for (int i = 0; i < cell.Count; i++)
                    {
                        Collider c = cell[i];
                        if (c.stamp == queryStamp) continue;
                        c.stamp = queryStamp;
                        if (((mask >> c.gameObjectRef.layer) & 1) == 0) continue;
                        if (c.max.x < lo.x || c.min.x > hi.x || c.max.y < lo.y || c.min.y > hi.y || c.max.z < lo.z || c.min.z > hi.z) continue;
                        if (test(c) && c.gameObjectRef.activeInHierarchy) found.Add(c);
                    }
                }
            if (found.Count > 1) found.Sort((a, b) => a.id.CompareTo(b.id));
            return found;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            // The ray is cut at 4000 units whatever maxDistance asks for, whereas Unity's raycast
            // has no such limit.
            float reach = Math.Min(maxDistance, 4000f);
            Vector3 end = origin + dir * reach;
            float best = float.MaxValue;
            // A box, sphere or capsule that contains the origin is reported as hit at distance 0,
            // while Unity does not detect a collider that the ray starts inside.
            foreach (Collider c in Candidates(Shapes.Min(origin, end), Shapes.Max(origin, end), layerMask, c => true))
                if (c.Raycast(origin, dir, reach, out float t) && t < best)
                {
                    best = t;
                    hitInfo = new RaycastHit { point = origin + dir * t, distance = t, collider = c };
                }
            return hitInfo.collider != null;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            Vector3 e = new Vector3(radius, radius, radius);
            return Candidates(position - e, position + e, layerMask, c => c.DistanceTo(position) <= radius).ToArray();
        }

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask)
        {
            Vector3 e = new Vector3(radius, radius, radius);
            return Candidates(Shapes.Min(point0, point1) - e, Shapes.Max(point0, point1) + e, layerMask,
                c => Shapes.SegmentDistance(point0, point1, c.DistanceTo) <= radius).ToArray();
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            Shapes.BoxBounds(center, orientation, halfExtents, out Vector3 lo, out Vector3 hi);
            return Candidates(lo, hi, layerMask, c => BoxMeets(c, center, orientation, halfExtents)).ToArray();
        }

        static bool BoxMeets(Collider c, Vector3 center, Quaternion r, Vector3 half)
        {
            switch (c)
            {
                case BoxCollider box:
                    box.World(out Vector3 c2, out Quaternion r2, out Vector3 h2);
                    return Shapes.BoxBox(center, r, half, c2, r2, h2);
                case SphereCollider sphere:
                    sphere.World(out Vector3 sc, out float sr);
                    return Vector3.Distance(Shapes.ClosestOnBox(center, r, half, sc), sc) <= sr;
                case CapsuleCollider capsule:
                    capsule.World(out Vector3 a, out Vector3 b, out float cr);
                    return Shapes.SegmentDistance(a, b, p => Vector3.Distance(Shapes.ClosestOnBox(center, r, half, p), p)) <= cr;
                default:
                    // A terrain or other shape counts only when one of the box's eight corners or
                    // its centre lies on or inside it, so a bump rising between those nine points
                    // is missed, whereas Unity tests the whole box.
                    for (int i = 0; i < 9; i++)
                    {
                        Vector3 corner = i == 8 ? center : center + r * new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                        if (c.DistanceTo(corner) <= 0f) return true;
                    }
                    return false;
            }
        }
    }

    public class Terrain : Behaviour
    {
        static readonly List<Terrain> all = new List<Terrain>();
        public TerrainData terrainData;
        internal override void OnAdded() => all.Add(this);
        internal override void OnDestroyed() => all.Remove(this);

        /// <summary>
        /// The result adds origin.y and so is a world height, while Unity's public SampleHeight
        /// gives the height relative to the terrain's position.
        /// </summary>
        internal float SampleHeight(float x, float z, Vector3 origin)
        {
            TerrainData d = terrainData;
            int res = d.heightmapResolution;
            float fx = Math.Clamp((x - origin.x) / d.size.x * (res - 1), 0f, res - 1), fz = Math.Clamp((z - origin.z) / d.size.z * (res - 1), 0f, res - 1);
            int x0 = Math.Min((int)fx, res - 2), z0 = Math.Min((int)fz, res - 2);
            float tx = fx - x0, tz = fz - z0;
            float[,] h = d.heights;
            float a = h[z0, x0] + (h[z0, x0 + 1] - h[z0, x0]) * tx, b = h[z0 + 1, x0] + (h[z0 + 1, x0 + 1] - h[z0 + 1, x0]) * tx;
            return origin.y + (a + (b - a) * tz) * d.size.y;
        }

        // the height of the first active terrain under a world point, or null without one
        internal static float? HeightAt(Vector3 p)
        {
            foreach (Terrain t in all)
                if (t.terrainData != null && t.gameObject.activeInHierarchy) return t.SampleHeight(p.x, p.z, t.transform.position);
            return null;
        }
    }

    public class TerrainData : Object
    {
        int resolution = 33;
        internal float[,] heights = new float[33, 33];
        float[,,] alphamaps = new float[1, 1, 1];
        readonly Dictionary<int, int[,]> details = new Dictionary<int, int[,]>();
        public Vector3 size = new Vector3(1000, 600, 1000);
        public int detailResolution = 1024;

        public int heightmapResolution
        {
            get => resolution;
            set { resolution = value; heights = new float[value, value]; }
        }
        public int alphamapWidth => alphamaps.GetLength(1);
        public int alphamapHeight => alphamaps.GetLength(0);
        public int alphamapLayers => alphamaps.GetLength(2);
        public void SetAlphamapSize(int width, int height, int layers) => alphamaps = new float[height, width, layers];

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            var r = new float[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++) r[y, x] = heights[yBase + y, xBase + x];
            return r;
        }
        public void SetHeights(int xBase, int yBase, float[,] values)
        {
            for (int y = 0; y < values.GetLength(0); y++)
                for (int x = 0; x < values.GetLength(1); x++) heights[yBase + y, xBase + x] = values[y, x];
        }
        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            int layers = alphamapLayers;
            var r = new float[height, width, layers];
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                    for (int l = 0; l < layers; l++) r[j, i, l] = alphamaps[y + j, x + i, l];
            return r;
        }
        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            for (int j = 0; j < map.GetLength(0); j++)
                for (int i = 0; i < map.GetLength(1); i++)
                    for (int l = 0; l < map.GetLength(2); l++) alphamaps[y + j, x + i, l] = map[j, i, l];
        }
        /// <summary>
        /// xBase and yBase are ignored and the given array is kept as it is, whereas Unity writes
        /// the values into the detail layer at that offset.
        /// </summary>
        public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details) => this.details[layer] = details;
    }
}
