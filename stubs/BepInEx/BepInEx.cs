// Stand-in for the BepInEx mod loader's plugin API (BepInEx): the plugin attribute and the base
// class that gives a plugin its config file and log source. Only the members the mod calls.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
    }

    public string GUID { get; }
    public string Name { get; }
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    /// <summary>Made before Awake, from the plugin's attribute: BepInEx/config/&lt;GUID&gt;.cfg under the working folder.</summary>
    protected BaseUnityPlugin()
    {
        BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>()
            ?? throw new InvalidOperationException(GetType() + " has no BepInPlugin attribute.");
        Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"), true);
        Logger = new ManualLogSource(info.Name);
    }

    public ConfigFile Config { get; }
    protected ManualLogSource Logger { get; }
}
