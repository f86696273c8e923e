/*
 * After the item tip is filled, its name is measured at the title's first recorded font size and
 * shrunk with TechTitleFix.Size to its rect's width.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace LorraFen;

/// <summary>Makes an item or recipe name fit the tip's title line.</summary>
public static class TipTitleFix
{
    // each title's original font size
    private static readonly Dictionary<Text, int> baseSizes = new();

    public static string Apply(Harmony harmony)
    {
        harmony.Patch(AccessTools.Method(typeof(UIItemTip), "SetTip").ThrowIfMissing("UIItemTip.SetTip"), postfix: new HarmonyMethod(typeof(TipTitleFix), nameof(Postfix)));
        return "long item and recipe names fit the tip's title line";
    }

    /// <summary>Shrinks the title's font to the width of its own rect.</summary>
    private static void Postfix(UIItemTip __instance)
    {
        Text title = __instance.nameText;
        if (title == null) return;
        // The size is recorded the first time a title is seen, so later tips start from it and not
        // from an already reduced size.
        if (!baseSizes.TryGetValue(title, out int size)) baseSizes[title] = size = title.fontSize;
        TextGenerationSettings settings = title.GetGenerationSettings(Vector2.zero);
        settings.fontSize = size;
        settings.scaleFactor = 1;
        float width = title.cachedTextGeneratorForLayout.GetPreferredWidth(title.text, settings);
        // Assigned every time, so a short name after a long one gets the full size back.
        title.fontSize = TechTitleFix.Size(size, title.rectTransform.rect.width, width);
    }
}
