/*
 * Stand-in for the game's mecha window (not the game itself): its property list shows the
 * construction drone speed, read straight from the history's field.
 */
using UnityEngine.UI;

/// <summary>The mecha window.</summary>
public class UIMechaWindow : ManualBehaviour
{
    /// <summary>The drone speed row of the property list.</summary>
    public Text droneSpeedText;

    protected override void _OnCreate()
    {
        droneSpeedText = Child(transform, "drone-speed", 100, 20, 0, 0, typeof(Text)).GetComponent<Text>();
    }

    protected override void _OnUpdate() => UpdateProps();

    /// <summary>Writes the stored drone speed; calling ToString on the field reads it by address.</summary>
    public void UpdateProps()
    {
        droneSpeedText.text = GameMain.history.constructionDroneSpeed.ToString("0.#");
    }
}
