/*
 * Patches the game's new-game galaxy screen and planet detail panel, but only when the add-on with
 * the listed Guid is loaded. Apply adds a postfix that resizes the planet detail resource area,
 * unless the add-on's own SetResCount patch already writes that height. It also adds a postfix
 * that shows the requested star count on the slider. Unless the add-on has CancelPendingScans, it
 * adds a transpiler that calls ShowGalaxyView right after the add-on stores new galaxy data.
 * ShowGalaxyView reads the reflected field and method that Apply caches, so Apply must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace LorraFen
{
    public static class GalacticScaleFix
    {
        public const string Guid = "dsp.galactic-scale.2";

        /// <summary>
        /// Apply caches these and ShowGalaxyView reads them; they stay null when Apply returns
        /// early, and then the transpiler that calls ShowGalaxyView is never installed.
        /// </summary>
        private static FieldInfo inGalaxySelect;
        private static MethodInfo showStarCount;

        public static string Apply(Harmony harmony)
        {
            if (!Plugin.Loaded(Guid)) return "not loaded, nothing to do";

            Type patch = Plugin.FindType("GalacticScale.PatchOnUIPlanetDetail");
            MethodInfo setResCount = patch == null ? null : AccessTools.Method(patch, "SetResCount");
            // The add-on is taken to handle layout itself when its SetResCount asks Harmony for
            // ___resourcesTabHeight; if the patch type or method is absent, ownLayout is false and
            // the postfix below is used.
            bool ownLayout = setResCount != null
                && setResCount.GetParameters().Any(p => p.Name == "___resourcesTabHeight");
            string status = ownLayout ? "planet panel layout skipped (Galactic Scale already fixes it)" : "planet panel layout fixed";

            // Priority.Last runs this postfix after other SetResCount postfixes, so the sizes it
            // writes are the ones that remain.
            if (!ownLayout) harmony.Patch(AccessTools.Method(typeof(UIPlanetDetail), "SetResCount"),
                postfix: new HarmonyMethod(typeof(GalacticScaleFix), "SetResCount") { priority = Priority.Last });
            harmony.Patch(AccessTools.Method(typeof(UIGalaxySelect), "UpdateUIDisplay"), postfix: new HarmonyMethod(typeof(GalacticScaleFix), "ShowRequestedStarCount") { priority = Priority.First });

            // When the add-on has CancelPendingScans, the galaxy-view transpiler is not installed
            // and the status leaves it out.
            if (Plugin.HasMember(Plugin.FindType("GalacticScale.Modeler"), "CancelPendingScans")) return status;

            Type display = AccessTools.TypeByName("GalacticScale.SystemDisplay").ThrowIfMissing("GalacticScale.SystemDisplay");
            inGalaxySelect = AccessTools.Field(display, "inGalaxySelect").ThrowIfMissing("SystemDisplay.inGalaxySelect");
            showStarCount = AccessTools.Method(display, "ShowStarCount").ThrowIfMissing("SystemDisplay.ShowStarCount");
            Type control = AccessTools.TypeByName("GalacticScale.PatchOnUIGalaxySelect").ThrowIfMissing("GalacticScale.PatchOnUIGalaxySelect");
            harmony.Patch(AccessTools.Method(control, "SetStarmapGalaxy").ThrowIfMissing("PatchOnUIGalaxySelect.SetStarmapGalaxy"),
                transpiler: new HarmonyMethod(typeof(GalacticScaleFix), "AfterGalaxySet"));

            return status + "; a new galaxy preview shows the galaxy view";
        }

        private static IEnumerable<CodeInstruction> AfterGalaxySet(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);
            Func<CodeInstruction, bool> store = c => c.operand is MethodInfo m && m.DeclaringType == typeof(UIVirtualStarmap) && m.Name == "set_galaxyData";
            int i = code.FindIndex(c => store(c));
            // Exactly one galaxyData setter call is required; with none or several the insertion
            // point is ambiguous, so patching stops with an exception.
            if (i < 0 || code.FindIndex(i + 1, c => store(c)) >= 0) throw new InvalidOperationException("galaxy store in SetStarmapGalaxy not found once");
            // The setter returns nothing, and ShowGalaxyView takes and returns nothing, so the
            // inserted call leaves the evaluation stack as it was.
            code.Insert(i + 1, new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(GalacticScaleFix), "ShowGalaxyView")));
            return code;
        }

        public static void ShowGalaxyView()
        {
            // Does nothing unless the add-on's static inGalaxySelect flag is true.
            if (!(bool)inGalaxySelect.GetValue(null)) return;
            UIRoot.instance.uiGame.planetDetail.gameObject.SetActive(false);
            UIRoot.instance.uiGame.starDetail.gameObject.SetActive(false);
            showStarCount.Invoke(null, null);
        }

        private static void ShowRequestedStarCount(UIGalaxySelect __instance, GalaxyData galaxy)
        {
            if (galaxy == null || galaxy.stars == null || galaxy.starCount <= 0) return;
            // The listener is detached while the value below is assigned, so that this does not
            // run OnStarCountSliderValueChange, and then attached again.
            __instance.starCountSlider.onValueChanged.RemoveListener(__instance.OnStarCountSliderValueChange);
            // Unity clamps the slider to its range, while the text shows the galaxy's count
            // unchanged.
            __instance.starCountSlider.value = galaxy.starCount;
            __instance.starCountSlider.onValueChanged.AddListener(__instance.OnStarCountSliderValueChange);
            __instance.starCountText.text = galaxy.starCount.ToString();
        }

        private static void SetResCount(int count, RectTransform ___rectTrans, RectTransform ___paramGroup, ref int ___resourcesTabHeight)
        {
            float height, paramY;
            Layout(count, out height, out paramY);
            // The value is written through ref so the panel's own field matches the new height.
            ___resourcesTabHeight = (int)height;
            ___rectTrans.sizeDelta = new Vector2(___rectTrans.sizeDelta.x, height);
            ___paramGroup.anchoredPosition = new Vector2(___paramGroup.anchoredPosition.x, paramY);
        }

        public static void Layout(int count, out float height, out float paramY)
        {
            // Each resource row takes 20 units, with a floor of 46, so one or two rows get the
            // same space. Example: count 3 gives rows 60, height 306 and paramY -166; count 1
            // gives rows 46, height 292 and paramY -152.
            int rows = Mathf.Max(count * 20, 46);
            height = 226 + rows + 20.0f;
            paramY = -106 - rows;
        }
    }
}
