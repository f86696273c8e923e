// Stand-in for BepInEx's Paths: where the loader keeps its folders inside the game's folder.
using System;
using System.IO;

namespace BepInEx;

/// <summary>Folders BepInEx uses, relative to the game's folder.</summary>
public static class Paths
{
    /// <summary>The folder holding the plug-ins' .cfg files: BepInEx/config in the game's folder.</summary>
    // Worked out on every read because the game's folder is the working directory, which a host
    // may change after this class is first used.
    public static string ConfigPath => Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");
}
