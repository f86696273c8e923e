/*
 * The mecha window and the tech tree show the drone speed as MechaDronesTweaks sets it.
 */
using Xunit;
using Tweaks = MechaDronesTweaks.MechaDronesTweaks;

namespace LorraFen.Tests;

[Collection("game")]
public class DroneSpeedTests
{
    /// <summary>
    /// Sets the tweak settings, reads both windows' speed text after a frame, then restores the
    /// saved settings and closes the windows in finally, so later tests in the shared game find
    /// them as before.
    /// </summary>
    [Fact]
    public void WindowsShowTheModdedSpeed()
    {
        (bool useFixed, float fixedSpeed, float multiplier) = (Tweaks.UseFixedSpeed, Tweaks.FixedSpeed, Tweaks.SpeedMultiplier);
        UIGame game = UIRoot.instance.uiGame;
        try
        {
            // With fixed speed off, the shown speed is base times multiplier: 10 × 2 = 20.
            GameMain.history.constructionDroneSpeed = 10;
            (Tweaks.UseFixedSpeed, Tweaks.FixedSpeed, Tweaks.SpeedMultiplier) = (false, 35, 2);
            game.mechaWindow._Open();
            game.techTree._Open();
            UIRoot.instance.Frame();
            Assert.Equal("20", game.mechaWindow.droneSpeedText.text);
            Assert.Equal("20", game.techTree.dataValueText.text);
            // Fixed mode overrides that, so 35 is shown whatever the base and multiplier are.
            Tweaks.UseFixedSpeed = true;
            UIRoot.instance.Frame();
            Assert.Equal("35", game.mechaWindow.droneSpeedText.text);
            Assert.Equal("35", game.techTree.dataValueText.text);
            // Only the text changes, and the game's stored speed stays 10.
            Assert.Equal(10, GameMain.history.constructionDroneSpeed);
        }
        finally
        {
            (Tweaks.UseFixedSpeed, Tweaks.FixedSpeed, Tweaks.SpeedMultiplier) = (useFixed, fixedSpeed, multiplier);
            game.mechaWindow._Close();
            game.techTree._Close();
        }
    }
}
