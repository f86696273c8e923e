/*
 * UXAssist's starmap filter drawn above the other canvases while the starmap
 * is open, Multifunction_mod's inventory button with the grid size and screen limit, and
 * LaserClearing's toggle button shown again after the UI is rebuilt.
 */
using LaserClearing;
using ModsPatch.BigInventory;
using Multifunction_mod;
using UnityEngine;
using UXAssist.Functions.UI;
using Xunit;

namespace LorraFen.Tests;

[Collection("game")]
public class ModsTests
{
    [Fact]
    public void StarmapFilterAboveOtherCanvases()
    {
        MyCheckButton toggler = StarmapFilterUI.StarmapFilterToggler;
        UIStarmap starmap = UIRoot.instance.uiGame.starmap;
        toggler.Checked = true;
        starmap._Open();
        try
        {
            Assert.True(toggler.transform.parent.Find("bug-uifix-filter-bg").gameObject.activeSelf);
            Canvas canvas = toggler.GetComponentInParent<Canvas>(true);
            Assert.True(canvas.overrideSorting);
            foreach (Canvas other in UIRoot.instance.GetComponentsInChildren<Canvas>(true))
                if (other != canvas) Assert.True(canvas.sortingOrder > other.sortingOrder, other.name);
            starmap._Close();
            Assert.False(canvas.overrideSorting);
        }
        finally
        {
            toggler.Checked = false;
            if (starmap.gameObject.activeSelf) starmap._Close();
        }
    }

    [Fact]
    public void InventoryButtonShowsSizeAndScreenLimit()
    {
        Player player = GameMain.mainPlayer;
        bool active = ScreenLimits.Active;
        GameMain.mainPlayer = new Player { package = new StorageComponent(95), packageColCount = 10 };
        try
        {
            string label = Localization.Translate("背包") + "\n10×10";
            ScreenLimits.Active = true;
            UIRoot.instance.Frame();
            Assert.Equal($"{label} (≤{ScreenLimits.MaxColumnsNow()}×{ScreenLimits.MaxRowsNow(10)})", GUIDraw.packageButtonLabel);
            ScreenLimits.Active = false;
            UIRoot.instance.Frame();
            Assert.Equal(label, GUIDraw.packageButtonLabel);
        }
        finally
        {
            GameMain.mainPlayer = player;
            ScreenLimits.Active = active;
        }
    }

    [Fact]
    public void LaserButtonTipAfterRebuild()
    {
        bool enable = LaserClearing.Plugin.Enable;
        try
        {
            // The player switches it, then leaves the game and comes back: the UI is torn down,
            // a frame passes without the button, and it is built anew.
            UI_Patch.enableButton.button.onClick.Invoke();
            UIRoot.instance.Frame();
            UIButton old = UI_Patch.enableButton;
            string tip = old.tipText;
            Color color = old.transitions[0].target.color;
            UI_Patch.Free();
            UIRoot.instance.Frame();
            UI_Patch.Init(UIRoot.instance.uiGame);
            UIRoot.instance.Frame();
            UIButton button = UI_Patch.enableButton;
            Assert.NotSame(old, button);
            Assert.NotNull(tip);
            Assert.Equal(tip, button.tipText);
            Assert.Equal(color, button.transitions[0].target.color);
        }
        finally
        {
            LaserClearing.Plugin.Enable = enable;
        }
    }
}
