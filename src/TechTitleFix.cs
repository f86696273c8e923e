/*
 * After each UITechNode layout update, the node's title is measured at its original font size.
 * When that width exceeds the room to the next node on its row, less a gap, the title gets a
 * smaller font. A per-node State keeps the original size, so repeated shrinking never compounds.
 * It also keeps the last text and scale, so unchanged nodes are skipped. Size does the arithmetic
 * and is shared with TipTitleFix.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace LorraFen;

/// <summary>Makes a technology node's title fit the space to the node beside it.</summary>
public static class TechTitleFix
{
    /// <summary>Space kept between one title and the next node's.</summary>
    private const float Gap = 14;

    // per node: its original font size and the text, scale and room it was last sized for
    private class State { public int BaseSize; public string Text; public float Scale, Room = -1; }
    private static readonly Dictionary<UITechNode, State> states = new();

    public static string Apply(Harmony harmony)
    {
        harmony.Patch(AccessTools.Method(typeof(UITechNode), "UpdateLayoutDynamic").ThrowIfMissing("UITechNode.UpdateLayoutDynamic"), postfix: new HarmonyMethod(typeof(TechTitleFix), nameof(Postfix)));
        return "long tech names fit the gap to the next node";
    }

    /// <summary>Shrinks the title when it is wider than the room to the next node.</summary>
    private static void Postfix(UITechNode __instance)
    {
        Text label = __instance.titleText2;
        if (label == null || !label.enabled) return;
        if (!states.TryGetValue(__instance, out State state))
        {
            // Bounds the cache; nodes dropped by clearing are recorded again on their next update.
            if (states.Count > 4000) states.Clear();
            states[__instance] = state = new State { BaseSize = label.fontSize };
        }
        float scale = label.rectTransform.localScale.x;
        // A scale change under 0.01 with the same text is treated as no change.
        if (state.Text == label.text && Mathf.Abs(state.Scale - scale) < 0.01f) return;
        // The room is measured once per node and kept, a result of 0 included, so a node found
        // alone on its row is never resized.
        if (state.Room < 0) state.Room = Spacing(__instance);
        state.Text = label.text; state.Scale = scale;
        if (state.Room <= 0 || scale <= 0) return;
        TextGenerationSettings settings = label.GetGenerationSettings(Vector2.zero);
        settings.fontSize = state.BaseSize;
        // The base size with a scale factor of 1 gives the width in the label's own units,
        // whatever its current font size.
        settings.scaleFactor = 1;
        float width = label.cachedTextGeneratorForLayout.GetPreferredWidth(label.text, settings);
        // Dividing by the label's scale turns the room into its own units. Worked example: room
        // 120, scale 0.5, base 18 and width 260 give (120 - 14) / 0.5 = 212 and a size of floor(18
        // × 212 / 260) = 14.
        int size = Size(state.BaseSize, (state.Room - Gap) / scale, width);
        if (label.fontSize != size) label.fontSize = size;
    }

    /// <summary>Distance to the nearest node to the right on this one's row, else to
    /// the nearest one to the left.</summary>
    private static float Spacing(UITechNode node)
    {
        RectTransform own = node.transform as RectTransform;
        Transform panel = own?.parent;
        if (panel == null) return 0;
        float right = float.MaxValue, left = float.MaxValue;
        Vector2 at = own.anchoredPosition;
        for (int index = 0; index < panel.childCount; index++)
        {
            // Only active sibling nodes count.
            if (panel.GetChild(index) is not RectTransform other || other == own || !other.gameObject.activeSelf) continue;
            if (other.GetComponent<UITechNode>() == null) continue;
            Vector2 position = other.anchoredPosition;
            // Nodes more than 1 unit above or below are on another row, and ones within 1 unit
            // sideways are ignored.
            if (Mathf.Abs(position.y - at.y) > 1) continue;
            float distance = position.x - at.x;
            if (distance > 1) right = Mathf.Min(right, distance);
            else if (distance < -1) left = Mathf.Min(left, -distance);
        }
        return right < float.MaxValue ? right : left < float.MaxValue ? left : 0;
    }

    /// <summary>The base size scaled down so the text fits, at least 8; the base size
    /// if it already fits.</summary>
    public static int Size(int baseSize, float room, float need)
    {
        // Written with negations so a NaN room or width also returns the base size.
        if (!(need > room) || !(need > 0) || !(room > 0)) return baseSize;
        // Worked example: base 20, room 100 and need 150 give 13; a need of 1000 would give 2,
        // raised to the minimum of 8.
        return Math.Max(8, (int)Math.Floor(baseSize * room / need));
    }
}
