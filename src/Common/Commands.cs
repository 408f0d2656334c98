using System;
using System.Linq;

namespace TorleLix.Common;

public sealed record UnderworldStartPVPCommand(
    GuildPlayer Enemy
) : Command;

public sealed record SellCommand(
    BagPosition Pos, // to sell
    bool WeaponStore
) : Command;

public sealed record PutWCCommand(
    BagPosition Pos
) : Command;

public sealed record SkillCommand(
    Skilltype Skill,
    long NextAttribute
) : Command;

public sealed record BuyShopCommand(
    bool WeaponStore,
    ShopPosition ShopPos, // from the position
    BagPosition TargetPos
) : Command;

/// <summary>
/// Implements ICommand directly and supplies its own name and argument text.
/// </summary>
public sealed record RollDiceCommand(
    DiceGameType RollDiceType = DiceGameType.Free,
    params DiceType[] Dices
) : ICommand
{
    public string CommandName() => "RollDice";
    /// <summary>
    /// An empty dice list still sends five zero slots after the game type. Otherwise each die's
    /// numeric value is appended, separated by "/".
    /// </summary>
    public string CommandArgs() => $"{(int)RollDiceType}/" +
        (Dices.Length == 0 ? "0/0/0/0/0" :
        string.Join("/", Dices.Select(d => (int)d)));
}

// Mail
public sealed record ViewMailCommand(long Index) : Command;

public sealed record SetMasterCommand(Player Player) : Command;

public sealed record BrowseShopCommand(bool WeaponStore) : Command;
