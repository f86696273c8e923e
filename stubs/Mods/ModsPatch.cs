/*
 * Stand-in for the ModsPatch mod (not the mod itself): the plug-in that LorraFen needs before it
 * loads, and its BigInventory screen limits.
 */
using System;
using BepInEx;
using UnityEngine;

namespace ModsPatch
{
    /// <summary>The ModsPatch plug-in; LorraFen's hard dependency.</summary>
    [BepInPlugin("bug.dsp.modspatch", "ModsPatch", "1.0.0")]
    public class ModsPatchPlugin : BaseUnityPlugin { }
}

namespace ModsPatch.BigInventory
{
    /// <summary>How many inventory slots fit on the screen as it is now.</summary>
    public static class ScreenLimits
    {
        /// <summary>On while ModsPatch keeps the inventory within the screen.</summary>
        public static bool Active = true;
        /// <summary>A slot's size with its spacing, in UI units.</summary>
        private const float SlotSize = 50;
        // Room taken by the window's frame and the UI around the grid, in UI units.
        private const float Margin = 200;

        // The UI is laid out for a fixed height and scaled to the screen, so its width in UI units
        // follows the screen's aspect ratio.
        private static float Width => (float)Screen.width * UICanvasScalerHandler.uiLayoutHeight / Screen.height;

        /// <summary>The most columns that fit across the screen.</summary>
        public static int MaxColumnsNow() => Math.Max(1, (int)((Width - Margin) / SlotSize));

        /// <summary>The most rows that fit for that many columns: a grid wider than the screen is
        /// scaled down to fit, and its smaller slots leave room for more rows.</summary>
        public static int MaxRowsNow(int columns) =>
            Math.Max(1, (int)((UICanvasScalerHandler.uiLayoutHeight - Margin) * Math.Max(1f, (float)columns / MaxColumnsNow()) / SlotSize));
    }
}
