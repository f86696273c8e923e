/*
 * Stand-in for the game's inspect action (not the game itself): a click on a building opens the
 * building's window and then the player inventory, both in the game UI.
 */

/// <summary>The player's inspect action.</summary>
public class PlayerAction_Inspect
{
    /// <summary>Opens the clicked building's window, then the inventory; each comes to the front
    /// as it opens, so the inventory ends in front of the building window.</summary>
    public void InspectBuilding(ManualBehaviour window)
    {
        window._Open();
        UIRoot.instance.uiGame.inventoryWindow._Open();
    }
}
