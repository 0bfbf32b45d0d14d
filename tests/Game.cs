using System.IO;
using Example;
using NeonArsenal;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

// The engine stand-in, the settings sync and the Harmony patches are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NeonArsenal.Tests;

/// <summary>Loads the plugin once per test run, as the loader does, from a fresh config file.</summary>
internal static class Game
{
    internal static readonly Plugin Loaded = Load();
    internal static readonly Vector3 Down = new(0f, -8f, 0f);
    /// <summary>A frame long enough for the settings sync to tick.</summary>
    internal const float SyncFrame = 2f;

    private static Plugin Load()
    {
        string cfg = Path.Combine("BepInEx", "config", Plugin.GUID + ".cfg");
        if (File.Exists(cfg))
        {
            File.Delete(cfg);
        }
        return Level.LoadPlugin();
    }

    /// <summary>A new level out of any room, with the sword started by the game.</summary>
    internal static Level NewLevel()
    {
        _ = Loaded;
        if (PhotonNetwork.InRoom)
        {
            PhotonNetwork.SetRoom(null);
            Engine.Step(SyncFrame);
        }
        var level = new Level();
        Engine.Step(Time.fixedDeltaTime);
        return level;
    }

    internal static Room JoinAsGuest(string hostSettings)
    {
        var room = new Room(new Player());
        room.CustomProperties[Plugin.GUID + "_config"] = hostSettings;
        PhotonNetwork.SetRoom(room);
        Engine.Step(SyncFrame);
        return room;
    }
}
