/*
 * Scales a window down, evenly and never above its own size, so that its whole rect fits the
 * screen, which is the root canvas's rect. BigInventoryFix calls it each time a window that
 * DSPBigInventory enlarges opens, so the fit follows the screen of that moment.
 */
using UnityEngine;

namespace LorraFen;

/// <summary>Fits a window to the screen by its scale.</summary>
public static class ViewportFit
{
    /// <summary>Sets the window's scale at once to the largest, at most 1, at which its rect fits
    /// the root canvas's rect.</summary>
    public static void Attach(RectTransform windowTrans)
    {
        var screen = (RectTransform)windowTrans.GetComponentInParent<Canvas>(true).rootCanvas.transform;
        // Both sizes in world units, the window's at scale 1, so any scale between the two counts.
        Vector2 room = screen.TransformVector(screen.rect.size);
        Vector2 size = windowTrans.parent.TransformVector(windowTrans.rect.size);
        float scale = Mathf.Min(1, Mathf.Min(room.x / size.x, room.y / size.y));
        windowTrans.localScale = new Vector3(scale, scale, 1);
    }
}
