/*
 * A building click opens the building's window and then the player inventory in the same parent,
 * so the inventory, opened last, is drawn over the building window. A postfix on the click makes
 * the building window the last sibling again, in front of the inventory.
 */
using HarmonyLib;

namespace LorraFen;

/// <summary>Brings a clicked building's window in front of the inventory that opens with it.</summary>
public static class WindowOrderFix
{
    public static string Apply(Harmony harmony)
    {
        harmony.Patch(AccessTools.Method(typeof(PlayerAction_Inspect), "InspectBuilding")
            .ThrowIfMissing("PlayerAction_Inspect.InspectBuilding"),
            postfix: new HarmonyMethod(typeof(WindowOrderFix), nameof(Postfix)));
        return "a clicked building's window opens in front of the inventory";
    }

    /// <summary>Runs once both windows are open; the last sibling is drawn in front.</summary>
    private static void Postfix(ManualBehaviour window) => window.transform.SetAsLastSibling();
}
