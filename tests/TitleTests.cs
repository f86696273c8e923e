/*
 * Item tip and tech tree names get a smaller font when they do not fit their room.
 */
using UnityEngine;
using Xunit;

namespace LorraFen.Tests;

[Collection("game")]
public class TitleTests
{
    [Fact]
    public void LongTipNameShrinksAndShortOneGetsItsSizeBack()
    {
        LDB.items = new ProtoSet<ItemProto>(new ItemProto { ID = 1, name = new string('W', 40) }, new ItemProto { ID = 2, name = "Gear" });
        UIItemTip tip = UIRoot.instance.uiGame.itemTip;
        // Hovering an item opens the tip and fills it.
        tip._Open();
        tip.SetTip(1);
        // 40 characters at 18 measure 360 on a line of 200: floor(18 × 200 / 360).
        Assert.Equal(10, tip.nameText.fontSize);
        tip.SetTip(2);
        Assert.Equal(18, tip.nameText.fontSize);
        tip._Close();
    }

    [Fact]
    public void TechNameWiderThanGapShrinks()
    {
        // 29 characters at 18 measure 261 against a room of (120 - 14) / 0.5 = 212.
        string name = new('W', 29);
        UITechTree tree = UIRoot.instance.uiGame.techTree;
        tree.SetTechs(
            new TechProto { ID = 1, name = name },
            new TechProto { ID = 2, name = "Gear", Position = new Vector2(1, 0) },
            new TechProto { ID = 3, name = name, Position = new Vector2(0, 1) });
        tree._Open();
        UIRoot.instance.Frame();
        tree._Close();
        Assert.Equal(14, tree.nodes[1].titleText2.fontSize);
        Assert.Equal(18, tree.nodes[3].titleText2.fontSize);
    }

    [Theory]
    [InlineData(18, 200, 150, 18)]
    [InlineData(18, float.NaN, 300, 18)]
    [InlineData(18, 200, float.NaN, 18)]
    [InlineData(20, 100, 150, 13)]
    [InlineData(20, 100, 1000, 8)]
    public void Size(int baseSize, float room, float need, int size) => Assert.Equal(size, TechTitleFix.Size(baseSize, room, need));
}
