// Stand-in for BepInEx's Chainloader: finds the plug-in classes in the given assemblies, drops those
// not installed, not meant for this process or missing a hard dependency, and creates the rest in
// dependency order on one manager GameObject, recording each in PluginInfos.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;

namespace BepInEx.Bootstrap;

/// <summary>A loaded plug-in: its metadata and its component.</summary>
public class PluginInfo
{
    internal PluginInfo(BepInPlugin metadata)
    {
        Metadata = metadata;
    }

    /// <summary>The plug-in's BepInPlugin attribute.</summary>
    public BepInPlugin Metadata { get; }

}

/// <summary>Loads plug-ins and keeps the table of those loaded.</summary>
public static class Chainloader
{
    // BepInEx's own log lines, the chainloader's and the config warnings.
    internal static readonly ManualLogSource Log = new("BepInEx");

    /// <summary>The loaded plug-ins by GUID.</summary>
    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();

    /// <summary>File name of the game's executable, checked against BepInProcess attributes.</summary>
    public const string ProcessName = "DSPGAME.exe";

    /// <summary>Loads the plug-ins found in assemblies, as if every one but those in notInstalled were in the plugins folder.</summary>
    public static void Start(IEnumerable<Assembly> assemblies, params string[] notInstalled)
    {
        // Each Start stands for one launch of the game, so plug-ins from an earlier one are forgotten.
        PluginInfos.Clear();

        // Sorted by GUID so the load order does not depend on reflection's order.
        Dictionary<string, Type> found = assemblies
            .Distinct()
            .SelectMany(assembly => assembly.GetTypes())
            .Where(type => type.IsSubclassOf(typeof(BaseUnityPlugin)) && !type.IsAbstract)
            // A subclass of a plug-in that does not declare its own attribute is not a second plug-in.
            .Where(type => type.GetCustomAttribute<BepInPlugin>(false) != null)
            .Where(type => !notInstalled.Contains(Metadata(type).GUID))
            .Where(RunsInThisProcess)
            .OrderBy(type => Metadata(type).GUID, StringComparer.Ordinal)
            .ToDictionary(type => Metadata(type).GUID);

        var ordered = new List<Type>();
        var visited = new HashSet<string>();
        foreach (string guid in found.Keys)
            Visit(guid, found, visited, ordered);

        var manager = new UnityEngine.GameObject("BepInEx_Manager");
        foreach (Type type in ordered)
        {
            BepInPlugin metadata = Metadata(type);
            // Dependencies come first in the order, so one not loaded by now is absent or was left out.
            string[] missing = Dependencies(type)
                .Where(d => d.Flags == BepInDependency.DependencyFlags.HardDependency)
                .Select(d => d.DependencyGUID)
                .Where(guid => !PluginInfos.ContainsKey(guid))
                .ToArray();
            if (missing.Length > 0)
            {
                Log.LogError($"Could not load [{metadata.Name} {metadata.Version}] because it has missing dependencies: "
                    + string.Join(", ", missing));
                continue;
            }

            Log.LogInfo($"Loading [{metadata.Name} {metadata.Version}]");
            // Recorded before the component is created, so the plug-in's own Awake already finds itself loaded.
            PluginInfos[metadata.GUID] = new PluginInfo(metadata);
            manager.AddComponent(type);
        }
    }

    // Appends the plug-in after the present plug-ins it depends on; the visited set also stops a
    // dependency cycle from recursing forever.
    private static void Visit(string guid, Dictionary<string, Type> found, HashSet<string> visited, List<Type> ordered)
    {
        if (!visited.Add(guid))
            return;
        foreach (string dependency in Dependencies(found[guid]).Select(d => d.DependencyGUID).OrderBy(g => g, StringComparer.Ordinal))
            if (found.ContainsKey(dependency))
                Visit(dependency, found, visited, ordered);
        ordered.Add(found[guid]);
    }

    private static bool RunsInThisProcess(Type type)
    {
        string[] processes = type.GetCustomAttributes<BepInProcess>(false).Select(p => p.ProcessName).ToArray();
        // Windows file names ignore case, so "dspgame.exe" names the same executable.
        return processes.Length == 0 || processes.Contains(ProcessName, StringComparer.OrdinalIgnoreCase);
    }

    private static BepInPlugin Metadata(Type type) => type.GetCustomAttribute<BepInPlugin>(false);

    private static IEnumerable<BepInDependency> Dependencies(Type type) => type.GetCustomAttributes<BepInDependency>(false);
}
