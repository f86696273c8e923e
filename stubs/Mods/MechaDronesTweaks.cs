/*
 * Stand-in for the MechaDronesTweaks mod (not the mod itself): its settings for the drones' real
 * speed, a multiplier or a fixed speed, which leave the game's stored drone speed as it is, so the
 * game's windows go on showing the stored one.
 */
using BepInEx;

namespace MechaDronesTweaks;

/// <summary>The MechaDronesTweaks plug-in and its speed settings.</summary>
[BepInPlugin("org.soardev.mechadronestweaks", "MechaDronesTweaks", "1.0.0")]
public class MechaDronesTweaks : BaseUnityPlugin
{
    /// <summary>True to fly the drones at FixedSpeed whatever the stored speed.</summary>
    public static bool UseFixedSpeed;
    /// <summary>The drones' speed when UseFixedSpeed is on.</summary>
    public static float FixedSpeed = 20;
    /// <summary>The stored speed is multiplied by this when UseFixedSpeed is off.</summary>
    public static float SpeedMultiplier = 1;
}
