using System;
using HarmonyLib;
using UnityEngine;

namespace NeonArsenal;

/// <summary>
/// Turns each sword item into the neon katana when the game starts it: hides the sword's own
/// look, adds the katana's parts with a Tip at the blade's point, and the air slash.
/// </summary>
[HarmonyPatch(typeof(ItemMelee), "Start")]
internal static class KatanaPatch
{
    private const string SwordName = "Item Melee Sword";

    // Built on the first sword and shared by every katana.
    private static KatanaModel.Parts? _parts;
    private static Material[]? _materials;

    private static void Postfix(ItemMelee __instance)
    {
        GameObject item = __instance.gameObject;
        // Spawned items are named after their prefab, with "(Clone)" behind.
        if (!item.name.StartsWith(SwordName, StringComparison.Ordinal))
        {
            return;
        }
        foreach (Renderer r in __instance.GetComponentsInChildren<Renderer>())
        {
            r.enabled = false;
        }
        _parts ??= KatanaModel.Build();
        _materials ??= new[]
        {
            Plugin.MakeMaterial(new Color(0.78f, 0.8f, 0.84f), false),
            Plugin.MakeMaterial(new Color(1f, 1f, 1f), false, KatanaModel.BuildCarbonTexture()),
            Plugin.MakeMaterial(Plugin.Neon, true),
            Plugin.MakeMaterial(new Color(0.9f, 0.15f, 0.75f), false)
        };
        var visual = new GameObject("Katana Visual");
        visual.transform.SetParent(item.transform, false);
        Plugin.AddMesh(visual.transform, "Steel", _parts.Steel, _materials[0]);
        Plugin.AddMesh(visual.transform, "Carbon", _parts.Carbon, _materials[1]);
        Plugin.AddMesh(visual.transform, "Neon", _parts.Neon, _materials[2]);
        Plugin.AddMesh(visual.transform, "Accent", _parts.Accent, _materials[3]);
        var tip = new GameObject("Tip");
        tip.transform.SetParent(visual.transform, false);
        tip.transform.localPosition = new Vector3(0f, 0f, KatanaModel.MaxZ);
        item.AddComponent<KatanaAirSlash>();
    }
}
