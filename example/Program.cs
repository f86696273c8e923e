/*
 * The host's part, as DSPGAME.exe with BepInEx does it at start-up: the working directory is the
 * game's folder (the config goes to BepInEx/config there), the chainloader loads LorraFen and the
 * mods' stand-ins, each fix logging its status, and then the game builds its UI.
 * Arguments: GUIDs of mods to leave out, as if they were not installed.
 */
using BepInEx.Bootstrap;

namespace Example;

public static class Host
{
    /// <summary>Starts the game with the plug-ins of LorraFen and the mods, less those not installed.</summary>
    public static void Start(params string[] notInstalled)
    {
        Chainloader.Start([typeof(LorraFen.Plugin).Assembly, typeof(ModsPatch.ModsPatchPlugin).Assembly], notInstalled);
        UIRoot.Create();
    }

    public static void Main(string[] args) => Start(args);
}
