/*
 * Stand-in for the game's data (DSPGAME's Assembly-CSharp, not the game itself): the proto tables
 * in LDB, the player with the inventory, the history of unlocked recipes, the galaxy with its
 * stars and planets, the planets' factories with their logistics stations, and the translation
 * table. They hold what the code reads; the game's content is whatever the host or a test puts in.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>Base of the game's data records.</summary>
public class Proto
{
    public int ID;
    public string name;
}

/// <summary>A table of protos, looked up by ID.</summary>
public class ProtoSet<T> where T : Proto
{
    public T[] dataArray;
    private readonly Dictionary<int, T> byId;

    public ProtoSet(params T[] protos)
    {
        dataArray = protos;
        byId = protos.ToDictionary(p => p.ID);
    }

    /// <summary>The proto with this ID, or null.</summary>
    public T Select(int id) => byId.TryGetValue(id, out T proto) ? proto : null;
}

public class ItemProto : Proto
{
    public Sprite iconSprite;
    /// <summary>The recipe the replicator makes this item with, if any.</summary>
    public RecipeProto handcraft;
    public int handcraftProductCount = 1;
}

public class RecipeProto : Proto
{
    public int[] Items = [];
    public int[] ItemCounts = [];
    public int[] ResultCounts = [];
    /// <summary>True when the replicator can make it.</summary>
    public bool Handcraft = true;
}

public class VeinProto : Proto
{
    public int MiningItem;
    public Sprite iconSprite;
}

public class ThemeProto : Proto
{
    public int WaterItemId;
    public int[] GasItems = [];
}

/// <summary>The game's proto tables.</summary>
public static class LDB
{
    public static ProtoSet<ItemProto> items = new();
    public static ProtoSet<RecipeProto> recipes = new();
    public static ProtoSet<VeinProto> veins = new();
    public static ProtoSet<ThemeProto> themes = new();
}

/// <summary>The running game.</summary>
public static class GameMain
{
    public static Player mainPlayer = new();
    public static GameHistoryData history = new();
    public static GalaxyData galaxy;
    public static bool sandboxToolsEnabled;

    /// <summary>Starts playing a loaded galaxy; mods hook it to follow the new game.</summary>
    public static void Begin(GalaxyData loaded) => galaxy = loaded;
}

/// <summary>The player: the inventory and the mecha.</summary>
public class Player
{
    public StorageComponent package = new(40);
    public int packageColCount = 10;
    public Mecha mecha = new();
}

public class Mecha
{
    public MechaForge forge = new();
}

/// <summary>An inventory of a fixed number of slots.</summary>
public class StorageComponent
{
    private readonly Dictionary<int, int> counts = new();
    public int size;

    public StorageComponent(int size) { this.size = size; }

    public int GetItemCount(int itemId) => counts.TryGetValue(itemId, out int count) ? count : 0;

    public void AddItem(int itemId, int count) => counts[itemId] = GetItemCount(itemId) + count;
}

/// <summary>What the player has researched and the upgrades it brings.</summary>
public class GameHistoryData
{
    public HashSet<int> recipeUnlocked = new();
    public float constructionDroneSpeed = 10;

    public bool RecipeUnlocked(int recipeId) => recipeUnlocked.Contains(recipeId);
}

public class GalaxyData
{
    public int starCount;
    public StarData[] stars = [];
}

public class StarData
{
    public PlanetData[] planets = [];
}

public class PlanetData
{
    public int waterItemId;
    public int[] gasItems = [];
    /// <summary>True once the planet's details are known to the player.</summary>
    public bool scanned = true;
    /// <summary>The planet's buildings, null until the player builds there.</summary>
    public PlanetFactory factory;
}

public class PlanetFactory
{
    public PlanetTransport transport = new();
}

/// <summary>The planet's logistics stations; slots below stationCursor are in use, some empty.</summary>
public class PlanetTransport
{
    public StationComponent[] stationPool = new StationComponent[8];
    public int stationCursor = 1;
}

public class StationComponent
{
    public bool isStellar;
    public StationStore[] storage = [];
}

public struct StationStore
{
    public int itemId;
    public int count;
    public ELogisticStorage remoteLogic;
}

public enum ELogisticStorage { None, Supply, Demand }

/// <summary>The game's translations, keyed by the game's own (Chinese) text.</summary>
public static class Localization
{
    public static readonly Dictionary<string, string> strings = new()
    {
        ["需求"] = "Demand", ["供应"] = "Supply", ["仓储"] = "Storage"
    };

    /// <summary>The translation, or the key itself when there is none.</summary>
    public static string Translate(string key) => strings.TryGetValue(key, out string text) ? text : key;
}
