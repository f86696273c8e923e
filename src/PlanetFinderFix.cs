/*
 * Replaces the add-on's resource filter buttons with a list built from the loaded game data, laid
 * out in wrapping rows. Apply resolves the add-on's types, fields and methods by reflection into
 * static fields. It then patches the selection's Init so it is skipped, the window's BeginGame so
 * it rebuilds when the list changes, WindowSize so it adds the height of extra rows, and _OnCreate
 * so it moves the list background. EnsurePlan builds and caches the plan, an ordered ID list with
 * 0 as group separators. Layout turns the plan into the row and left offset of each button, which
 * CreateButtons, ExtraHeight and the window sizing all use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace LorraFen
{
    public static class PlanetFinderFix
    {
        public const string Guid = "com.hetima.dsp.PlanetFinder";
        /// <summary>
        /// IDs below this are vein types and IDs at or above it are items; the plan's groups are
        /// split on this value.
        /// </summary>
        public const int FirstItemId = 1000;

        /// <summary>
        /// These come first in their group, in this order, whenever the item exists.
        /// </summary>
        private static readonly int[] DefaultFluids = { 1000, 1116 };
        private static readonly int[] DefaultGases = { 1120, 1121, 1011 };

        /// <summary>
        /// Button pitch across a row, gap width at a group break, row pitch and the first row's top
        /// offset, in UI units.
        /// </summary>
        private const float ButtonStep = 30, GapWidth = 6, RowStep = 32, Top = 4;

        private static Type selection, window;
        private static FieldInfo items, rectTrans, buttons, buttonNames, lastSelected, veinCount;
        private static FieldInfo itemSelection, targetItemId, windowTrans, contentTrans;
        private static MethodInfo createButton, setIcon, topLeft, margin, windowSize;
        private static float rowWidth;
        /// <summary>
        /// Entries that are not 0 are button IDs, and 0 marks a group break; planLefts and planRows
        /// hold each entry's position. A null plan makes EnsurePlan rebuild.
        /// </summary>
        private static List<int> plan;
        private static float[] planLefts;
        private static int[] planRows;
        private static int planRowCount = 1;

        private static FieldInfo F(Type type, string name)
        {
            return AccessTools.Field(type, name).ThrowIfMissing(type.Name + "." + name);
        }

        private static MethodInfo M(Type type, string name)
        {
            return AccessTools.Method(type, name).ThrowIfMissing(type.Name + "." + name);
        }

        public static string Apply(Harmony harmony)
        {
            if (!Plugin.Loaded(Guid)) return "not loaded, nothing to do";
            // When the add-on already has a ResourceList type, nothing is patched.
            if (Plugin.FindType("PlanetFinderMod.ResourceList") != null) return "already contains this fix, skipped";

            selection = AccessTools.TypeByName("PlanetFinderMod.UIItemSelection").ThrowIfMissing("UIItemSelection");
            window = AccessTools.TypeByName("PlanetFinderMod.UIPlanetFinderWindow").ThrowIfMissing("UIPlanetFinderWindow");
            Type util = AccessTools.TypeByName("PlanetFinderMod.Util").ThrowIfMissing("Util");
            // Rows may use the add-on's window width less 56 units.
            rowWidth = (float)F(AccessTools.TypeByName("PlanetFinderMod.PLFN"), "WINDOW_WIDTH").GetValue(null) - 56;
            items = F(selection, "items");
            rectTrans = F(selection, "rectTrans");
            buttons = F(selection, "buttons");
            buttonNames = F(selection, "buttonNames");
            lastSelected = F(selection, "lastSelectedItemId");
            veinCount = F(AccessTools.TypeByName("PlanetFinderMod.UIPlanetFinderListItem"), "veinCount");
            itemSelection = F(window, "itemSelection");
            targetItemId = F(window, "targetItemId");
            windowTrans = F(window, "windowTrans");
            contentTrans = F(window, "contentTrans");
            createButton = M(selection, "CreateSelectButton");
            setIcon = M(selection, "SetButtonIcon");
            topLeft = M(util, "NormalizeRectWithTopLeft");
            margin = M(util, "NormalizeRectWithMargin");
            windowSize = M(window, "WindowSize");

            // Init is patched with a prefix that returns false, so the add-on's own Init never
            // runs.
            harmony.Patch(M(selection, "Init"), prefix: new HarmonyMethod(typeof(PlanetFinderFix), "Init"));
            harmony.Patch(M(window, "BeginGame"), prefix: new HarmonyMethod(typeof(PlanetFinderFix), "BeginGame"));
            harmony.Patch(windowSize, postfix: new HarmonyMethod(typeof(PlanetFinderFix), "WindowSize"));
            harmony.Patch(M(window, "_OnCreate"), postfix: new HarmonyMethod(typeof(PlanetFinderFix), "PlaceListBg"));
            return "resource filter buttons follow the loaded game and wrap";
        }

        private static bool IsVeinType(int id)
        {
            return id < FirstItemId;
        }

        private static void EnsurePlan()
        {
            // The plan is built once and reused until BeginGame clears it.
            if (plan != null) return;

            SortedSet<int> veins = new SortedSet<int>();
            HashSet<int> fluids = new HashSet<int>();
            HashSet<int> gases = new HashSet<int>();
            // A vein counts when its ID is from 1 to 999 and its mined item exists; the sorted set
            // keeps vein IDs ascending and unique.
            if (LDB.veins?.dataArray != null)
            {
                foreach (VeinProto v in LDB.veins.dataArray)
                    if (v != null && v.ID >= 1 && v.ID < FirstItemId && LDB.items.Select(v.MiningItem) != null) veins.Add(v.ID);
            }
            // Fluids and gases are gathered both from every theme and from the planets of the
            // current galaxy, so items used by this game also get buttons.
            if (LDB.themes?.dataArray != null)
            {
                foreach (ThemeProto t in LDB.themes.dataArray)
                {
                    if (t == null) continue;
                    if (t.WaterItemId >= FirstItemId) fluids.Add(t.WaterItemId);
                    if (t.GasItems != null) foreach (int id in t.GasItems) gases.Add(id);
                }
            }
            if (GameMain.galaxy?.stars != null)
            {
                foreach (StarData star in GameMain.galaxy.stars)
                {
                    if (star?.planets == null) continue;
                    foreach (PlanetData planet in star.planets)
                    {
                        if (planet == null) continue;
                        if (planet.waterItemId >= FirstItemId) fluids.Add(planet.waterItemId);
                        if (planet.gasItems != null) foreach (int id in planet.gasItems) gases.Add(id);
                    }
                }
            }

            // Order: veins, a separator, fluids, a separator, then gases.
            plan = new List<int>(veins);
            HashSet<int> seen = new HashSet<int>(veins);
            plan.Add(0);
            AddGroup(seen, DefaultFluids, fluids);
            plan.Add(0);
            AddGroup(seen, DefaultGases, gases);

            planRowCount = Layout(plan, rowWidth, out planLefts, out planRows);
        }

        /// <summary>
        /// Appends the defaults first, then other found IDs of at least FirstItemId in ascending
        /// order. IDs with no item are skipped, and so is any ID already placed in an earlier
        /// group, so an item that is both a fluid and a gas appears once. Example: defaults {A, B}
        /// with found {B, C} adds A, B, C.
        /// </summary>
        private static void AddGroup(HashSet<int> seen, int[] defaults, IEnumerable<int> found)
        {
            SortedSet<int> others = new SortedSet<int>(found.Where(delegate(int id) { return id >= FirstItemId; }));
            foreach (int id in defaults.Concat(others.Except(defaults)))
                if (LDB.items.Select(id) != null && seen.Add(id)) plan.Add(id);
        }

        /// <summary>
        /// Places buttons left to right, ButtonStep apart, and starts a new row when the next
        /// button would pass width, unless the row is still empty, so a single button always fits.
        /// Example at width 100: [a, b, 0, c, d] puts a at 0, b at 30 and c at 66. d would end at
        /// 126, so it moves to row 1 at 0, and 2 rows are returned.
        /// </summary>
        public static int Layout(IList<int> ids, float width, out float[] lefts, out int[] rows)
        {
            lefts = new float[ids.Count];
            rows = new int[ids.Count];
            float left = 0;
            int row = 0;
            bool gap = false;
            for (int i = 0; i < ids.Count; i++)
            {
                if (ids[i] == 0)
                {
                    lefts[i] = -1;
                    rows[i] = row;
                    // A separator gets left -1 and adds a GapWidth gap before the next button only
                    // if its row already holds buttons.
                    gap = left > 0;
                    continue;
                }
                // The gap is added before the wrap check, so a wrap drops it.
                if (gap) { left += GapWidth; gap = false; }
                if (left > 0 && left + ButtonStep > width) { row++; left = 0; }
                lefts[i] = left;
                rows[i] = row;
                left += ButtonStep;
            }
            return row + 1;
        }

        private static float ExtraHeight()
        {
            EnsurePlan();
            // Each row after the first adds RowStep, so three rows add 64 units.
            return (planRowCount - 1) * RowStep;
        }

        /// <summary>
        /// Replaces the skipped Init: it sets the list item's static veinCount, gives the selection
        /// an empty item set and its RectTransform, then builds buttons from the plan.
        /// </summary>
        private static bool Init(object __instance)
        {
            veinCount.SetValue(null, 999);
            items.SetValue(__instance, new HashSet<int>());
            rectTrans.SetValue(__instance, ((Component)__instance).transform as RectTransform);
            CreateButtons(__instance);
            return false;
        }

        private static void CreateButtons(object sel)
        {
            // Fresh lists are stored on the selection first and filled in step, so buttons and
            // buttonNames hold one entry each per plan ID that is not 0.
            List<UIButton> bs = new List<UIButton>(40);
            List<string> ns = new List<string>(40);
            buttons.SetValue(sel, bs);
            buttonNames.SetValue(sel, ns);
            RectTransform parent = (RectTransform)rectTrans.GetValue(sel);
            EnsurePlan();
            for (int i = 0; i < plan.Count; i++)
            {
                int id = plan[i];
                if (id == 0) continue;
                Sprite icon;
                string text;
                if (IsVeinType(id))
                {
                    VeinProto v = LDB.veins.Select(id);
                    // A vein without its own icon uses its mined item's icon; EnsurePlan only kept
                    // veins whose item exists.
                    icon = v.iconSprite != null ? v.iconSprite : LDB.items.Select(v.MiningItem).iconSprite;
                    text = v.name;
                }
                else
                {
                    ItemProto it = LDB.items.Select(id);
                    icon = it.iconSprite;
                    text = it.name;
                }
                UIButton b = (UIButton)createButton.Invoke(null, new object[] { sel });
                // Row 0 sits at 4 and row 1 at 36, since Top is 4 and rows are 32 apart.
                topLeft.Invoke(null, new object[] { b, planLefts[i], Top + planRows[i] * RowStep, parent });
                b.button.interactable = true;
                setIcon.Invoke(null, new object[] { b, icon, text, id });
                bs.Add(b);
                ns.Add(text);
            }
            // The height covers every row, so two rows give 4 + 64 = 68.
            parent.sizeDelta = new Vector2(rowWidth, Top + planRowCount * RowStep);
        }

        private static void BeginGame(object __instance)
        {
            object sel = itemSelection.GetValue(__instance);
            // Nothing happens until the window has its item selection.
            if (sel == null) return;
            // The plan is rebuilt for the newly loaded game; an identical sequence keeps the
            // existing buttons and selection.
            List<int> before = plan;
            plan = null;
            EnsurePlan();
            if (before != null && before.SequenceEqual(plan)) return;
            // Otherwise the old buttons are destroyed and the selected items, last selected ID and
            // target item are reset before new buttons are made. The window is then resized
            // through WindowSize, whose postfix adds the new extra height.
            foreach (UIButton b in (List<UIButton>)buttons.GetValue(sel)) UnityEngine.Object.Destroy(b.gameObject);
            ((HashSet<int>)items.GetValue(sel)).Clear();
            lastSelected.SetValue(sel, 0);
            CreateButtons(sel);
            targetItemId.SetValue(__instance, 0);
            ((RectTransform)windowTrans.GetValue(__instance)).sizeDelta = (Vector2)windowSize.Invoke(__instance, null);
            PlaceListBg(__instance);
        }

        private static void WindowSize(ref Vector2 __result)
        {
            // Adds the extra row height to the add-on's computed window size and leaves the width
            // unchanged.
            __result.y += ExtraHeight();
        }

        private static void PlaceListBg(object __instance)
        {
            RectTransform content = (RectTransform)contentTrans.GetValue(__instance);
            Image bg = content == null || content.Find("list-bg") == null ? null : content.Find("list-bg").GetComponent<Image>();
            // The list background's first margin is 70 plus the extra row height, so the
            // background moves down with a taller button area; a missing content or list-bg object
            // is skipped.
            if (bg != null) margin.Invoke(null, new object[] { bg, 70 + ExtraHeight(), 0f, 20f, 16f, null });
        }
    }
}
