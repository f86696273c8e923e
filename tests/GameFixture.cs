/*
 * Starts the game once for all tests, as the example does: in a new folder as the game's folder,
 * the chainloader loads LorraFen and every mod's stand-in, then the game builds its UI. The tests
 * then play the game through it, one at a time, since there is one game. Log holds what was logged.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorraFen.Tests;

public sealed class GameFixture
{
    public static readonly StringWriter Log = new();

    public GameFixture()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("lorrafen-game").FullName);
        Console.SetOut(Log);
        Example.Host.Start();
    }
}

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<GameFixture> { }
