// Stand-in for the Unity engine's meshes, textures, materials, renderers and lights
// (UnityEngine). Nothing is drawn here: these hold what the mod sets on them, and a mesh works out
// its normals and bounds. Only the members that the mod and the example call.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Mesh : Object
{
    public Vector3[] vertices { get; private set; } = [];
    private Vector2[] _uv = [];
    public int[] triangles { get; private set; } = [];
    public Vector3[] normals { get; private set; } = [];
    public Bounds bounds { get; private set; }

    public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
    public void SetUVs(int channel, List<Vector2> uvs) => _uv = uvs.ToArray();
    public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles.ToArray();

    /// <summary>Each vertex gets the normalised sum of the normals of the triangles that use it.</summary>
    public void RecalculateNormals()
    {
        var sums = new Vector3[vertices.Length];
        for (int i = 0; i + 2 < triangles.Length; i += 3)
        {
            int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
            Vector3 n = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
            sums[a] += n;
            sums[b] += n;
            sums[c] += n;
        }
        normals = sums.Select(n => n.normalized).ToArray();
    }

    public void RecalculateBounds() => bounds = new Bounds
    {
        min = new Vector3(vertices.Min(v => v.x), vertices.Min(v => v.y), vertices.Min(v => v.z)),
        max = new Vector3(vertices.Max(v => v.x), vertices.Max(v => v.y), vertices.Max(v => v.z))
    };
}

public class Texture2D : Object
{
    private Color[] _pixels;

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
    {
        _pixels = new Color[width * height];
    }

    public TextureWrapMode wrapMode { get; set; }
    public FilterMode filterMode { get; set; }

    public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();

    /// <summary>Would upload the pixels to the graphics card; there is none here.</summary>
    public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
    {
    }
}

public class Shader : Object
{
    public static Shader Find(string name) => new() { name = name };
}

public class Material : Object
{
    private readonly Dictionary<string, Color> _colors = new();
    private readonly HashSet<string> _keywords = new();
    private readonly Shader _shader;

    public Material(Shader shader)
    {
        _shader = shader;
    }

    public Color color { get; set; } = new(1f, 1f, 1f);
    public Texture2D? mainTexture { get; set; }

    public void EnableKeyword(string keyword) => _keywords.Add(keyword);
    public void SetColor(string name, Color value) => _colors[name] = value;
}

public class MeshFilter : Component
{
    public Mesh? sharedMesh;
}

public class Renderer : Component
{
    public bool enabled { get; set; } = true;
    public Material? sharedMaterial;
}

public class MeshRenderer : Renderer
{
}

public class Light : Behaviour
{
    public Color color = new(1f, 1f, 1f);
    public float intensity = 1f;
    public float range = 10f;
}
