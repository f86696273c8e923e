/*
 * Patches the DSPAllPlanetInfo plugin's window code through reflection and Harmony. Apply binds
 * the config entries and installs three patches. SetWindowPos replaces the original placement.
 * AfterCreate wraps the rows in a foldable holder and adds the fold button and the drag component
 * once the window exists. AfterOpen sets the row limit from the height. The window is looked up
 * through the target's static fields on every call, but content and collapseButton are kept here,
 * so ApplyCollapsed works only after AfterCreate has built them. WindowDrag moves the window,
 * clamps it during the drag and saves its local position when the drag ends.
 */
using System;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace LorraFen
{
    /// <summary>
    /// Places the DSPAllPlanetInfo Interstellar Logistics window on the screen. You can drag it by its
    /// title and fold it with the - button, and it remembers where you left it. The number of rows
    /// follows the configured window height.
    /// </summary>
    public static class AllPlanetInfoFix
    {
        public const string Guid = "Appun.DSP.plugin.AllPlanetInfo";

        /// <summary>
        /// Distance in UI units kept clear above the window for a title bar; it is also the
        /// all-planets button's offset from the top edge.
        /// </summary>
        const int Margin = 30;
        /// <summary>
        /// Window height while folded, leaving only the title bar area.
        /// </summary>
        const float CollapsedHeight = 10f;
        /// <summary>
        /// Width taken by the rows; any extra window width is trimmed from the left of the
        /// backdrop.
        /// </summary>
        const float RowsWidth = 262f;

        static ConfigEntry<float> height;
        static ConfigEntry<float> x;
        static ConfigEntry<float> y;
        static ConfigEntry<bool> saved;
        static ConfigEntry<bool> collapsed;
        static Type ui;
        static FieldInfo lineMax;
        static GameObject content;
        static GameObject collapseButton;

        /// <summary>
        /// Reads a static GameObject field of the target UI type by name, looking it up again on
        /// every call.
        /// </summary>
        static GameObject Field(string name) => (GameObject)AccessTools.Field(ui, name).GetValue(null);
        static GameObject Window => Field("infoWindow");

        public static string Apply(Harmony harmony, ConfigFile config)
        {
            if (!Plugin.Loaded(Guid))
                return "not loaded, nothing to do";
            // Skips when the target already carries its own WindowDrag type and so does this work
            // itself.
            if (Plugin.FindType("DSPAllPlanetInfo.WindowDrag") != null)
                return "already contains this fix, skipped";
            ui = AccessTools.TypeByName("DSPAllPlanetInfo.UI").ThrowIfMissing("DSPAllPlanetInfo.UI");
            lineMax = AccessTools.Field(AccessTools.TypeByName("DSPAllPlanetInfo.InfoCreater"), "lineMax")
                .ThrowIfMissing("InfoCreater.lineMax");
            // These lookups only check that the fields exist; the values are read later, when the
            // patches run.
            foreach (var name in new[] { "infoWindow", "WindowTitle", "previousButton", "nextButton",
                "planetInfoButton", "ItemName", "ItemIcon", "ItemCount", "ItemLogic", "Line" })
                AccessTools.Field(ui, name).ThrowIfMissing("UI." + name);
            var create = AccessTools.Method(ui, "Create").ThrowIfMissing("UI.Create");
            var setPos = AccessTools.Method(ui, "setWindowPos").ThrowIfMissing("UI.setWindowPos");
            var open = AccessTools.Method(AccessTools.TypeByName("DSPAllPlanetInfo.Hook+UIPlanetDetail_OnOpen_Postfix"),
                "Postfix").ThrowIfMissing("Hook.UIPlanetDetail_OnOpen_Postfix.Postfix");

            // The row count follows the window height.
            height = config.Bind("DSPAllPlanetInfo", "WindowHeight", 600f,
                new ConfigDescription("Height of the Interstellar Logistics window in UI units; more stations go to the next page.",
                new AcceptableValueRange<float>(150, 1400)));
            collapsed = config.Bind("DSPAllPlanetInfo", "WindowCollapsed", false,
                "Window folded to its title bar (the -/+ button).");
            saved = config.Bind("DSPAllPlanetInfo", "WindowPositionSaved", false,
                "False: the window opens in the middle of the screen. Set when the window is dragged.");
            x = config.Bind("DSPAllPlanetInfo", "WindowX", 0f,
                "Saved window position (local UI units), written when the window is dragged.");
            y = config.Bind("DSPAllPlanetInfo", "WindowY", 0f,
                "Saved window position (local UI units), written when the window is dragged.");

            // The config entries are bound before patching because all three patches read them.
            harmony.Patch(setPos, prefix: new HarmonyMethod(typeof(AllPlanetInfoFix), nameof(SetWindowPos)));
            harmony.Patch(create, postfix: new HarmonyMethod(typeof(AllPlanetInfoFix), nameof(AfterCreate)));
            harmony.Patch(open, postfix: new HarmonyMethod(typeof(AllPlanetInfoFix), nameof(AfterOpen)));
            return "logistics window placement, drag, fold and row count fixed";
        }

        /// <summary>Rows per page: the window height less 30 units, in rows of 20.</summary>
        public static int Rows(float windowHeight) => ((int)windowHeight - 30) / 20;

        /// <summary>
        /// Replaces setWindowPos. It places the all-planets button and puts the window at its saved
        /// position or in the middle of the screen. It also keeps the window on screen and places the
        /// page buttons.
        /// </summary>
        static bool SetWindowPos()
        {
            try
            {
                // The layout width follows the screen's aspect ratio. A layout height of 1080 on a
                // 2560 by 1440 screen gives 1920, so the button sits at x -910, y 510.
                int layoutHeight = UICanvasScalerHandler.uiLayoutHeight;
                int layoutWidth = layoutHeight * Screen.width / Screen.height;
                Field("planetInfoButton").transform.localPosition =
                    new Vector3(-layoutWidth / 2 + 50, layoutHeight / 2 - Margin, 0);

                var window = (RectTransform)Window.transform;
                // The height is set from config before placing, so centering and clamping see the
                // full window size.
                window.sizeDelta = new Vector2(window.sizeDelta.x, height.Value);
                if (saved.Value)
                    window.localPosition = new Vector3(x.Value, y.Value, 0);
                else
                    CenterOnScreen();
                // Reapply the fold, because the height was just reset.
                if (content != null) ApplyCollapsed();
                ClampToScreen();

                Field("previousButton").transform.localPosition = new Vector3(-125, -20, 0);
                Field("nextButton").transform.localPosition = new Vector3(-20, -20, 0);
                // Returning false skips the original setWindowPos.
                return false;
            }
            catch (Exception exception)
            {
                // If this fails, the original placement runs instead.
                Plugin.Log.LogError("DSPAllPlanetInfo window placement: " + exception);
                return true;
            }
        }

        static void AfterOpen()
        {
            // Runs after the target's planet-detail open hook, so the row limit follows the
            // configured height: 600 gives (600 - 30) / 20 = 28 rows.
            lineMax.SetValue(null, Rows(height.Value));
        }

        static void AfterCreate()
        {
            try
            {
                var window = Window;
                // Everything below the title bar goes into a content holder - that is what the fold button hides.
                content = new GameObject("content", typeof(RectTransform));
                var holder = (RectTransform)content.transform;
                // The holder sits at the window's pivot with zero size, so reparenting with
                // worldPositionStays keeps each row where it was.
                holder.SetParent(window.transform, false);
                holder.anchorMin = holder.anchorMax = ((RectTransform)window.transform).pivot;
                holder.anchoredPosition = Vector2.zero;
                holder.sizeDelta = Vector2.zero;
                foreach (var array in new[] { "ItemName", "ItemIcon", "ItemCount", "ItemLogic", "Line" })
                    foreach (var o in (GameObject[])AccessTools.Field(ui, array).GetValue(null))
                        if (o != null) o.transform.SetParent(holder, true);
                var previous = Field("previousButton");
                previous.transform.SetParent(holder, true);
                Field("nextButton").transform.SetParent(holder, true);

                // The fold button is a smaller copy of the pagination button. It sits on the window
                // rather than the holder so it stays visible when the window is folded.
                collapseButton = UnityEngine.Object.Instantiate(previous, window.transform);
                collapseButton.name = "collapseButton";
                // The copy drops the pagination button's UIButton and the Localizer on its text.
                UnityEngine.Object.Destroy(collapseButton.GetComponent<UIButton>());
                UnityEngine.Object.Destroy(collapseButton.transform.Find("Text").GetComponent<Localizer>());
                collapseButton.GetComponent<RectTransform>().sizeDelta = new Vector2(24, 20);
                collapseButton.transform.localPosition = new Vector3(-15, 15, 0);
                collapseButton.SetActive(true);
                var click = collapseButton.GetComponent<Button>();
                // A fresh event replaces the copied one, so a click on the copy does not also run
                // the pagination handler.
                click.onClick = new Button.ButtonClickedEvent();
                click.onClick.AddListener(() =>
                {
                    collapsed.Value = !collapsed.Value;
                    ApplyCollapsed();
                    // Folding changes the height, so the window is clamped again to stay on
                    // screen.
                    ClampToScreen();
                });

                // Remove the tabs and header buttons that are not used here.
                foreach (var child in new[] { "black-bg/detail-tabs", "lstm-show-btn", "menu-btn" })
                {
                    var hit = window.transform.Find(child);
                    if (hit != null) UnityEngine.Object.Destroy(hit.gameObject);
                }
                var background = window.transform.Find("black-bg") as RectTransform;
                // Move black-bg's left edge by the amount the window is wider than the rows.
                float widen = ((RectTransform)window.transform).rect.width - RowsWidth;
                if (background != null && widen > 0)
                    background.offsetMin += new Vector2(widen, 0);
                var backdrop = background != null ? background.GetComponent<Graphic>() : null;
                // Drags need a raycast target under the pointer. The backdrop's graphic is
                // enabled, or a fully transparent Image is added when the window has no graphic.
                if (backdrop != null) backdrop.raycastTarget = true;
                else if (window.GetComponent<Graphic>() == null)
                {
                    var area = window.AddComponent<Image>();
                    area.color = new Color(0, 0, 0, 0);
                }
                var title = Field("WindowTitle").GetComponent<Text>();
                // Drags that start on the title reach WindowDrag on the window, since Unity passes
                // drag events up to the nearest parent that handles them.
                title.raycastTarget = true;
                window.AddComponent<WindowDrag>();

                // Placement runs again now that the holder and fold button exist, so the saved
                // fold is applied.
                SetWindowPos();
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError("DSPAllPlanetInfo window frame: " + exception);
            }
        }

        static void ApplyCollapsed()
        {
            var window = (RectTransform)Window.transform;
            // Hiding the holder hides every row and the page buttons. The fold button stays
            // visible because it is a child of the window.
            content.SetActive(!collapsed.Value);
            window.sizeDelta = new Vector2(window.sizeDelta.x, collapsed.Value ? CollapsedHeight : height.Value);
            collapseButton.transform.Find("Text").GetComponent<Text>().text = collapsed.Value ? "+" : "-";
        }

        /// <summary>
        /// Placement is measured in the root canvas space, which covers the screen.
        /// </summary>
        static RectTransform ScreenRect() => (RectTransform)Window.GetComponentInParent<Canvas>().rootCanvas.transform;

        static void CenterOnScreen()
        {
            var window = (RectTransform)Window.transform;
            RectTransform screen = ScreenRect();
            window.GetWorldCorners(corners);
            // The window center comes from its bottom-left and top-right world corners, in canvas
            // space. The gap to the canvas center is turned back into a world offset.
            var center = (Vector2)screen.InverseTransformPoint((corners[0] + corners[2]) * 0.5f);
            window.position += screen.TransformVector(screen.rect.center - center);
        }

        /// <summary>
        /// Corner buffer shared by CenterOnScreen and ClampToScreen, so no new array is made on
        /// each call.
        /// </summary>
        static readonly Vector3[] corners = new Vector3[4];

        internal static void ClampToScreen()
        {
            var window = (RectTransform)Window.transform;
            RectTransform screen = ScreenRect();
            window.GetWorldCorners(corners);
            // Bottom-left and top-right corners in canvas space.
            var min = (Vector2)screen.InverseTransformPoint(corners[0]);
            var max = (Vector2)screen.InverseTransformPoint(corners[2]);
            // Keep a title bar's height clear above the window.
            max.y += Margin;
            window.position += screen.TransformVector(Clamp(min, max, screen.rect));
            // z has no meaning on the Canvas, so pin it to 0.
            Vector3 local = window.localPosition;
            if (local.z != 0)
                window.localPosition = new Vector3(local.x, local.y, 0);
        }

        /// <summary>
        /// Returns the shift that brings the box inside the area. The right edge is checked before
        /// the left, so the left edge wins when the box is wider than the area; the bottom is
        /// checked before the top, so the top wins. With the area from -960 to 960 and the box from
        /// 700 to 1000, offset.x is -40.
        /// </summary>
        public static Vector2 Clamp(Vector2 min, Vector2 max, Rect area)
        {
            var offset = Vector2.zero;
            if (max.x > area.xMax) offset.x = area.xMax - max.x;
            if (min.x + offset.x < area.xMin) offset.x = area.xMin - min.x;
            if (min.y < area.yMin) offset.y = area.yMin - min.y;
            if (max.y + offset.y > area.yMax) offset.y = area.yMax - max.y;
            return offset;
        }

        internal static void SavePosition()
        {
            // The local position is stored because SetWindowPos restores it as localPosition.
            Vector3 position = Window.transform.localPosition;
            x.Value = position.x;
            y.Value = position.y;
            // From now on the window opens at the saved position instead of the center.
            saved.Value = true;
        }
    }

    class WindowDrag : MonoBehaviour, UnityEngine.EventSystems.IBeginDragHandler, UnityEngine.EventSystems.IDragHandler, UnityEngine.EventSystems.IEndDragHandler
    {
        /// <summary>
        /// Offset from the pointer's world point to the window position at drag start, so the
        /// window does not jump to the pointer.
        /// </summary>
        Vector3 grab;

        /// <summary>
        /// Projects the pointer onto the window's plane. It returns false when it cannot, and the
        /// callers then skip the step.
        /// </summary>
        bool Point(UnityEngine.EventSystems.PointerEventData e, out Vector3 world) =>
            RectTransformUtility.ScreenPointToWorldPointInRectangle((RectTransform)transform, e.position, e.pressEventCamera, out world);

        public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData e)
        {
            if (Point(e, out Vector3 world)) grab = transform.position - world;
        }

        public void OnDrag(UnityEngine.EventSystems.PointerEventData e)
        {
            if (!Point(e, out Vector3 world)) return;
            transform.position = world + grab;
            // Clamping on every step keeps the window on screen while it moves.
            AllPlanetInfoFix.ClampToScreen();
        }

        /// <summary>
        /// Only the final position is saved.
        /// </summary>
        public void OnEndDrag(UnityEngine.EventSystems.PointerEventData e) => AllPlanetInfoFix.SavePosition();
    }
}
