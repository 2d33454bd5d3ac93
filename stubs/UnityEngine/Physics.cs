// Part of the engine stand-in: Physics raycasts and linecasts, tested against the heightmaps of the
// active terrain colliders (the only colliders the game's logic asks about).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
    }

    public class TerrainCollider : Collider
    {
        public TerrainData terrainData { get; set; }
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; }
        public Vector3 direction { get; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; set; }
        public Vector3 point { get; set; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return ray.direction.magnitude > 0 && Cast(ray.origin, ray.direction, maxDistance, out hitInfo);
        }

        public static bool Linecast(Vector3 start, Vector3 end) => Linecast(start, end, out _);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo)
        {
            hitInfo = default;
            float length = (end - start).magnitude;
            return length > 0 && Cast(start, (end - start) / length, length, out hitInfo);
        }

        /// <summary>
        /// The nearest hit along a unit direction over every active terrain collider.
        /// </summary>
        static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hitInfo)
        {
            hitInfo = default;
            bool hit = false;
            foreach (var collider in Colliders())
            {
                var go = collider.gameObject;
                if (!go.activeInHierarchy || collider.terrainData == null)
                    continue;
                float limit = hit ? hitInfo.distance : maxDistance;
                if (March(collider.terrainData, go.transform.position, origin, direction, limit, out float t))
                {
                    hit = true;
                    hitInfo = new RaycastHit { collider = collider, distance = t, point = origin + direction * t };
                }
            }
            return hit;
        }

        static readonly List<TerrainCollider> colliders = new List<TerrainCollider>();
        static int collidersFrame = -1;

        /// <summary>
        /// The scene's terrain colliders, looked up once a frame: a frame may cast many rays.
        /// </summary>
        static List<TerrainCollider> Colliders()
        {
            if (collidersFrame != Time.frameCount || colliders.Exists(c => c.gameObject.destroyed))
            {
                colliders.Clear();
                colliders.AddRange(Engine.SceneObjects.Select(o => o.GetComponent<TerrainCollider>()).Where(c => c != null));
                collidersFrame = Time.frameCount;
            }
            return colliders;
        }

        /// <summary>
        /// Marches over the part of the ray inside the terrain's box in steps of at least a quarter
        /// cell (longer where the slope bound shows the ground cannot be reached), then bisects the
        /// step where the ray went below the ground.
        /// </summary>
        static bool March(TerrainData data, Vector3 corner, Vector3 o, Vector3 d, float maxDistance, out float distance)
        {
            distance = 0;
            data.Bounds(out float perX, out float perZ, out float highest);
            Vector3 size = data.size;
            float t0 = 0, t1 = maxDistance;
            if (!Clip(o.x, d.x, corner.x, corner.x + size.x, ref t0, ref t1) ||
                !Clip(o.z, d.z, corner.z, corner.z + size.z, ref t0, ref t1) ||
                !Clip(o.y, d.y, float.NegativeInfinity, corner.y + highest, ref t0, ref t1))
                return false;

            float Gap(float s)
            {
                Vector3 p = o + d * s;
                return p.y - corner.y - data.Height(p.x - corner.x, p.z - corner.z);
            }

            float minStep = Math.Min(size.x, size.z) / (data.heightmapResolution - 1) / 4;
            float rate = Math.Abs(d.y) + perX * Math.Abs(d.x) + perZ * Math.Abs(d.z);
            float previous = t0, t = t0;
            while (true)
            {
                float gap = Gap(t);
                if (gap <= 0)
                {
                    // A start below the ground hits at once.
                    float above = previous, below = t;
                    for (int i = 0; i < 20 && t > t0; i++)
                    {
                        float mid = (above + below) / 2;
                        if (Gap(mid) > 0)
                            above = mid;
                        else
                            below = mid;
                    }
                    distance = below;
                    return true;
                }
                if (t >= t1)
                    return false;
                previous = t;
                t = Math.Min(t1, t + Math.Max(minStep, rate > 0 ? gap / rate : float.PositiveInfinity));
            }
        }

        static bool Clip(float o, float d, float min, float max, ref float t0, ref float t1)
        {
            if (d == 0)
                return o >= min && o <= max;
            float a = (min - o) / d, b = (max - o) / d;
            t0 = Math.Max(t0, Math.Min(a, b));
            t1 = Math.Min(t1, Math.Max(a, b));
            return t0 <= t1;
        }
    }
}
