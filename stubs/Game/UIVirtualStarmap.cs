/*
 * Stand-in for the game's virtual starmap (not the game itself): the new game screen's preview,
 * holding the galaxy it shows; nothing is drawn.
 */
using UnityEngine;

/// <summary>The new game screen's galaxy preview.</summary>
public class UIVirtualStarmap : MonoBehaviour
{
    /// <summary>The galaxy shown.</summary>
    public GalaxyData galaxyData { get; set; }
}
