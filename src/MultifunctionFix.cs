/*
 * When Multifunction_mod is present and lacks its own fix, a transpiler on GUIDraw.PlayerPannel
 * passes the inventory button's label string through WithPackageSize. WithPackageSize appends the
 * player's inventory grid as columns×rows. If a BigInventory ScreenLimits type is found, its
 * current column and row limits are added in brackets. ScreenLimit looks these methods up once, on
 * first use, and keeps them in static fields for every later call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace LorraFen;

/// <summary>Corrects Multifunction_mod's count shown on the inventory button.</summary>
public static class MultifunctionFix
{
    public const string Guid = "cn.blacksnipe.dsp.Multfuntion_mod";

    public static string Apply(Harmony harmony)
    {
        if (!Plugin.Loaded(Guid)) return "not loaded, nothing to do";
        // A PlanetReformCollectPatch type in any assembly marks a Multifunction_mod that already
        // fixes this label.
        if (Plugin.FindType("Multifunction_mod.Patchs.PlanetReformCollectPatch") is not null) return "already contains this fix, skipped";

        Type gui = AccessTools.TypeByName("Multifunction_mod.GUIDraw").ThrowIfMissing("Multifunction_mod.GUIDraw");
        harmony.Patch(AccessTools.Method(gui, "PlayerPannel").ThrowIfMissing("GUIDraw.PlayerPannel"), transpiler: new HarmonyMethod(typeof(MultifunctionFix), nameof(PackageButton)));
        return "inventory button shows the inventory size";
    }

    /// <summary>Passes the inventory button's label through WithPackageSize.</summary>
    private static IEnumerable<CodeInstruction> PackageButton(IEnumerable<CodeInstruction> instructions)
    {
        List<CodeInstruction> code = new(instructions);
        // Finds the first load of the label literal; the call right after it is expected to take
        // that string and return the string the button shows.
        int index = code.FindIndex(c => c.opcode == OpCodes.Ldstr && (string)c.operand == "背包");
        if (index < 0 || index + 1 >= code.Count || code[index + 1].opcode != OpCodes.Call)
            throw new InvalidOperationException("inventory button label not found");
        // Inserted after that call, so WithPackageSize gets its returned string and leaves its own
        // result on the stack in its place; a missing pattern throws above, the patch fails and
        // Plugin.Run logs it.
        code.Insert(index + 2, new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(MultifunctionFix), nameof(WithPackageSize))));
        return code;
    }

    public static string WithPackageSize(string label)
    {
        Player player = GameMain.mainPlayer;
        // No player, no inventory or no columns leaves the label unchanged, which also keeps the
        // division below from being by zero.
        if (player?.package is null || player.packageColCount <= 0) return label;
        int columns = player.packageColCount;
        // rows, rounded up
        string result = $"{label}\n{columns}×{(player.package.size - 1) / columns + 1}";
        // The bracket is added only when both limits are read; the row limit is asked for the
        // current column count.
        if (ScreenLimit("MaxColumnsNow", 0, out int maxColumns) && ScreenLimit("MaxRowsNow", columns, out int maxRows))
            result += $" (≤{maxColumns}×{maxRows})";
        return result;
    }

    // Optional: BigInventory's screen limits, looked up by type name.
    private static MethodInfo maxColumns;
    private static MethodInfo maxRows;
    private static FieldInfo active;

    /// <summary>
    /// Returns false with limit left at int.MaxValue whenever the type, its methods or its Active
    /// flag are missing, the flag is off, or a call throws.
    /// </summary>
    private static bool ScreenLimit(string name, int argument, out int limit)
    {
        limit = int.MaxValue;
        try
        {
            // The lookup runs only once: looked is set first, so a failed lookup is not retried
            // and later calls rely on the null checks below.
            if (!looked)
            {
                looked = true;
                Type limits = AccessTools.TypeByName("DSPBigInventory.ScreenLimits");
                if (limits is null)
                {
                    // The second type name is used only together with its static Active field;
                    // without that field the lookup stops and both methods stay null.
                    limits = AccessTools.TypeByName("ModsPatch.BigInventory.ScreenLimits");
                    active = limits is null ? null : AccessTools.Field(limits, "Active");
                    if (active is null) return false;
                }
                maxColumns = limits.GetMethod("MaxColumnsNow", Type.EmptyTypes);
                maxRows = limits.GetMethod("MaxRowsNow", [typeof(int)]);
            }
            if (maxColumns is null || maxRows is null || active is not null && !(bool)active.GetValue(null)) return false;
            // Any name other than MaxRowsNow reads the column limit.
            limit = (int)(name == "MaxRowsNow" ? maxRows.Invoke(null, [argument]) : maxColumns.Invoke(null, []));
            return true;
        }
        catch (Exception) { return false; }
    }
    private static bool looked;
}
