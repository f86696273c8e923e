/*
 * Stand-in for the ModsPatch mod (not the mod itself): the plug-in that LorraFen needs before it
 * loads, and its BigInventory screen limits.
 */
using BepInEx;

namespace ModsPatch;

/// <summary>The ModsPatch plug-in; LorraFen's hard dependency.</summary>
[BepInPlugin("bug.dsp.modspatch", "ModsPatch", "1.0.0")]
public class ModsPatchPlugin : BaseUnityPlugin { }
