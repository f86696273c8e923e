/*
 * Stand-in for the game's player inventory window (not the game itself): its window rect at the game's
 * size, built at creation.
 */
using UnityEngine;

/// <summary>The player inventory window.</summary>
public class UIInventoryWindow : ManualBehaviour
{
    /// <summary>The window's rect, which mods resize.</summary>
    public RectTransform windowTrans;

    protected override void _OnCreate()
    {
        windowTrans = (RectTransform)transform;
        windowTrans.sizeDelta = new Vector2(720, 440);
    }

    // Declared here so that a patch on it hits this window alone.
    protected override void _OnOpen() { }
}
