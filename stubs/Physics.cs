// Stand-in for the Unity engine's physics queries and meshes (Physics.Raycast, Collider, BoxCollider,
// MeshCollider, Mesh, MeshFilter): written for this project, not Unity's code. Rays are tested against
// box colliders and mesh triangles; a mesh keeps a grid of its triangles over x and z for speed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero)
                return false;
            float best = maxDistance;
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if ((layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy)
                    continue;
                foreach (Component c in go.components)
                {
                    if (c is Collider col && col.enabled && col.Intersect(origin, dir, best, out float t, out Vector3 normal))
                    {
                        best = t;
                        hitInfo.point = origin + dir * t;
                        hitInfo.normal = normal;
                        hitInfo.distance = t;
                        hitInfo.collider = col;
                    }
                }
            }
            return hitInfo.collider != null;
        }
    }

    public class PhysicMaterial : Object { }

    public enum MeshColliderCookingOptions { None = 0 }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public PhysicMaterial material;

        /// <summary>
        /// The stub's overrides compute world bounds even when the collider is disabled or its
        /// object inactive, while Unity reports an empty box in that case.
        /// </summary>
        public abstract Bounds bounds { get; }

        // The world ray becomes a local one through two points, so the distance t stays in world units.
        internal bool Intersect(Vector3 origin, Vector3 dir, float maxT, out float t, out Vector3 normal)
        {
            Vector3 o = transform.InverseTransformPoint(origin);
            Vector3 d = transform.InverseTransformPoint(origin + dir) - o;
            t = maxT;
            normal = Vector3.zero;
            if (!IntersectLocal(o, d, ref t, ref normal))
                return false;
            normal = transform.TransformDirection(normal).normalized;
            if (Vector3.Dot(normal, dir) > 0f)
                normal = -normal;
            return true;
        }

        internal abstract bool IntersectLocal(Vector3 o, Vector3 d, ref float t, ref Vector3 normal);

        protected Bounds WorldBounds(Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            var b = new Bounds(transform.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds { get { return WorldBounds(new Bounds(center, size)); } }

        internal override bool IntersectLocal(Vector3 o, Vector3 d, ref float t, ref Vector3 normal)
        {
            float near = 0f, far = t;
            int axis = -1;
            Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
                float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float lo = i == 0 ? min.x : i == 1 ? min.y : min.z;
                float hi = i == 0 ? max.x : i == 1 ? max.y : max.z;
                if (Mathf.Abs(di) < 1e-9f)
                {
                    if (oi < lo || oi > hi)
                        return false;
                    continue;
                }
                float t0 = (lo - oi) / di, t1 = (hi - oi) / di;
                if (t0 > t1) { float s = t0; t0 = t1; t1 = s; }
                if (t0 > near) { near = t0; axis = i; }
                if (t1 < far) far = t1;
                if (near > far)
                    return false;
            }
            if (axis < 0)
                return false;
            t = near;
            normal = axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        Mesh mesh;
        public MeshColliderCookingOptions cookingOptions;

        /// <summary>
        /// This stub's collider reads the mesh's current vertices and triangles on each ray, so
        /// edits to the mesh take effect at once; in Unity a mesh collider keeps its cooked shape
        /// until sharedMesh is assigned again.
        /// </summary>
        public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }

        public override Bounds bounds { get { return WorldBounds(mesh != null ? mesh.bounds : new Bounds()); } }

        internal override bool IntersectLocal(Vector3 o, Vector3 d, ref float t, ref Vector3 normal)
        {
            return mesh != null && mesh.Raycast(o, d, ref t, ref normal);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        int[] tris = new int[0];
        public Vector3[] normals { get; set; }
        public Vector2[] uv { get; set; }

        // Triangle grid over local x and z, built on the first ray after the geometry changes.
        List<int>[] grid;
        float gx0, gz0, cell;
        int nx, nz;

        /// <summary>
        /// Here the getters hand out the mesh's own arrays and the setters take any indices
        /// unchecked, while Unity's getters return copies and its triangles setter rejects indices
        /// past the vertex count.
        /// </summary>
        public Vector3[] vertices { get { return verts; } set { verts = value; grid = null; } }
        public int[] triangles { get { return tris; } set { tris = value; grid = null; } }

        public Bounds bounds
        {
            get
            {
                if (verts.Length == 0)
                    return new Bounds();
                var b = new Bounds(verts[0], Vector3.zero);
                foreach (Vector3 v in verts)
                    b.Encapsulate(v);
                return b;
            }
        }

        void BuildGrid()
        {
            Bounds b = bounds;
            cell = Mathf.Max(1f, Mathf.Max(b.size.x, b.size.z) / 64f);
            gx0 = b.min.x;
            gz0 = b.min.z;
            nx = Mathf.FloorToInt(b.size.x / cell) + 1;
            nz = Mathf.FloorToInt(b.size.z / cell) + 1;
            grid = new List<int>[nx * nz];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = verts[tris[i]], p = verts[tris[i + 1]], q = verts[tris[i + 2]];
                int x0 = CellX(Mathf.Min(a.x, p.x, q.x)), x1 = CellX(Mathf.Max(a.x, p.x, q.x));
                int z0 = CellZ(Mathf.Min(a.z, p.z, q.z)), z1 = CellZ(Mathf.Max(a.z, p.z, q.z));
                for (int x = x0; x <= x1; x++)
                    for (int z = z0; z <= z1; z++)
                        (grid[x + z * nx] ??= new List<int>()).Add(i);
            }
        }

        int CellX(float x) { return Mathf.Clamp(Mathf.FloorToInt((x - gx0) / cell), 0, nx - 1); }
        int CellZ(float z) { return Mathf.Clamp(Mathf.FloorToInt((z - gz0) / cell), 0, nz - 1); }

        internal bool Raycast(Vector3 o, Vector3 d, ref float t, ref Vector3 normal)
        {
            if (tris.Length == 0)
                return false;
            if (grid == null)
                BuildGrid();
            // Clip the ray to the grid's square in x and z, then walk the cells it crosses in order.
            float t0 = 0f, t1 = t;
            if (!Clip(o.x, d.x, gx0, gx0 + nx * cell, ref t0, ref t1) || !Clip(o.z, d.z, gz0, gz0 + nz * cell, ref t0, ref t1))
                return false;
            Vector3 start = o + d * t0;
            int x = CellX(start.x), z = CellZ(start.z);
            int sx = d.x > 0 ? 1 : -1, sz = d.z > 0 ? 1 : -1;
            float nextX = Mathf.Abs(d.x) < 1e-9f ? float.MaxValue : ((gx0 + (x + (sx > 0 ? 1 : 0)) * cell) - o.x) / d.x;
            float nextZ = Mathf.Abs(d.z) < 1e-9f ? float.MaxValue : ((gz0 + (z + (sz > 0 ? 1 : 0)) * cell) - o.z) / d.z;
            float stepX = Mathf.Abs(d.x) < 1e-9f ? float.MaxValue : cell / Mathf.Abs(d.x);
            float stepZ = Mathf.Abs(d.z) < 1e-9f ? float.MaxValue : cell / Mathf.Abs(d.z);
            bool hit = false;
            while (x >= 0 && z >= 0 && x < nx && z < nz)
            {
                List<int> list = grid[x + z * nx];
                if (list != null)
                    foreach (int i in list)
                        hit |= Triangle(o, d, verts[tris[i]], verts[tris[i + 1]], verts[tris[i + 2]], ref t, ref normal);
                float exit = Mathf.Min(nextX, nextZ);
                if (hit && t <= exit || exit > t1)
                    break;
                if (nextX < nextZ) { x += sx; nextX += stepX; }
                else { z += sz; nextZ += stepZ; }
            }
            return hit;
        }

        static bool Clip(float o, float d, float lo, float hi, ref float t0, ref float t1)
        {
            if (Mathf.Abs(d) < 1e-9f)
                return o >= lo && o <= hi;
            float a = (lo - o) / d, b = (hi - o) / d;
            if (a > b) { float s = a; a = b; b = s; }
            t0 = Mathf.Max(t0, a);
            t1 = Mathf.Min(t1, b);
            return t0 <= t1;
        }

        static bool Triangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, ref float t, ref Vector3 normal)
        {
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            // Only rays parallel to the triangle are turned away here, so triangles are hit from
            // either face; Unity's queries skip back faces of mesh colliders by default, since
            // Physics.queriesHitBackfaces starts out false.
            if (Mathf.Abs(det) < 1e-12f)
                return false;
            float inv = 1f / det;
            Vector3 s = o - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f)
                return false;
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(d, q) * inv;
            if (v < 0f || u + v > 1f)
                return false;
            float hitT = Vector3.Dot(e2, q) * inv;
            if (hitT < 0f || hitT >= t)
                return false;
            t = hitT;
            normal = Vector3.Cross(e1, e2);
            return true;
        }
    }
}
