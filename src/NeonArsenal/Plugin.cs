using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using ModShared;
using UnityEngine;

namespace NeonArsenal;

/// <summary>
/// The mod's entry point, added by the loader to its manager object. Awake binds the settings,
/// starts sharing them in rooms, builds the slash prefab and patches the melee items.
/// </summary>
[BepInPlugin(GUID, "Neon Arsenal", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
    /// <summary>Also names the room property that ConfigSync shares the settings in.</summary>
    public const string GUID = "NeonArsenal";
    private const string Section = "Air Slash";

    internal static readonly Color Neon = new(0f, 1f, 0.85f);

    internal static ManualLogSource Log = null!;
    /// <summary>Copied by Instantiate for each wave; the prefab itself never flies.</summary>
    internal static GameObject? SlashPrefab;
    internal static ConfigEntry<bool> AirSlashEnabled = null!;
    internal static ConfigEntry<float> AirSlashSwingSpeed = null!;
    internal static ConfigEntry<float> AirSlashCooldown = null!;
    internal static ConfigEntry<float> AirSlashSpeed = null!;
    internal static ConfigEntry<float> AirSlashRange = null!;
    internal static ConfigEntry<int> AirSlashDamage = null!;

    private void Awake()
    {
        Log = Logger;
        AirSlashEnabled = Config.Bind(Section, "Enabled", true,
            "Swinging the katana fast and straight down sends a wave along the ground.");
        AirSlashSwingSpeed = Config.Bind(Section, "Swing Speed", 4f,
            "How fast (m/s) the katana's tip must move downwards to send a wave.");
        AirSlashCooldown = Config.Bind(Section, "Cooldown", 1.5f, "Seconds between two waves of one katana.");
        AirSlashSpeed = Config.Bind(Section, "Speed", 12f, "How fast the wave flies (m/s).");
        AirSlashRange = Config.Bind(Section, "Range", 10f, "How far the wave flies (m).");
        AirSlashDamage = Config.Bind(Section, "Damage", 40, "Damage to each enemy the wave passes.");
        ConfigSync.Init(Config, GUID, Logger);
        SlashPrefab = BuildSlashPrefab();
        new Harmony(GUID).PatchAll(typeof(Plugin).Assembly);
        Log.LogInfo("Loaded: melee swords become neon katanas.");
    }

    private static GameObject BuildSlashPrefab()
    {
        // The prefab sits under an inactive holder, so it never runs itself; its copies are
        // roots and active. Hidden and kept across scene loads like the other mod objects.
        var holder = new GameObject(GUID + "_Prefabs") { hideFlags = HideFlags.HideAndDontSave };
        holder.SetActive(false);
        DontDestroyOnLoad(holder);
        var slash = new GameObject("Neon Air Slash");
        slash.transform.SetParent(holder.transform, false);
        AddMesh(slash.transform, AirSlashProjectile.VisualName, KatanaModel.BuildSlash(), MakeMaterial(Neon, true));
        var light = new GameObject(AirSlashProjectile.LightName);
        light.transform.SetParent(slash.transform, false);
        Light l = light.AddComponent<Light>();
        l.color = Neon;
        l.intensity = 3f;
        l.range = 4f;
        new GameObject(AirSlashProjectile.HurtName).transform.SetParent(slash.transform, false);
        slash.AddComponent<AirSlashProjectile>();
        return slash;
    }

    internal static Material MakeMaterial(Color color, bool emissive, Texture2D? texture = null)
    {
        var material = new Material(Shader.Find("Standard")) { color = color, mainTexture = texture };
        if (emissive)
        {
            material.EnableKeyword("_EMISSION");
            material.SetColor("_EmissionColor", color * 2f);
        }
        return material;
    }

    internal static GameObject AddMesh(Transform parent, string name, Mesh mesh, Material material)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        go.AddComponent<MeshRenderer>().sharedMaterial = material;
        return go;
    }
}
