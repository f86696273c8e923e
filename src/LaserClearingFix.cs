/*
 * When LaserClearing is loaded and lacks its own fix, a prefix on UI_Patch.OnEnableChanged checks
 * UI_Patch's static button field. While that field is null, the prefix sets the static status
 * field back to its enum's zero value before the original method runs. Apply resolves both fields
 * by reflection once and keeps them for the prefix.
 */
using System;
using System.Reflection;
using HarmonyLib;

namespace LorraFen;

/// <summary>Resets LaserClearing's button status while its toggle button is gone, so
/// the button's tip and colour are set again after a rebuild.</summary>
public static class LaserClearingFix
{
    public const string Guid = "starfi5h.plugin.LaserClearing";
    private static FieldInfo button, status;

    public static string Apply(Harmony harmony)
    {
        if (!Plugin.Loaded(Guid)) return "not loaded, nothing to do";
        Type patch = AccessTools.TypeByName("LaserClearing.UI_Patch").ThrowIfMissing("LaserClearing.UI_Patch");

        // a LaserClearing with LocalLaser_Patch.laserTargets already contains this fix
        if (Plugin.HasMember(AccessTools.TypeByName("LaserClearing.LocalLaser_Patch"), "laserTargets"))
            return "already contains this fix, skipped";

        button = AccessTools.Field(patch, "enableButton").ThrowIfMissing("UI_Patch.enableButton");
        status = AccessTools.Field(patch, "buttonStatus").ThrowIfMissing("UI_Patch.buttonStatus");
        harmony.Patch(AccessTools.Method(patch, "OnEnableChanged").ThrowIfMissing("UI_Patch.OnEnableChanged"), prefix: new HarmonyMethod(typeof(LaserClearingFix), nameof(BeforeButton)));
        return "toggle button tip and colour after a rebuild";
    }

    /// <summary>Sets the stored status back to its first value when there is no button.</summary>
    private static void BeforeButton()
    {
        // Enum.ToObject builds a value of the field's own enum type; setting a plain boxed int on
        // an enum field would throw.
        if (button.GetValue(null) is null) status.SetValue(null, Enum.ToObject(status.FieldType, 0));
    }
}
