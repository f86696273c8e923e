/*
 * Stand-in for the game's tech tree node (not the game itself): a node with its tech's name as
 * title and the tech record it shows.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>A technology: its name and its place in the tree (column, row).</summary>
public class TechProto : Proto
{
    public Vector2 Position;
}

/// <summary>One tech of the tree, placed on its row in the tree's panel.</summary>
public class UITechNode : MonoBehaviour
{
    public TechProto techProto;
    /// <summary>The tech's name under the node's icon.</summary>
    public Text titleText2;

    /// <summary>Refreshes what changes while the tree is open; the name is written at the
    /// node's own font size, whatever room there is.</summary>
    public void UpdateLayoutDynamic()
    {
        titleText2.text = techProto.name;
    }
}
