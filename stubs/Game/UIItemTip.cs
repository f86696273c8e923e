/*
 * Stand-in for the game's item tip (not the game itself): a title line of fixed width that SetTip
 * fills with the item's name at whatever font size the title has, however long the name is.
 */
using UnityEngine.UI;

/// <summary>The tip shown while the player hovers an item.</summary>
public class UIItemTip : ManualBehaviour
{
    /// <summary>The title line: the item's name.</summary>
    public Text nameText;

    protected override void _OnCreate()
    {
        nameText = Child(transform, "name", 200, 24, 0, 0, typeof(Text)).GetComponent<Text>();
        nameText.fontSize = 18;
    }

    /// <summary>Fills the tip for an item: its name goes on the title line as it is.</summary>
    public void SetTip(int itemId)
    {
        nameText.text = LDB.items.Select(itemId)?.name ?? "";
    }
}
