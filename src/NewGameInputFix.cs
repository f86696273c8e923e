/*
 * Adds a typed-value box beside the star count slider and up to four named sliders on the new-game
 * galaxy screen. Opened runs after the screen opens and clones the seed input box for each slider.
 * It records the slider, its shown label, the box and a scale in a static list that lasts across
 * openings. Update runs every frame on that screen and copies each label into any box not being
 * edited. Commit runs when editing ends: it parses the typed number, scales and clamps it into the
 * slider, then restores the label text.
 */
using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace LorraFen
{
    public static class NewGameInputFix
    {
        /// <summary>
        /// Named sliders whose typed value is multiplied by this factor before it is stored; the
        /// star count slider uses a factor of 1.
        /// </summary>
        private static readonly Dictionary<string, float> UgtScale = new Dictionary<string, float>
        {
            { "min-dist", 10 }, { "min-step", 10 }, { "max-step", 10 }, { "flatten", 50 }
        };

        private class Box
        {
            public Slider slider;
            public Text shown;
            public InputField input;
            public float scale;
        }

        private static readonly List<Box> boxes = new List<Box>();

        public static string Apply(Harmony harmony)
        {
            harmony.Patch(AccessTools.Method(typeof(UIGalaxySelect), "_OnOpen"),
                postfix: new HarmonyMethod(typeof(NewGameInputFix), "Opened") { priority = Priority.Last });
            harmony.Patch(AccessTools.Method(typeof(UIGalaxySelect), "_OnUpdate"),
                postfix: new HarmonyMethod(typeof(NewGameInputFix), "Update"));
            return "new game slider values can be typed";
        }

        private static void Opened(UIGalaxySelect __instance)
        {
            // Unity reports destroyed objects as null, so entries whose box went away with an
            // earlier screen are dropped before new ones are added.
            boxes.RemoveAll(b => b.input == null);
            Add(__instance, __instance.starCountSlider, __instance.starCountText, 1);

            // The named sliders are looked up by child name two levels above the star count
            // slider; names that are not found are skipped.
            Transform panel = __instance.starCountSlider.transform.parent.parent;
            foreach (KeyValuePair<string, float> pair in UgtScale)
            {
                Transform t = panel.Find(pair.Key);
                Slider slider = t == null ? null : t.GetComponentInChildren<Slider>(true);
                if (slider != null) Add(__instance, slider, Find(slider.transform, "Text")?.GetComponent<Text>(), pair.Value);
            }
        }

        private static void Add(UIGalaxySelect ui, Slider slider, Text shown, float scale)
        {
            // A slider that already has a box is skipped, so reopening the screen never adds a
            // second box.
            if (shown == null || boxes.Exists(b => b.slider == slider)) return;
            GameObject copy = UnityEngine.Object.Instantiate(ui.seedInput.gameObject, slider.transform, false);
            copy.name = "bug-value-input";
            InputField input = copy.GetComponent<InputField>();
            // Fresh event objects drop the listeners the clone copied from the seed input.
            input.onEndEdit = new InputField.EndEditEvent();
            input.onValueChanged = new InputField.OnChangeEvent();
            input.contentType = InputField.ContentType.Standard;
            input.characterLimit = 6;
            input.textComponent.font = shown.font;
            input.textComponent.fontSize = 13;
            input.textComponent.alignment = TextAnchor.MiddleCenter;
            input.textComponent.enabled = true;
            Image bg = copy.GetComponent<Image>();
            if (bg != null) bg.enabled = true;

            RectTransform r = (RectTransform)copy.transform;
            // Anchored to the slider's right edge with a left pivot, the 46 by 20 box sits 8 units
            // to the right of the slider.
            r.anchorMin = r.anchorMax = new Vector2(1, 0.5f);
            r.pivot = new Vector2(0, 0.5f);
            r.anchoredPosition = new Vector2(8, 0);
            r.sizeDelta = new Vector2(46, 20);
            r.localScale = Vector3.one;

            Box box = new Box { slider = slider, shown = shown, input = input, scale = scale };
            input.onEndEdit.AddListener(delegate(string text) { Commit(box, text); });
            boxes.Add(box);
        }

        private static void Update()
        {
            foreach (Box box in boxes)
                if (box.input != null && !box.input.isFocused && box.input.text != box.shown.text)
                    box.input.text = box.shown.text;
        }

        private static void Commit(Box box, string text)
        {
            // Text that does not parse leaves the slider unchanged; either way the box is then
            // reset to the label text.
            if (Parse(text, box.scale, box.slider.minValue, box.slider.maxValue, box.slider.wholeNumbers) is float store)
                box.slider.value = store;
            box.input.text = box.shown.text;
        }

        public static float? Parse(string text, float scale, float min, float max, bool whole)
        {
            float shown;
            // Null text is read as empty and fails; a comma is taken as the decimal point, so
            // "1,5" reads as 1.5 under the invariant culture.
            if (!float.TryParse((text ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out shown)) return null;
            // Example: "2.5" with scale 10 on a whole-number slider gives 25, which is then
            // clamped to the slider's min and max.
            float store = shown * scale;
            if (whole) store = Mathf.Round(store);
            return Mathf.Clamp(store, min, max);
        }

        private static Transform Find(Transform parent, string name)
        {
            // Depth-first search that returns the first match in child order, or null when there
            // is none.
            foreach (Transform child in parent)
            {
                if (child.name == name) return child;
                Transform deeper = Find(child, name);
                if (deeper != null) return deeper;
            }
            return null;
        }
    }
}
