/*
 * Stand-in for the DSPReplicatorPlus mod (not the mod itself): buttons in the replicator window
 * that queue 500, 100, 50, 10, 5 or 1 batches of the selected recipe at the head or end of the
 * forge's queue, each enabled when that many batches can be made. It counts batches where the
 * count above them may be in items: the defect ReplicatorPlusFix mends.
 */
using System.Collections.Generic;
using HarmonyLib;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;

namespace DSPReplicatorPlus;

/// <summary>The DSPReplicatorPlus plug-in.</summary>
[BepInPlugin(Guid, "DSPReplicatorPlus", "1.0.0")]
public class DSPReplicatorPlusPlugin : BaseUnityPlugin
{
    public const string Guid = "Appun.DSP.plugin.DSPReplicatorPlus";

    private void Awake()
    {
        new Harmony(Guid).Patch(AccessTools.Method(typeof(UIReplicatorWindow), "_OnUpdate"),
            postfix: new HarmonyMethod(typeof(Patch), nameof(Patch.UIReplicatorWindow_OnUpdate_Postfix)));
    }
}

/// <summary>The amount buttons and what they do.</summary>
public static class UI
{
    /// <summary>The amounts, largest first; each has a head and an end button named after it.</summary>
    internal static readonly int[] Amounts = [500, 100, 50, 10, 5, 1];
    internal static readonly string[] Sides = ["head", "end"];
    /// <summary>Buttons that queue at the head of the queue.</summary>
    public static GameObject head500, head100, head50, head10, head5, head1;
    /// <summary>Buttons that queue at the end of the queue.</summary>
    public static GameObject end500, end100, end50, end10, end5, end1;

    /// <summary>Click handlers: each queues its amount of batches at the head or the end.</summary>
    public static void onClickHead500() => mechaForgeAddTaskHead(500);
    public static void onClickHead100() => mechaForgeAddTaskHead(100);
    public static void onClickHead50() => mechaForgeAddTaskHead(50);
    public static void onClickHead10() => mechaForgeAddTaskHead(10);
    public static void onClickHead5() => mechaForgeAddTaskHead(5);
    public static void onClickHead1() => mechaForgeAddTaskHead(1);
    public static void onClickEnd500() => mechaForgeAddTask(500);
    public static void onClickEnd100() => mechaForgeAddTask(100);
    public static void onClickEnd50() => mechaForgeAddTask(50);
    public static void onClickEnd10() => mechaForgeAddTask(10);
    public static void onClickEnd5() => mechaForgeAddTask(5);
    public static void onClickEnd1() => mechaForgeAddTask(1);

    /// <summary>Queues count batches of the selected recipe at the end of the queue.</summary>
    public static void mechaForgeAddTask(int count) => Add(count);

    /// <summary>Queues count batches of the selected recipe at the head of the queue.</summary>
    public static void mechaForgeAddTaskHead(int count)
    {
        ForgeTask task = Add(count);
        if (task == null) return;
        List<ForgeTask> tasks = Patch.Forge(UIRoot.instance.uiGame.replicator).tasks;
        tasks.Remove(task);
        tasks.Insert(0, task);
    }

    private static ForgeTask Add(int count)
    {
        UIReplicatorWindow window = UIRoot.instance.uiGame.replicator;
        RecipeProto recipe = Patch.Selected(window);
        return recipe == null ? null : Patch.Forge(window).AddTask(recipe.ID, count);
    }

    /// <summary>The head and end buttons of each amount, made once in the window; each click
    /// calls its handler by name, so a patched handler runs patched.</summary>
    internal static void Create(Transform window)
    {
        for (int i = 0; i < Amounts.Length; i++)
            foreach (string side in Sides)
            {
                string name = side + Amounts[i];
                RectTransform rect = ManualBehaviour.Child(window, name, 36, 20, (side == "head" ? -260 : 40) + i * 38, -200,
                    typeof(Image), typeof(Button));
                var click = AccessTools.Method(typeof(UI), "onClick" + (side == "head" ? "Head" : "End") + Amounts[i]);
                rect.GetComponent<Button>().onClick.AddListener(() => click.Invoke(null, null));
                AccessTools.Field(typeof(UI), name).SetValue(null, rect.gameObject);
            }
    }
}

/// <summary>The mod's patches on the game.</summary>
public static class Patch
{
    internal static readonly AccessTools.FieldRef<UIReplicatorWindow, RecipeProto> Selected =
        AccessTools.FieldRefAccess<UIReplicatorWindow, RecipeProto>("selectedRecipe");
    internal static readonly AccessTools.FieldRef<UIReplicatorWindow, MechaForge> Forge =
        AccessTools.FieldRefAccess<UIReplicatorWindow, MechaForge>("mechaForge");

    /// <summary>After the window's update: makes the buttons once, then enables each when
    /// that many batches of the selected recipe can be made.</summary>
    public static void UIReplicatorWindow_OnUpdate_Postfix(UIReplicatorWindow __instance)
    {
        if (UI.head500 == null) UI.Create(__instance.transform);
        RecipeProto recipe = Selected(__instance);
        if (recipe == null) return;
        int batches = Forge(__instance).PredictTaskCount(recipe.ID, UI.Amounts[0], false);
        foreach (int amount in UI.Amounts)
            foreach (string side in UI.Sides)
                ((GameObject)AccessTools.Field(typeof(UI), side + amount).GetValue(null))
                    .GetComponent<Button>().interactable = batches >= amount;
    }
}
