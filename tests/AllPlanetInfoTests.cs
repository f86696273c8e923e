/*
 * DSPAllPlanetInfo's logistics window, opened with the planet detail panel, placed on
 * screen, dragged by its title, saved, folded, and its stations paged; then the fix's rules.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DSPAllPlanetInfo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace LorraFen.Tests;

/// <summary>
/// Drives the logistics window through the game's planet detail panel: each test opens the panel on
/// a planet, checks the window's rows, buttons and geometry, and closes it in a finally block so
/// the next test starts from a closed panel. The tests share static state (UIRoot, the UI fields,
/// LDB.items and the config file), which is why they sit in one collection and restore what they
/// change. The last two theories call the clamping and row-count helpers directly with fixed
/// numbers.
/// </summary>
[Collection("game")]
public class AllPlanetInfoTests
{
    /// <summary>
    /// Opening alone is not enough for the rows to be filled; the refresh after _Open is what the
    /// assertions read. Every call returns the same planetDetail object, so one _Close at the end
    /// closes the panel however often it was reopened.
    /// </summary>
    static UIPlanetDetail Open(PlanetData planet)
    {
        UIPlanetDetail detail = UIRoot.instance.uiGame.planetDetail;
        detail.planet = planet;
        detail._Open();
        // The game refreshes the open panel every frame.
        detail.RefreshDynamicProperties();
        return detail;
    }

    static Vector3[] Corners()
    {
        // GetWorldCorners fills four corners, clockwise from the lower left, so index 0 is the
        // lower-left corner and index 2 the upper-right one.
        var corners = new Vector3[4];
        ((RectTransform)UI.infoWindow.transform).GetWorldCorners(corners);
        return corners;
    }

    /// <summary>
    /// Reads a saved value back from the config file as text and parses it with the invariant
    /// culture, so a decimal point reads the same on any machine locale.
    /// </summary>
    static float Saved(string key) => float.Parse(Regex.Match(File.ReadAllText("BepInEx/config/bug.dsp.uifix.cfg"),
        key + " = (.*)").Groups[1].Value.Trim(), CultureInfo.InvariantCulture);

    [Fact]
    public void WindowOnScreenDraggedSavedAndFolded()
    {
        UIRoot.instance.Frame();
        UIPlanetDetail detail = Open(new PlanetData());
        try
        {
            // World units are screen pixels.
            Vector3[] c = Corners();
            Assert.Equal(Screen.width / 2f, (c[0].x + c[2].x) / 2, 2);
            Assert.Equal(Screen.height / 2f, (c[0].y + c[2].y) / 2, 2);
            Assert.True(c[0].x >= 0 && c[0].y >= 0 && c[2].x <= Screen.width && c[2].y <= Screen.height);
            // The 600-unit height and the 28 rows match, as RowsFollowTheHeight also checks with
            // Rows(600).
            Assert.Equal(600, ((RectTransform)UI.infoWindow.transform).sizeDelta.y);
            Assert.Equal(28, InfoCreater.lineMax);

            // Unity sends a drag to the nearest handler above the object under the pointer.
            GameObject title = UI.WindowTitle;
            Vector2 at = title.transform.position;
            title.GetComponentInParent<IBeginDragHandler>().OnBeginDrag(new PointerEventData { position = at });
            var drag = title.GetComponentInParent<IDragHandler>();
            drag.OnDrag(new PointerEventData { position = at + new Vector2(100, -50) });
            Vector3[] moved = Corners();
            // A drag of (100, -50) pixels moves the lower-left corner by exactly that much, so the
            // window follows the pointer one to one.
            Assert.Equal(c[0].x + 100, moved[0].x, 2);
            Assert.Equal(c[0].y - 50, moved[0].y, 2);
            // A drag far past the top-right corner shows where clamping stops it: the right edge
            // sits on the screen's right edge and the top stays 30 canvas units, times the scale
            // factor, below the screen's top.
            drag.OnDrag(new PointerEventData { position = at + new Vector2(5000, 5000) });
            c = Corners();
            float scale = UIRoot.instance.GetComponent<Canvas>().scaleFactor;
            Assert.Equal(Screen.width, c[2].x, 2);
            Assert.Equal(Screen.height, c[2].y + 30 * scale, 2);
            title.GetComponentInParent<IEndDragHandler>().OnEndDrag(new PointerEventData { position = at + new Vector2(5000, 5000) });
            // Ending the drag writes the position to the config file; moving the window to zero
            // and calling setWindowPos must bring back the same saved position.
            Vector3 place = UI.infoWindow.transform.localPosition;
            Assert.Contains("WindowPositionSaved = true", File.ReadAllText("BepInEx/config/bug.dsp.uifix.cfg"));
            Assert.Equal(place.x, Saved("WindowX"));
            Assert.Equal(place.y, Saved("WindowY"));
            UI.infoWindow.transform.localPosition = Vector3.zero;
            UI.setWindowPos();
            Assert.Equal(place, UI.infoWindow.transform.localPosition);

            var fold = UI.infoWindow.transform.Find("collapseButton");
            Text sign = fold.Find("Text").GetComponent<Text>();
            Assert.True(UI.ItemName[1].activeInHierarchy);
            // The button folds and unfolds: the first click hides the item rows but keeps the
            // title, the second shows them again at the full 600-unit height.
            fold.GetComponent<Button>().onClick.Invoke();
            Assert.Equal("+", sign.text);
            Assert.False(UI.ItemName[1].activeInHierarchy);
            Assert.True(UI.WindowTitle.activeInHierarchy);
            fold.GetComponent<Button>().onClick.Invoke();
            Assert.Equal("-", sign.text);
            Assert.True(UI.ItemName[1].activeInHierarchy);
            Assert.Equal(600, ((RectTransform)UI.infoWindow.transform).sizeDelta.y);
        }
        finally { detail._Close(); }
    }

    static StationComponent Station(int slots) => new()
    {
        isStellar = true,
        storage = Enumerable.Range(1, slots).Select(id => new StationStore { itemId = id, count = id }).ToArray()
    };

    /// <summary>
    /// Gives null for a row whose label is hidden, so an unused row is told apart from one that
    /// shows text.
    /// </summary>
    static string Name(int row) => UI.ItemName[row].activeSelf ? UI.ItemName[row].GetComponent<Text>().text : null;

    [Fact]
    public void StationCutAtPageEndContinuesOnNextPage()
    {
        ProtoSet<ItemProto> items = LDB.items;
        // Forty item protos give the names item1 to item40; the game's table is put back in the
        // finally block.
        LDB.items = new(Enumerable.Range(1, 40).Select(id => new ItemProto { ID = id, name = "item" + id }).ToArray());
        var factory = new PlanetFactory();
        factory.transport.stationPool[1] = Station(40);
        factory.transport.stationPool[2] = Station(5);
        // The cursor of 3 makes the two stations at indices 1 and 2 the ones that are counted.
        factory.transport.stationCursor = 3;
        UIPlanetDetail detail = Open(new PlanetData { factory = factory });
        try
        {
            // A separator and 27 items fill the 28 rows.
            Assert.Equal(["item1", "item27", null], new[] { Name(1), Name(27), Name(28) });
            Assert.True(UI.nextButton.activeSelf);
            Assert.False(UI.previousButton.activeSelf);
            UI.nextButton.GetComponent<Button>().onClick.Invoke();
            // The big station goes on at its 28th slot, then the small one follows.
            Assert.Equal(["item28", "item40", null, "item1", "item5", null], new[] { 1, 13, 14, 15, 19, 20 }.Select(Name));
            Assert.False(UI.nextButton.activeSelf);
            Assert.True(UI.previousButton.activeSelf);
            UI.previousButton.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(["item1", "item27"], new[] { Name(1), Name(27) });
            Assert.True(UI.nextButton.activeSelf);

            // A planet with no factory and a factory with no stations must both show only the
            // message row, with no icon.
            foreach (PlanetFactory none in new[] { null, new PlanetFactory() })
            {
                Open(new PlanetData { factory = none });
                Assert.Equal(["No Interstellar Logistics Station", null], new[] { Name(1), Name(2) });
                Assert.False(UI.ItemIcon[1].activeSelf);
            }
        }
        finally
        {
            detail._Close();
            LDB.items = items;
        }
    }

    [Theory]
    // Inside: no shift; past the right edge: back left; wider than the area: the left edge wins;
    // below: up; taller than the area: the top edge wins.
    [InlineData(-100, -100, 100, 100, 0, 0)]
    [InlineData(900, 0, 1000, 100, -40, 0)]
    [InlineData(-1000, 0, 1000, 100, 40, 0)]
    [InlineData(0, -600, 100, -500, 0, 60)]
    [InlineData(0, -600, 100, 600, 0, -60)]
    public void ClampShiftsTheBoxIntoTheArea(float minX, float minY, float maxX, float maxY, float x, float y)
    {
        // The area spans x -960 to 960 and y -540 to 540. For example, a box from 900 to 1000 is
        // 40 past the right edge, so the shift is -40.
        Vector2 shift = AllPlanetInfoFix.Clamp(new(minX, minY), new(maxX, maxY), new Rect(-960, -540, 1920, 1080));
        Assert.Equal(new Vector2(x, y), shift);
    }

    [Theory]
    [InlineData(600, 28)]
    [InlineData(649, 30)]
    [InlineData(150, 6)]
    public void RowsFollowTheHeight(float height, int rows) => Assert.Equal(rows, AllPlanetInfoFix.Rows(height));
}
