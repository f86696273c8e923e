/*
 * Galactic Scale: the planet panel's resource area, the requested star count on the new
 * game screen, and the galaxy view after a new galaxy preview.
 */
using GalacticScale;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace LorraFen.Tests;

[Collection("game")]
public class GalacticScaleTests
{
    [Fact]
    public void PlanetPanelResourceAreaLaidOut()
    {
        UIPlanetDetail panel = UIRoot.instance.uiGame.planetDetail;
        // Three resource rows give a panel height of 306 and move the parameter group to y -166,
        // the same values as Layout's first case below; the transform and the private height field
        // must agree.
        panel.SetResCount(3);
        Assert.Equal(306, ((RectTransform)panel.transform).sizeDelta.y);
        Assert.Equal(306, Traverse.Create(panel).Field<int>("resourcesTabHeight").Value);
        Assert.Equal(-166, Traverse.Create(panel).Field<RectTransform>("paramGroup").Value.anchoredPosition.y);
    }

    [Fact]
    public void StarCountShownAndNewPreviewShowsGalaxyView()
    {
        UIGame game = UIRoot.instance.uiGame;
        UIGalaxySelect ui = game.galaxySelect;
        // The slider is set to 32 first, so the 1024 in the text comes from the requested galaxy,
        // while the starmap keeps the galaxy it was already showing.
        ui.starCountSlider.value = 32;
        GalaxyData shown = ui.starmap.galaxyData;
        ui.UpdateUIDisplay(new GalaxyData { starCount = 1024 });
        Assert.Equal("1024", ui.starCountText.text);
        Assert.Same(shown, ui.starmap.galaxyData);

        Transform View() => ui.transform.Find("star-count-view");
        // Both detail panels are switched on so the test can see whether a new preview hides them.
        game.planetDetail.gameObject.SetActive(true);
        game.starDetail.gameObject.SetActive(true);
        try
        {
            // With the galaxy view flag off, a slider change rebuilds the preview with 40 stars
            // but leaves both panels up and no star-count-view active.
            ui.starCountSlider.value = 40;
            Assert.Equal(40, ui.starmap.galaxyData.starCount);
            Assert.True(game.planetDetail.gameObject.activeSelf && game.starDetail.gameObject.activeSelf);
            Assert.False(View()?.gameObject.activeSelf ?? false);
            // Once the flag is set, the next preview hides both panels and shows star-count-view.
            SystemDisplay.inGalaxySelect = true;
            ui.starCountSlider.value = 50;
            Assert.False(game.planetDetail.gameObject.activeSelf || game.starDetail.gameObject.activeSelf);
            Assert.True(View().gameObject.activeSelf);
        }
        finally
        {
            SystemDisplay.inGalaxySelect = false;
            game.planetDetail.gameObject.SetActive(false);
            game.starDetail.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Two rows and one row give the same 292 and -152, so below three rows the height and position
    /// stop shrinking; the third row adds 14 to the height and lowers the group by 14.
    /// </summary>
    [Theory]
    [InlineData(3, 306, -166)]
    [InlineData(2, 292, -152)]
    [InlineData(1, 292, -152)]
    public void LayoutGivesRowsAFloorOf46(int count, float height, float paramY)
    {
        GalacticScaleFix.Layout(count, out float h, out float y);
        Assert.Equal(height, h);
        Assert.Equal(paramY, y);
    }
}
