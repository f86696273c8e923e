// Stand-in for BepInEx's BaseUnityPlugin: the MonoBehaviour every plug-in derives from, which
// hands the plug-in its own log source and config file.
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx;

/// <summary>Base class of every plug-in; gives it a logger and a config file.</summary>
public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
{
    /// <summary>Sets up Logger and Config from the class's BepInPlugin attribute.</summary>
    // Done in the constructor rather than later because the plug-in's Awake, which reads both,
    // runs as soon as the component is added.
    protected BaseUnityPlugin()
    {
        BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
        Logger = new ManualLogSource(metadata.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"));
    }

    /// <summary>Log source named after the plug-in.</summary>
    protected ManualLogSource Logger { get; }

    /// <summary>The plug-in's settings, stored in BepInEx/config/&lt;GUID&gt;.cfg.</summary>
    protected ConfigFile Config { get; }
}
