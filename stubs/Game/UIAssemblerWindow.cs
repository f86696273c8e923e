/*
 * Stand-in for the game's assembler window (not the game itself): its window rect at the game's
 * size, built at creation.
 */
using UnityEngine;

/// <summary>The assembler window.</summary>
public class UIAssemblerWindow : ManualBehaviour
{
    /// <summary>The window's rect, which mods resize.</summary>
    public RectTransform windowTrans;

    protected override void _OnCreate()
    {
        windowTrans = (RectTransform)transform;
        windowTrans.sizeDelta = new Vector2(680, 420);
    }

    // Declared here so that a patch on it hits this window alone.
    protected override void _OnOpen() { }
}
