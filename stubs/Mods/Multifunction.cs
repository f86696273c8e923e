/*
 * Stand-in for the Multifunction_mod mod (not the mod itself): its player panel, which it draws
 * every frame with an inventory button labelled with the translated "背包" and nothing more. With no
 * IMGUI here, the panel keeps the label it last drew.
 */
using BepInEx;
using HarmonyLib;

namespace Multifunction_mod;

/// <summary>The Multifunction_mod plug-in.</summary>
[BepInPlugin(GUIDraw.Guid, "Multifunction_mod", "1.0.0")]
public class Multifunction : BaseUnityPlugin
{
    private void Awake() => new Harmony(GUIDraw.Guid).CreateClassProcessor(typeof(GUIDraw)).Patch();
}

/// <summary>The mod's panels.</summary>
[HarmonyPatch]
public static class GUIDraw
{
    public const string Guid = "cn.blacksnipe.dsp.Multfuntion_mod";

    /// <summary>The inventory button's label as last drawn.</summary>
    public static string packageButtonLabel;

    // Stands for the mod's OnGUI: the panel is drawn once a game frame.
    [HarmonyPostfix, HarmonyPatch(typeof(UIGame), "_OnUpdate")]
    private static void Draw() => PlayerPannel();

    /// <summary>Draws the player panel: its inventory button shows the translated label.</summary>
    public static void PlayerPannel()
    {
        packageButtonLabel = Localization.Translate("背包");
    }
}
