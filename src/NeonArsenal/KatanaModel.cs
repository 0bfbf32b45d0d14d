using UnityEngine;

namespace NeonArsenal;

/// <summary>
/// Builds the katana's shape in code (no asset files): one mesh per material, so each part
/// can get its own material.
///
/// Frame: blade along +Z (from the guard to the tip at MaxZ), handle along -Z down to the
/// pommel at MinZ, 1.007 m long in total. The blade's cross-section is a five-sided profile
/// that gets thinner and narrower towards the point.
/// </summary>
internal static class KatanaModel
{
    // Local frame along the blade (metres)
    public const float MinZ = -0.295f;
    private const float BladeStart = 0.012f;
    private const float BladeLen = 0.70f;
    /// <summary>
    /// 0.712 m. Together with MinZ this gives Length: 0.712 + 0.295 = 1.007.
    /// </summary>
    public const float MaxZ = BladeStart + BladeLen;
    public const float Length = 1.007f;

    private const float BladeWidth = 0.034f;
    private const float BladeThick = 0.007f;
    /// <summary>
    /// Sori is also used as the point's shrink factor, as a guard x coordinate and as the slash's
    /// minimum thickness. Changing it changes all of these.
    /// </summary>
    private const float Sori = 0.03f;
    /// <summary>
    /// Also used as the slash arc's radius in BuildSlash.
    /// </summary>
    private const float TipStart = 0.90f;  // Where the blade really narrows to the point

    public class Parts
    {
        public Mesh Steel;   // blade body, habaki, pommel
        public Mesh Carbon;  // guard and handle
        public Mesh Neon;    // cutting edge and ridge line
        public Mesh Accent;  // guard rim, handle wraps and pommel ring
    }

    /// <summary>
    /// Curvature: the blade rises towards the tip by Sori times the square of the position
    /// along the blade.
    /// </summary>
    private static float BladeYOffset(float t) => Sori * t * t;

    private static Vector3[] BladeRing(float t)
    {
        float z = BladeStart + t * BladeLen;
        // s stays 1 up to t = 0.9, then falls linearly to Sori (0.03) at t = 1. Example: at t =
        // 0.95, s ≈ 0.515.
        float s = t <= TipStart ? 1f : Mathf.Lerp(1f, Sori, (t - TipStart) / (1f - TipStart));
        // From BladeThick at the heel to 35% of it at the point
        float thickness = BladeThick * Mathf.Lerp(0.35f, 1f, s);
        float top = BladeWidth / 2f;
        // 0 at the heel, rising to 0.03 m at the tip.
        float yo = BladeYOffset(t);
        // Towards the point the profile shrinks to the back height, plus the curvature
        float Y(float y) => top - (top - y) * s + yo;
        // Order: back left, back right, right flat, edge, left flat. Edges 2 and 3 form the
        // cutting bevel.
        return new[]
        {
            new Vector3(-thickness * 0.5f, Y(top), z),
            new Vector3( thickness * 0.5f, Y(top), z),
            new Vector3( thickness * 0.5f, Y(-0.0068f), z),
            new Vector3(0f, Y(-top), z),
            new Vector3(-thickness * 0.5f, Y(-0.0068f), z)
        };
    }

    /// <summary>Ridge line: a small ring near the back of the blade, curved like the blade.</summary>
    private static Vector3[] FullerRing(float t)
    {
        float z = BladeStart + t * BladeLen;
        float w = 0.0043f;
        float yo = BladeYOffset(t);
        return new[]
        {
            new Vector3(-w, 0.0095f + yo, z),
            new Vector3( w, 0.0095f + yo, z),
            new Vector3( w, 0.0055f + yo, z),
            new Vector3(-w, 0.0055f + yo, z)
        };
    }

    private static Vector3[] EllipseRing(float z, float rx, float ry, int n)
    {
        var ring = new Vector3[n];
        for (int i = 0; i < n; i++)
        {
            // n points evenly spaced, starting at +X and going towards +Y.
            float a = i * Mathf.PI * 2f / n;
            ring[i] = new Vector3(Mathf.Cos(a) * rx, Mathf.Sin(a) * ry, z);
        }
        return ring;
    }

