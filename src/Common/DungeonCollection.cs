/*
 * Keeps the account's Dungeon objects by type and updates their unlock state and progress from
 * progress strings. ParseDungeonList turns the dungeon JSON resource into monster lists and level
 * caps per type. DungeonGlobalInfos loads that resource once per process through the API, and each
 * Dungeon constructor reads it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using TorleLix.Api;

namespace TorleLix.Common;

public class DungeonCollection : GameElement
{
    // Backing dictionary for quick access by type
    private readonly Lazy<ReadOnlyDictionary<DungeonType, Dungeon>> AccountDungeons;

    /// <summary>
    /// Holds one dungeon for every type but None and the pet dungeons, which have their own class.
    /// </summary>
    public DungeonCollection(Account acc) : base("DungeonCollection", acc, LogSource.Dungeon)
    {
        // Built on first access to Dungeons, so building every Dungeon, and the first load of
        // DungeonGlobalInfos, waits until then.
        AccountDungeons = new(() => Enum.GetValues<DungeonType>()
            .Where(t => t != DungeonType.None && !t.IsPetDungeon())
            .ToDictionary(t => t, t => new Dungeon(acc, t))
            .AsReadOnly());
    }
    
    public IReadOnlyDictionary<DungeonType, Dungeon> Dungeons => AccountDungeons.Value;
    
    /// <summary>
    ///     Convenience accessor that returns null when the dungeon type is absent.
    /// </summary>
    public Dungeon? this[DungeonType type] => Dungeons.GetValueOrDefault(type);

    /// <summary>
    /// Entry i of the parsed list maps to a dungeon type by position and side. A value of -1 or
    /// less means locked, and the value plus 1 becomes Progress. Example: 3 gives unlocked with
    /// Progress 4, and -1 gives locked with Progress 0. Returns whether any dungeon changed.
    /// </summary>
    public bool UpdateDungeonProgress(string progressString, DungeonSideType side)
    {
        if (Dungeons.Count == 0)
            return false;
        var change = false;
        foreach (var (idx, progress) in SFTools
                     .MakeIntList(progressString)
                     .Index())
        {
            var type = DungeonTypeExtensions.FromProgressIndex(idx, side);
            if (type != DungeonType.None &&
                Dungeons.TryGetValue(type, out var dungeon))
            {
                // Assigns the new value inside the comparison, so the old value is compared with
                // the new one in one step.
                change |= dungeon.IsUnlocked != (dungeon.IsUnlocked = progress >= 0);
                change |= dungeon.Progress != (dungeon.Progress = progress + 1);
            }
        }
        return change;
    }
    
    /// <summary>
    /// Returns null on empty input, on a null root, or on any exception. Sections whose names are
    /// not dungeon types are logged and skipped.
    /// </summary>
    static internal Dictionary<DungeonType, DungeonGlobalInfo>? ParseDungeonList(string rawValue)
    {
        if (string.IsNullOrEmpty(rawValue))
            return null;
        try
        {
            var sectionsData = JsonSerializer.Deserialize(rawValue, SFSerializerContext.Default.DictionaryStringJsonObject);
            if (sectionsData == null) 
                return null; // Early exit, if JSON root is null
            
            var result = new Dictionary<DungeonType, DungeonGlobalInfo>();
            
            foreach (var (section, js) in sectionsData)
            {
                // Names are matched ignoring case, so two sections naming the same type make Add
                // throw, and the whole parse returns null.
                if (section == null || !Enum.TryParse(section, true, out DungeonType dungeon)) {
                    Log.GeneralLog.writeLog($"Could not parse dungeon file section {section}", LogWeight.Error, LogSource.Dungeon);
                    continue;
                }
                var monsterList = js.Get<JsonArray>("monsters")
                    .OfType<JsonNode>()
                    .Select(raw => raw.Get<string>("special") == "mirror" 
                        ? Monster.MirrorMonster()
                        : Monster.ParseJson(raw, dungeon)
                    )
                    .ToList();
                // A missing "levels" value gives 0, and Dungeon then uses the monster count as the
                // cap.
                var levelCap = js.Get("levels", 0);

                var entry = new DungeonGlobalInfo {
                    PossibleMonsters = monsterList,
                    MaximumLevel = levelCap
                };

                result.Add(dungeon, entry);
            }
            return result;
        }
        catch (Exception e)
        {
            Log.GeneralLog.writeLog("Could not parse dungeons", LogWeight.Error, LogSource.Dungeon, e);
            return null;
        }
    }

    /// <summary>
    /// Blocks on the resource update. A null result or any exception gives an empty dictionary, so
    /// every dungeon then has no monsters.
    /// </summary>
    static internal readonly Lazy<Dictionary<DungeonType, DungeonGlobalInfo>> DungeonGlobalInfos = new(() =>
    {
        try
        {
            return (TorleLixApi.Resources
                .UpdateResourceAsync(RemoteResource.Dungeons, ParseDungeonList).Result
                    ?? [])!;
        }
        catch(Exception ex)
        {
            Log.GeneralLog.writeLog(ex);
            return [];
        }
    });
}


/// <summary>
/// The default value has a null monster list and level 0, which Dungeon treats as missing data.
/// </summary>
internal struct DungeonGlobalInfo
{
    public List<Monster> PossibleMonsters { get; set; }
    public int MaximumLevel { get; set; }
}
