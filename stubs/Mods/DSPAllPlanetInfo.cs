/*
 * Stand-in for the DSPAllPlanetInfo mod (not the mod itself): its Interstellar Logistics window,
 * shown beside the planet detail panel and listing the stellar stations of the planet's factory a
 * page at a time. It shows the defects LorraFen mends: the window is placed at fixed offsets that
 * put it off screen, it cannot be moved or folded, and a station with more slots than a page
 * loses the slots past the page's end.
 */
using System;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DSPAllPlanetInfo;

/// <summary>The mod's plug-in: patches the planet detail panel so that it opens the window.</summary>
[BepInPlugin("Appun.DSP.plugin.AllPlanetInfo", "DSPAllPlanetInfo", "1.0.0")]
public class AllPlanetInfoPlugin : BaseUnityPlugin
{
    private void Awake()
    {
        var harmony = new Harmony("Appun.DSP.plugin.AllPlanetInfo");
        foreach (Type hook in typeof(Hook).GetNestedTypes()) harmony.CreateClassProcessor(hook).Patch();
    }
}

/// <summary>The window and its rows, built once on the first open.</summary>
public static class UI
{
    public static GameObject infoWindow;
    public static GameObject WindowTitle;
    public static GameObject previousButton;
    public static GameObject nextButton;
    public static GameObject planetInfoButton;
    // Made before the window, with room for more rows than any page, and filled by Create.
    public static GameObject[] ItemName = new GameObject[40];
    public static GameObject[] ItemIcon = new GameObject[40];
    public static GameObject[] ItemCount = new GameObject[40];
    public static GameObject[] ItemLogic = new GameObject[40];
    public static GameObject[] Line = new GameObject[40];
    /// <summary>Top of the row list, below the page buttons, from the window's top-right corner.</summary>
    public static float posY = -30;

    /// <summary>Builds the window under the game UI: its backdrop with the (unused) tabs, the
    /// title, the page buttons and the rows, each row 20 high, all hidden until listed.</summary>
    public static void Create()
    {
        Transform game = UIRoot.instance.uiGame.transform;
        RectTransform window = ManualBehaviour.Child(game, "infoWindow", 300, 20 + InfoCreater.lineMax * 20);
        // Placed from its top-right corner, where the rows and buttons are measured from.
        window.pivot = Vector2.one;
        infoWindow = window.gameObject;
        RectTransform back = ManualBehaviour.Child(window, "black-bg", 0, 0, 0, 0, typeof(Image));
        back.anchorMin = Vector2.zero;
        back.anchorMax = Vector2.one;
        ManualBehaviour.Child(back, "detail-tabs", 300, 30, 0, 0);
        WindowTitle = Make("WindowTitle", -150, 15, 200, typeof(Text));
        WindowTitle.GetComponent<Text>().text = "Interstellar Logistics";
        previousButton = PageButton("previousButton", -200, "<", OnClickPreviousButton);
        nextButton = PageButton("nextButton", -60, ">", OnClickNextButton);
        // The button to the mod's all-planets list, which the stand-in leaves out.
        planetInfoButton = ManualBehaviour.Child(game, "planetInfoButton", 80, 24, 0, 0, typeof(Button)).gameObject;
        for (int i = 0; i < Line.Length; i++)
        {
            float y = posY - 10 - i * 20;
            ItemIcon[i] = Make("icon", -245, y, 20, typeof(Image));
            ItemName[i] = Make("name", -170, y, 120, typeof(Text));
            ItemCount[i] = Make("count", -75, y, 60, typeof(Text));
            ItemLogic[i] = Make("logic", -22, y, 40, typeof(Text));
            Line[i] = Make("line", -125, y, 250, typeof(Image));
            InfoCreater.Row(i, false);
            Line[i].SetActive(false);
        }
    }

    /// <summary>A child of the window at x, y from its top-right corner.</summary>
    private static GameObject Make(string name, float x, float y, float width, params Type[] components)
    {
        RectTransform rect = ManualBehaviour.Child(infoWindow.transform, name, width, 20, 0, 0, components);
        rect.localPosition = new Vector3(x, y, 0);
        return rect.gameObject;
    }

    /// <summary>A game button whose "Text" child is translated by a Localizer.</summary>
    private static GameObject PageButton(string name, float x, string label, UnityAction click)
    {
        GameObject button = Make(name, x, -20, 60, typeof(Button), typeof(UIButton));
        button.GetComponent<UIButton>().button = button.GetComponent<Button>();
        button.GetComponent<Button>().onClick.AddListener(click);
        ManualBehaviour.Child(button.transform, "Text", 60, 20, 0, 0, typeof(Text), typeof(Localizer)).GetComponent<Text>().text = label;
        return button;
    }

