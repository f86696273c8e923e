/*
 * The replicator's craftable count and DSPReplicatorPlus's amount buttons, played
 * through the game's replicator window, then the rules they rest on.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace LorraFen.Tests;

[Collection("game")]
public class ReplicatorTests
{
    private static readonly Color Red = new(1f, 0.4f, 0.35f, 0.95f);

    /// <summary>A new player holding a and b of the two inputs (2 and 3 a batch) of the given
    /// recipe making 8 a batch; the replicator is opened on it and a frame runs.</summary>
    private static UIReplicatorWindow Show(int recipeId, int a, int b)
    {
        var recipe = new RecipeProto { ID = recipeId, Items = [9001, 9002], ItemCounts = [2, 3], ResultCounts = [8] };
        LDB.recipes = new ProtoSet<RecipeProto>(recipe);
        LDB.items = new ProtoSet<ItemProto>(new ItemProto { ID = 9001 }, new ItemProto { ID = 9002 }, new ItemProto { ID = 9003 });
        GameMain.mainPlayer = new Player();
        GameMain.mainPlayer.package.AddItem(9001, a);
        GameMain.mainPlayer.package.AddItem(9002, b);
        UIReplicatorWindow window = UIRoot.instance.uiGame.replicator;
        window._Open();
        window.OnSelectRecipe(recipe);
        UIRoot.instance.Frame();
        return window;
    }

    /// <summary>The count the fix shows under input i.</summary>
    private static Text Stock(UIReplicatorWindow window, int i)
        => window.transform.Find($"tree-down/input-{i}/bug-inventory-count").GetComponent<Text>();

    [Fact]
    public void Craftable_count_is_in_items_with_the_real_most_and_each_input_shows_what_there_is()
    {
        UIReplicatorWindow window = Show(9101, 570, 900);
        Assert.Equal("2280", window.currPredictCountText.text);
        Assert.Equal("570", Stock(window, 0).text);
        Assert.NotEqual(Red, Stock(window, 0).color);

        window = Show(9102, 3000, 4500);
        Assert.Equal("12000", window.currPredictCountText.text);
        // Its frame, laid out for ">999", is one character (7 at font size 14) wider.
        Assert.Equal(67f, ((RectTransform)window.currPredictGroup.transform.Find("frame")).sizeDelta.x);
        // The game's own query, capped at 1000, left no input short; the fix's larger one did.
        Assert.Empty(GameMain.mainPlayer.mecha.forge.bottleneckItems);

        window = Show(9103, 1, 900);
        Assert.Equal("1", Stock(window, 0).text);
        Assert.Equal(Red, Stock(window, 0).color);
        Assert.Equal("900", Stock(window, 1).text);
        Assert.NotEqual(Red, Stock(window, 1).color);
        window._Close();
    }

    [Fact]
    public void Amount_buttons_queue_and_allow_items_at_eight_a_batch()
    {
        UIReplicatorWindow window = Show(9104, 40, 60);
        MechaForge forge = GameMain.mainPlayer.mecha.forge;
        Assert.False(DSPReplicatorPlus.UI.head500.GetComponent<Button>().interactable);
        Assert.False(DSPReplicatorPlus.UI.end500.GetComponent<Button>().interactable);
        foreach (GameObject amount in new[] { DSPReplicatorPlus.UI.end100, DSPReplicatorPlus.UI.head50,
            DSPReplicatorPlus.UI.end10, DSPReplicatorPlus.UI.head5, DSPReplicatorPlus.UI.end1 })
            Assert.True(amount.GetComponent<Button>().interactable);

        DSPReplicatorPlus.UI.end100.GetComponent<Button>().onClick.Invoke();
        DSPReplicatorPlus.UI.head10.GetComponent<Button>().onClick.Invoke();
        Assert.Equal([(9104, 2), (9104, 13)], forge.tasks.ConvertAll(t => (t.recipeId, t.count)));
        window._Close();
    }

    [Theory]
    [InlineData("285", 8, "2280")]
    [InlineData(">999", 8, ">7992")]
    [InlineData("285", 1, "285")]
    [InlineData("none", 8, "none")]
    [InlineData("", 8, "")]
    public void Items_turns_batches_into_items(string batches, int perBatch, string shown)
        => Assert.Equal(shown, ReplicatorCountFix.Items(batches, perBatch));

    [Fact]
    public void Widening_batch_size_and_batches_for_items()
    {
        Assert.Equal(12f, ReplicatorCountFix.Extra(30.2f, 41.7f));
        Assert.Equal(0f, ReplicatorCountFix.Extra(30f, 20f));
        Assert.Equal(2, ReplicatorPlusFix.PerBatch(new RecipeProto { ResultCounts = [2] }));
        Assert.Equal(1, ReplicatorPlusFix.PerBatch(new RecipeProto { ResultCounts = [3, 1] }));
        Assert.Equal(1, ReplicatorPlusFix.PerBatch(new RecipeProto { ResultCounts = [1] }));
        Assert.Equal(1, ReplicatorPlusFix.PerBatch(null));
        Assert.Equal(13, ReplicatorPlusFix.BatchesFor(100, 8));
        Assert.Equal(1, ReplicatorPlusFix.BatchesFor(8, 8));
    }
}
