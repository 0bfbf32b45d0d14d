// Stand-in for BepInEx's config files (BepInEx.Configuration): entries bound by section and key,
// kept in a .cfg file that is read when it exists and saved on each change while SaveOnConfigSet
// is on. Values are written in the invariant culture. Only the members the mod calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

/// <summary>Equal by section and key.</summary>
public sealed record ConfigDefinition(string Section, string Key);

public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
{
    private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new();
    /// <summary>Values read from the file, used when their entry is bound.</summary>
    private readonly Dictionary<ConfigDefinition, string> _read = new();

    public ConfigFile(string configPath, bool saveOnInit)
    {
        ConfigFilePath = configPath;
        if (File.Exists(configPath))
        {
            string section = "";
            foreach (string line in File.ReadAllLines(configPath).Select(l => l.Trim()))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = line[1..^1];
                }
                else if (!line.StartsWith('#') && eq > 0)
                {
                    _read[new ConfigDefinition(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
                }
            }
        }
        else if (saveOnInit)
        {
            Save();
        }
    }

    public string ConfigFilePath { get; }
    public bool SaveOnConfigSet { get; set; } = true;

    public ConfigEntryBase this[ConfigDefinition key] => _entries[key];

    public bool ContainsKey(ConfigDefinition key) => _entries.ContainsKey(key);

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, description);
        if (_read.TryGetValue(entry.Definition, out string? text))
        {
            try
            {
                entry.SetSerializedValue(text);
            }
            catch (FormatException)
            {
                // A value the player mistyped keeps the default.
            }
        }
        // Binding the same section and key again replaces the entry with a new one in this stub,
        // unlike BepInEx, which returns the entry already bound.
        _entries[entry.Definition] = entry;
        if (SaveOnConfigSet)
        {
            Save();
        }
        return entry;
    }

    public void Save()
    {
        var sb = new StringBuilder();
        // Only bound entries are written, so values read for a key that was never bound are lost
        // on save here, unlike BepInEx, which keeps them as orphaned entries.
        foreach (var section in _entries.Values.GroupBy(e => e.Definition.Section))
        {
            sb.Append('[').Append(section.Key).Append("]\n");
            foreach (ConfigEntryBase e in section)
            {
                sb.Append("\n## ").Append(e.Description).Append('\n')
                  .Append(e.Definition.Key).Append(" = ").Append(e.GetSerializedValue()).Append('\n');
            }
            sb.Append('\n');
        }
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath))!);
        File.WriteAllText(ConfigFilePath, sb.ToString());
    }

    public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => _entries.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public abstract class ConfigEntryBase
{
    protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, string description)
    {
        ConfigFile = configFile;
        Definition = definition;
        Description = description;
    }

    public ConfigFile ConfigFile { get; }
    public ConfigDefinition Definition { get; }
    public string Description { get; }
    public abstract Type SettingType { get; }
    public abstract object BoxedValue { get; set; }

    public string GetSerializedValue() => Convert.ToString(BoxedValue, CultureInfo.InvariantCulture) ?? "";

    /// <summary>Throws a FormatException when the text is no value of the entry's type.</summary>
    public void SetSerializedValue(string value) =>
        BoxedValue = Convert.ChangeType(value, SettingType, CultureInfo.InvariantCulture);
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T _value;

    internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, string description)
        : base(configFile, definition, description)
    {
        _value = defaultValue;
    }

    public T Value
    {
        get => _value;
        set
        {
            _value = value;
            // This stub saves on every set, even of an equal value; BepInEx skips an unchanged
            // value and raises SettingChanged on a real change.
            if (ConfigFile.SaveOnConfigSet)
            {
                ConfigFile.Save();
            }
        }
    }

    public override Type SettingType => typeof(T);
    public override object BoxedValue { get => Value!; set => Value = (T)value; }
}
