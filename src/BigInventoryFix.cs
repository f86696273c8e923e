/*
 * Adds Harmony postfixes to the game's inventory, assembler and miner windows, so each time one
 * opens its windowTrans is passed to ViewportFit.Attach. Nothing is patched when DSPBigInventory
 * is absent or already ships its own ViewportFit type.
 */
using HarmonyLib;

namespace LorraFen
{
    /// <summary>
    /// When the inventory, assembler and miner windows that DSPBigInventory enlarges are opened,
    /// this attaches ViewportFit to them so they fit the screen.
    /// </summary>
    public static class BigInventoryFix
    {
        public const string Guid = "Appun.DSP.plugin.BigInventory";

        public static string Apply(Harmony harmony)
        {
            if (!Plugin.Loaded(Guid))
                return "not loaded, nothing to do";
            if (Plugin.FindType("DSPBigInventory.ViewportFit") != null)
                return "already contains this fix, skipped";
            // Postfixes run after the game's own _OnOpen, so fitting follows the game's opening
            // code.
            harmony.Patch(AccessTools.Method(typeof(UIInventoryWindow), "_OnOpen"),
                postfix: new HarmonyMethod(typeof(BigInventoryFix), nameof(Inventory)));
            harmony.Patch(AccessTools.Method(typeof(UIAssemblerWindow), "_OnOpen"),
                postfix: new HarmonyMethod(typeof(BigInventoryFix), nameof(Assembler)));
            harmony.Patch(AccessTools.Method(typeof(UIMinerWindow), "_OnOpen"),
                postfix: new HarmonyMethod(typeof(BigInventoryFix), nameof(Miner)));
            return "inventory, assembler and miner windows fit the screen";
        }

        /// <summary>
        /// Attach runs on every open, not just the first.
        /// </summary>
        static void Inventory(UIInventoryWindow __instance) => ViewportFit.Attach(__instance.windowTrans);
        static void Assembler(UIAssemblerWindow __instance) => ViewportFit.Attach(__instance.windowTrans);
        static void Miner(UIMinerWindow __instance) => ViewportFit.Attach(__instance.windowTrans);
    }
}
