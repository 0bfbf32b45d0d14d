// Stand-in for BepInEx's logging (BepInEx.Logging): a log source that writes each line with its
// level and source to the console. Only the members the mod calls.
using System;

namespace BepInEx.Logging;

public class ManualLogSource
{
    public ManualLogSource(string sourceName)
    {
        SourceName = sourceName;
    }

    public string SourceName { get; }

    public void LogInfo(object data) => Write("Info", data);
    public void LogDebug(object data) => Write("Debug", data);
    public void LogError(object data) => Write("Error", data);

    private void Write(string level, object data) => Console.WriteLine($"[{level,-5}:{SourceName}] {data}");
}
