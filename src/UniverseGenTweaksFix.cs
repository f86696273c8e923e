/*
 * When UniverseGenTweaks is loaded without its own _settingRows, the galaxy-select page's setting
 * rows are stacked below the star count row so none overlap. BeforeCreate records the star count
 * row, its parent and position, and the Dark Fog detail button's offset, before the page is
 * created. Opened then collects the rows to stack in display order. Update, run on open and after
 * every page update, places them from their current heights, with Layout holding only the
 * arithmetic.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace LorraFen;

/// <summary>Keeps UniverseGenTweaks' new game setting rows from overlapping.</summary>
public static class UniverseGenTweaksFix
{
    public const string Guid = "org.soardev.universegentweaks";
    private static readonly string[] UgtRows = ["min-dist", "min-step", "max-step", "flatten"];
    private static RectTransform starCountRow;
    private static Transform settingsParent, darkFogRow, detailButton;
    private static Vector3 rowOrigin, detailOffset;
    private static Transform[] rows;

    public static string Apply(Harmony harmony)
    {
        if (!Plugin.Loaded(Guid)) return "not loaded, nothing to do";
        // a MoreSettings with _settingRows already contains this fix
        if (Plugin.HasMember(AccessTools.TypeByName("UniverseGenTweaks.MoreSettings"), "_settingRows")) return "already contains this fix, skipped";
        // First priority lets this prefix record positions before other prefixes on _OnCreate run.
        harmony.Patch(AccessTools.Method(typeof(UIGalaxySelect), "_OnCreate"), prefix: new HarmonyMethod(typeof(UniverseGenTweaksFix), nameof(BeforeCreate)) { priority = Priority.First });
        // Last priority runs these postfixes after those of other mods, so rows they add or move
        // are already in place.
        harmony.Patch(AccessTools.Method(typeof(UIGalaxySelect), "_OnOpen"), postfix: new HarmonyMethod(typeof(UniverseGenTweaksFix), nameof(Opened)) { priority = Priority.Last });
        harmony.Patch(AccessTools.Method(typeof(UIGalaxySelect), "_OnUpdate"), postfix: new HarmonyMethod(typeof(UniverseGenTweaksFix), nameof(Update)) { priority = Priority.Last });
        return "new game setting rows no longer overlap";
    }

    /// <summary>Records the game's rows and the star count row's position.</summary>
    private static void BeforeCreate(UIGalaxySelect __instance)
    {
        starCountRow = (RectTransform)__instance.starCountSlider.transform.parent;
        settingsParent = starCountRow.parent;
        // This local position is in settingsParent's space, the space Layout's positions are in.
        rowOrigin = starCountRow.localPosition;
        darkFogRow = __instance.darkFogToggle.transform.parent;
        detailButton = __instance.darkFogDetailBtn.transform;
        // Stored in the Dark Fog row's local space so the button can follow that row when it
        // moves.
        detailOffset = darkFogRow.InverseTransformPoint(detailButton.position);
    }

    /// <summary>Collects the rows to stack: UniverseGenTweaks' rows first, then the
    /// game's, with other mods' known rows among them.</summary>
    private static void Opened(UIGalaxySelect __instance)
    {
        if (settingsParent == null) return;
        List<Transform> stack = [];
        // UniverseGenTweaks' rows are found by name as direct children; any that are missing are
        // left out.
        foreach (string name in UgtRows)
        {
            Transform row = settingsParent.Find(name);
            if (row != null) stack.Add(row);
        }
        stack.Add(__instance.resourceMultiplierSlider.transform.parent);
        stack.Add(__instance.sandboxToggle.transform.parent);
        // Fast Start Mode's toggle is stacked too
        foreach (Transform row in settingsParent)
            if (row.name == "fast-start-mode") stack.Add(row);
        stack.Add(darkFogRow);
        // as is the void invasion toggle
        foreach (Transform row in settingsParent)
            if (row.name == "void-invasion-toggle") stack.Add(row);
        stack.Add(__instance.addrText.transform.parent);
        // This text is stacked itself, not its parent.
        stack.Add(__instance.propertyMultiplierText.transform);
        rows = stack.ToArray();
        // Places the rows at once instead of waiting for the next update.
        Update();
    }

    /// <summary>Stacks the rows by their current sizes.</summary>
    private static void Update()
    {
        // Nothing is placed before Opened has collected rows or while the star count row is
        // hidden.
        if (rows is null || starCountRow == null || !starCountRow.gameObject.activeSelf) return;
        float[] top = new float[rows.Length], bottom = new float[rows.Length];
        bool[] visible = new bool[rows.Length];
        float[] positions = new float[rows.Length];
        for (int index = 0; index < rows.Length; index++)
        {
            RectTransform rect = rows[index] as RectTransform;
            visible[index] = rect != null && rect.gameObject.activeSelf;
            if (!visible[index]) continue;
            // Top and bottom are relative to each row's pivot, so rows of any height are spaced by
            // their actual extent.
            top[index] = rect.rect.yMax;
            bottom[index] = rect.rect.yMin;
        }
        Layout(rowOrigin.y, starCountRow.rect.yMin, top, bottom, visible, positions);
        for (int index = 0; index < rows.Length; index++)
            if (visible[index])
                rows[index].position = settingsParent.TransformPoint(new Vector3(rowOrigin.x, positions[index], rowOrigin.z));
        // keep the detail button beside the Dark Fog row when it is not its child
        if (detailButton != null && darkFogRow != null && !detailButton.IsChildOf(darkFogRow))
            detailButton.position = darkFogRow.TransformPoint(detailOffset);
    }

    /// <summary>Places each visible row, starting below the star count row, at least
    /// 36 below the row above it and with a gap of 10 under that row's bottom. Rows that
    /// are hidden keep their positions.</summary>
    public static void Layout(float originY, float originBottom, float[] top, float[] bottom, bool[] visible, float[] positions)
    {
        // The star count row serves as the row above the first one.
        float cap = originY, floor = originBottom;
        for (int index = 0; index < top.Length; index++)
        {
            if (!visible[index]) continue;
            // The row's pivot goes 36 below the row above, or lower if needed to leave 10 between
            // that row's bottom and this row's top. Worked example: above at 0 with bottom -15, a
            // row with top 15 goes to min(-36, 0 - 15 - 10 - 15) = -40; a row with top 5 goes to
            // -36.
            float position = Mathf.Min(cap - 36, cap + floor - 10 - top[index]);
            positions[index] = position;
            // Hidden rows are skipped without moving cap or floor, so the next visible row stacks
            // under the last visible one.
            cap = position;
            floor = bottom[index];
        }
    }
}
