/*
 * Tests ConfigSync in a room: a guest applies the host's tab-separated section, key and value
 * lines in memory without saving them. Leaving the room or becoming master restores your own
 * values, and a master publishes them under its GUID plus "_config" in the room's properties.
 */
using System;
using System.IO;
using ModShared;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;
using static NeonArsenal.Tests.Game;

namespace NeonArsenal.Tests;

public class SharedSettingsTests
{
    /// <summary>As the host's ConfigSync writes it; "fast" is no number, so that entry is ignored.</summary>
    private const string HostSettings = "Air Slash\tDamage\t75\nAir Slash\tSpeed\tfast\nAir Slash\tRange\t15\n";

    [Fact]
    public void In_a_room_the_hosts_settings_apply_unsaved_and_leaving_brings_yours_back()
    {
        NewLevel();
        int changed = 0;
        Action count = () => changed++;
        ConfigSync.Changed += count;
        try
        {
            JoinAsGuest(HostSettings);
            // Speed keeps its 12 because the host's "fast" is skipped.
            Assert.Equal((75, 15f, 12f), (Plugin.AirSlashDamage.Value, Plugin.AirSlashRange.Value, Plugin.AirSlashSpeed.Value));
            Assert.Contains("Damage = 40", File.ReadAllText(Loaded.Config.ConfigFilePath));
            // Changed fires once for the whole set of host values, then once more on leaving.
            Assert.Equal(1, changed);

            PhotonNetwork.SetRoom(null);
            // Your values come back after a SyncFrame step.
            Engine.Step(SyncFrame);
            Assert.Equal((40, 10f), (Plugin.AirSlashDamage.Value, Plugin.AirSlashRange.Value));
            Assert.Equal(2, changed);
        }
        finally
        {
            ConfigSync.Changed -= count;
        }
    }

    [Fact]
    public void Becoming_host_brings_your_settings_back_and_shares_them()
    {
        NewLevel();
        Room room = JoinAsGuest(HostSettings);
        room.MasterClient = PhotonNetwork.LocalPlayer;
        Engine.Step(SyncFrame);
        Assert.Equal(40, Plugin.AirSlashDamage.Value);
        Assert.Contains("Air Slash\tDamage\t40\n", (string)room.CustomProperties[Plugin.GUID + "_config"]);
    }

    [Fact]
    public void Entries_marked_local_keep_your_value()
    {
        // "Air Slash|Cooldown" names one entry as section|key and marks it local.
        ConfigSync.Init(Loaded.Config, Plugin.GUID, Plugin.Log, "Air Slash|Cooldown");
        NewLevel();
        JoinAsGuest("Air Slash\tCooldown\t9\nAir Slash\tDamage\t75\n");
        Assert.Equal((1.5f, 75), (Plugin.AirSlashCooldown.Value, Plugin.AirSlashDamage.Value));
    }
}
