using System.Collections.Generic;
using UnityEngine;

namespace NeonArsenal;

/// <summary>
/// Collects flat-shaded triangles for one mesh. UVs are projected along the dominant axis of
/// each face's normal and scaled by the given factor.
/// </summary>
internal class MeshBuilder
{
    private readonly float _uvScale;
    private readonly List<Vector3> _verts = new();
    private readonly List<Vector2> _uvs = new();
    private readonly List<int> _tris = new();

    public MeshBuilder(float uvScale = 1f)
    {
        _uvScale = uvScale;
    }

    /// <summary>Adds a triangle, wound so that it faces along 'outward'.</summary>
    public void Tri(Vector3 a, Vector3 b, Vector3 c, Vector3 outward)
    {
        // The cross product's sign follows the winding. If it points away from 'outward', two
        // vertices are swapped to flip the triangle.
        Vector3 normal = Vector3.Cross(b - a, c - a);
        if (Vector3.Dot(normal, outward) < 0f)
        {
            (b, c) = (c, b);
            normal = -normal;
        }
        // Each triangle gets its own three vertices. Nothing is shared, so RecalculateNormals
        // yields flat faces.
        int start = _verts.Count;
        _verts.Add(a);
        _verts.Add(b);
        _verts.Add(c);
        _uvs.Add(Uv(a, normal));
        _uvs.Add(Uv(b, normal));
        _uvs.Add(Uv(c, normal));
        _tris.Add(start);
        _tris.Add(start + 1);
        _tris.Add(start + 2);
    }

    public void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 outward)
    {
        Tri(a, b, c, outward);
        Tri(a, c, d, outward);
    }

    private Vector2 Uv(Vector3 p, Vector3 n)
    {
        float ax = Mathf.Abs(n.x);
        float ay = Mathf.Abs(n.y);
        float az = Mathf.Abs(n.z);
        Vector2 uv;
        // On ties, the x axis wins over y, and y wins over z.
        if (ax >= ay && ax >= az)
        {
            uv = new Vector2(p.z, p.y);
        }
        else if (ay >= az)
        {
            uv = new Vector2(p.z, p.x);
        }
        else
        {
            uv = new Vector2(p.x, p.y);
        }
        return uv * _uvScale;
    }

    public Mesh ToMesh(string name)
    {
        var mesh = new Mesh
        {
            name = name,
            hideFlags = HideFlags.DontUnloadUnusedAsset
        };
        mesh.SetVertices(_verts);
        mesh.SetUVs(0, _uvs);
        mesh.SetTriangles(_tris, 0);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    public static Vector3 Centroid(Vector3[] ring)
    {
        Vector3 sum = Vector3.zero;
        foreach (Vector3 p in ring)
        {
            sum += p;
        }
        // The ring must not be empty, because dividing by a length of 0 gives NaN.
        return sum / ring.Length;
    }

    /// <summary>
    /// Connects two rings of equal size with quads facing away from their common center.
    /// Edge i goes to perEdge[i]; the last builder is used for all remaining edges.
    /// </summary>
    public static void Loft(Vector3[] a, Vector3[] b, params MeshBuilder[] perEdge)
    {
        // Faces are oriented away from the middle of both rings. This assumes convex rings.
        Vector3 center = (Centroid(a) + Centroid(b)) * 0.5f;
        for (int i = 0; i < a.Length; i++)
        {
            int j = (i + 1) % a.Length;
            // Example: five builders give each of five edges its own builder. A single builder
            // takes every edge.
            MeshBuilder mb = perEdge[Mathf.Min(i, perEdge.Length - 1)];
            Vector3 faceCenter = (a[i] + a[j] + b[j] + b[i]) * 0.25f;
            // Only a.Length is used, so b needs at least as many points as a.
            mb.Quad(a[i], a[j], b[j], b[i], faceCenter - center);
        }
    }

    /// <summary>Closes a ring with a fan around its centroid, facing along 'outward'.</summary>
    public void Cap(Vector3[] ring, Vector3 outward)
    {
        Vector3 center = Centroid(ring);
        for (int i = 0; i < ring.Length; i++)
        {
            // A fan from the centroid covers the ring correctly only when the ring is convex.
            Tri(center, ring[i], ring[(i + 1) % ring.Length], outward);
        }
    }
}
