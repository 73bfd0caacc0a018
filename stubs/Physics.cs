// Stand-in for the Unity engine's physics: box colliders, layers, ray casts and box overlaps.
// Every rotation in the project is a multiple of 90 degrees, so world axis-aligned boxes are exact.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// Layer names come from this fixed table, where Unity reads them from the project's tag
        /// and layer settings.
        /// </summary>
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Grid", "Check", "Wall" };
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static int NameToLayer(string name) => Array.IndexOf(names, name);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) if (NameToLayer(n) >= 0) mask |= 1 << NameToLayer(n);
            return mask;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;

        internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.one);

        /// <summary>The world axis-aligned box of the collider.</summary>
        public Bounds bounds => Physics.WorldBox(transform.localToWorldMatrix, LocalBox.center, LocalBox.extents);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Bounds LocalBox => new Bounds(center, size);

        /// <summary>Sized from the object's mesh, as when added in the editor.</summary>
        internal override void OnAttached()
        {
            var mf = GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != null) { center = mf.sharedMesh.bounds.center; size = mf.sharedMesh.bounds.size; }
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        const float touch = 1e-5f;

        internal static Bounds WorldBox(Matrix4x4 m, Vector3 center, Vector3 extents)
        {
            Vector3 c = m.MultiplyPoint3x4(center), e = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = m.MultiplyVector(new Vector3(i == 0 ? extents.x : 0, i == 1 ? extents.y : 0, i == 2 ? extents.z : 0));
                e += new Vector3(Math.Abs(axis.x), Math.Abs(axis.y), Math.Abs(axis.z));
            }
            return new Bounds(c, e * 2);
        }

        static IEnumerable<Collider> Candidates(int mask) => EngineHost.objects
            .Where(o => o.activeInHierarchy && (mask & (1 << o.layer)) != 0)
            .SelectMany(o => o.components.OfType<Collider>())
            .Where(c => c.enabled && !c.destroyed);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        /// <summary>The nearest hit; a collider that the ray starts inside is not hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            foreach (var c in Candidates(layerMask))
            {
                Bounds b = c.bounds;
                float tMin = 0, tMax = float.PositiveInfinity;
                bool inside = true, miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float o = origin[i], d = dir[i], lo = b.min[i], hi = b.max[i];
                    if (o <= lo || o >= hi) inside = false;
                    if (Math.Abs(d) < 1e-9f) { if (o < lo || o > hi) miss = true; continue; }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    tMin = Math.Max(tMin, Math.Min(t1, t2));
                    tMax = Math.Min(tMax, Math.Max(t1, t2));
                    if (tMin > tMax) miss = true;
                }
                if (miss || inside || tMin > best) continue;
                best = tMin;
                hitInfo = new RaycastHit { collider = c, distance = tMin, point = origin + dir * tMin };
            }
            return hitInfo.collider != null;
        }

        /// <summary>Colliders whose world box overlaps the turned query box; touching is not overlapping.</summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = DefaultRaycastLayers)
        {
            Bounds q = WorldBox(Matrix4x4.TRS(center, orientation, Vector3.one), Vector3.zero, halfExtents);
            return Candidates(layerMask).Where(c =>
            {
                Bounds b = c.bounds;
                for (int i = 0; i < 3; i++)
                    if (b.min[i] >= q.max[i] - touch || q.min[i] >= b.max[i] - touch) return false;
                return true;
            }).ToArray();
        }
    }
}
