/*
 * PlanetFinder's filter buttons follow the loaded game's veins, liquids and gases on
 * wrapping rows, the window and list background follow, and a new game with another list
 * rebuilds them; then the rules of PlanetFinderFix.Layout.
 */
using System.Linq;
using PlanetFinderMod;
using UnityEngine;
using Xunit;

namespace LorraFen.Tests;

[Collection("game")]
public class PlanetFinderTests
{
    /// <summary>Loads a game with vein types 1 to veins and a planet holding gas.</summary>
    private static void Load(int veins, int gas)
    {
        LDB.veins = new([.. Enumerable.Range(1, veins).Select(i => new VeinProto { ID = i, name = "vein" + i, MiningItem = 1200 + i })]);
        GameMain.Begin(new GalaxyData { stars = [new StarData { planets = [new PlanetData { waterItemId = 1000, gasItems = [gas] }] }] });
    }

    [Fact]
    public void Buttons_follow_the_loaded_game_wrap_and_are_rebuilt_for_another_list()
    {
        var (veins, themes, items, galaxy) = (LDB.veins, LDB.themes, LDB.items, GameMain.galaxy);
        var window = UIRoot.instance.uiGame.GetComponentInChildren<UIPlanetFinderWindow>(true);
        var bg = (RectTransform)window.contentTrans.Find("list-bg");
        try
        {
            LDB.items = new([.. new[] { 1000, 1116, 1120, 1121, 1011, 1130 }.Concat(Enumerable.Range(1201, 14))
                .Select(id => new ItemProto { ID = id, name = "item" + id })]);
            LDB.themes = new(new ThemeProto { ID = 1, WaterItemId = 1000, GasItems = [1120, 1121] },
                new ThemeProto { ID = 2, WaterItemId = 1116, GasItems = [1011] });
            window._Open();
            UIItemSelection selection = window.itemSelection;
            Load(14, 1130);

            // Veins, then the default liquids, then the default gases and the odd gas last.
            int[] plan = [.. Enumerable.Range(1, 14), 0, 1000, 1116, 0, 1120, 1121, 1011, 1130];
            Assert.Equal(3, PlanetFinderFix.Layout(plan, PLFN.WINDOW_WIDTH - 56, out float[] lefts, out int[] rows));
            var placed = Enumerable.Range(0, plan.Length).Where(i => plan[i] != 0);
            Assert.Equal(placed.Select(i => (plan[i] < 1000 ? "vein" : "item") + plan[i]), selection.buttonNames);
            Assert.Equal(placed.Select(i => new Vector2(lefts[i], -4 - rows[i] * 32)),
                selection.buttons.Select(b => ((RectTransform)b.transform).anchoredPosition));
            Assert.Equal(999, UIPlanetFinderListItem.veinCount);
            Assert.Equal(-70 - 64, bg.anchoredPosition.y);
            float tall = window.windowTrans.sizeDelta.y;

            // The player picks the odd gas; the same game again keeps the buttons and the pick.
            var buttons = selection.buttons;
            buttons[^1].button.onClick.Invoke();
            Load(14, 1130);
            Assert.Same(buttons, selection.buttons);
            Assert.Equal([1130], selection.items);
            Assert.Equal(1130, window.targetItemId);

            // Two veins and no odd gas fit one row: new buttons, no pick, window and list back up.
            Load(2, 1120);
            Assert.True(buttons[0] == null);
            Assert.Equal(["vein1", "vein2", "item1000", "item1116", "item1120", "item1121", "item1011"], selection.buttonNames);
            Assert.Empty(selection.items);
            Assert.Equal(0, selection.lastSelectedItemId);
            Assert.Equal(0, window.targetItemId);
            Assert.Equal(64, tall - window.windowTrans.sizeDelta.y);
            Assert.Equal(-70, bg.anchoredPosition.y);
        }
        finally
        {
            (LDB.veins, LDB.themes, LDB.items) = (veins, themes, items);
            GameMain.Begin(galaxy);
            window._Close();
        }
    }

    [Theory]
    // A group break adds a gap before the next button, none at a row's start.
    [InlineData(new[] { 1, 0, 2 }, 100f, new[] { 0f, -1, 36 }, new[] { 0, 0, 0 })]
    [InlineData(new[] { 0, 1 }, 100f, new[] { -1f, 0 }, new[] { 0, 0 })]
    // A button that would pass the width starts a row, dropping the gap; a lone button always fits.
    [InlineData(new[] { 1, 2, 0, 3, 4 }, 100f, new[] { 0f, 30, -1, 66, 0 }, new[] { 0, 0, 0, 0, 1 })]
    [InlineData(new[] { 1, 2, 3, 0, 4 }, 100f, new[] { 0f, 30, 60, -1, 0 }, new[] { 0, 0, 0, 0, 1 })]
    [InlineData(new[] { 1, 2 }, 10f, new[] { 0f, 0 }, new[] { 0, 1 })]
    public void Layout_gaps_at_group_breaks_and_wraps_full_rows(int[] ids, float width, float[] lefts, int[] rows)
    {
        Assert.Equal(rows[^1] + 1, PlanetFinderFix.Layout(ids, width, out float[] l, out int[] r));
        Assert.Equal(lefts, l);
        Assert.Equal(rows, r);
    }
}
