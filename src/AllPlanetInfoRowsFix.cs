/*
 * Replaces the DSPAllPlanetInfo station list and its page buttons with Harmony prefixes that
 * return false, so the originals never run. StationInfo fills the rows for the current page and
 * records in lastStationNo and lastSlotNo where the next page must begin. Next copies those values
 * into the start tables for the new page. Previous only steps back, since each earlier page keeps
 * its recorded start. The target's own startStationNo array holds the station each page begins at,
 * and startSlotNo beside it holds the slot. Both buttons then refresh the planet detail view.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace LorraFen
{
    /// <summary>
    /// Replaces the DSPAllPlanetInfo station list. When a station's slots do not fit on a page, the
    /// rest continue on the next page. Each page remembers the station and slot it started from, for
    /// up to 100 pages. The status bar and the detail panel are untouched.
    /// </summary>
    public static class AllPlanetInfoRowsFix
    {
        /// <summary>
        /// Upper bound on pages and the size of startSlotNo. Next never moves past it or past the
        /// target's array length.
        /// </summary>
        const int Pages = 100;

        /// <summary>The slot each page starts from.</summary>
        static readonly int[] startSlotNo = new int[Pages];

        static FieldInfo lineMax, pageNo, lastStationNo, startStationNo;
        static GameObject[] names, icons, counts, logics, lines;
        static FieldInfo infoWindow, nextButton, previousButton, posY;
        /// <summary>
        /// Slot where the next page starts. StationInfo sets it when a station is cut at the end of
        /// a page, and sets it to 0 otherwise.
        /// </summary>
        static int lastSlotNo;

        public static string Apply(Harmony harmony)
        {
            if (!Plugin.Loaded(AllPlanetInfoFix.Guid))
                return "not loaded, nothing to do";
            var info = AccessTools.TypeByName("DSPAllPlanetInfo.InfoCreater").ThrowIfMissing("DSPAllPlanetInfo.InfoCreater");
            // Skips when the target already has its own startSlotNo and so handles split stations
            // itself.
            if (Plugin.HasMember(info, "startSlotNo"))
                return "already contains this fix, skipped";
            var ui = AccessTools.TypeByName("DSPAllPlanetInfo.UI").ThrowIfMissing("DSPAllPlanetInfo.UI");
            FieldInfo F(Type t, string n) => AccessTools.Field(t, n).ThrowIfMissing(t.Name + "." + n);
            lineMax = F(info, "lineMax"); pageNo = F(info, "pageNo");
            lastStationNo = F(info, "lastStationNo"); startStationNo = F(info, "startStationNo");
            infoWindow = F(ui, "infoWindow");
            nextButton = F(ui, "nextButton"); previousButton = F(ui, "previousButton"); posY = F(ui, "posY");
            // The row arrays are read once here and kept for StationInfo.
            names = (GameObject[])F(ui, "ItemName").GetValue(null);
            icons = (GameObject[])F(ui, "ItemIcon").GetValue(null);
            counts = (GameObject[])F(ui, "ItemCount").GetValue(null);
            logics = (GameObject[])F(ui, "ItemLogic").GetValue(null);
            lines = (GameObject[])F(ui, "Line").GetValue(null);
            var stationInfo = AccessTools.Method(info, "StationInfo").ThrowIfMissing("InfoCreater.StationInfo");
            harmony.Patch(stationInfo, prefix: new HarmonyMethod(typeof(AllPlanetInfoRowsFix), nameof(StationInfo)));
            var previous = AccessTools.Method(ui, "OnClickPreviousButton").ThrowIfMissing("UI.OnClickPreviousButton");
            harmony.Patch(previous, prefix: new HarmonyMethod(typeof(AllPlanetInfoRowsFix), nameof(Previous)));
            var next = AccessTools.Method(ui, "OnClickNextButton").ThrowIfMissing("UI.OnClickNextButton");
            harmony.Patch(next, prefix: new HarmonyMethod(typeof(AllPlanetInfoRowsFix), nameof(Next)));
            return "logistics rows continue across pages";
        }

        static int Page
        {
            get => (int)pageNo.GetValue(null);
            set => pageNo.SetValue(null, value);
        }

        static int[] StartStation => (int[])startStationNo.GetValue(null);

        static bool Previous()
        {
            if (Page > 0)
            {
                Page--;
                UIRoot.instance.uiGame.planetDetail.RefreshDynamicProperties();
            }
            return false;
        }

        static bool Next()
        {
            // The page limit is the smaller of the target's array and Pages, so indexing both
            // start tables stays in range.
            if (Page < Math.Min(StartStation.Length, Pages) - 1)
            {
                Page++;
                // Order matters: the page is advanced first, then its start is taken from where
                // the page just shown stopped.
                StartStation[Page] = (int)lastStationNo.GetValue(null);
                startSlotNo[Page] = lastSlotNo;
                UIRoot.instance.uiGame.planetDetail.RefreshDynamicProperties();
            }
            return false;
        }

        static void Row(int row, bool on)
        {
            names[row].SetActive(on);
            icons[row].SetActive(on);
            counts[row].SetActive(on);
            logics[row].SetActive(on);
        }

        /// <summary>
        /// __0 is the patched method's first argument, the planet detail being drawn.
        /// </summary>
        static bool StationInfo(UIPlanetDetail __0)
        {
            var detail = __0;
            // Nothing is drawn for a missing or unscanned planet, or before the window exists.
            if (detail.planet == null || !detail.planet.scanned || infoWindow.GetValue(null) == null) return false;
            var nextButton = (GameObject)AllPlanetInfoRowsFix.nextButton.GetValue(null);
            // The row limit is at least 2 and at most one less than the shorter of the row and
            // separator arrays, so every index used below stays inside them. It is written back so
            // the target sees the same value.
            int limit = Math.Max(2, Math.Min((int)lineMax.GetValue(null),
                Math.Min(names.Length - 1, lines.Length - 1)));
            lineMax.SetValue(null, limit);
            // The page is clamped to the valid range and written back.
            int page = Math.Max(0, Math.Min(Page, Math.Min(StartStation.Length, Pages) - 1));
            Page = page;
            float y = (float)posY.GetValue(null);
            int line = 0, rows = 0;
            nextButton.SetActive(false);
            ((GameObject)previousButton.GetValue(null)).SetActive(page > 0);
            PlanetFactory factory = UIRoot.instance.uiGame.planetDetail.planet.factory;
            // Without a factory, only the message in row 1 stays visible.
            if (factory == null)
            {
                for (int i = 1; i < names.Length; i++) Row(i, false);
                for (int i = 1; i < lines.Length; i++) lines[i].SetActive(false);
                names[1].SetActive(true);
                names[1].GetComponent<Text>().text = Localization.Translate("No Interstellar Logistics Station");
                return false;
            }
            if (factory.transport.stationCursor > 1)
            {
                // Starts at this page's recorded station. Only stellar stations are listed, and
                // empty entries in the pool are skipped.
                for (int i = StartStation[page]; i < factory.transport.stationCursor; i++)
                {
                    StationComponent station = factory.transport.stationPool[i];
                    if (station == null || !station.isStellar) continue;
                    // A station that does not fit whole, with its separator row, moves to the next
                    // page unless it is the first on this page. With 28 rows, 20 used and a
                    // station of 10 slots, 20 + 10 + 1 = 31 > 28, so the next page starts at that
                    // station, slot 0.
                    if (rows > 0 && rows + station.storage.Length + 1 > limit)
                    {
                        nextButton.SetActive(true);
                        lastStationNo.SetValue(null, i);
                        lastSlotNo = 0;
                        break;
                    }
                    // Each row is 20 units high. The separator takes one row of space, so the item
                    // row at that index is hidden. At rows = 3 it sits at posY - 70.
                    lines[line].transform.localPosition = new Vector3(-125f, y - 10f - rows * 20, 0f);
                    lines[line].SetActive(true);
                    Row(rows, false);
                    line++; rows++;
                    // Only the page's first station resumes from its recorded slot; the others
                    // start at 0.
                    for (int j = i == StartStation[page] ? startSlotNo[page] : 0; j < station.storage.Length; j++)
                    {
                        // Empty slots and unknown items take no row.
                        if (station.storage[j].itemId == 0) continue;
                        var proto = LDB.items.Select(station.storage[j].itemId);
                        if (proto == null) continue;
                        names[rows].GetComponent<Text>().text = proto.name;
                        icons[rows].GetComponent<Image>().sprite = proto.iconSprite;
                        // The count is shown with digit grouping, such as 12,345.
                        counts[rows].GetComponent<Text>().text = string.Format("{0:#,0}", station.storage[j].count);
                        var text = logics[rows].GetComponent<Text>();
                        // Demand, Supply and any other logic each get their own localized label
                        // and tint.
                        if (station.storage[j].remoteLogic == ELogisticStorage.Demand)
                        {
                            text.text = Localization.Translate("需求");
                            text.color = new Color(0.88f, 0.55f, 0.36f, 0.5f);
                        }
                        else if (station.storage[j].remoteLogic == ELogisticStorage.Supply)
                        {
                            text.text = Localization.Translate("供应");
                            text.color = new Color(0.24f, 0.55f, 0.65f, 0.5f);
                        }
                        else
                        {
                            text.text = Localization.Translate("仓储");
                            text.color = new Color(1f, 1f, 1f, 0.3f);
                        }
                        Row(rows, true);
                        rows++;
                        // The page is full. If items remain in this station, the next page resumes
                        // here at slot j + 1; otherwise it starts at the next stellar station, slot
                        // 0. The next button shows only when that station index is still below
                        // stationCursor.
                        if (rows == limit)
                        {
                            // Only a later slot holding an item continues this station.
                            bool continues = Array.FindIndex(station.storage, j + 1, s => s.itemId != 0) >= 0;
                            int from = continues ? i : i + 1;
                            // Empty and planetary entries are passed over, so that none after the
                            // last stellar station offers an empty next page.
                            while (!continues && from < factory.transport.stationCursor
                                && (factory.transport.stationPool[from] == null || !factory.transport.stationPool[from].isStellar)) from++;
                            lastStationNo.SetValue(null, from);
                            lastSlotNo = continues ? j + 1 : 0;
                            nextButton.SetActive(from < factory.transport.stationCursor);
                            break;
                        }
                    }
                    // Also ends the station loop once the page is full.
                    if (rows >= limit) break;
                }
            }
            else
            {
                // With no stations, a separator goes at the top and the message in row 1, leaving
                // rows at 2.
                lines[0].transform.localPosition = new Vector3(-125f, y - 10f - rows * 20, 0f);
                lines[0].SetActive(true);
                line++; rows++;
                names[1].GetComponent<Text>().text = Localization.Translate("No Interstellar Logistics Station");
                icons[1].SetActive(false);
                counts[1].SetActive(false);
                logics[1].SetActive(false);
                rows++;
            }
            // A closing separator goes under the last row, then every row and separator after it
            // is hidden.
            lines[line].transform.localPosition = new Vector3(-125f, y - 10f - rows * 20, 0f);
            lines[line].SetActive(true);
            line++;
            for (int i = rows; i < names.Length; i++) Row(i, false);
            for (int i = line; i < lines.Length; i++) lines[i].SetActive(false);
            // False skips the original list code.
            return false;
        }
    }
}
