/*
 * On the new game screen: a box to type each slider's value, and UniverseGenTweaks'
 * setting rows stacked under the star count row without overlapping.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace LorraFen.Tests;

[Collection("game")]
public class NewGameTests
{
    /// <summary>
    /// Names of the UniverseGenTweaks rows in the panel, in the top-to-bottom order that the
    /// stacking test expects; both tests look the rows up by these names.
    /// </summary>
    private static readonly string[] UgtRows = ["min-dist", "min-step", "max-step", "flatten"];

    /// <summary>Types the text into the box and ends the edit, as a player does.</summary>
    private static void Type(InputField box, string text)
    {
        // The box is active while its text changes, so deactivating it ends an edit; the asserts
        // below expect the slider to change only after that.
        box.ActivateInputField();
        box.text = text;
        box.DeactivateInputField();
    }

    [Fact]
    public void SliderValuesCanBeTyped()
    {
        UIGalaxySelect ui = UIRoot.instance.uiGame.galaxySelect;
        Transform panel = ui.starCountSlider.transform.parent.parent;
        Slider[] sliders = [ui.starCountSlider, .. UgtRows.Select(n => panel.Find(n).GetComponentInChildren<Slider>(true))];
        // Opening, closing and opening again checks that a reopen adds no second box: each slider
        // must hold exactly one bug-value-input child.
        ui._Open();
        ui._Close();
        ui._Open();
        try
        {
            UIRoot.instance.Frame();
            foreach (Slider slider in sliders)
                Assert.Single(slider.transform.Cast<Transform>(), t => t.name == "bug-value-input");
            InputField Box(Slider s) => s.transform.Find("bug-value-input").GetComponent<InputField>();
            // The star count is whole and unscaled, so a typed 64 sets 64.
            ui.starCountSlider.value = 40;
            Type(Box(sliders[0]), "64");
            Assert.Equal(64, ui.starCountSlider.value);
            Slider minDist = sliders[1];
            // The min-dist slider stores ten times the typed value, so 2.5 becomes 25.
            Type(Box(minDist), "2.5");
            Assert.Equal(25, minDist.value);
            // Text that does not parse leaves the slider at 25 and puts the slider's own label
            // text back in the box.
            Type(Box(minDist), "far");
            Assert.Equal(25, minDist.value);
            Assert.Equal(minDist.GetComponentInChildren<Text>().text, Box(minDist).text);
        }
        finally
        {
            ui._Close();
        }
    }

    [Fact]
    public void RowsStackUnderTheStarCountRow()
    {
        UIGalaxySelect ui = UIRoot.instance.uiGame.galaxySelect;
        // The star count row is the slider's parent, and the other rows are looked up in that
        // row's parent panel.
        var star = (RectTransform)ui.starCountSlider.transform.parent;
        Transform panel = star.parent;
        RectTransform[] rows = [.. UgtRows.Select(n => (RectTransform)panel.Find(n)),
            (RectTransform)ui.resourceMultiplierSlider.transform.parent, (RectTransform)ui.sandboxToggle.transform.parent,
            (RectTransform)ui.darkFogToggle.transform.parent, (RectTransform)ui.addrText.transform.parent,
            ui.propertyMultiplierText.rectTransform];
        // Index 5 is the sandbox row and index 6 the dark fog row, after the four UGT rows and the
        // resource row.
        RectTransform sandbox = rows[5], fog = rows[6];
        // Sandbox is hidden before opening, to check that a hidden row keeps its position and is
        // skipped when rows are stacked.
        sandbox.gameObject.SetActive(false);
        Vector3 hidden = sandbox.localPosition;
        ui._Open();
        try
        {
            UIRoot.instance.Frame();
            bool[] visible = rows.Select(r => r.gameObject.activeSelf).ToArray();
            float[] positions = new float[rows.Length];
            // Layout takes the star row's y and bottom plus each row's top, bottom and visibility;
            // each visible row must sit at its result and lie wholly below the previous visible
            // row.
            UniverseGenTweaksFix.Layout(star.localPosition.y, star.rect.yMin, rows.Select(r => r.rect.yMax).ToArray(),
                rows.Select(r => r.rect.yMin).ToArray(), visible, positions);
            RectTransform above = star;
            for (int i = 0; i < rows.Length; i++)
            {
                if (!visible[i]) continue;
                Assert.Equal(positions[i], rows[i].localPosition.y, 3);
                Assert.True(above.localPosition.y + above.rect.yMin > rows[i].localPosition.y + rows[i].rect.yMax, rows[i].name);
                above = rows[i];
            }
            Assert.Equal(hidden, sandbox.localPosition);
            Transform detail = ui.darkFogDetailBtn.transform;
            // The dark fog detail button follows its row: it has the same y and sits right of the
            // row's right edge.
            Assert.Equal(fog.localPosition.y, detail.localPosition.y, 3);
            Assert.True(detail.localPosition.x > fog.localPosition.x + fog.rect.xMax);
        }
        finally
        {
            sandbox.gameObject.SetActive(true);
            ui._Close();
        }
    }

    /// <summary>
    /// The typed value is multiplied by scale, rounded when whole, and clamped to min..max: 0.013 ×
    /// 50 = 0.65 becomes 1 or stays 0.65, 9 × 10 = 90 clamps to 50, -1 × 10 clamps to 10, a comma
    /// reads as a decimal point, and unparseable or null text gives null.
    /// </summary>
    [Theory]
    [InlineData("64", 1, 32, 64, true, 64f)]
    [InlineData(" 2.5 ", 10, 10, 50, true, 25f)]
    [InlineData("1,5", 10, 10, 50, true, 15f)]
    [InlineData("0.013", 50, 0, 50, true, 1f)]
    [InlineData("0.013", 50, 0, 50, false, 0.65f)]
    [InlineData("9", 10, 10, 50, true, 50f)]
    [InlineData("-1", 10, 10, 50, true, 10f)]
    [InlineData("far", 10, 10, 50, true, null)]
    [InlineData(null, 10, 10, 50, true, null)]
    public void ParseScalesRoundsAndClamps(string text, float scale, float min, float max, bool whole, float? expected)
    {
        float? store = NewGameInputFix.Parse(text, scale, min, max, whole);
        Assert.Equal(expected.HasValue, store.HasValue);
        if (expected.HasValue) Assert.Equal(expected.Value, store.Value, 4);
    }

    [Fact]
    public void LayoutKeepsGapsAndSkipsHiddenRows()
    {
        // Under a row at 0 with bottom -15: a row with top 15 goes to -40 (10 clear of the row above),
        // a hidden row keeps its place, and a row with top 5 goes 36 below the last visible one.
        float[] positions = [0, 99, 0];
        UniverseGenTweaksFix.Layout(0, -15, [15, 9, 5], [-15, -9, -5], [true, false, true], positions);
        Assert.Equal([-40f, 99f, -76f], positions);
    }
}