    /// <summary>Guard outline: a flat octagon, taller than the blade.</summary>
    private static Vector3[] GuardRing(float z, float scale)
    {
        var pts = new[]
        {
            new Vector2(0.012f, 0.050f), new Vector2(Sori, 0.020f), new Vector2(Sori, -0.020f),
            new Vector2(0.012f, -0.050f), new Vector2(-0.012f, -0.050f), new Vector2(-0.030f, -0.020f), new Vector2(-0.030f, 0.020f),
            new Vector2(-0.012f, 0.050f)
        };
        var ring = new Vector3[pts.Length];
        for (int i = 0; i < pts.Length; i++)
        {
            ring[i] = new Vector3(pts[i].x * scale, pts[i].y * scale, z);
        }
        return ring;
    }

    private static void Solid(MeshBuilder mb, Vector3[] a, Vector3[] b)
    {
        MeshBuilder.Loft(a, b, mb);
        // The first ring's cap faces -Z, so 'a' must be the ring with the lower z.
        mb.Cap(a, Vector3.back);
        mb.Cap(b, Vector3.forward);
    }

    public static Parts Build()
    {
        Vector3[] HabakiRing(float z) => new[]
        {
            new Vector3(-0.0065f, 0.021f, z),
            new Vector3( 0.0065f, 0.021f, z),
            new Vector3( 0.0065f, -0.021f, z),
            new Vector3(-0.0065f, -0.021f, z)
        };

        var steel = new MeshBuilder(20f);
        var carbon = new MeshBuilder(28f);
        var neon = new MeshBuilder();
        var accent = new MeshBuilder();

        // 20 segments of 0.035 m each along the blade.
        int steps = 20;

        // Blade: five-sided cross-section, thinner towards the point; the cutting edge is neon
        var prev = BladeRing(0f);
        for (int i = 1; i <= steps; i++)
        {
            var ring = BladeRing(i / (float)steps);
            // The builders follow the ring's edges in order, so edges 2 and 3, the cutting bevel,
            // get the neon material.
            MeshBuilder.Loft(prev, ring, steel, steel, neon, neon, steel);
            prev = ring;
        }
        // Only the tip is capped. The heel ring sits inside the larger habaki, which starts at the
        // same z.
        steel.Cap(prev, Vector3.forward);

        // Ridge line: a thin neon strip along the blade
        var fuller = FullerRing(0.05f);
        // Runs from t = 0.05 to 0.86, ending before the blade narrows at TipStart. Its half-width
        // of 0.0043 exceeds the blade's half-thickness of 0.0035, so it shows on both faces.
        neon.Cap(fuller, Vector3.back);
        for (int i = 1; i <= 14; i++)
        {
            var ring = FullerRing(Mathf.Lerp(0.05f, 0.86f, i / 14f));
            MeshBuilder.Loft(fuller, ring, neon);
            fuller = ring;
        }
        neon.Cap(fuller, Vector3.forward);

        // Habaki collar on the blade above the guard, then the guard with its accent rim
        Solid(steel, HabakiRing(BladeStart), HabakiRing(0.046f));
        Solid(carbon, GuardRing(0f, 1f), GuardRing(BladeStart, 1f));
        // Scaled 1.06 so the rim stands out around the guard, within the guard's z span of 0 to
        // 0.012.
        Solid(accent, GuardRing(0.004f, 1.06f), GuardRing(0.008f, 1.06f));

        // Handle: rings with a tapered profile and 3 accent wraps
        float[] hz = { -0.270f, -0.180f, -0.090f, 0.000f };
        // The handle is 7% thinner in its middle section.
        float[] hs = { 1f, 0.93f, 0.93f, 1f };
        for (int i = 0; i < hz.Length - 1; i++)
        {
            MeshBuilder.Loft(
                EllipseRing(hz[i], 0.0130f * hs[i], 0.0175f * hs[i], 10),
                EllipseRing(hz[i + 1], 0.0130f * hs[i + 1], 0.0175f * hs[i + 1], 10), carbon);
        }
        foreach (float z in new[] { -0.060f, -0.135f, -0.210f })
        {
            // Each wrap is 6 mm long and 8% larger than the handle, so it stands proud of it.
            Solid(accent, EllipseRing(z - 0.003f, 0.0130f * 1.08f, 0.0175f * 1.08f, 10), EllipseRing(z + 0.003f, 0.0130f * 1.08f, 0.0175f * 1.08f, 10));
        }

        // Pommel at the lower end, with an accent ring
        Solid(steel, EllipseRing(MinZ, 0.0182f * 0.8f, 0.0245f * 0.8f, 10), EllipseRing(-0.270f, 0.0182f * 0.8f, 0.0245f * 0.8f, 10));
        // The ring spans -0.297 to -0.294 and is smaller than the pommel's end face.
        Solid(accent, EllipseRing(-0.297f, 0.0195f * 0.4f, 0.02625f * 0.4f, 10), EllipseRing(-0.294f, 0.0195f * 0.4f, 0.02625f * 0.4f, 10));

        return new Parts
        {
            Steel = steel.ToMesh("Katana Steel"),
            Carbon = carbon.ToMesh("Katana Carbon"),
            Neon = neon.ToMesh("Katana Neon"),
            Accent = accent.ToMesh("Katana Accent")
        };
    }

