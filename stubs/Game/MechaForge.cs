/* placeholder, owned by helper A */
using System.Collections.Generic;
public class MechaForge
{
    public HashSet<int> bottleneckItems = new();
    public ItemBundle extraItems = new();
    public int PredictTaskCount(int recipeId, int maxShowing, bool includeTaskQueue = false) => 0;
}
public class ItemBundle { public int GetCount(int itemId) => 0; }
