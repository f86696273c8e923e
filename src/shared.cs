/*
 * Plugin entry point that runs each fix in turn through Apply, which logs the string a fix returns
 * or the error it throws, so one failing fix never stops the others. Fixes for other mods start
 * with Loaded, then use FindType or HasMember to detect a mod version that already carries the
 * same fix. ThrowIfMissing turns a null reflection lookup into a MissingMemberException naming the
 * member, which Apply then logs.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace LorraFen;

/// <summary>Main plug-in. Repairs text that doesn't fit its control and
/// windows drawn wrongly by other mods.</summary>
[BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
[BepInProcess("DSPGAME.exe")]
[BepInDependency("cn.blacksnipe.dsp.Multfuntion_mod", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("starfi5h.plugin.LaserClearing", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("org.soardev.mechadronestweaks", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("org.soardev.uxassist", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("org.soardev.universegentweaks", BepInDependency.DependencyFlags.SoftDependency)]
public class Plugin : BaseUnityPlugin
{
    internal static ManualLogSource Log;

    private void Awake()
    {
        // Log is set first because Apply and the fixes write to it.
        Log = Logger;
        Harmony harmony = new(MyPluginInfo.PLUGIN_GUID);

        // a vanilla fix works whether or not its mod is installed
        Apply("tech title", harmony, TechTitleFix.Apply);
        Apply("shop tip name", harmony, TipTitleFix.Apply);

        // compatibility with other mods, each needing their own one
        Apply(MechaDronesTweaksFix.Guid, harmony, MechaDronesTweaksFix.Apply);
        Apply(MultifunctionFix.Guid, harmony, MultifunctionFix.Apply);
        Apply(LaserClearingFix.Guid, harmony, LaserClearingFix.Apply);
        Apply(StarmapFilterFix.Guid, harmony, StarmapFilterFix.Apply);
        Apply(UniverseGenTweaksFix.Guid, harmony, UniverseGenTweaksFix.Apply);
    }

    public static bool Loaded(string guid)
    {
        // Checks the GUID against the plugins BepInEx has loaded; the soft dependencies above make
        // BepInEx load these mods first when present.
        return BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(guid);
    }

    /// <summary>Any type with this full name, whatever its assembly.</summary>
    public static Type FindType(string fullName)
    {
        // Scans every type Harmony can see and returns the first whose full name matches, or null
        // if none does.
        foreach (Type type in AccessTools.AllTypes())
            if (type.FullName == fullName) return type;
        return null;
    }

    /// <summary>True if the type itself declares a field, property or method of that name.</summary>
    public static bool HasMember(Type type, string name)
    {
        if (type is null) return false;
        // DeclaredOnly keeps inherited members from counting, so only the named type's own
        // declarations mark a version.
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        return type.GetField(name, flags) is not null || type.GetProperty(name, flags) is not null || type.GetMethod(name, flags) is not null;
    }

    /// <summary>Logs a fix's outcome. An optional fix that cannot run must not fail the rest.</summary>
    private static void Apply(string name, Harmony harmony, Func<Harmony, string> fix)
    {
        // An exception from a reflection call arrives wrapped in TargetInvocationException; the
        // inner exception is logged in its place.
        try { Log.LogInfo(name + ": " + fix(harmony)); }
        catch (Exception e) { Log.LogError(name + ": " + ((e as TargetInvocationException)?.InnerException ?? e)); }
    }
}

internal static class MemberExtensions
{
    /// <summary>
    /// Works on any reference type, returning the value unchanged when it is not null.
    /// </summary>
    public static T ThrowIfMissing<T>(this T member, string name) where T : class => member ?? throw new MissingMemberException(name);
}
