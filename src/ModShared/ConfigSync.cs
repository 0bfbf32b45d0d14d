using System;
using System.Collections.Generic;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;

namespace ModShared;

/// <summary>
/// Shares the host's config values with the other players who have the same mod.
///
/// The master client publishes its current value for every entry of the mod's config as a room
/// property named 'modName + "_config"'. The other clients apply those values while they are in
/// the room. Entries marked as local always keep the player's own values. When a client leaves
/// the room or becomes the host, its own values are restored.
/// </summary>
internal static class ConfigSync
{
    /// <summary>How often the published values are checked for changes.</summary>
    internal const float Interval = 2f;

    private static readonly HashSet<string> LocalKeys = new();
    /// <summary>
    /// Holds the player's own value for each entry the host has overwritten. A non-empty map means
    /// host values are active.
    /// </summary>
    private static readonly Dictionary<ConfigDefinition, string> Own = new();

    private static ConfigFile? _cfg;
    private static ManualLogSource? _log;
    private static string _property = "";
    /// <summary>
    /// Last snapshot this client set as the room property. Null makes the next host tick publish
    /// again.
    /// </summary>
    private static string? _published;
    /// <summary>
    /// Last host snapshot applied here. Restore clears it so the same snapshot is applied again
    /// after rejoining.
    /// </summary>
    private static string? _applied;

    /// <summary>
    /// Fires after changed host settings were applied and after the own ones were restored.
    /// Subscribe before 'Init': the first applying can run right away.
    /// </summary>
    internal static event Action? Changed;

    /// <summary>True while settings that do not belong to this client are applied.</summary>
    internal static bool Overridden => Own.Count > 0;

    /// <param name="cfg">The mods configuration file.</param>
    /// <param name="modName">The mods GUID, the room property's name.</param>
    /// <param name="localKeys">Entries that are always kept, each shaped like 'Section|Key'.</param>
    internal static void Init(ConfigFile cfg, string modName, ManualLogSource log,
        params string[] localKeys)
    {
        _cfg = cfg;
        _log = log;
        _property = modName + "_config";
        foreach (string key in localKeys)
        {
            LocalKeys.Add(key);
        }
        var runner = new GameObject(modName + "_ConfigSync");
        // Hidden and kept across scene loads, so the sync keeps ticking for the whole session.
        runner.hideFlags = HideFlags.HideAndDontSave;
        UnityEngine.Object.DontDestroyOnLoad(runner);
        runner.AddComponent<ConfigSyncRunner>().Tick = Tick;
    }

    private static void Tick()
    {
        if (_cfg == null)
        {
            return;
        }
        bool inRoom = SemiFunc.IsMultiplayer() && PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom != null;
        if (!inRoom)
        {
            // Leaving the room brings back the player's values. Clearing _published makes this
            // client publish again when it next hosts a room.
            Restore();
            _published = null;
            return;
        }
        if (PhotonNetwork.IsMasterClient)
        {
            // A client that has just become host gets its own values back first, so it publishes
            // them and not the previous host's.
            Restore();
            string snapshot = Serialize();
            // The snapshot is built every 2 s but only sent when it differs from the last one
            // sent.
            if (snapshot == _published)
            {
                return;
            }
            _published = snapshot;
            PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable
            {
                { _property, snapshot }
            });
            _log!.LogInfo("Settings shared with the other players.");
        }
        else
        {
            // Cleared so this client publishes again if it later becomes host.
            _published = null;
            if (!PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(_property, out object? value))
            {
                return;
            }
            if (value is not string snapshot || snapshot == _applied)
            {
                return;
            }
            Apply(snapshot);
        }
    }

    private static bool IsLocal(ConfigDefinition def) =>
        LocalKeys.Contains(def.Section + "|" + def.Key);

    private static string Serialize()
    {
        var sb = new StringBuilder();
        foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> entry in _cfg!)
        {
            if (IsLocal(entry.Key))
            {
                continue;
            }
            // Tab separates fields and newline separates entries, so both are turned into spaces
            // inside a value. Example line: "Section\tKey\tValue\n".
            string value = entry.Value.GetSerializedValue() ?? "";
            sb.Append(entry.Key.Section).Append('\t')
              .Append(entry.Key.Key).Append('\t')
              .Append(value.Replace("\n", " ").Replace("\t", " "))
              .Append('\n');
        }
        return sb.ToString();
    }

    private static void Apply(string data)
    {
        int changed = 0;
        // Host values must not be written into the player's config file. Saving is turned back on
        // only when nothing is overridden.
        _cfg!.SaveOnConfigSet = false;
        foreach (string line in data.Split('\n'))
        {
            string[] parts = line.Split('\t');
            // Skips malformed lines and the empty piece after the final '\n'.
            if (parts.Length < 3)
            {
                continue;
            }
            var def = new ConfigDefinition(parts[0], parts[1]);
            if (IsLocal(def) || !_cfg.ContainsKey(def))
            {
                continue;
            }
            ConfigEntryBase entry = _cfg[def];
            try
            {
                string? current = entry.GetSerializedValue();
                if (current == parts[2])
                {
                    continue;
                }
                // Only the first value is recorded, so a second host change cannot replace the
                // player's value with an earlier host value.
                if (!Own.ContainsKey(def))
                {
                    Own[def] = current;
                }
                entry.SetSerializedValue(parts[2]);
                changed++;
            }
            catch (Exception e)
            {
                _log!.LogDebug("Host setting " + parts[0] + "." + parts[1] + " ignored: " + e.Message);
            }
        }
        // Marked as applied even if some entries threw, so those are not retried until the
        // snapshot changes.
        _applied = data;
        if (Own.Count == 0)
        {
            _cfg.SaveOnConfigSet = true;
        }
        _log!.LogInfo($"Using the host's settings ({changed} value(s) differ from yours).");
        if (changed > 0)
        {
            Notify();
        }
    }

    private static void Restore()
    {
        _applied = null;
        if (Own.Count == 0)
        {
            return;
        }
        foreach (KeyValuePair<ConfigDefinition, string> entry in Own)
        {
            try
            {
                if (_cfg!.ContainsKey(entry.Key))
                {
                    _cfg[entry.Key].SetSerializedValue(entry.Value);
                }
            }
            catch (Exception e)
            {
                _log!.LogDebug("Could not restore " + entry.Key.Section + "." + entry.Key.Key + ": " + e.Message);
            }
        }
        // Cleared even for entries that failed to restore, so Overridden becomes false.
        Own.Clear();
        _cfg!.SaveOnConfigSet = true;
        _log!.LogInfo("Back to your own settings.");
        Notify();
    }

    private static void Notify()
    {
        try
        {
            // A failing subscriber is logged and cannot break the sync.
            Changed?.Invoke();
        }
        catch (Exception e)
        {
            _log!.LogError($"Applying changed settings failed: {e}");
        }
    }
}

public class ConfigSyncRunner : MonoBehaviour
{
    internal Action? Tick;

    private float _timer;

    private void Update()
    {
        // Unscaled time keeps ticking while the time scale is 0. The timer starts at 0, so the
        // first Update ticks at once.
        _timer -= Time.unscaledDeltaTime;
        if (_timer > 0f)
        {
            return;
        }
        _timer = ConfigSync.Interval;
        try
        {
            Tick?.Invoke();
        }
        catch (Exception)
        {
            // exceptions inside a Unity message only produce undescriptive "NullReference" lines
        }
    }
}
