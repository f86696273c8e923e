/*
 * Applies a set of separately switchable interface repairs by patching the game's and other
 * plugins' methods with Harmony at startup. Awake reads one config toggle per repair and, for each
 * one that is on, calls that repair's Apply through Run, which logs the returned status or the
 * exception, so a failed repair never stops the others. The replicator repairs share state: Awake
 * sets the ReplicatorCountFix flags before patching because its per-frame postfix reads them, and
 * ReplicatorPlusFix reuses ReplicatorCountFix's accessors for the selected recipe and forge. Each
 * replicator query saves and restores the forge's bottleneck items around PredictTaskCount, and
 * keeps its result for 15 frames.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using BepInEx.Logging;

namespace LorraFen
{
    /// <summary>
    /// LorraFen. Small UI fixes for the game and for other mods, one patch at a time.
    ///
    /// Every fix can be switched off in the config, and a fix that cannot be
    /// applied is logged and skipped, leaving the patched mod as it is.
    /// </summary>
    [BepInPlugin("bug.dsp.uifix", "LorraFen", "1.1.11")]
    [BepInProcess("DSPGAME.exe")]
    [BepInDependency("bug.dsp.modspatch", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("Appun.DSP.plugin.AllPlanetInfo", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("dsp.galactic-scale.2", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("org.soardev.uxassist", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.hetima.dsp.PlanetFinder", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("cn.blacksnipe.dsp.Multfuntion_mod", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("starfi5h.plugin.LaserClearing", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("Appun.DSP.plugin.BigInventory", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("org.soardev.universegentweaks", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("org.soardev.mechadronestweaks", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("Appun.DSP.plugin.DSPReplicatorPlus", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("org.kremnev8.plugin.RebindBuildBar", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id, so every patch below is registered under this
        /// plugin's id.
        /// </summary>
        public const string Guid = "bug.dsp.uifix";

        /// <summary>
        /// Set at the start of Awake and used by every fix class, including inside patches that run
        /// long after startup.
        /// </summary>
        internal static ManualLogSource Log;

        /// <summary>
        /// Each toggle is read and acted on in turn; a fix that is off is never patched at all, not
        /// merely disabled at run time.
        /// </summary>
        private void Awake()
        {
            Log = Logger;
            var harmony = new Harmony(Guid);

            // These flags are assigned before any patching because ReplicatorCountFix's postfix
            // checks them on every window update, and each one gates only its own part of that
            // postfix.
            ReplicatorCountFix.CountItems = Fix("ReplicatorCountItems",
                "Replicator: the count above the craft button is in items for a one-product recipe "
                + "(285 batches of 8 show 2280), as the queue counts.");
            ReplicatorCountFix.NoLimit = Fix("ReplicatorCountNoLimit",
                "Replicator: the count above the craft button shows the real most instead of stopping at "
                + ">999 (BUG_ModsPatch's MAX buttons add this number either way).");
            ReplicatorCountFix.InventoryCounts = Fix("ReplicatorInventoryCounts",
                "Replicator: each input in the recipe tree shows how many of it you can get "
                + "(inventory plus what chain production can make), under its icon; red below one batch.");
            if (ReplicatorCountFix.CountItems || ReplicatorCountFix.NoLimit || ReplicatorCountFix.InventoryCounts)
                Run("Replicator", () => ReplicatorCountFix.Apply(harmony));

            // The amount buttons are changed to count items only when the count above them also
            // counts items, so the two always agree.
            if (ReplicatorCountFix.CountItems)
                Run("DSPReplicatorPlus", () => ReplicatorPlusFix.Apply(harmony));

            if (Fix("WindowOrder",
                "A clicked building's window opens in front of the inventory that opens with it."))
                Run("Window order", () => WindowOrderFix.Apply(harmony));

            if (Fix("TipNames",
                "Item and recipe tips: a name too long for its line gets a smaller font instead of "
                + "running over the line below."))
                Run("Tip names", () => TipTitleFix.Apply(harmony));

            if (Fix("TechTreeNames",
                "Tech tree: a name wider than the gap to the next node gets a smaller font."))
                Run("Tech tree names", () => TechTitleFix.Apply(harmony));

            if (Fix("NewGameTypedValues",
                "New game screen: a text box at the end of the star count slider (and UniverseGenTweaks' "
                + "sliders) to type the value."))
                Run("New game screen", () => NewGameInputFix.Apply(harmony));

            if (Fix("DSPAllPlanetInfo",
                "DSPAllPlanetInfo: the Interstellar Logistics window stays on screen, can be dragged and "
                + "folded, fits its rows and lists big stations over several pages."))
            {
                // Two separate Run calls, so the rows fix is still tried when the window fix
                // throws, and the other way round.
                Run("DSPAllPlanetInfo", () => AllPlanetInfoFix.Apply(harmony, Config));
                Run("DSPAllPlanetInfo rows", () => AllPlanetInfoRowsFix.Apply(harmony));
            }

            if (Fix("GalacticScale",
                "Galactic Scale: planet panel spacing and background, the new galaxy shown after a setting "
                + "change, the star count slider keeps its value."))
                Run("Galactic Scale", () => GalacticScaleFix.Apply(harmony));

            if (Fix("UXAssistStarmapFilter",
                "UXAssist: the open starmap filter is drawn above the other starmap panels."))
                Run("UXAssist", () => StarmapFilterFix.Apply(harmony));

            if (Fix("PlanetFinderButtons",
                "PlanetFinder: filter buttons for every vein, liquid and gas in the loaded game, wrapping onto "
                + "more rows."))
                Run("PlanetFinder", () => PlanetFinderFix.Apply(harmony));

            if (Fix("MultifunctionInventoryButton",
                "Multifunction: the inventory button shows the inventory size and the screen limit."))
                Run("Multifunction", () => MultifunctionFix.Apply(harmony));

            if (Fix("LaserClearingButton",
                "LaserClearing: the toggle button keeps its tooltip and colour after the UI is rebuilt."))
                Run("LaserClearing", () => LaserClearingFix.Apply(harmony));

            if (Fix("BigInventoryWindowsFit",
                "DSPBigInventory: inventory, assembler and miner windows are scaled to fit the screen."))
                Run("DSPBigInventory", () => BigInventoryFix.Apply(harmony));

            if (Fix("UniverseGenTweaksRows",
                "UniverseGenTweaks: new game setting rows are stacked without overlapping."))
                Run("UniverseGenTweaks", () => UniverseGenTweaksFix.Apply(harmony));

            if (Fix("RebindBuildBarResetButton",
                "Rebind Build Bar: the reset button above the build bar no longer covers the first "
                + "slot's item count."))
                Run("Rebind Build Bar", () => RebindBuildBarFix.Apply(harmony));

            if (Fix("MechaDronesTweaksSpeed",
                "MechaDronesTweaks: the mecha window and tech tree show the modded drone speed."))
                Run("MechaDronesTweaks", () => MechaDronesTweaksFix.Apply(harmony));
        }

        /// <summary>
        /// Binds a boolean under the "Fixes" section that defaults to true; the value is read once
        /// here and never watched, which is why a change needs a restart.
        /// </summary>
        private bool Fix(string key, string description)
        {
            bool on = Config.Bind("Fixes", key, true, description + " Takes effect after restarting the game.").Value;
            if (!on) Log.LogInfo(key + ": off in the config");
            return on;
        }

        /// <summary>
        /// Any exception from apply is logged and swallowed, so Awake continues with the next fix.
        /// </summary>
        private static void Run(string mod, Func<string> apply)
        {
            try
            {
                Log.LogInfo(mod + ": " + apply());
            }
            catch (Exception e)
            {
                // A new mod version can break the patch; the mod then keeps its own behaviour.
                Log.LogError(mod + " fix skipped, the mod is left as it is: " + e);
            }
        }

        /// <summary>
        /// Checks BepInEx's table of loaded plugins by GUID; the soft dependencies above make those
        /// plugins load first, so their entries are present when the fixes check.
        /// </summary>
        internal static bool Loaded(string guid)
        {
            return Chainloader.PluginInfos.ContainsKey(guid);
        }

        // Searches every loaded assembly for a type by its full name.
        internal static Type FindType(string name)
        {
            // Assemblies are tried in load order and the first match wins; GetType with false
            // returns null rather than throwing, and null is returned when no assembly has the
            // type.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(name, false);
                if (type != null) return type;
            }
            return null;
        }

        internal static bool HasMember(Type type, string name)
        {
            // Matches any member kind, public or not, static or instance; a null type gives false
            // instead of throwing.
            return type != null && type.GetMember(name, AccessTools.all).Length > 0;
        }
    }

    /// <summary>
    /// Rebind Build Bar puts a reset button above the build bar that can sit
    /// on the first slot and hide its item count. After the build menu is
    /// created, the reset button is moved left until it clears every build
    /// slot it overlaps.
    /// </summary>
    public static class RebindBuildBarFix
    {
        public const string Guid = "org.kremnev8.plugin.RebindBuildBar";
        private const string ButtonName = "buildmenu-button";
        /// <summary>
        /// Measured in the local units of the build menu's child group, the same space Bounds
        /// returns.
        /// </summary>
        public const float Gap = 6f;

        public static string Apply(Harmony harmony)
        {
            // Without Rebind Build Bar nothing is patched and the status says so.
            if (!Plugin.Loaded(Guid)) return "not loaded, nothing to do";
            // The "after" list orders this postfix after patches registered under Rebind Build
            // Bar's id on the same method.
            harmony.Patch(
                AccessTools.Method(typeof(UIBuildMenu), "_OnCreate").ThrowIfMissing("UIBuildMenu._OnCreate"),
                postfix: new HarmonyMethod(typeof(RebindBuildBarFix), nameof(AfterCreate)) { after = new[] { Guid } });
            return "reset button moved clear of the first slot";
        }

        private static void AfterCreate(UIBuildMenu __instance)
        {
            try
            {
                Transform group = __instance.childGroup.transform;
                RectTransform reset = null;
                // Every child is checked, so when several names start with the prefix the last one
                // in sibling order is used.
                foreach (Transform child in group)
                {
                    if (child.name.StartsWith(ButtonName, StringComparison.Ordinal))
                        reset = child as RectTransform;
                }
                if (reset == null)
                {
                    Plugin.Log.LogWarning("Rebind Build Bar: reset button not found, left as it is");
                    return;
                }

                // The reset button is measured alone, while each slot below is measured with all
                // its children so its item count is inside the rectangle to clear.
                Rect place = Bounds(group, reset, false);
                float shifted = 0f;
                // Two passes because sliding left past one slot can land the rectangle on a slot
                // that came earlier in the list; the second pass clears that one too.
                for (int pass = 0; pass < 2; pass++)
                    foreach (UIButton button in __instance.childButtons)
                    {
                        if (button == null) continue;
                        // Only slots that are direct children of the same group as the reset
                        // button are considered.
                        if (button.transform.parent != group) continue;
                        // ShiftLeft gives zero or a negative number; moving place.x keeps the
                        // width, so the next slot is tested against the already shifted rectangle.
                        float shift = ShiftLeft(place, Bounds(group, (RectTransform)button.transform, true), Gap);
                        place.x += shift;
                        shifted += shift;
                    }

                // No overlap at all leaves the button exactly where Rebind Build Bar put it.
                if (shifted == 0f) return;
                // The reset button is a child of group, so a shift measured in group space applies
                // directly to its anchored position.
                reset.anchoredPosition += new Vector2(shifted, 0f);
                Plugin.Log.LogInfo("Rebind Build Bar: reset button moved " + (-shifted).ToString("0") + " units left");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Rebind Build Bar reset button left as it is: " + e);
            }
        }

        /// <summary>
        /// How far left `moving` must slide to clear `fixed` with the given
        /// gap, 0 when they do not overlap vertically or already clear.
        /// </summary>
        public static float ShiftLeft(Rect moving, Rect fixedRect, float gap)
        {
            // Touching edges count as clear; a rectangle wholly above or below the slot is never
            // moved.
            if (moving.yMin >= fixedRect.yMax || moving.yMax <= fixedRect.yMin) return 0f;
            // A rectangle already right of the slot's right edge, or left of it by at least the
            // gap, is not moved.
            if (moving.xMin >= fixedRect.xMax || moving.xMax <= fixedRect.xMin - gap) return 0f;
            // Example: moving spans x 100 to 140, the slot 130 to 170, gap 6: 130 − 6 − 140 = −16,
            // so it slides 16 left and ends at 124. One spanning 160 to 200 slides 76, all the way
            // past the slot.
            return fixedRect.xMin - gap - moving.xMax;
        }

        private static Rect Bounds(Transform group, RectTransform rect, bool children)
        {
            // Takes the world corners of each rectangle and converts them into group's local
            // space, so rotation or scale anywhere above still gives an axis-aligned box there.
            var corners = new Vector3[4];
            // Min and max start at the extremes so the first corner sets both; inactive children
            // are included by the true argument.
            var min = new Vector2(float.MaxValue, float.MaxValue);
            var max = new Vector2(float.MinValue, float.MinValue);
            foreach (RectTransform graphic in children ? rect.GetComponentsInChildren<RectTransform>(true)
                : new[] { rect })
            {
                graphic.GetWorldCorners(corners);
                foreach (Vector3 world in corners)
                {
                    Vector3 p = group.InverseTransformPoint(world);
                    min.x = Math.Min(min.x, p.x); max.x = Math.Max(max.x, p.x);
                    min.y = Math.Min(min.y, p.y); max.y = Math.Max(max.y, p.y);
                }
            }
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }
    }

    /// <summary>
    /// The replicator's craftable count: shown in items for a one-product
    /// recipe, with the real most instead of ">999", the frame around it
    /// widened to fit, and the obtainable amount of each input shown under
    /// its icon in the recipe tree.
    /// </summary>
    public static class ReplicatorCountFix
    {
        /// <summary>
        /// Recipe whose input counts are in the chained cache; with stockFrame it decides when that
        /// cache is emptied.
        /// </summary>
        private static int stockRecipe;
        /// <summary>
        /// Name given to each created count, so NewStock can find a copy already on a button.
        /// </summary>
        private const string StockName = "bug-inventory-count";
        /// <summary>
        /// Cap on the batches shown or counted, both for the craft count and for chain production.
        /// </summary>
        public const int MostBatches = 99999;

        public static string Apply(Harmony harmony)
        {
            // A postfix on the window's update, so every step below runs once per frame while the
            // window updates.
            harmony.Patch(AccessTools.Method(typeof(UIReplicatorWindow), "_OnUpdate")
                .ThrowIfMissing("UIReplicatorWindow._OnUpdate"),
                postfix: new HarmonyMethod(typeof(ReplicatorCountFix), nameof(Postfix)));
            return "craftable count shows items, not batches";
        }

        /// <summary>
        /// Internal because ReplicatorPlusFix reads the same private fields through these
        /// accessors.
        /// </summary>
        internal static readonly AccessTools.FieldRef<UIReplicatorWindow, RecipeProto> Selected =
            AccessTools.FieldRefAccess<UIReplicatorWindow, RecipeProto>("selectedRecipe");
        internal static readonly AccessTools.FieldRef<UIReplicatorWindow, MechaForge> Forge =
            AccessTools.FieldRefAccess<UIReplicatorWindow, MechaForge>("mechaForge");

        /// <summary>
        /// Set by Plugin.Awake from the config before Apply; all three default to on.
        /// </summary>
        public static bool CountItems = true;
        public static bool NoLimit = true;
        public static bool InventoryCounts = true;

        private static readonly AccessTools.FieldRef<UIReplicatorWindow, List<UIButton>> Inputs =
            AccessTools.FieldRefAccess<UIReplicatorWindow, List<UIButton>>("treeDownList");
        /// <summary>
        /// One count per input button, reused across frames; a destroyed count compares equal to
        /// null under Unity's rules and is rebuilt in Stock.
        /// </summary>
        private static readonly Dictionary<UIButton, Text> stocks = new Dictionary<UIButton, Text>();
        private static readonly Color Enough = new Color(0.75f, 0.75f, 0.75f, 0.9f);
        private static readonly Color Short = new Color(1f, 0.4f, 0.35f, 0.95f);

        /// <summary>
        /// The order matters: "&gt;999" is first replaced by the real batch count, then turned into
        /// items, and only then is the box widened for the final text. Example: 285 batches of a
        /// recipe making 8 shows "2280"; with NoLimit off, "&gt;999" becomes "&gt;7992".
        /// </summary>
        private static void Postfix(UIReplicatorWindow __instance)
        {
            RecipeProto recipe = Selected.Invoke(__instance);
            Text text = __instance.currPredictCountText;
            if (recipe == null || text == null) return;
            // A leading ">" marks the game's capped display; any other text is already the real
            // count.
            if (NoLimit && text.text.StartsWith(">"))
                text.text = Most(Forge.Invoke(__instance), recipe.ID);
            // Only recipes with exactly one product are converted; with several products, one
            // multiplier would not fit all of them.
            if (CountItems && recipe.ResultCounts != null && recipe.ResultCounts.Length == 1)
                text.text = Items(text.text, recipe.ResultCounts[0]);
            Widen(__instance, text);
            if (InventoryCounts) Stock(__instance, recipe, Forge.Invoke(__instance));
        }

        /// <summary>
        /// Obtainable amount per item id, filled lazily within one cache period, so an item used by
        /// several rows is queried once.
        /// </summary>
        private static readonly Dictionary<int, int> chained = new Dictionary<int, int>();
        private static int stockFrame = int.MinValue;

        /// <summary>
        /// Shows under each input of the recipe tree how much of it the player
        /// can get: the inventory plus what chain production can make. The
        /// count is red when it is below what one batch needs.
        /// </summary>
        private static void Stock(UIReplicatorWindow window, RecipeProto recipe, MechaForge forge)
        {
            // Row i is matched with recipe.Items[i] and recipe.ItemCounts[i], so rows beyond the
            // recipe's inputs get no count.
            List<UIButton> needed = Inputs.Invoke(window);
            StorageComponent package = GameMain.mainPlayer?.package;
            if (needed == null || package == null || recipe.Items == null) return;
            // The counts are kept for 15 frames or until the recipe changes,
            // the prediction behind them scans the whole chain.
            if (recipe.ID != stockRecipe || Time.frameCount - stockFrame >= 15)
            {
                chained.Clear();
                stockRecipe = recipe.ID;
                stockFrame = Time.frameCount;
            }
            for (int i = 0; i < needed.Count; i++)
            {
                UIButton button = needed[i];
                if (button == null || !button.gameObject.activeSelf) continue;
                // The third transition's target is taken as the row's need count; rows without
                // one, or where it is not a Text, are skipped.
                if (button.transitions == null || button.transitions.Length < 3) continue;
                if (!(button.transitions[2].target is Text need)) continue;
                // Created once per button and then only updated.
                if (!stocks.TryGetValue(button, out Text have) || have == null)
                    stocks[button] = have = NewStock(need, button);

                // Only rows for the recipe's own inputs with a shown need count get a count.
                bool show = i < recipe.Items.Length && need.enabled;
                // SetActive is called only when the state changes, not every frame.
                if (have.gameObject.activeSelf != show) have.gameObject.SetActive(show);
                if (!show) continue;

                int item = recipe.Items[i];
                // A cached value is reused until the cache is emptied at the top of this method.
                if (!chained.TryGetValue(item, out int chain)) chained[item] = chain = Obtainable(forge, package, item);
                // Thousands separators follow the current culture, e.g. 12345 shows as "12,345".
                have.text = chain.ToString("#,0");
                // Red means less than one batch of this input: with ItemCounts[i] of 4, a count of
                // 3 is red and 4 is not.
                have.color = chain >= recipe.ItemCounts[i] ? Enough : Short;
            }
        }

        /// <summary>
        /// What the player can get of `item`: the inventory and the forge's
        /// extra items, plus what its unlocked handcraft recipe can make. The
        /// forge's bottleneck items are put back as they were before the query.
        /// </summary>
        private static int Obtainable(MechaForge forge, StorageComponent package, int item)
        {
            // Summed as long so the handcraft part added below cannot overflow before the final
            // clamp.
            long chain = package.GetItemCount(item) + (forge?.extraItems?.GetCount(item) ?? 0);
            ItemProto product = LDB.items.Select(item);
            RecipeProto handcraft = product?.handcraft;
            // Only an unlocked handcraft recipe adds to the count; otherwise the result is what is
            // on hand.
            if (forge != null && handcraft != null && GameMain.history != null
                && GameMain.history.RecipeUnlocked(handcraft.ID))
            {
                // PredictTaskCount changes the forge's bottleneck items, so a copy is taken first
                // and restored after.
                var busy = new HashSet<int>(forge.bottleneckItems);
                // Batches are capped at MostBatches, then turned into items. Example: 120 on hand
                // plus 50 batches of 2 gives 220.
                chain += Math.Min(forge.PredictTaskCount(handcraft.ID, 99998, false),
                    MostBatches) * (long)product.handcraftProductCount;
                forge.bottleneckItems.Clear();
                forge.bottleneckItems.UnionWith(busy);
            }
            // Clamped so a very large sum still fits the int the caller shows.
            return (int)Math.Min(chain, int.MaxValue);
        }

        /// <summary>
        /// The count under an input's icon: a copy of the recipe's need count,
        /// so it carries that text's font and settings, made a child of the
        /// input's button and hung below its bottom edge. A copy left from an
        /// earlier call is reused.
        /// </summary>
        private static Text NewStock(Text need, UIButton button)
        {
            Transform old = button.transform.Find(StockName);
            // A count already on the button is reused, so a lost dictionary entry never stacks a
            // second copy.
            if (old != null && old.GetComponent<Text>() is Text existing) return existing;

            // Copying the need text brings along its font, size and settings, and parents the copy
            // to the button.
            Text text = UnityEngine.Object.Instantiate(need, button.transform);
            text.name = StockName;
            // A null material makes the text use the default UI material instead of the one
            // copied.
            text.material = null;
            // The count does not take clicks, so the button under it still gets them.
            text.raycastTarget = false;
            text.alignment = TextAnchor.UpperCenter;
            // Overflow on both axes keeps long numbers from being cut or wrapped.
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            RectTransform rect = text.rectTransform;
            // Anchored at the bottom centre with a top-centre pivot, the text hangs below the
            // button, its top 1 unit above the bottom edge.
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0f);
            rect.pivot = new Vector2(0.5f, 1f);
            rect.anchoredPosition = new Vector2(0f, 1f);
            return text;
        }

        private static int cachedRecipe;
        private static int cachedFrame = int.MinValue;
        private static string cached;

        /// <summary>
        /// The real most batches of the recipe, capped at MostBatches, kept for
        /// 15 frames or until the recipe changes. The forge's bottleneck items
        /// are put back as they were before the query.
        /// </summary>
        private static string Most(MechaForge forge, int recipeId)
        {
            // The cached string is reused within 15 frames for the same recipe, since the
            // prediction scans the whole chain.
            if (recipeId != cachedRecipe || Time.frameCount - cachedFrame >= 15)
            {
                var busy = new HashSet<int>(forge.bottleneckItems);
                // Returned without a ">", so Items can multiply it. Example: a prediction of
                // 123456 shows "99999".
                cached = Math.Min(forge.PredictTaskCount(recipeId, 99998, false),
                    MostBatches).ToString();
                forge.bottleneckItems.Clear();
                forge.bottleneckItems.UnionWith(busy);
                cachedRecipe = recipeId;
                cachedFrame = Time.frameCount;
            }
            return cached;
        }

        /// <summary>
        /// The boxes to widen, with their original sizes and positions, captured once; every later
        /// frame starts from these, so widening never accumulates and shrinks back when the number
        /// narrows.
        /// </summary>
        private static RectTransform[] frames;
        private static Vector2[] sizes;
        private static Vector2[] places;
        /// <summary>
        /// Negative until the first Widen call measures the layout.
        /// </summary>
        private static float room = -1f;

        /// <summary>
        /// Widens the count and the boxes around it by how much wider the shown
        /// number is than ">999", the width the layout was made for.
        /// </summary>
        private static void Widen(UIReplicatorWindow window, Text text)
        {
            // Runs on the first call only; the boxes found then are kept for the whole session.
            if (room < 0f)
            {
                var own = text.rectTransform;
                var list = new List<RectTransform> { own };
                // Looks under currPredictGroup when it exists, otherwise under the count's parent,
                // inactive objects included.
                foreach (Graphic graphic in window.currPredictGroup != null
                    ? window.currPredictGroup.transform.GetComponentsInChildren<Graphic>(true)
                    : own.parent.GetComponentsInChildren<Graphic>(true))
                {
                    RectTransform rect = graphic.rectTransform;
                    // Boxes with unstretched horizontal anchors, at least half
                    // as wide as the count, are widened with it.
                    if (rect == own) continue;
                    if (rect.anchorMin.x != rect.anchorMax.x) continue;
                    if (rect.rect.width < own.rect.width * 0.5f) continue;
                    list.Add(rect);
                }
                frames = list.ToArray();
                sizes = Array.ConvertAll(frames, r => r.sizeDelta);
                places = Array.ConvertAll(frames, r => r.anchoredPosition);
                // The width of ">999" in this text is taken as the room the layout was built for.
                room = Width(text, ">999");
                Plugin.Log.LogInfo("Replicator count frame: "
                    + string.Join(", ", Array.ConvertAll(frames, r => r.name + " " + r.rect.width.ToString("0")))
                    + "; room " + room.ToString("0"));
            }
            float extra = Extra(room, Width(text, text.text));
            for (int i = 0; i < frames.Length; i++)
            {
                RectTransform rect = frames[i];
                // Example: a box 40 wide with extra 12 becomes 52; with extra 0 it returns to 40.
                var size = new Vector2(sizes[i].x + extra, sizes[i].y);
                if (rect.sizeDelta == size) continue;
                // Moving by extra times (pivot − 0.5) keeps the box centred where it was: with
                // pivot 1 and extra 20 it moves 10 right and grows 10 on each side.
                rect.sizeDelta = size;
                // Keeps the box's position relative to its pivot.
                rect.anchoredPosition = new Vector2(places[i].x + extra * (rect.pivot.x - 0.5f), places[i].y);
            }
        }

        /// <summary>
        /// The width the given string needs on one line in this text
        /// component, at a scale of one.
        /// </summary>
        private static float Width(Text text, string s)
        {
            // Zero extents and a scale factor of one measure the string in layout units, whatever
            // the canvas scale.
            TextGenerationSettings settings = text.GetGenerationSettings(Vector2.zero);
            settings.scaleFactor = 1f;
            return text.cachedTextGeneratorForLayout.GetPreferredWidth(s, settings);
        }

        /// <summary>
        /// How much wider than the base room the content needs, whole units
        /// (ceiling), zero when it already fits.
        /// </summary>
        public static float Extra(float room, float need)
        {
            // Example: room 30.2 and need 41.7 give ceil(11.5) = 12.
            return need <= room ? 0f : (float)Math.Ceiling(need - room);
        }

        /// <summary>
        /// A batch count becomes the item count for a product having more than
        /// one per batch; a leading ">" is kept. Anything that is not a number
        /// is left as it is.
        /// </summary>
        public static string Items(string batches, int perBatch)
        {
            // One item per batch, or no text, leaves the count as it is.
            if (perBatch <= 1 || string.IsNullOrEmpty(batches)) return batches;
            bool plus = batches[0] == '>';
            // Text that is not a whole number after an optional ">" is returned unchanged.
            if (!int.TryParse(plus ? batches.Substring(1) : batches, out int count)) return batches;
            // Example: ">999" with 8 per batch gives ">7992"; "285" gives "2280".
            return (plus ? ">" : "") + (count * perBatch).ToString();
        }
    }

    /// <summary>
    /// DSPReplicatorPlus adds buttons that queue 500, 100, 50, 10, 5 or 1 of a
    /// recipe at the head or end of the queue. For a recipe making more than
    /// one item per batch, a click queues that many items instead, rounded up
    /// to whole batches, and a button is only enabled when that many items can
    /// be made.
    /// </summary>
    public static class ReplicatorPlusFix
    {
        public const string Guid = "Appun.DSP.plugin.DSPReplicatorPlus";
        /// <summary>
        /// Largest first, since Enable queries once for Amounts[0]; the mod's field and method
        /// names are built from these numbers.
        /// </summary>
        private static readonly int[] Amounts = { 500, 100, 50, 10, 5, 1 };

        public static string Apply(Harmony harmony)
        {
            if (!Plugin.Loaded(Guid)) return "not loaded, nothing to do";
            Type ui = AccessTools.TypeByName("DSPReplicatorPlus.UI").ThrowIfMissing("DSPReplicatorPlus.UI");
            Type patch = AccessTools.TypeByName("DSPReplicatorPlus.Patch").ThrowIfMissing("DSPReplicatorPlus.Patch");
            addEnd = AccessTools.Method(ui, "mechaForgeAddTask").ThrowIfMissing("UI.mechaForgeAddTask");
            addHead = AccessTools.Method(ui, "mechaForgeAddTaskHead").ThrowIfMissing("UI.mechaForgeAddTaskHead");
            heads = new FieldInfo[Amounts.Length];
            ends = new FieldInfo[Amounts.Length];
            // One prefix serves all twelve click methods; Click reads the amount and side from the
            // method's name.
            var click = new HarmonyMethod(typeof(ReplicatorPlusFix), nameof(Click));
            for (int i = 0; i < Amounts.Length; i++)
            {
                heads[i] = AccessTools.Field(ui, "head" + Amounts[i]).ThrowIfMissing("UI.head" + Amounts[i]);
                ends[i] = AccessTools.Field(ui, "end" + Amounts[i]).ThrowIfMissing("UI.end" + Amounts[i]);
                harmony.Patch(AccessTools.Method(ui, "onClickHead" + Amounts[i])
                    .ThrowIfMissing("UI.onClickHead" + Amounts[i]), prefix: click);
                harmony.Patch(AccessTools.Method(ui, "onClickEnd" + Amounts[i])
                    .ThrowIfMissing("UI.onClickEnd" + Amounts[i]), prefix: click);
            }
            // Enable runs right after that method each time, receiving its first argument as __0.
            harmony.Patch(AccessTools.Method(patch, "UIReplicatorWindow_OnUpdate_Postfix")
                .ThrowIfMissing("Patch.UIReplicatorWindow_OnUpdate_Postfix"), postfix: new HarmonyMethod(typeof(ReplicatorPlusFix), nameof(Enable)));
            return "amount buttons count items, as the count above them";
        }

        /// <summary>
        /// Indexed like Amounts: heads[i] and ends[i] hold the buttons for Amounts[i].
        /// </summary>
        private static FieldInfo[] heads, ends;
        private static MethodInfo addEnd, addHead;
        private static int cachedRecipe;
        private static int cachedFrame = int.MinValue;
        private static int cached;

        /// <summary>
        /// The items one batch of the recipe makes, 1 when it has not exactly
        /// one product or makes one item per batch.
        /// </summary>
        public static int PerBatch(RecipeProto r)
        {
            // Example: ResultCounts {2} gives 2; {1}, {3, 1} or a null recipe give 1.
            return r?.ResultCounts == null || r.ResultCounts.Length != 1 || r.ResultCounts[0] <= 1
                ? 1 : r.ResultCounts[0];
        }

        /// <summary>
        /// The batches needed for the given number of items, rounded up.
        /// </summary>
        public static int BatchesFor(int items, int perBatch)
        {
            // Example: 100 items at 8 per batch gives (100 + 7) / 8 = 13 batches, 104 items.
            return (items + perBatch - 1) / perBatch;
        }

        private static int Per(UIReplicatorWindow window)
        {
            // && binds tighter than ||: a missing window, or instant items with sandbox tools on,
            // gives 1, leaving the mod's buttons unchanged.
            return window == null || GameMain.sandboxToolsEnabled && window.isInstantItem
                ? 1 : PerBatch(ReplicatorCountFix.Selected.Invoke(window));
        }

        private static bool Click(MethodBase __originalMethod)
        {
            int per = Per(UIRoot.instance?.uiGame?.replicator);
            // One item per batch runs the mod's own handler.
            if (per <= 1) return true;
            string name = __originalMethod.Name;
            bool head = name.StartsWith("onClickHead");
            // Example: "onClickEnd50" gives amount 50 and end of the queue.
            int amount = int.Parse(name.Substring(head ? "onClickHead".Length : "onClickEnd".Length));
            (head ? addHead : addEnd).Invoke(null, new object[] { BatchesFor(amount, per) });
            // False skips the mod's own handler, so the task is queued only once.
            return false;
        }

        /// <summary>
        /// Enables each amount button only when the recipe can make at least
        /// that many items, from one query for the largest amount.
        /// </summary>
        private static void Enable(UIReplicatorWindow __0)
        {
            RecipeProto recipe = ReplicatorCountFix.Selected.Invoke(__0);
            int per = Per(__0);
            // Without a recipe, a handcraft recipe, or more than one item per batch, the mod's own
            // button states are kept.
            if (recipe == null || !recipe.Handcraft || per <= 1) return;
            MechaForge forge = ReplicatorCountFix.Forge.Invoke(__0);
            // One prediction covers all buttons. Example: 8 per batch needs 63 batches for 500; if
            // only 20 can be made, 160 items disables 500 and enables 100 down to 1.
            int enough = Batches(forge, recipe.ID, BatchesFor(Amounts[0], per));
            for (int i = 0; i < Amounts.Length; i++)
            {
                // Multiplied as long so a large batch count cannot overflow.
                bool full = enough * (long)per >= Amounts[i];
                Set(heads[i], full);
                Set(ends[i], full);
            }
        }

        private static void Set(FieldInfo field, bool on)
        {
            // The mod's fields are static, hence GetValue(null); a field that is not a GameObject
            // with a Button is left alone.
            if (field.GetValue(null) is GameObject g && g.GetComponent<Button>() is Button button)
                button.interactable = on;
        }

        /// <summary>
        /// The batches the forge can make of the recipe, up to `enough`, kept
        /// for 15 frames or until the recipe changes. The forge's bottleneck
        /// items are put back as they were before the query.
        /// </summary>
        private static int Batches(MechaForge forge, int recipeId, int enough)
        {
            // No forge counts as zero batches, which disables every amount button.
            if (forge == null) return 0;
            if (recipeId != cachedRecipe || Time.frameCount - cachedFrame >= 15)
            {
                // The bottleneck items are copied before the prediction and restored after it,
                // like the other queries in this file.
                var busy = new HashSet<int>(forge.bottleneckItems);
                cached = forge.PredictTaskCount(recipeId, enough, false);
                forge.bottleneckItems.Clear();
                forge.bottleneckItems.UnionWith(busy);
                cachedRecipe = recipeId;
                cachedFrame = Time.frameCount;
            }
            return cached;
        }
    }
}
