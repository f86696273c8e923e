/*
 * Stand-in for the game's miner window (not the game itself): its window rect at the game's
 * size, built at creation.
 */
using UnityEngine;

/// <summary>The miner window.</summary>
public class UIMinerWindow : ManualBehaviour
{
    /// <summary>The window's rect, which mods resize.</summary>
    public RectTransform windowTrans;

    protected override void _OnCreate()
    {
        windowTrans = (RectTransform)transform;
        windowTrans.sizeDelta = new Vector2(640, 400);
    }

    // Declared here so that a patch on it hits this window alone.
    protected override void _OnOpen() { }
}
