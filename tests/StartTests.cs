/*
 * The start, through the example as a user starts it: a new game folder, the host run as its own
 * process, and what it logs and leaves in the config.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace LorraFen.Tests;

/// <summary>
/// This class is not in the game collection: each test runs the example as its own dotnet process
/// in a fresh folder, so it does not need the shared game.
/// </summary>
public class StartTests
{
    /// <summary>Runs the example in a new game folder holding the given config; returns its log and the folder.</summary>
    private static (string log, string folder) Start(string config, params string[] notInstalled)
    {
        string folder = Directory.CreateTempSubdirectory("lorrafen-start").FullName;
        string configFolder = Path.Combine(folder, "BepInEx", "config");
        Directory.CreateDirectory(configFolder);
        // With a null config no file is written, so the host starts with an empty config folder.
        if (config != null) File.WriteAllText(Path.Combine(configFolder, "bug.dsp.uifix.cfg"), config);
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true };
        // dotnet runs the example's assembly, and each further argument is a GUID the host treats
        // as not installed.
        start.ArgumentList.Add(typeof(Example.Host).Assembly.Location);
        foreach (string guid in notInstalled) start.ArgumentList.Add(guid);
        using Process host = Process.Start(start);
        // The output is read to the end before WaitForExit, so a full redirected pipe cannot block
        // the child while the parent waits.
        string log = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        // A nonzero exit fails the test before the log is examined.
        Assert.Equal(0, host.ExitCode);
        return (log, folder);
    }

    [Fact]
    public void A_toggle_set_false_leaves_its_fix_off_and_the_config_holds_every_toggle()
    {
        (string log, string folder) = Start("[Fixes]\nTipNames = false\n");
        // The disabled toggle is logged as off and its fix logs nothing, while the other fixes
        // still log their descriptions.
        Assert.Contains("[Info   :LorraFen] TipNames: off in the config", log);
        Assert.DoesNotContain("Tip names:", log);
        Assert.Contains("[Info   :LorraFen] Tech tree names: long tech names fit the gap to the next node", log);
        Assert.Contains("[Info   :LorraFen] Replicator: craftable count shows items, not batches", log);
        Assert.DoesNotContain("[Error", log);
        string config = File.ReadAllText(Path.Combine(folder, "BepInEx", "config", "bug.dsp.uifix.cfg"));
        Assert.Contains("TipNames = false", config);
        foreach (string key in new[] { "ReplicatorCountItems", "ReplicatorCountNoLimit", "ReplicatorInventoryCounts",
            "WindowOrder", "TechTreeNames", "NewGameTypedValues", "DSPAllPlanetInfo", "GalacticScale",
            "UXAssistStarmapFilter", "PlanetFinderButtons", "MultifunctionInventoryButton", "LaserClearingButton",
            "BigInventoryWindowsFit", "UniverseGenTweaksRows", "RebindBuildBarResetButton", "MechaDronesTweaksSpeed" })
            Assert.Contains(key + " = true", config);
        // The 17 matches the 16 keys checked above plus TipNames.
        Assert.Equal(17, config.Split("Takes effect after restarting the game.").Length - 1);
    }

    [Fact]
    public void Without_ModsPatch_the_plugin_is_not_loaded()
    {
        (string log, _) = Start(null, "bug.dsp.modspatch");
        // When the dependency is missing the chainloader refuses the plugin, so no line comes from
        // the LorraFen log source.
        Assert.Contains("Could not load [LorraFen 1.1.11] because it has missing dependencies: bug.dsp.modspatch", log);
        Assert.DoesNotContain(":LorraFen]", log);
    }
}
