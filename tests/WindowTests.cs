/*
 * A clicked building's window in front of the inventory, DSPBigInventory's
 * windows scaled to fit a small screen, and Rebind Build Bar's reset button clear of the first slot.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace LorraFen.Tests;

[Collection("game")]
public class WindowTests
{
    [Fact]
    public void A_clicked_building_window_opens_in_front_of_the_inventory()
    {
        UIGame game = UIRoot.instance.uiGame;
        new PlayerAction_Inspect().InspectBuilding(game.assemblerWindow);
        Assert.True(game.assemblerWindow.transform.GetSiblingIndex() > game.inventoryWindow.transform.GetSiblingIndex());
        game.assemblerWindow._Close();
        game.inventoryWindow._Close();
    }

    [Fact]
    public void Enlarged_windows_open_scaled_into_a_small_screen_and_at_scale_1_on_a_large_one()
    {
        UIGame game = UIRoot.instance.uiGame;
        (ManualBehaviour window, RectTransform trans)[] windows = [(game.inventoryWindow, game.inventoryWindow.windowTrans),
            (game.assemblerWindow, game.assemblerWindow.windowTrans), (game.minerWindow, game.minerWindow.windowTrans)];
        var corners = new Vector3[4];
        try
        {
            Screen.width = 800;
            Screen.height = 600;
            UIRoot.instance.Frame();
            foreach ((ManualBehaviour window, RectTransform trans) in windows)
            {
                window._Open();
                trans.GetWorldCorners(corners);
                Assert.All(corners, c => { Assert.InRange(c.x, -0.01f, 800.01f); Assert.InRange(c.y, -0.01f, 600.01f); });
                Assert.True(trans.localScale.x < 1);
                Assert.Equal(trans.localScale.x, trans.localScale.y);
                window._Close();
            }
        }
        finally
        {
            Screen.width = 1920;
            Screen.height = 1080;
            UIRoot.instance.Frame();
        }
        foreach ((ManualBehaviour window, RectTransform trans) in windows)
        {
            window._Open();
            Assert.Equal(Vector3.one, trans.localScale);
            window._Close();
        }
    }

    private static Vector2 placed;

    // Runs between Rebind Build Bar's postfix and the fix's: the reset button put above the bar.
    private static void Raise(UIBuildMenu __instance)
    {
        var reset = (RectTransform)__instance.childGroup.transform.Find("buildmenu-button-reset");
        placed = reset.anchoredPosition += new Vector2(0, 100);
    }

    /// <summary>The x of each corner of the rect and its children, in the group's space.</summary>
    private static float[] Xs(Transform group, Component rect) => rect.GetComponentsInChildren<RectTransform>(true)
        .SelectMany(r => { var c = new Vector3[4]; r.GetWorldCorners(c); return c; })
        .Select(c => group.InverseTransformPoint(c).x).ToArray();

    [Fact]
    public void The_reset_button_ends_clear_left_of_the_first_slot_and_one_clear_of_all_stays()
    {
        UIBuildMenu menu = UIRoot.instance.uiGame.buildMenu;
        Transform group = menu.childGroup.transform;
        Assert.True(Xs(group, group.Find("buildmenu-button-reset")).Max()
            <= Xs(group, menu.childButtons[0]).Min() - RebindBuildBarFix.Gap + 0.001f);

        var harmony = new Harmony("tests.windows");
        harmony.Patch(AccessTools.Method(typeof(UIBuildMenu), "_OnCreate"), postfix: new HarmonyMethod(typeof(WindowTests),
            nameof(Raise)) { after = [RebindBuildBarFix.Guid], before = [Plugin.Guid] });
        var other = ManualBehaviour.Child(UIRoot.instance.transform, "Build Menu 2", 100, 100).gameObject.AddComponent<UIBuildMenu>();
        try
        {
            other._Create();
            Assert.Equal(placed, ((RectTransform)other.childGroup.transform.Find("buildmenu-button-reset")).anchoredPosition);
        }
        finally
        {
            harmony.UnpatchAll("tests.windows");
            Object.Destroy(other.gameObject);
        }
    }

    [Theory]
    [InlineData(0, 40, 0)] // above the slot, edges touching
    [InlineData(0, -20, 0)] // below it
    [InlineData(60, 10, 0)] // right of it
    [InlineData(-46, 10, 0)] // left of it by the gap
    [InlineData(-45, 10, -1)] // left of it, short of the gap
    [InlineData(30, 10, -76)] // over its right part: past the whole slot
    public void ShiftLeft_clears_the_slot_by_the_gap(float x, float y, float shift)
        => Assert.Equal(shift, RebindBuildBarFix.ShiftLeft(new Rect(x, y, 40, 20), new Rect(0, 0, 60, 40), 6));
}
