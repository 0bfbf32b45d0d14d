using System.Linq;
using UnityEngine;
using Xunit;

namespace NeonArsenal.Tests;

public class KatanaModelTests
{
    [Fact]
    public void Build_gives_four_parts_from_the_pommel_to_the_tip()
    {
        KatanaModel.Parts parts = KatanaModel.Build();
        Mesh[] meshes = { parts.Steel, parts.Carbon, parts.Neon, parts.Accent };
        Assert.All(meshes, m => Assert.NotEmpty(m.triangles));
        // The pommel's accent ring stands 2 mm proud of the pommel's end face, as the model places it.
        Assert.All(meshes, m => Assert.InRange(m.bounds.min.z, KatanaModel.MinZ - 0.0021f, KatanaModel.MaxZ));
        Assert.All(meshes, m => Assert.InRange(m.bounds.max.z, KatanaModel.MinZ, KatanaModel.MaxZ + 1e-5f));
        Assert.Equal(KatanaModel.MinZ, parts.Steel.bounds.min.z, 4);
        Assert.Equal(KatanaModel.MaxZ, parts.Steel.bounds.max.z, 4);
    }

    [Fact]
    public void A_triangle_faces_along_outward_whatever_its_winding()
    {
        var mb = new MeshBuilder();
        // Wound counter-clockwise seen from +Z, so its own normal is +Z.
        mb.Tri(Vector3.zero, Vector3.right, Vector3.up, Vector3.back);
        mb.Tri(Vector3.zero, Vector3.right, Vector3.up, Vector3.forward);
        Mesh mesh = mb.ToMesh("test");
        Assert.True(Vector3.Dot(mesh.normals[0], Vector3.back) > 0.99f);
        Assert.True(Vector3.Dot(mesh.normals[3], Vector3.forward) > 0.99f);
    }

    [Fact]
    public void Loft_hands_edge_i_to_builder_i_and_the_rest_to_the_last()
    {
        Vector3[] Square(float z) => new[]
        {
            new Vector3(-1f, -1f, z), new Vector3(1f, -1f, z), new Vector3(1f, 1f, z), new Vector3(-1f, 1f, z)
        };
        MeshBuilder first = new(), rest = new();
        MeshBuilder.Loft(Square(0f), Square(1f), first, rest);
        Mesh edge0 = first.ToMesh("first"), others = rest.ToMesh("rest");
        Assert.Equal(2, edge0.triangles.Length / 3);
        Assert.Equal(6, others.triangles.Length / 3);
        // Edge 0 runs along y = -1: its quad faces away from the rings' centre.
        Assert.All(edge0.normals, n => Assert.True(Vector3.Dot(n, Vector3.down) > 0.99f));
    }

    [Fact]
    public void The_slash_crescent_ends_thin_at_plus_and_minus_70_degrees()
    {
        Mesh slash = KatanaModel.BuildSlash();
        // 0.9 m arc around a centre 0.675 m behind the origin; 0.1 m thick in the middle.
        float end = 0.9f * Mathf.Sin(70f * Mathf.Deg2Rad);
        Assert.InRange(slash.bounds.max.y, end, end + 0.003f);
        Assert.InRange(slash.bounds.min.y, -end - 0.003f, -end);
        Assert.Equal(0.325f, slash.bounds.max.z, 3);
        // At the ends the crescent keeps Sori (0.03) of its 18 mm half-width, so the caps are not flat.
        float endWidth = slash.vertices.Where(v => v.y > end - 0.001f).Max(v => Mathf.Abs(v.x));
        Assert.InRange(endWidth, 0.0005f, 0.0006f);
    }
}
