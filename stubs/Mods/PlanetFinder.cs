/*
 * Stand-in for the PlanetFinder mod (not the mod itself): a window under the game UI that lists
 * planets by the resource picked with a row of filter buttons. Its selection makes the buttons
 * of a list fixed when the mod was written, in one row, so a vein, liquid or gas of the loaded
 * game that is not on that list gets no button.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace PlanetFinderMod;

/// <summary>The PlanetFinder plug-in.</summary>
[BepInPlugin(GUID, "PlanetFinder", "1.0.0")]
public class PLFN : BaseUnityPlugin
{
    public const string GUID = "com.hetima.dsp.PlanetFinder";
    /// <summary>The window's width in UI units.</summary>
    public const float WINDOW_WIDTH = 300;

    private static UIPlanetFinderWindow window;

    private void Awake()
    {
        // The window is made with the game UI, which does not exist yet while plug-ins load.
        var harmony = new Harmony(GUID);
        harmony.Patch(AccessTools.Method(typeof(UIGame), "_OnCreate"),
            postfix: new HarmonyMethod(typeof(PLFN), nameof(CreateWindow)));
        harmony.Patch(AccessTools.Method(typeof(GameMain), nameof(GameMain.Begin)),
            postfix: new HarmonyMethod(typeof(PLFN), nameof(BeginGame)));
    }

    private static void CreateWindow(UIGame __instance)
    {
        window = ManualBehaviour.Child(__instance.transform, "Planet Finder Window", 0, 0)
            .gameObject.AddComponent<UIPlanetFinderWindow>();
        window._Create();
        window.gameObject.SetActive(false);
    }

    private static void BeginGame() => window.BeginGame();
}

/// <summary>The planet finder window: the filter buttons above the planet list.</summary>
public class UIPlanetFinderWindow : ManualBehaviour
{
    /// <summary>The window's height with one row of buttons.</summary>
    private const float Height = 400;

    public UIItemSelection itemSelection;
    /// <summary>The resource whose planets are listed, 0 for none.</summary>
    public int targetItemId;
    public RectTransform windowTrans;
    public RectTransform contentTrans;

    protected override void _OnCreate()
    {
        windowTrans = (RectTransform)transform;
        contentTrans = Child(transform, "content", 0, 0);
        Util.NormalizeRectWithMargin(contentTrans, 0, 0, 0, 0, transform);
        // The planet list's background sits below one row of buttons.
        Image bg = Child(contentTrans, "list-bg", 0, 0, 0, 0, typeof(Image)).GetComponent<Image>();
        Util.NormalizeRectWithMargin(bg, 70, 0, 20, 16, contentTrans);
        itemSelection = Child(contentTrans, "item-selection", 0, 0).gameObject.AddComponent<UIItemSelection>();
        Util.NormalizeRectWithTopLeft(itemSelection, 28, 30, contentTrans);
        itemSelection.Init();
        windowTrans.sizeDelta = WindowSize();
    }

    /// <summary>The window's size.</summary>
    public Vector2 WindowSize() => new(PLFN.WINDOW_WIDTH, Height);

    /// <summary>Called when a game is loaded: the window is sized for it again.</summary>
    public void BeginGame()
    {
        windowTrans.sizeDelta = WindowSize();
    }
}

/// <summary>The filter buttons: one per resource, a click selects that resource.</summary>
public class UIItemSelection : MonoBehaviour
{
    /// <summary>The mod's own list: vein types 1 to 14, then two liquids and three gases.</summary>
    private static readonly int[] FixedIds = [.. Enumerable.Range(1, 14), 1000, 1116, 1120, 1121, 1011];

    /// <summary>The selected resources.</summary>
    public HashSet<int> items;
    public RectTransform rectTrans;
    public List<UIButton> buttons;
    /// <summary>Each button's resource name, in the order of buttons.</summary>
    public List<string> buttonNames;
    public int lastSelectedItemId;

    /// <summary>Makes a button for each resource of the fixed list, side by side in one row.</summary>
    public void Init()
    {
        UIPlanetFinderListItem.veinCount = 15;
        items = new HashSet<int>();
        rectTrans = (RectTransform)transform;
        buttons = new List<UIButton>();
        buttonNames = new List<string>();
        foreach (int id in FixedIds)
        {
            Proto proto = id < 1000 ? LDB.veins.Select(id) : LDB.items.Select(id);
            Sprite icon = proto is VeinProto vein ? vein.iconSprite : (proto as ItemProto)?.iconSprite;
            UIButton button = CreateSelectButton(this);
            Util.NormalizeRectWithTopLeft(button, buttons.Count * 30, 4, rectTrans);
            SetButtonIcon(button, icon, proto?.name, id);
            buttons.Add(button);
            buttonNames.Add(proto?.name);
        }
        rectTrans.sizeDelta = new Vector2(PLFN.WINDOW_WIDTH - 56, 36);
    }

    /// <summary>A new button under the selection.</summary>
    public static UIButton CreateSelectButton(UIItemSelection selection)
    {
        RectTransform rect = ManualBehaviour.Child(selection.rectTrans, "button", 28, 28, 0, 0, typeof(Image), typeof(Button));
        UIButton button = rect.gameObject.AddComponent<UIButton>();
        button.button = rect.GetComponent<Button>();
        return button;
    }

    /// <summary>Shows the resource's icon and name on the button; a click selects the resource.</summary>
    public static void SetButtonIcon(UIButton button, Sprite sprite, string name, int itemId)
    {
        button.GetComponent<Image>().sprite = sprite;
        button.tipTitle = name;
        button.button.onClick.AddListener(() => button.GetComponentInParent<UIItemSelection>(true).Select(itemId));
    }

    /// <summary>Selects this resource alone and lists its planets.</summary>
    private void Select(int itemId)
    {
        items.Clear();
        items.Add(itemId);
        lastSelectedItemId = itemId;
        GetComponentInParent<UIPlanetFinderWindow>(true).targetItemId = itemId;
    }
}

/// <summary>A row of the planet list.</summary>
public class UIPlanetFinderListItem : MonoBehaviour
{
    /// <summary>Resource IDs below this are vein types, whose amounts the rows count.</summary>
    public static int veinCount;
}

/// <summary>The mod's layout helpers.</summary>
public static class Util
{
    /// <summary>Puts the component under parent, its top-left corner at left, top from the parent's top-left.</summary>
    public static void NormalizeRectWithTopLeft(Component cmp, float left, float top, Transform parent)
    {
        var rect = (RectTransform)cmp.transform;
        if (parent != null) rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0, 1);
        rect.anchoredPosition = new Vector2(left, -top);
    }

    /// <summary>Stretches the component over its parent less the margins; parent null keeps its parent.</summary>
    public static void NormalizeRectWithMargin(Component cmp, float top, float left, float bottom, float right, Transform parent)
    {
        var rect = (RectTransform)cmp.transform;
        if (parent != null) rect.SetParent(parent, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.pivot = new Vector2(0, 1);
        rect.anchoredPosition = new Vector2(left, -top);
        rect.sizeDelta = new Vector2(-left - right, -top - bottom);
    }
}
