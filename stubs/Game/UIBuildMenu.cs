/*
 * Stand-in for the game's build menu (not the game itself): the build bar's group of slots in a
 * row, each a button with its item count under it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>The build bar.</summary>
public class UIBuildMenu : ManualBehaviour
{
    /// <summary>The group holding the slots, left to right.</summary>
    public GameObject childGroup;
    /// <summary>The slot buttons, first to last.</summary>
    public UIButton[] childButtons;

    protected override void _OnCreate()
    {
        childGroup = Child(transform, "child-group", 520, 60).gameObject;
        childButtons = new UIButton[10];
        for (int i = 0; i < childButtons.Length; i++)
        {
            RectTransform slot = Child(childGroup.transform, "button-" + i, 46, 46, i * 52 - 234, 0, typeof(Button), typeof(UIButton));
            childButtons[i] = slot.GetComponent<UIButton>();
            // Wider than the slot and below it, so the count reaches past the slot's own rect.
            Child(slot, "count", 60, 18, 0, -30, typeof(Text));
        }
    }
}
