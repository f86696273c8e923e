/*
 * Stand-in for the UXAssist mod (not the mod itself): its starmap filter, a check button in a panel
 * it adds to the game's starmap, which shows the filter list while checked. The panel has no canvas
 * of its own, so the starmap's detail panels are drawn over it.
 */
using System;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace UXAssist.Functions.UI;

/// <summary>The UXAssist plug-in.</summary>
[BepInPlugin(StarmapFilterUI.Guid, "UXAssist", "1.0.0")]
public class UXAssistPlugin : BaseUnityPlugin
{
    private void Awake() => new Harmony(StarmapFilterUI.Guid).CreateClassProcessor(typeof(StarmapFilterUI)).Patch();
}

/// <summary>The starmap filter: a check button and the filter list it shows.</summary>
[HarmonyPatch]
public static class StarmapFilterUI
{
    public const string Guid = "org.soardev.uxassist";

    /// <summary>The check button that shows the filter list.</summary>
    public static MyCheckButton StarmapFilterToggler;

    // The starmap is handed on, since the game UI has not stored it yet while creating it.
    [HarmonyPostfix, HarmonyPatch(typeof(UIStarmap), "_OnCreate")]
    private static void StarmapCreated(UIStarmap __instance) => InitStarmapButtons(__instance);

    /// <summary>Adds the filter panel at the starmap's top left: the check button on top and the
    /// list below it, hidden until the button is checked.</summary>
    public static void InitStarmapButtons(UIStarmap starmap)
    {
        RectTransform panel = ManualBehaviour.Child(starmap.transform, "filter-panel", 176, 406);
        panel.anchorMin = panel.anchorMax = panel.pivot = new Vector2(0, 1);
        GameObject list = ManualBehaviour.Child(panel, "filter-list", 176, 382, 0, -12).gameObject;
        list.SetActive(false);
        MyCheckButton toggler = ManualBehaviour.Child(panel, "filter-toggler", 176, 24, 0, 191, typeof(Image), typeof(MyCheckButton)).GetComponent<MyCheckButton>();
        toggler.OnChecked += () => list.SetActive(toggler.Checked);
        StarmapFilterToggler = toggler;
    }
}

/// <summary>UXAssist's check button: a box the player ticks on and off with a click.</summary>
public class MyCheckButton : MonoBehaviour
{
    private bool isChecked;

    /// <summary>Raised whenever Checked changes.</summary>
    public event Action OnChecked;

    /// <summary>Whether the box is ticked.</summary>
    public bool Checked
    {
        get => isChecked;
        set
        {
            if (isChecked == value) return;
            isChecked = value;
            OnChecked?.Invoke();
        }
    }
}
