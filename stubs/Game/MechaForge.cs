/*
 * Stand-in for the mecha's replicator (not the game itself): the prediction of how many batches of
 * a recipe the inventory and the extra items can make, from the recipe's direct inputs, and the
 * task queue that crafts are added to.
 */
using System;
using System.Collections.Generic;

/// <summary>The mecha's replicator.</summary>
public class MechaForge
{
    /// <summary>Inputs that ran short in the last prediction; the window marks them.</summary>
    public HashSet<int> bottleneckItems = new();
    /// <summary>Items the forge holds besides the inventory, usable as inputs.</summary>
    public ItemBundle extraItems = new();
    /// <summary>The queued crafts, the first one made first.</summary>
    public List<ForgeTask> tasks = new();

    /// <summary>The batches of the recipe that the inventory and the extra items can make, at
    /// most max; each input with fewer than max batches' worth goes into bottleneckItems.</summary>
    public int PredictTaskCount(int recipeId, int max, bool includeTaskQueue = false)
    {
        bottleneckItems.Clear();
        RecipeProto recipe = LDB.recipes.Select(recipeId);
        if (recipe == null) return 0;
        long most = max;
        for (int i = 0; i < recipe.Items.Length; i++)
        {
            int item = recipe.Items[i];
            long have = GameMain.mainPlayer.package.GetItemCount(item) + extraItems.GetCount(item);
            long batches = have / recipe.ItemCounts[i];
            if (batches < max) bottleneckItems.Add(item);
            most = Math.Min(most, batches);
        }
        return (int)most;
    }

    /// <summary>Queues count batches of the recipe at the end of the queue.</summary>
    public ForgeTask AddTask(int recipeId, int count)
    {
        var task = new ForgeTask { recipeId = recipeId, count = count };
        tasks.Add(task);
        return task;
    }
}

/// <summary>A queued craft: count batches of a recipe.</summary>
public class ForgeTask
{
    public int recipeId;
    public int count;
}

/// <summary>Items by id with their counts.</summary>
public class ItemBundle
{
    public Dictionary<int, int> items = new();

    /// <summary>The count held of the item, 0 when none.</summary>
    public int GetCount(int itemId) => items.TryGetValue(itemId, out int count) ? count : 0;
}
