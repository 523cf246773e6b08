// Stand-in for Unity's 2D physics: box colliders whose world boxes follow their transforms, point
// raycasts, collider overlaps and trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        internal abstract Rect WorldBox();

        /// <summary>Colliders whose boxes overlap this one with positive area, itself left out.</summary>
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            // The contactFilter argument is ignored in this stub, while Unity applies the filter's
            // layer, depth and trigger settings.
            if (destroyed || !gameObject.activeInHierarchy) return 0;
            Rect box = WorldBox();
            int n = 0;
            foreach (Collider2D c in Physics2D.Colliders())
                if (c != this && n < results.Length && Physics2D.Overlap(box, c.WorldBox())) results[n++] = c;
            return n;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset = Vector2.zero;

        internal override Rect WorldBox()
        {
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                Vector3 p = transform.TransformPoint(new Vector3(offset.x + (i % 2 == 0 ? -0.5f : 0.5f) * size.x, offset.y + (i < 2 ? -0.5f : 0.5f) * size.y, 0));
                minX = Math.Min(minX, p.x); maxX = Math.Max(maxX, p.x);
                minY = Math.Min(minY, p.y); maxY = Math.Max(maxY, p.y);
            }
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }
    }

    public struct ContactFilter2D { }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Transform transform => collider?.transform;
        public Vector2 point;
    }

    public static class Physics2D
    {
        static HashSet<(GameObject, Collider2D)> touching = new HashSet<(GameObject, Collider2D)>();

        internal static bool Overlap(Rect a, Rect b) =>
            Math.Min(a.xMax, b.xMax) - Math.Max(a.xMin, b.xMin) > 1e-3f && Math.Min(a.yMax, b.yMax) - Math.Max(a.yMin, b.yMin) > 1e-3f;

        /// <summary>Active colliders in creation order.</summary>
        internal static List<Collider2D> Colliders() => Engine.SceneObjects().Where(g => g.activeInHierarchy).OrderBy(g => g.serial)
            .SelectMany(g => g.components.OfType<Collider2D>()).Where(c => c.enabled && !c.destroyed).ToList();

        /// <summary>Colliders met along the ray, front-most (last drawn) first. A zero direction casts at the point.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity)
        {
            var order = Engine.SceneObjects().Select((g, i) => (g, i)).ToDictionary(p => p.g, p => p.i);
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Colliders())
            {
                Rect box = c.WorldBox();
                if (Enter(box, origin, direction, distance, out float t))
                    hits.Add(new RaycastHit2D { collider = c, point = origin + direction * t });
            }
            // Unity sorts these hits by distance from the origin, but this stub orders them by
            // scene position, with the latest object first.
            return hits.OrderByDescending(h => order[h.collider.gameObject]).ToArray();
        }

        static bool Enter(Rect box, Vector2 o, Vector2 d, float distance, out float t)
        {
            t = 0;
            if (d.magnitude < 1e-6f) return box.Contains(o);
            float t0 = 0, t1 = distance;
            float[] org = { o.x, o.y }, dir = { d.x, d.y }, min = { box.xMin, box.yMin }, max = { box.xMax, box.yMax };
            for (int k = 0; k < 2; k++)
            {
                if (Math.Abs(dir[k]) < 1e-9f) { if (org[k] < min[k] || org[k] > max[k]) return false; continue; }
                float a = (min[k] - org[k]) / dir[k], b = (max[k] - org[k]) / dir[k];
                t0 = Math.Max(t0, Math.Min(a, b));
                t1 = Math.Min(t1, Math.Max(a, b));
            }
            t = t0;
            return t0 <= t1;
        }

        /// <summary>Sends OnTriggerEnter2D/OnTriggerExit2D when an object's colliders start or stop overlapping another's.</summary>
        internal static void Step()
        {
            List<Collider2D> all = Colliders();
            Dictionary<Collider2D, Rect> boxes = all.ToDictionary(c => c, c => c.WorldBox());
            var now = new HashSet<(GameObject, Collider2D)>();
            foreach (var group in all.GroupBy(c => c.gameObject))
            {
                // Unlike Unity, this stub sends these messages without needing an isTrigger
                // collider or a Rigidbody2D.
                if (!group.Key.components.OfType<MonoBehaviour>().Any(m => m.Message("OnTriggerEnter2D") != null || m.Message("OnTriggerExit2D") != null)) continue;
                List<Rect> own = group.Select(c => boxes[c]).ToList();
                foreach (Collider2D other in all)
                    if (other.gameObject != group.Key && own.Any(b => Overlap(b, boxes[other]))) now.Add((group.Key, other));
            }
            foreach (var pair in touching.Where(p => !now.Contains(p) && !p.Item1.destroyed).ToList()) Notify(pair.Item1, "OnTriggerExit2D", pair.Item2);
            foreach (var pair in now.Where(p => !touching.Contains(p)).ToList()) Notify(pair.Item1, "OnTriggerEnter2D", pair.Item2);
            touching = now;
        }

        static void Notify(GameObject go, string message, Collider2D other)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
                if (mb.started && mb.isActiveAndEnabled && mb.Message(message) is Action<Collider2D> a) Engine.Call(() => a(other));
        }
    }
}
