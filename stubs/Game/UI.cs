/*
 * Stand-in for the game's UI frame (not the game itself): the window base class with the game's
 * create/open/update/close calls, the root canvas sized to the screen by the layout height, the
 * game UI holding one object of each window, the game's button and the planet and star detail
 * panels. Each window builds its own children (its "prefab") in _OnCreate.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>Base of the game's windows: created once, then opened, updated each frame while
/// open, and closed.</summary>
public class ManualBehaviour : MonoBehaviour
{
    public bool created;

    public void _Create()
    {
        if (created) return;
        created = true;
        _OnCreate();
    }

    /// <summary>Shows the window in front of the others (the last sibling is drawn in front).</summary>
    public void _Open()
    {
        gameObject.SetActive(true);
        transform.SetAsLastSibling();
        _OnOpen();
    }

    public void _Update()
    {
        if (gameObject.activeSelf) _OnUpdate();
    }

    public void _Close()
    {
        _OnClose();
        gameObject.SetActive(false);
    }

    protected virtual void _OnCreate() { }
    protected virtual void _OnOpen() { }
    protected virtual void _OnUpdate() { }
    protected virtual void _OnClose() { }

    /// <summary>A new child object with a RectTransform of the given size and place.</summary>
    public static RectTransform Child(Transform parent, string name, float width, float height, float x = 0, float y = 0, params System.Type[] components)
    {
        var rect = (RectTransform)new GameObject(name, [typeof(RectTransform), .. components]).transform;
        rect.SetParent(parent, false);
        rect.sizeDelta = new Vector2(width, height);
        rect.anchoredPosition = new Vector2(x, y);
        return rect;
    }
}

/// <summary>The height the UI is laid out for; the canvas is scaled to the screen from it.</summary>
public static class UICanvasScalerHandler
{
    public static int uiLayoutHeight = 900;
}

/// <summary>The root of the UI: an overlay canvas covering the screen, scaled from the layout
/// height, so that a screen pixel is a world unit.</summary>
public class UIRoot : MonoBehaviour
{
    public static UIRoot instance;
    public UIGame uiGame;

    /// <summary>Builds the UI at the game's start.</summary>
    public static UIRoot Create()
    {
        var root = new GameObject("UI Root", typeof(RectTransform), typeof(Canvas));
        instance = root.AddComponent<UIRoot>();
        instance.FitScreen();
        RectTransform game = ManualBehaviour.Child(root.transform, "Game UI", 0, 0);
        game.anchorMin = Vector2.zero;
        game.anchorMax = Vector2.one;
        instance.uiGame = game.gameObject.AddComponent<UIGame>();
        instance.uiGame._Create();
        return instance;
    }

    /// <summary>Sizes the canvas to the screen, as the canvas scaler does each frame.</summary>
    public void FitScreen()
    {
        float scale = (float)Screen.height / UICanvasScalerHandler.uiLayoutHeight;
        var rect = (RectTransform)transform;
        rect.sizeDelta = new Vector2(Screen.width / scale, UICanvasScalerHandler.uiLayoutHeight);
        rect.localScale = new Vector3(scale, scale, 1);
        rect.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        GetComponent<Canvas>().scaleFactor = scale;
    }

    /// <summary>One game frame: the frame count goes on and every open window updates.</summary>
    public void Frame()
    {
        Time.frameCount++;
        FitScreen();
        uiGame._Update();
    }
}

/// <summary>The in-game UI: one object of each window, created closed.</summary>
public class UIGame : ManualBehaviour
{
    public UIReplicatorWindow replicator;
    public UIItemTip itemTip;
    public UITechTree techTree;
    public UIMechaWindow mechaWindow;
    public UIGalaxySelect galaxySelect;
    public UIPlanetDetail planetDetail;
    public UIStarDetail starDetail;
    public UIStarmap starmap;
    public UIInventoryWindow inventoryWindow;
    public UIAssemblerWindow assemblerWindow;
    public UIMinerWindow minerWindow;
    public UIBuildMenu buildMenu;

    private ManualBehaviour[] windows;

    protected override void _OnCreate()
    {
        windows =
        [
            replicator = Window<UIReplicatorWindow>("Replicator Window"),
            itemTip = Window<UIItemTip>("Item Tip"),
            techTree = Window<UITechTree>("Tech Tree"),
            mechaWindow = Window<UIMechaWindow>("Mecha Window"),
            galaxySelect = Window<UIGalaxySelect>("Galaxy Select"),
            planetDetail = Window<UIPlanetDetail>("Planet Detail"),
            starDetail = Window<UIStarDetail>("Star Detail"),
            starmap = Window<UIStarmap>("Starmap"),
            inventoryWindow = Window<UIInventoryWindow>("Inventory Window"),
            assemblerWindow = Window<UIAssemblerWindow>("Assembler Window"),
            minerWindow = Window<UIMinerWindow>("Miner Window"),
            buildMenu = Window<UIBuildMenu>("Build Menu"),
        ];
    }

    protected override void _OnUpdate()
    {
        foreach (ManualBehaviour window in windows) window._Update();
    }

    /// <summary>A window object under the game UI, built and then closed.</summary>
    private T Window<T>(string name) where T : ManualBehaviour
    {
        var window = Child(transform, name, 100, 100).gameObject.AddComponent<T>();
        window._Create();
        window.gameObject.SetActive(false);
        return window;
    }
}

/// <summary>The game's button: a Unity button with transitions that tint its graphics, and a tip.</summary>
public class UIButton : MonoBehaviour
{
    public Button button;
    public Transition[] transitions = [];
    public string tipTitle;
    public string tipText;

    public class Transition
    {
        public Graphic target;
    }
}

/// <summary>Translates its object's text from a key; the game refreshes it when the language changes.</summary>
public class Localizer : MonoBehaviour { }

/// <summary>The planet detail panel; the resource area's height depends on the resource count.</summary>
public class UIPlanetDetail : ManualBehaviour
{
    public PlanetData planet;
    private RectTransform rectTrans;
    private RectTransform paramGroup;
    private int resourcesTabHeight;

    protected override void _OnCreate()
    {
        rectTrans = (RectTransform)transform;
        rectTrans.sizeDelta = new Vector2(300, 260);
        paramGroup = Child(transform, "param-group", 280, 120, 0, -120);
    }

    protected override void _OnOpen() => RefreshDynamicProperties();

    /// <summary>The game's own layout: 20 a resource row, however few rows there are.</summary>
    public void SetResCount(int count)
    {
        resourcesTabHeight = 226 + count * 20;
        rectTrans.sizeDelta = new Vector2(rectTrans.sizeDelta.x, resourcesTabHeight);
        paramGroup.anchoredPosition = new Vector2(paramGroup.anchoredPosition.x, -100 - count * 20);
    }

    /// <summary>Refreshes the values that change while the panel is open; the stand-in shows none
    /// of them, mods add theirs after it.</summary>
    public void RefreshDynamicProperties() { }
}

/// <summary>The star detail panel.</summary>
public class UIStarDetail : ManualBehaviour { }
