// Stand-in for BepInEx's plug-in attributes: the metadata, dependencies and target processes a
// plug-in class declares, which the Chainloader stand-in reads to decide what to load and when.
using System;

namespace BepInEx;

/// <summary>Marks a class as a plug-in and names it.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class BepInPlugin : Attribute
{
    /// <summary>Declares the plug-in's unique id, display name and version.</summary>
    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = Version;
    }

    /// <summary>Unique id other plug-ins use to depend on or look up this one.</summary>
    public string GUID { get; }

    /// <summary>Display name, also the name of the plug-in's log source.</summary>
    public string Name { get; }

    /// <summary>Version text, shown in the loader's log lines.</summary>
    public string Version { get; }
}

/// <summary>Declares another plug-in that must (hard) or may (soft) be loaded before this one.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency : Attribute
{
    /// <summary>How strongly a plug-in needs its dependency.</summary>
    public enum DependencyFlags
    {
        /// <summary>The plug-in is not loaded without the dependency.</summary>
        HardDependency = 1,

        /// <summary>The dependency is only loaded first when it is present.</summary>
        SoftDependency = 2,
    }

    /// <summary>Names the plug-in depended on by GUID and how strong the dependency is.</summary>
    public BepInDependency(string guid, DependencyFlags flags)
    {
        DependencyGUID = guid;
        Flags = flags;
    }

    /// <summary>GUID of the plug-in depended on.</summary>
    public string DependencyGUID { get; }

    /// <summary>Whether the dependency is hard or soft.</summary>
    public DependencyFlags Flags { get; }
}

/// <summary>Limits a plug-in to the named game executable; without any, it loads in every process.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInProcess : Attribute
{
    /// <summary>Names an executable, e.g. "DSPGAME.exe", the plug-in may load in.</summary>
    public BepInProcess(string processName)
    {
        ProcessName = processName;
    }

    /// <summary>File name of the executable.</summary>
    public string ProcessName { get; }
}
