// Stand-in for BepInEx's logging API: a named log source that writes each message as one line to
// the console, in the layout of BepInEx's console log.
using System;

namespace BepInEx.Logging;

/// <summary>A named source of log messages.</summary>
public class ManualLogSource
{
    /// <summary>Creates a source whose lines are tagged with sourceName.</summary>
    public ManualLogSource(string sourceName)
    {
        SourceName = sourceName;
    }

    /// <summary>Name shown in every line from this source.</summary>
    public string SourceName { get; }

    /// <summary>Writes an informational message.</summary>
    public void LogInfo(object data) => Write("Info", data);

    /// <summary>Writes a warning.</summary>
    public void LogWarning(object data) => Write("Warning", data);

    /// <summary>Writes an error.</summary>
    public void LogError(object data) => Write("Error", data);

    private void Write(string level, object data)
    {
        // The level is padded to 7, the length of "Warning", so the source names line up as in
        // BepInEx's console.
        Console.Out.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}
