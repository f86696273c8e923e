/*
 * Stand-in for the game's starmap window (not the game itself): it is drawn on its own canvas, and
 * its detail panels on canvases sorted above it, so whatever a mod adds to the starmap without a
 * canvas of its own is drawn under those panels.
 */
using UnityEngine;

/// <summary>The starmap, opened over the game UI.</summary>
public class UIStarmap : ManualBehaviour
{
    /// <summary>Builds the starmap's canvas and its detail panels' canvas above it.</summary>
    protected override void _OnCreate()
    {
        gameObject.AddComponent<Canvas>().sortingOrder = 1;
        Child(transform, "detail-panels", 300, 400, 0, 0, typeof(Canvas)).GetComponent<Canvas>().sortingOrder = 2;
    }

    // Opening and closing only show and hide the starmap (done by _Open and _Close); it draws
    // nothing here, and mods follow them with their patches.
    protected override void _OnOpen() { }
    protected override void _OnClose() { }
}
