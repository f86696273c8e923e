/*
 * Stand-in for the game's miner window (not the game itself): its window rect at the game's
 * size, built at creation, and brought to the front when it opens.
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

    // An opened window is drawn over the others: the last sibling is drawn in front.
    protected override void _OnOpen() => windowTrans.SetAsLastSibling();
}