    /// <summary>
    /// Air slash mesh: a crescent swept over 140 degrees around the local X axis, thickest in
    /// the middle and thinning towards both ends.
    /// </summary>
    public static Mesh BuildSlash()
    {
        Vector3[] Ring(float k)
        {
            // k from 0 to 1 sweeps -70° to +70°, a total of 140 degrees.
            float a = Mathf.Lerp(-70f, 70f, k) * Mathf.Deg2Rad;
            // Thickness falls off towards both ends of the arc
            float fwd = Mathf.Max(Sori, Mathf.Cos((k - 0.5f) * Mathf.PI));
            var dir = new Vector3(0f, Mathf.Sin(a), Mathf.Cos(a));
            // A point on a 0.9 m radius around a centre 0.675 m behind the origin. Example: the
            // middle lies at z = 0.225.
            var belly = dir * TipStart - Vector3.forward * (TipStart * 0.75f);
            return new[]
            {
                belly + dir * (0.100f * fwd),
                belly + Vector3.right * (0.018f * fwd),
                belly - dir * (0.100f * fwd),
                belly - Vector3.right * (0.018f * fwd)
            };
        }

        var mb = new MeshBuilder();
        var prev = Ring(0f);
        // The first ring is at -70°, the lower end, so its cap faces down.
        mb.Cap(prev, Vector3.down); // Closed lower end
        for (int i = 1; i <= 16; i++)
        {
            var ring = Ring(i / 16f);
            MeshBuilder.Loft(prev, ring, mb);
            prev = ring;
        }
        mb.Cap(prev, Vector3.up);
        return mb.ToMesh("Katana Air Slash");
    }

    /// <summary>
    /// Carbon weave texture, generated in code: dark grey bundles in a tileable 2/2 twill pattern.
    /// </summary>
    public static Texture2D BuildCarbonTexture()
    {
        // 64 / 8 gives 8 bundles per side. The twill period of 4 divides 8, so the texture tiles.
        const int size = 64, bundle = 8; // 8x8 bundles of 8x8 px, 2/2 twill
        var tex = new Texture2D(size, size, TextureFormat.RGBA32, true)
        {
            name = "Katana Carbon Weave",
            wrapMode = TextureWrapMode.Repeat,
            filterMode = FilterMode.Bilinear,
            hideFlags = HideFlags.DontUnloadUnusedAsset
        };
        var pixels = new Color[size * size];
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                int tx = x / bundle, ty = y / bundle;
                // Two bundles over, then two under, shifted by one per row, which forms the
                // diagonal twill.
                bool warpOver = (tx + ty) % 4 < 2;
                // Brighter in the middle of each bundle, darker at its edges
                float across = Mathf.Sin(((warpOver ? y % bundle : x % bundle) + 0.5f) / bundle * Mathf.PI);
                float v = warpOver ? Mathf.Lerp(0.05f, 0.30f, across) : Mathf.Lerp(0.03f, 0.17f, across);
                // Blue is raised by 5% for a slightly cool grey.
                pixels[y * size + x] = new Color(v, v, v * 1.05f, 1f);
            }
        }
        tex.SetPixels(pixels);
        // Mipmaps are rebuilt and the pixels stay readable.
        tex.Apply(updateMipmaps: true, makeNoLongerReadable: false);
        return tex;
    }
}
