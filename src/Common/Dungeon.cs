/*
 * Models one dungeon of an account. DungeonCollection.UpdateDungeonProgress sets its unlock flag
 * and 1-based progress. Its monster list and level cap come from the shared DungeonGlobalInfos.
 * enterManual handles class portal, pet dungeon and bag-slot checks, then calls Enter. Enter sends
 * OpenDungeonCommand, decides from NextFreeAttempt whether the attempt is paid, sends the command
 * built by GetDungeonEntryCommand, logs the fight, and sends OpenDungeonCommand again.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using TorleLix.Dungeons;
using TorleLix.Properties;

namespace TorleLix.Common;

public sealed class Dungeon : GameElement, IDungeon, IOpponentCollectionBase
{
    /// <summary>
    /// Takes the monsters and the level count from the shared dungeon resource; without it the
    /// dungeon has no monsters and counts its monsters as levels.
    /// </summary>
    public Dungeon(Account acc, DungeonType type) : base("Dungeon", acc, LogSource.Dungeon)
    {
        Acc = acc;
        Type = type;
        // Reading DungeonGlobalInfos.Value here loads the shared resource when the first dungeon
        // is built.
        var info = DungeonCollection.DungeonGlobalInfos.Value.GetValueOrDefault(type);
        Monsters = (info.PossibleMonsters ?? []).AsReadOnly();
        MaximumProgress = info.MaximumLevel > 0 ? info.MaximumLevel : Monsters.Count;
    }

    public bool IsUnlocked { get; set; }

    private Account Acc;

    private int MaximumProgress;

    /// <summary>
    /// Example: with 10 levels, Progress 10 leaves 1 level, and Progress 11 leaves 0, which makes
    /// the dungeon completed.
    /// </summary>
    private int LevelsLeft => MaximumProgress - Progress + 1;

    public bool Completed => LevelsLeft <= 0;

    /// <summary>
    /// Progress is 1-based, so Progress 1 maps to Monsters[0]. Progress 0 and values past the list
    /// give null.
    /// </summary>
    public Monster? CurrentMonsterReal => GetMonster(Progress - 1);

    /// <summary>
    /// The monster one level below the current one, or null on the first level.
    /// </summary>
    public Monster? PreviousMonster => GetMonster(Progress - 2);

    public DungeonType Type { get; }

    public bool IsOpen => IsUnlocked && !Completed;

    /// <summary>
    /// Level of the dungeon that can be fought
    /// <br>0 = Dungeon locked</br>
    /// <br>1 = Dungeon unlocked, but not started</br>
    /// <br>x = All monsters smaller than x are beaten</br>
    /// </summary>
    public int Progress { get; set; }

    public Monster? CurrentMonster => GetMonster(Progress - 1);

    /// <summary>
    /// Class portal and portal use their own timers. All pet dungeons share one timer, and every
    /// other dungeon shares NextFreeDungeon.
    /// </summary>
    public DateTime NextFreeAttempt()
    {
        if (Type == DungeonType.Aberrations)
            return Acc.NextClassPortalAttempt();
        if (Type == DungeonType.Portal)
            return Acc.NextPortalAttempt();
        if (Type.IsPetDungeon())
            return Acc.NextFreePetDungeon;
        return Acc.NextFreeDungeon;
    }

    public void enterManual()
    {
        if (Type == DungeonType.Aberrations)
        {
            Acc.Taskers.Dungeon.EnterClassPortalManually();
            return;
        }
        if (Type.IsPetDungeon())
            throw new InvalidOperationException("PetDungeons must be entered through a PetDungeon");
        
        // Only non-portal dungeons need a free bag slot here.
        if (Type != DungeonType.Portal)
            if (Acc.Bag.MakeFreeSlot() == null)
            {
                Warn(Resources.inventarVollDungeon);
                return;
            }

        var result = Enter(allowMushroom: true);
        if (result is { IsError: true })
            Error("Could not enter dungeon: " + result.ErrorString);
    }

    /// <summary>
    /// Returns the error response on failure. Returns null when it does not enter and no error
    /// occurred: a class dungeon that is not ready, or a paid attempt while allowMushroom is false.
    /// </summary>
    public Response? Enter(bool allowMushroom)
    {
        var r = Acc.Send(new OpenDungeonCommand());
        if (r.IsError) return r;
        if (Type.IsClassDungeon()) // class dungeons wont' open with CheckUnlocks
        {
            // A class dungeon needs level 250, the dungeon open, and a NextFreeDungeon other than
            // DateTime.MaxValue.
            if (Acc.Level < 250 || !IsOpen || Acc.NextFreeDungeon == DateTime.MaxValue)
            {
                Warn(Resources.Class_dungeon_not_ready);
                return null;
            }
        }
        
        // A free-attempt timer still in the future makes this a paid attempt, which is passed to
        // the command as mush.
        var quickSand = NextFreeAttempt() > DateTime.Now;
        if (quickSand && !allowMushroom)
            return null;
        Info($"Manually entering Dungeon {Type}");
        var response = Acc.Send(GetDungeonEntryCommand(mush: quickSand));
        if (response.IsError)
            return response;
        response.FightResponse?.LogDungeon(this);
        if (Type == DungeonType.Portal)
        {
            // After a portal fight the account is refreshed and DemonPortal is announced as
            // changed.
            Acc.update();
            Acc.NotifyPropertyChanged(nameof(Account.DemonPortal));
        }
        // The response of this closing OpenDungeonCommand is not checked; the entry response is
        // returned.
        Acc.Send(new OpenDungeonCommand());
        return response;
    }

    private Monster? GetMonster(int index)
    {
        if (index < 0 || index >= Monsters.Count)
            return null;
        return Monsters[index];
    }

    public ICommand GetDungeonEntryCommand(bool mush)
    {
        switch (Type)
        {
            case DungeonType.Aberrations:
                return new EnterLightDungeonCommand(Type, false);
            case DungeonType.Portal:
                return new PlayerPortalBattleCommand();
            // Without companion data, the tower command is sent only after a login that
            // invalidates the session.
            case DungeonType.Tower when Acc.Companions != null:
                return new EnterTowerCommand(Progress, mush);
            case DungeonType.Tower:
                Debug("Sending relog/invalidating session in order to force tower update.");
                Acc.login(invalidate: true);
                return new EnterTowerCommand(Progress, mush);
            case DungeonType.Twister:
                return new EnterLightDungeonCommand(Type, mush);
            default:
                // Other types are chosen by side: light and class dungeons share the light
                // command, shadow has its own, and None throws.
                return Type.GetSideType() switch
                {
                    DungeonSideType.Light or DungeonSideType.Class => new EnterLightDungeonCommand(Type, mush),
                    DungeonSideType.Shadow => new EnterShadowDungeonCommand(Type, mush),
                    DungeonSideType.None => throw new NotImplementedException("Can not enter None dungeon type"),
                    _ => throw new SwitchExpressionException(Type.GetSideType()),
                };
        }
    }

    public override string ToString()
    {
        var lc = GetLocalizedValue(Type.ToString());
        return $"{lc} ({Progress}): {CurrentMonster?.Name ?? "None"}";
    }

    /// <summary>
    /// Returns an empty string for an empty key, and the key itself when no resource text exists.
    /// </summary>
    private static string GetLocalizedValue(string key)
    {
        if (string.IsNullOrEmpty(key))
            return "";
        var value = Resources.ResourceManager.GetString(key);
        if (string.IsNullOrEmpty(value))
            return key;
        return value;
    }

    public readonly ReadOnlyCollection<Monster> Monsters;
}
