/*
 * Stand-in for the Galactic Scale mod (not the mod itself): its own preview of a new galaxy in
 * place of the game's, which stores the galaxy in the screen's starmap and shows its settings but
 * leaves the old galaxy's planet and star detail open and its star count view as it was; and its
 * system display, whose star count view shows on the new game screen.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace GalacticScale;

/// <summary>The Galactic Scale plug-in: patches the new game screen under its own id.</summary>
[BepInPlugin(Guid, "Galactic Scale", "2.0.0")]
public class GalacticScalePlugin : BaseUnityPlugin
{
    public const string Guid = "dsp.galactic-scale.2";

    private void Awake() => new Harmony(Guid).CreateClassProcessor(typeof(PatchOnUIGalaxySelect)).Patch();
}

/// <summary>Galactic Scale's patches on the new game screen.</summary>
public static class PatchOnUIGalaxySelect
{
    /// <summary>Replaces the game's galaxy preview: the galaxy goes to the starmap, once, and the
    /// screen shows its settings.</summary>
    [HarmonyPrefix, HarmonyPatch(typeof(UIGalaxySelect), nameof(UIGalaxySelect.SetStarmapGalaxy))]
    public static bool SetStarmapGalaxy(UIGalaxySelect __instance, GalaxyData galaxy)
    {
        __instance.starmap.galaxyData = galaxy;
        __instance.UpdateUIDisplay(galaxy);
        return false;
    }
}

/// <summary>Galactic Scale's view of the galaxy's systems.</summary>
public static class SystemDisplay
{
    /// <summary>True while the new game screen shows Galactic Scale's galaxy select view.</summary>
    public static bool inGalaxySelect;
    private static GameObject starCountView;

    /// <summary>Shows the star count view on the new game screen, made there on first use.</summary>
    public static void ShowStarCount()
    {
        if (starCountView == null)
            starCountView = ManualBehaviour.Child(UIRoot.instance.uiGame.galaxySelect.transform, "star-count-view", 200, 30).gameObject;
        starCountView.SetActive(true);
    }
}
