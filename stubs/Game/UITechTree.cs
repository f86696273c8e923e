/*
 * Stand-in for the game's tech tree window (not the game itself): one panel holding a node per
 * tech, the nodes of a row side by side, and a value text with the construction drone speed, read
 * straight from the history's field.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The tech tree window.</summary>
public class UITechTree : ManualBehaviour
{
    /// <summary>Column and row distance of the nodes in the panel.</summary>
    private const float Column = 120, Row = 80;

    /// <summary>The nodes by tech ID.</summary>
    public Dictionary<int, UITechNode> nodes = new();
    /// <summary>Shows the construction drone speed.</summary>
    public Text dataValueText;
    private RectTransform panel;

    protected override void _OnCreate()
    {
        panel = Child(transform, "tree", 1000, 600);
        dataValueText = Child(transform, "data-value", 100, 20, 0, 320, typeof(Text)).GetComponent<Text>();
    }

    /// <summary>Builds a node for each tech at its column and row, in place of the old nodes,
    /// as the game does from its tech table when a game is loaded.</summary>
    public void SetTechs(params TechProto[] techs)
    {
        foreach (UITechNode node in nodes.Values) Destroy(node.gameObject);
        nodes.Clear();
        foreach (TechProto tech in techs)
        {
            RectTransform rect = Child(panel, "tech-" + tech.ID, 60, 60, tech.Position.x * Column, -tech.Position.y * Row);
            UITechNode node = nodes[tech.ID] = rect.gameObject.AddComponent<UITechNode>();
            node.techProto = tech;
            // The title is drawn at font size 18 and half scale, as the tree's texts are.
            node.titleText2 = Child(rect, "title", 200, 30, 0, -40, typeof(Text)).GetComponent<Text>();
            node.titleText2.fontSize = 18;
            node.titleText2.rectTransform.localScale = new Vector3(0.5f, 0.5f, 1);
        }
    }

    protected override void _OnUpdate()
    {
        foreach (UITechNode node in nodes.Values) node.UpdateLayoutDynamic();
        RefreshDataValueText();
    }

    /// <summary>Writes the stored drone speed; calling ToString on the field reads it by address.</summary>
    public void RefreshDataValueText()
    {
        dataValueText.text = GameMain.history.constructionDroneSpeed.ToString("0.#");
    }
}
