/*
 * When MechaDronesTweaks is loaded without its own GetDroneSpeed, the mecha window's property list
 * and the tech tree's value text are rewritten. Each load of the address of
 * GameHistoryData.constructionDroneSpeed then yields the address of a local float holding Speed's
 * result instead. Speed reads the mod's static fixed-speed flag, fixed speed and multiplier
 * through the fields Apply stored, so Apply must run before either patched method does.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace LorraFen;

/// <summary>Shows the construction drone speed as MechaDronesTweaks sets it.</summary>
public static class MechaDronesTweaksFix
{
    public const string Guid = "org.soardev.mechadronestweaks";
    private static FieldInfo useFixed, fixedSpeed, multiplier;

    /// <summary>The two pages that display the machine statistics read DSP's value.
    /// Show the MechaDronesTweaks result there without changing that stored value.</summary>
    public static string Apply(Harmony harmony)
    {
        if (!Plugin.Loaded(Guid)) return "not loaded, nothing to do";
        Type tweaks = AccessTools.TypeByName("MechaDronesTweaks.MechaDronesTweaks").ThrowIfMissing("MechaDronesTweaks.MechaDronesTweaks");
        if (Plugin.HasMember(tweaks, "GetDroneSpeed")) return "already contains this fix, skipped";
        useFixed = AccessTools.Field(tweaks, "UseFixedSpeed").ThrowIfMissing("UseFixedSpeed");
        fixedSpeed = AccessTools.Field(tweaks, "FixedSpeed").ThrowIfMissing("FixedSpeed");
        multiplier = AccessTools.Field(tweaks, "SpeedMultiplier").ThrowIfMissing("SpeedMultiplier");
        HarmonyMethod speed = new(typeof(MechaDronesTweaksFix), nameof(DisplayedSpeed));
        harmony.Patch(AccessTools.Method(typeof(UIMechaWindow), "UpdateProps"), transpiler: speed);
        harmony.Patch(AccessTools.Method(typeof(UITechTree), "RefreshDataValueText"), transpiler: speed);
        return "drone speed shown as the mod sets it";
    }

    /// <summary>Replaces each address of the history's drone speed with the address of
    /// a local holding Speed's result, so the stored value is left as it is.</summary>
    public static IEnumerable<CodeInstruction> DisplayedSpeed(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
    {
        FieldInfo speed = AccessTools.Field(typeof(GameHistoryData), nameof(GameHistoryData.constructionDroneSpeed));
        LocalBuilder temporary = null;
        foreach (CodeInstruction instruction in instructions)
        {
            // Only a field-address load of the drone speed matches; reads by value and other
            // fields pass through unchanged.
            if (instruction.opcode != OpCodes.Ldflda || !Equals(instruction.operand, speed))
            {
                yield return instruction;
                continue;
            }
            // One local is declared per patched method, the first time a match is seen, and is
            // shared by every match in it.
            temporary ??= generator.DeclareLocal(typeof(float));
            // The matched instruction is changed in place rather than replaced, so labels and
            // exception blocks attached to it stay attached; the history reference that ldflda
            // would have consumed becomes Speed's argument.
            instruction.opcode = OpCodes.Call;
            instruction.operand = AccessTools.Method(typeof(MechaDronesTweaksFix), nameof(Speed));
            yield return instruction;
            // Storing and reloading the local's address leaves the address of a float on the
            // stack, as the code that follows expects.
            yield return new CodeInstruction(OpCodes.Stloc, temporary);
            yield return new CodeInstruction(OpCodes.Ldloca, temporary);
        }
    }

    public static float Speed(GameHistoryData history)
    {
        // Worked example: a stored speed of 10 and a multiplier of 2 show 20; with the fixed flag
        // on, the fixed speed is shown whatever is stored.
        if (!(bool)useFixed.GetValue(null)) return history.constructionDroneSpeed * (float)multiplier.GetValue(null);
        return (float)fixedSpeed.GetValue(null);
    }
}
