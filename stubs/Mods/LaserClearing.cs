/*
 * Stand-in for the LaserClearing mod (not the mod itself): a button on the game UI that switches
 * laser clearing on and off. Each frame the mod shows the state on the button, its tip and colour,
 * but only when the state differs from the one it last showed; while there is no button it shows
 * nothing and keeps that state. So a button rebuilt after the old one was torn down is left blank.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace LaserClearing;

/// <summary>The LaserClearing plug-in.</summary>
[BepInPlugin(UI_Patch.Guid, "LaserClearing", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
    /// <summary>Whether the mecha's lasers clear trees and stones.</summary>
    public static bool Enable = true;

    private void Awake() => new Harmony(UI_Patch.Guid).CreateClassProcessor(typeof(UI_Patch)).Patch();
}

/// <summary>What the button last showed; None until it showed anything.</summary>
public enum ButtonStatus { None, Enabled, Disabled }

/// <summary>The mod's button on the game UI.</summary>
[HarmonyPatch]
public static class UI_Patch
{
    public const string Guid = "starfi5h.plugin.LaserClearing";
    private static readonly Color On = new(0.3f, 0.8f, 0.4f), Off = new(0.6f, 0.6f, 0.6f);

    /// <summary>The toggle button; null while the UI is torn down.</summary>
    public static UIButton enableButton;
    /// <summary>The state shown on the button.</summary>
    public static ButtonStatus buttonStatus;

    /// <summary>Builds the toggle button, which switches Enable when clicked.</summary>
    [HarmonyPostfix, HarmonyPatch(typeof(UIGame), "_OnCreate")]
    public static void Init(UIGame __instance)
    {
        RectTransform rect = ManualBehaviour.Child(__instance.transform, "laser-clearing-button", 40, 40, 0, 0, typeof(Image), typeof(Button), typeof(UIButton));
        enableButton = rect.GetComponent<UIButton>();
        enableButton.button = rect.GetComponent<Button>();
        enableButton.transitions = [new UIButton.Transition { target = rect.GetComponent<Image>() }];
        enableButton.button.onClick.AddListener(() => Plugin.Enable = !Plugin.Enable);
    }

    /// <summary>Tears the button down, as when the game UI is left.</summary>
    public static void Free()
    {
        Object.Destroy(enableButton.gameObject);
        enableButton = null;
    }

    [HarmonyPostfix, HarmonyPatch(typeof(UIGame), "_OnUpdate")]
    private static void Update() => OnEnableChanged();

    /// <summary>Shows the state on the button when it differs from what was shown last.</summary>
    public static void OnEnableChanged()
    {
        if (enableButton == null) return;
        ButtonStatus status = Plugin.Enable ? ButtonStatus.Enabled : ButtonStatus.Disabled;
        if (status == buttonStatus) return;
        buttonStatus = status;
        enableButton.tipTitle = "Laser clearing";
        enableButton.tipText = Plugin.Enable ? "On: lasers clear trees and stones." : "Off.";
        enableButton.transitions[0].target.color = Plugin.Enable ? On : Off;
    }
}