    /// <summary>The mod's placement: fixed offsets in screen pixels, as if the layout were the
    /// screen, so on most screens the window's right part and title bar are off screen.</summary>
    public static void setWindowPos()
    {
        planetInfoButton.transform.localPosition = new Vector3(-Screen.width / 2f + 50, Screen.height / 2f - 30, 0);
        infoWindow.transform.localPosition = new Vector3(Screen.width / 2f - 20, Screen.height / 2f - 100, 0);
    }

    /// <summary>Shows the page before, listed again from its recorded start.</summary>
    public static void OnClickPreviousButton()
    {
        if (InfoCreater.pageNo == 0) return;
        InfoCreater.pageNo--;
        UIRoot.instance.uiGame.planetDetail.RefreshDynamicProperties();
    }

    /// <summary>Shows the next page, starting at the station where this page stopped.</summary>
    public static void OnClickNextButton()
    {
        if (InfoCreater.pageNo + 1 >= InfoCreater.startStationNo.Length) return;
        InfoCreater.startStationNo[++InfoCreater.pageNo] = InfoCreater.lastStationNo;
        UIRoot.instance.uiGame.planetDetail.RefreshDynamicProperties();
    }
}

/// <summary>Lists the stations of the planet shown into the window's rows.</summary>
public static class InfoCreater
{
    /// <summary>Rows on a page, separators included.</summary>
    public static int lineMax = 25;
    public static int pageNo;
    /// <summary>The station the next page starts at.</summary>
    public static int lastStationNo;
    /// <summary>The station each page starts at.</summary>
    public static int[] startStationNo = new int[100];

    /// <summary>Shows or hides a row's four parts.</summary>
    internal static void Row(int row, bool on)
    {
        UI.ItemName[row].SetActive(on);
        UI.ItemIcon[row].SetActive(on);
        UI.ItemCount[row].SetActive(on);
        UI.ItemLogic[row].SetActive(on);
    }

    /// <summary>Lists the page's stellar stations: a separator, then a row per stored item. A
    /// station that does not fit goes whole to the next page; when it is the page's first, the
    /// slots past the page's end are left out.</summary>
    public static void StationInfo(UIPlanetDetail detail)
    {
        if (UI.infoWindow == null || detail.planet == null) return;
        PlanetTransport transport = detail.planet.factory?.transport;
        int rows = 0, line = 0;
        UI.nextButton.SetActive(false);
        UI.previousButton.SetActive(pageNo > 0);
        for (int i = startStationNo[pageNo]; transport != null && i < transport.stationCursor; i++)
        {
            StationComponent station = transport.stationPool[i];
            if (station == null || !station.isStellar) continue;
            if (rows > 0 && rows + station.storage.Length + 1 > lineMax)
            {
                lastStationNo = i;
                UI.nextButton.SetActive(true);
                break;
            }
            // The separator takes the row at its place.
            UI.Line[line].transform.localPosition = new Vector3(-125, UI.posY - 10 - rows * 20, 0);
            UI.Line[line++].SetActive(true);
            Row(rows++, false);
            foreach (StationStore store in station.storage)
            {
                ItemProto item = LDB.items.Select(store.itemId);
                if (item == null || rows >= lineMax) continue;
                UI.ItemName[rows].GetComponent<Text>().text = item.name;
                UI.ItemIcon[rows].GetComponent<Image>().sprite = item.iconSprite;
                UI.ItemCount[rows].GetComponent<Text>().text = store.count.ToString();
                UI.ItemLogic[rows].GetComponent<Text>().text = Localization.Translate(
                    store.remoteLogic == ELogisticStorage.Demand ? "需求" : store.remoteLogic == ELogisticStorage.Supply ? "供应" : "仓储");
                Row(rows++, true);
            }
        }
        for (int i = rows; i < UI.ItemName.Length; i++) Row(i, false);
        for (int i = line; i < UI.Line.Length; i++) UI.Line[i].SetActive(false);
        // No station listed: a message in the second row.
        if (rows == 0)
        {
            UI.ItemName[1].GetComponent<Text>().text = Localization.Translate("No Interstellar Logistics Station");
            UI.ItemName[1].SetActive(true);
        }
    }
}

/// <summary>The mod's patches on the planet detail panel.</summary>
public static class Hook
{
    /// <summary>Opening the panel creates and places the window the first time, shows it and
    /// goes back to the first page.</summary>
    [HarmonyPatch(typeof(UIPlanetDetail), "_OnOpen")]
    public static class UIPlanetDetail_OnOpen_Postfix
    {
        public static void Postfix()
        {
            if (UI.infoWindow == null)
            {
                UI.Create();
                UI.setWindowPos();
            }
            UI.infoWindow.SetActive(true);
            InfoCreater.pageNo = 0;
        }
    }

    /// <summary>Each refresh of the panel lists the stations again.</summary>
    [HarmonyPatch(typeof(UIPlanetDetail), nameof(UIPlanetDetail.RefreshDynamicProperties))]
    public static class UIPlanetDetail_RefreshDynamicProperties_Postfix
    {
        public static void Postfix(UIPlanetDetail __instance) => InfoCreater.StationInfo(__instance);
    }
}
