/* placeholder, owned by helper F */
using HarmonyLib;
namespace LorraFen;
public static class WindowOrderFix { public static string Apply(Harmony harmony) => "placeholder"; }
