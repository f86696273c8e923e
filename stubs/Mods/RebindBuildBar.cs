/*
 * Stand-in for the Rebind Build Bar mod (not the mod itself): it adds a reset button to the build
 * bar, placed over the first slot and its item count (the defect LorraFen's fix mends).
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace RebindBuildBar;

/// <summary>The Rebind Build Bar plug-in.</summary>
[BepInPlugin(Guid, "Rebind Build Bar", "1.0.0")]
public class RebindBuildBarPlugin : BaseUnityPlugin
{
    /// <summary>The plug-in id, also its Harmony id.</summary>
    public const string Guid = "org.kremnev8.plugin.RebindBuildBar";

    private void Awake() => new Harmony(Guid).Patch(AccessTools.Method(typeof(UIBuildMenu), "_OnCreate"),
        postfix: new HarmonyMethod(typeof(RebindBuildBarPlugin), nameof(AddReset)));

    // Once the game has built the slots: the reset button in the slots' group, on the first one.
    private static void AddReset(UIBuildMenu __instance)
    {
        Vector2 first = ((RectTransform)__instance.childButtons[0].transform).anchoredPosition;
        ManualBehaviour.Child(__instance.childGroup.transform, "buildmenu-button-reset", 30, 30,
            first.x + 10, first.y - 20, typeof(Image), typeof(Button));
    }
}
