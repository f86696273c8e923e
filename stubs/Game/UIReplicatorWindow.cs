/*
 * Stand-in for the game's replicator window (not the game itself): the selected recipe's inputs,
 * each a button with its icon and need count, and the craftable count above the craft button in
 * its boxes, written each frame in batches from the forge's prediction, ">999" from 1000 up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The replicator window.</summary>
public class UIReplicatorWindow : ManualBehaviour
{
    /// <summary>The craftable count above the craft button.</summary>
    public Text currPredictCountText;
    /// <summary>The count with the boxes drawn around it.</summary>
    public GameObject currPredictGroup;
    /// <summary>True while the sandbox tools make items at once instead of crafting them.</summary>
    public bool isInstantItem;
    private RecipeProto selectedRecipe;
    private MechaForge mechaForge;
    /// <summary>One button per input of the selected recipe, reused when another is selected.</summary>
    private List<UIButton> treeDownList = new();
    private RectTransform treeDown;

    protected override void _OnCreate()
    {
        ((RectTransform)transform).sizeDelta = new Vector2(600, 420);
        treeDown = Child(transform, "tree-down", 400, 60, 0, -60);
        RectTransform group = Child(transform, "curr-predict", 60, 30, 200, -170);
        currPredictGroup = group.gameObject;
        // The box and its frame were laid out for ">999".
        Child(group, "bg", 52, 24, 0, 0, typeof(Image));
        Child(group, "frame", 60, 30, 0, 0, typeof(Image));
        currPredictCountText = Child(group, "count", 40, 20, 0, 0, typeof(Text)).GetComponent<Text>();
    }

    protected override void _OnOpen() => mechaForge = GameMain.mainPlayer.mecha.forge;

    protected override void _OnUpdate()
    {
        if (selectedRecipe == null) return;
        int batches = mechaForge.PredictTaskCount(selectedRecipe.ID, 1000, false);
        currPredictCountText.text = batches >= 1000 ? ">999" : batches.ToString();
    }

    /// <summary>Selects the recipe the player clicked: a button for each input, with its icon
    /// and the count one batch needs.</summary>
    public void OnSelectRecipe(RecipeProto recipe)
    {
        selectedRecipe = recipe;
        for (int i = treeDownList.Count; i < recipe.Items.Length; i++) treeDownList.Add(NewInput(i));
        for (int i = 0; i < treeDownList.Count; i++)
        {
            UIButton input = treeDownList[i];
            bool used = i < recipe.Items.Length;
            input.gameObject.SetActive(used);
            if (!used) continue;
            ((Image)input.transitions[1].target).sprite = LDB.items.Select(recipe.Items[i])?.iconSprite;
            ((Text)input.transitions[2].target).text = recipe.ItemCounts[i].ToString();
        }
    }

    /// <summary>An input button: its background, icon and need count are its three transitions.</summary>
    private UIButton NewInput(int i)
    {
        RectTransform rect = Child(treeDown, "input-" + i, 40, 40, i * 50 - 150, 0, typeof(Image), typeof(Button), typeof(UIButton));
        var input = rect.GetComponent<UIButton>();
        input.transitions =
        [
            new() { target = rect.GetComponent<Image>() },
            new() { target = Child(rect, "icon", 32, 32, 0, 0, typeof(Image)).GetComponent<Image>() },
            new() { target = Child(rect, "need", 20, 14, 12, -12, typeof(Text)).GetComponent<Text>() },
        ];
        return input;
    }
}
