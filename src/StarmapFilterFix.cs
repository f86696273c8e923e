/*
 * When UXAssist is loaded without its own _shieldSiblingIndex, the starmap filter's toggler gets a
 * dark backdrop placed behind its siblings. Its parent also gets a Canvas whose sorting order is
 * raised above every other canvas in the game UI. AfterInit builds both after UXAssist's
 * InitStarmapButtons and stores them in static fields. Sync then reads the toggler's Checked state
 * whenever it is toggled or the starmap opens or closes, and does nothing until AfterInit has run.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace LorraFen;

/// <summary>Keeps UXAssist's starmap filter UI above the other starmap panels.</summary>
internal static class StarmapFilterFix
{
    public const string Guid = "org.soardev.uxassist";
    private static Component toggler;
    private static PropertyInfo checkedProperty;
    private static GameObject backdrop;
    private static Canvas canvas;

    public static string Apply(Harmony harmony)
    {
        if (!Plugin.Loaded(Guid)) return "not loaded, nothing to do";
        Type filter = AccessTools.TypeByName("UXAssist.Functions.UI.StarmapFilterUI") ?? throw new MissingMemberException("UXAssist.Functions.UI.StarmapFilterUI");
        if (Plugin.HasMember(filter, "_shieldSiblingIndex")) return "already contains this fix, skipped";
        // Fails at patch time if the toggler field is missing, so AfterInit's later read of it can
        // rely on the name.
        AccessTools.Field(filter, "StarmapFilterToggler").ThrowIfMissing("StarmapFilterUI.StarmapFilterToggler");
        harmony.Patch(AccessTools.Method(filter, "InitStarmapButtons").ThrowIfMissing("StarmapFilterUI.InitStarmapButtons"), postfix: new HarmonyMethod(typeof(StarmapFilterFix), nameof(AfterInit)));
        harmony.Patch(AccessTools.Method(typeof(UIStarmap), "_OnOpen").ThrowIfMissing("UIStarmap._OnOpen"), postfix: new HarmonyMethod(typeof(StarmapFilterFix), nameof(MapOpened)));
        harmony.Patch(AccessTools.Method(typeof(UIStarmap), "_OnClose").ThrowIfMissing("UIStarmap._OnClose"), postfix: new HarmonyMethod(typeof(StarmapFilterFix), nameof(MapClosed)));
        return "starmap filter drawn above the other starmap panels";
    }

    /// <summary>Adds a backdrop behind the filter panel and a canvas on the toggler's
    /// parent, so its sorting order can be raised. The backdrop shows only while the
    /// filter is checked.</summary>
    private static void AfterInit()
    {
        try
        {
            // The toggler is read from UXAssist's static field, so this must run after
            // InitStarmapButtons has set it.
            toggler = (Component)AccessTools.Field(AccessTools.TypeByName("UXAssist.Functions.UI.StarmapFilterUI"), "StarmapFilterToggler").GetValue(null);
            if (toggler == null) return;
            checkedProperty = AccessTools.Property(toggler.GetType(), "Checked").ThrowIfMissing("MyCheckButton.Checked");
            EventInfo changed = toggler.GetType().GetEvent("OnChecked").ThrowIfMissing("MyCheckButton.OnChecked");
            GameObject backing = new("bug-uifix-filter-bg", typeof(RectTransform));
            RectTransform panel = (RectTransform)backing.transform;
            panel.SetParent(toggler.transform.parent, false);
            // Anchored and pivoted at the parent's top-left, 24 units below its top, with a fixed
            // size of 176 by 382.
            panel.anchorMin = panel.anchorMax = panel.pivot = new Vector2(0, 1);
            panel.anchoredPosition3D = new Vector3(0, -24, 0);
            panel.sizeDelta = new Vector2(176, 382);
            // As first sibling it is drawn before, and so behind, the toggler and the rest of the
            // filter.
            panel.SetAsFirstSibling();
            Image image = backing.AddComponent<Image>();
            image.color = new Color(0.02f, 0.05f, 0.09f, 0.96f);
            // As a raycast target it catches clicks on its area so they do not reach what is drawn
            // behind it.
            image.raycastTarget = true;
            backdrop = backing;
            backdrop.SetActive(false);

            GameObject overlay = toggler.transform.parent.gameObject;
            canvas = overlay.GetComponent<Canvas>() ?? overlay.AddComponent<Canvas>();
            // A nested canvas needs its own GraphicRaycaster for its controls to receive clicks.
            if (overlay.GetComponent<GraphicRaycaster>() == null) overlay.AddComponent<GraphicRaycaster>();
            // The handler is a parameterless Action; an event of another delegate type makes this
            // throw, and the fix is then logged and skipped.
            changed.AddEventHandler(toggler, new Action(Toggled));
        }
        catch (Exception e) { Plugin.Log.LogError("UXAssist starmap filter fix skipped: " + e); }
    }

    private static void Toggled() => Sync(true);
    private static void MapOpened() => Sync(true);
    private static void MapClosed() => Sync(false);

    private static void Sync(bool mapOpen)
    {
        if (toggler == null || checkedProperty is null) return;
        try
        {
            // The backdrop follows the Checked state alone; raised sorting also needs the starmap
            // to be open.
            bool panel = (bool)checkedProperty.GetValue(toggler);
            bool enabled = panel && mapOpen;
            if (backdrop != null) backdrop.SetActive(panel);
            if (canvas == null) return;
            // Outside that case the canvas falls back to its parent's sorting.
            if (!enabled) { canvas.overrideSorting = false; return; }
            int highest = 0;
            // Takes the highest order among all canvases under the game UI, inactive ones
            // included, and among its parent canvases; worked example: a highest of 5 gives this
            // canvas 6, drawn above them all.
            foreach (Canvas other in UIRoot.instance.uiGame.GetComponentsInChildren<Canvas>(true))
                if (other != canvas) highest = Math.Max(highest, other.sortingOrder);
            foreach (Canvas outer in UIRoot.instance.uiGame.GetComponentsInParent<Canvas>(true))
                highest = Math.Max(highest, outer.sortingOrder);
            canvas.overrideSorting = true;
            canvas.sortingOrder = highest + 1;
        }
        catch (Exception e) { Plugin.Log.LogError("UXAssist starmap filter fix: " + e); }
    }
}
