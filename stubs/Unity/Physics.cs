// Stand-in for the Unity engine's physics queries (UnityEngine): box colliders, axis-aligned
// and unrotated here, with Physics.Raycast and Physics.OverlapCapsuleNonAlloc over the colliders
// of active objects. Only the members that the mod and the example call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public abstract class Collider : Component
{
    public bool isTrigger { get; set; }

    internal abstract (Vector3 min, Vector3 max) Box { get; }
}

public class BoxCollider : Collider
{
    public Vector3 center;
    public Vector3 size = Vector3.one;

    /// <summary>The box in world space: scale and rotation are left out.</summary>
    internal override (Vector3 min, Vector3 max) Box =>
        (transform.position + center - size * 0.5f, transform.position + center + size * 0.5f);
}

public static class Physics
{
    public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask,
        QueryTriggerInteraction queryTriggerInteraction)
    {
        Vector3 dir = direction.normalized;
        return Colliders(layerMask, queryTriggerInteraction).Any(c => Hits(c.Box, origin, dir, maxDistance));
    }

    /// <summary>Fills 'results' with the colliders within 'radius' of the segment; returns their count.</summary>
    public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results,
        int layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        int n = 0;
        foreach (Collider c in Colliders(layerMask, queryTriggerInteraction))
        {
            if (n < results.Length && Distance(c.Box, point0, point1) <= radius)
            {
                results[n++] = c;
            }
        }
        return n;
    }

    private static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction query) =>
        Engine.Objects.Where(o => o.activeInHierarchy && (layerMask & (1 << o.layer)) != 0)
            .SelectMany(o => o._components.OfType<Collider>())
            .Where(c => !(c.isTrigger && query == QueryTriggerInteraction.Ignore));

    /// <summary>Slab test: the ray enters the box before it leaves it, within maxDistance.</summary>
    private static bool Hits((Vector3 min, Vector3 max) box, Vector3 origin, Vector3 dir, float maxDistance)
    {
        float enter = 0f, leave = maxDistance;
        for (int axis = 0; axis < 3; axis++)
        {
            float o = origin[axis], d = dir[axis], lo = box.min[axis], hi = box.max[axis];
            if (MathF.Abs(d) < 1e-8f)
            {
                if (o < lo || o > hi)
                {
                    return false;
                }
                continue;
            }
            float t1 = (lo - o) / d, t2 = (hi - o) / d;
            enter = MathF.Max(enter, MathF.Min(t1, t2));
            leave = MathF.Min(leave, MathF.Max(t1, t2));
            if (enter > leave)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The shortest distance between the segment and the box. It is convex along the segment, so
    /// a ternary search finds it.
    /// </summary>
    private static float Distance((Vector3 min, Vector3 max) box, Vector3 p0, Vector3 p1)
    {
        float ToBox(float t)
        {
            Vector3 p = p0 + (p1 - p0) * t;
            var inside = new Vector3(Math.Clamp(p.x, box.min.x, box.max.x), Math.Clamp(p.y, box.min.y, box.max.y),
                Math.Clamp(p.z, box.min.z, box.max.z));
            return (p - inside).magnitude;
        }
        float a = 0f, b = 1f;
        for (int i = 0; i < 40; i++)
        {
            float m1 = a + (b - a) / 3f, m2 = b - (b - a) / 3f;
            if (ToBox(m1) <= ToBox(m2))
            {
                b = m2;
            }
            else
            {
                a = m1;
            }
        }
        return ToBox(a);
    }
}
