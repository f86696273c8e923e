/*
 * Stand-in for the UniverseGenTweaks mod (not the mod itself): four more new game settings, each a
 * slider in a row it adds to the game's settings panel. It lays its rows out 36 apart below the
 * star count row, where the game's own rows are, so they overlap them.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UniverseGenTweaks;

/// <summary>The UniverseGenTweaks plug-in: patches the new game screen under its own id.</summary>
[BepInPlugin(Guid, "UniverseGenTweaks", "1.0.0")]
public class UniverseGenTweaksPlugin : BaseUnityPlugin
{
    public const string Guid = "org.soardev.universegentweaks";

    private void Awake() => new Harmony(Guid).CreateClassProcessor(typeof(MoreSettings)).Patch();
}

/// <summary>The added settings: the stars' least distance, the least and most step between
/// stars, and how flat the galaxy is.</summary>
public static class MoreSettings
{
    /// <summary>Adds a row for each setting when the screen is created.</summary>
    [HarmonyPostfix, HarmonyPatch(typeof(UIGalaxySelect), "_OnCreate")]
    public static void AddRows(UIGalaxySelect __instance)
    {
        var starRow = (RectTransform)__instance.starCountSlider.transform.parent;
        // The sliders hold tenths of the distances and fiftieths of the flatness, as whole numbers.
        AddRow(starRow, "min-dist", 1, 10, 50, 20, 10);
        AddRow(starRow, "min-step", 2, 10, 50, 20, 10);
        AddRow(starRow, "max-step", 3, 20, 100, 35, 10);
        AddRow(starRow, "flatten", 4, 0, 50, 10, 50);
    }

    /// <summary>A row named as its setting, 34 high, the index-th below the star count row,
    /// holding a slider whose child "Text" shows the setting (the value over the scale).</summary>
    private static void AddRow(RectTransform starRow, string name, int index, float min, float max, float value, float scale)
    {
        RectTransform row = ManualBehaviour.Child(starRow.parent, name, 400, 34, 0, starRow.anchoredPosition.y - 36 * index);
        var slider = ManualBehaviour.Child(row, "slider", 200, 20, 0, 0, typeof(Slider)).GetComponent<Slider>();
        var text = ManualBehaviour.Child(slider.transform, "Text", 40, 20, 130, 0, typeof(Text)).GetComponent<Text>();
        slider.minValue = min;
        slider.maxValue = max;
        slider.wholeNumbers = true;
        slider.value = value;
        UnityAction<float> show = v => text.text = (v / scale).ToString("0.##");
        show(value);
        slider.onValueChanged.AddListener(show);
    }
}
