/*
 * Stand-in for the game's player inventory window (not the game itself): its window rect at the game's
 * size, built at creation, and brought to the front when it opens.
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

    // An opened window is drawn over the others: the last sibling is drawn in front.
    protected override void _OnOpen() => windowTrans.SetAsLastSibling();
}
