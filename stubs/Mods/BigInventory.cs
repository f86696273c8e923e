/*
 * Stand-in for the BigInventory mod (not the mod itself): its larger grids make the inventory,
 * assembler and miner windows twice their size, more than a small screen holds. It has no
 * ViewportFit of its own.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace DSPBigInventory;

/// <summary>The BigInventory plug-in.</summary>
[BepInPlugin(Guid, "BigInventory", "1.0.0")]
public class BigInventoryPlugin : BaseUnityPlugin
{
    /// <summary>The plug-in id, also its Harmony id.</summary>
    public const string Guid = "Appun.DSP.plugin.BigInventory";

    private void Awake()
    {
        var harmony = new Harmony(Guid);
        foreach (System.Type window in new[] { typeof(UIInventoryWindow), typeof(UIAssemblerWindow), typeof(UIMinerWindow) })
            harmony.Patch(AccessTools.Method(window, "_OnCreate"), postfix: new HarmonyMethod(typeof(BigInventoryPlugin), nameof(Enlarge)));
    }

    // After the game has built the window: twice the rows and columns, twice the size.
    private static void Enlarge(RectTransform ___windowTrans) => ___windowTrans.sizeDelta *= 2;
}
