/*
 * Drives the mod through the Game test helpers: each test builds a fresh level, grabs and swings
 * its sword, steps the engine and checks the waves, the enemies' health or the written config.
 * Level.Waves is 0 once Level.RunWaves has run, and the float that RunWaves returns is compared
 * with the wall and the range. Bounds are taken from Plugin's bound settings, so they follow
 * whatever values the config holds.
 */
using System.IO;
using System.Linq;
using Example;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;
using static NeonArsenal.Tests.Game;

namespace NeonArsenal.Tests;

public class JobTests
{
    [Fact]
    public void Loading_binds_the_settings_and_builds_a_resting_slash_prefab()
    {
        NewLevel();
        Assert.Equal(Path.Combine("BepInEx", "config", "NeonArsenal.cfg"), Loaded.Config.ConfigFilePath);
        string cfg = File.ReadAllText(Loaded.Config.ConfigFilePath);
        Assert.Contains("[Air Slash]", cfg);
        foreach (string key in new[] { "Enabled", "Swing Speed", "Cooldown", "Speed", "Range", "Damage" })
        {
            // Each key is matched after a newline, so it must start its own line, as Save writes
            // it.
            Assert.Contains("\n" + key + " = ", cfg);
        }
        GameObject prefab = Plugin.SlashPrefab!;
        Assert.False(prefab.activeInHierarchy);
        Assert.NotNull(prefab.GetComponent<AirSlashProjectile>());
        Assert.NotNull(prefab.transform.Find(AirSlashProjectile.VisualName)!.GetComponent<MeshFilter>().sharedMesh);
        Assert.NotNull(prefab.transform.Find(AirSlashProjectile.LightName)!.GetComponent<Light>());
        Assert.NotNull(prefab.transform.Find(AirSlashProjectile.HurtName));
    }

    [Fact]
    public void The_sword_becomes_the_katana_and_other_melee_items_stay()
    {
        Level level = NewLevel();
        Transform sword = level.Sword.transform;
        MeshFilter[] parts = sword.Find("Katana Visual")!.GetComponentsInChildren<MeshFilter>();
        // The katana must be built from exactly these four meshes in this order, and the second,
        // Carbon, must carry a textured material.
        Assert.Equal(new[] { "Steel", "Carbon", "Neon", "Accent" }, parts.Select(p => p.name));
        Assert.All(parts, p => Assert.True(p.GetComponent<MeshRenderer>().enabled));
        Assert.NotNull(parts[1].GetComponent<MeshRenderer>().sharedMaterial!.mainTexture);
        Assert.False(sword.Find("Sword Mesh")!.GetComponent<MeshRenderer>().enabled);
        Assert.Equal(new Vector3(0f, 0f, KatanaModel.MaxZ), sword.Find("Katana Visual/Tip")!.localPosition);
        Assert.NotNull(level.Sword.GetComponent<KatanaAirSlash>());

        var pan = new GameObject("Item Melee Frying Pan");
        pan.AddComponent<ItemMelee>();
        // One fixed step gives the mod its chance to act on the new melee item, yet the pan must
        // be left alone.
        Engine.Step(Time.fixedDeltaTime);
        Assert.Null(pan.transform.Find("Katana Visual"));
        Assert.Null(pan.GetComponent<KatanaAirSlash>());
    }

    [Fact]
    public void A_fast_downward_swing_sends_a_wave_forward_along_the_ground()
    {
        Level level = NewLevel();
        level.GrabSword();
        level.Swing(Down);
        AirSlashProjectile wave = Assert.Single(Object.FindObjectsOfType<AirSlashProjectile>());
        // Away from the player at the origin, towards the tip; started 0.9 m up and 0.8 m ahead,
        // and flown for at most the swing's two frames since.
        Assert.True(Vector3.Dot(wave.transform.forward, Vector3.forward) > 0.999f);
        Assert.Equal(0.9f, wave.transform.position.y, 3);
        // With a speed of 12, for example, the wave may be up to 24 × fixedDeltaTime metres past
        // its 0.8 m start.
        Assert.InRange(wave.transform.position.z, 0.8f, 0.8f + 2f * Plugin.AirSlashSpeed.Value * Time.fixedDeltaTime);
    }

    [Fact]
    public void Unheld_slow_or_diagonal_swings_send_nothing()
    {
        Level level = NewLevel();
        // Swung before the sword is grabbed.
        level.Swing(Down);
        level.GrabSword();
        // Held and straight down, but slow.
        level.Swing(new Vector3(0f, -2f, 0f));
        // Fast, but more forward than down.
        level.Swing(new Vector3(0f, -6f, 10f));
        Assert.Equal(0, Level.Waves);
    }

    [Fact]
    public void A_katana_waits_its_cooldown_between_waves()
    {
        Level level = NewLevel();
        level.GrabSword();
        level.Swing(Down);
        // The return swing and the next down swing both fall inside the cooldown, so the count
        // stays at one.
        level.Swing(-Down);
        level.Swing(Down);
        Assert.Equal(1, Level.Waves);
        // The first wave is gone after RunWaves, so the single wave counted after the cooldown
        // step is a new one.
        Level.RunWaves();
        Engine.Step(Plugin.AirSlashCooldown.Value);
        level.Swing(Down);
        Assert.Equal(1, Level.Waves);
    }

    [Fact]
    public void In_a_room_only_the_master_detects_swings_and_only_its_RPC_spawns_a_wave()
    {
        Level level = NewLevel();
        level.GrabSword();
        // The room is made with another Player, so the local player is not its master; the RPC
        // sent below must spawn nothing either.
        PhotonNetwork.SetRoom(new Room(new Player()));
        level.Swing(Down);
        level.Sword.GetComponent<PhotonView>().RPC("AirSlashRPC", RpcTarget.All, Vector3.zero, Vector3.forward);
        Assert.Equal(0, Level.Waves);

        PhotonNetwork.CurrentRoom!.MasterClient = PhotonNetwork.LocalPlayer;
        level.Swing(Down);
        Assert.Equal(1, Level.Waves);
    }

    [Fact]
    public void The_wave_hurts_each_enemy_in_its_path_once_and_fades_at_a_wall()
    {
        Level level = NewLevel();
        EnemyParent behindWall = Level.Enemy("Enemy Behind Wall", new Vector3(0f, 0f, 9f));
        level.GrabSword();
        level.Swing(Down);
        float furthest = Level.RunWaves();
        // The near enemy loses the damage exactly once: with 40 it ends at 60, not lower.
        Assert.Equal(100 - Plugin.AirSlashDamage.Value, Level.Health(level.NearEnemy));
        Assert.Equal(100, Level.Health(level.BesideEnemy));
        Assert.Equal(100, Level.Health(behindWall));
        // The wave fades short of the wall, so the enemy at z = 9 behind it keeps full health.
        Assert.InRange(furthest, 7f, 7.85f);
        Assert.Equal(0, Level.Waves);
    }

    [Fact]
    public void Without_a_wall_the_wave_fades_at_its_range()
    {
        Level level = NewLevel();
        Object.Destroy(level.Wall);
        EnemyParent beyond = Level.Enemy("Enemy Beyond Range", new Vector3(0f, 0f, 13f));
        level.GrabSword();
        level.Swing(Down);
        float furthest = Level.RunWaves();
        Assert.Equal(100, Level.Health(beyond));
        // Started about 0.8 m ahead of the player.
        Assert.InRange(furthest, Plugin.AirSlashRange.Value, Plugin.AirSlashRange.Value + 1.2f);
        Assert.Equal(0, Level.Waves);
    }
}
