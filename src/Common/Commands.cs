/*
 * Defines the request records a client sends, one type per action, grouped by game area such as
 * tavern, dungeons, items, guild, fortress and pets. Most derive from Command and carry only their
 * positional properties. A few pass a command name and argument strings straight to the Command
 * base constructor. RollDiceCommand instead implements ICommand itself and builds its own name and
 * slash-separated argument string. Being records, two commands with equal properties compare
 * equal.
 */
using System;
using System.Linq;

namespace TorleLix.Common;

/// <summary>
/// The opponent is a GuildPlayer here, while AttackCommand names its opponent by a plain string.
/// </summary>
public sealed record UnderworldStartPVPCommand(
    GuildPlayer Enemy
) : Command;

/// <summary>
/// WeaponStore is a flag that chooses between two shops, the same flag BuyShopCommand and
/// BrowseShopCommand carry.
/// </summary>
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

/// <summary>
/// Names both ends of a purchase: the shop slot to take from and the bag slot to fill.
/// </summary>
public sealed record BuyShopCommand(
    bool WeaponStore,
    ShopPosition ShopPos, // from the position
    BagPosition TargetPos
) : Command;

/// <summary>
/// RollDiceType defaults to Free, and because Dices is params the dice can follow it directly, e.g.
/// new RollDiceCommand(DiceGameType.Free, d1, d2).
/// </summary>
public sealed record RollDiceCommand(
    DiceGameType RollDiceType = DiceGameType.Free,
    params DiceType[] Dices
) : ICommand
{
    /// <summary>
    /// Returns a fixed name, because this record does not derive from Command and so must supply
    /// its name and arguments itself.
    /// </summary>
    public string CommandName() => "RollDice";
    /// <summary>
    /// Each enum is written as its integer value. With no dice the tail is five zeros, giving
    /// "&lt;type&gt;/0/0/0/0/0". With dice d1 and d2 it is "&lt;type&gt;/&lt;d1&gt;/&lt;d2&gt;", so
    /// the argument count follows the array length.
    /// </summary>
    public string CommandArgs() => $"{(int)RollDiceType}/" +
        (Dices.Length == 0 ? "0/0/0/0/0" :
        string.Join("/", Dices.Select(d => (int)d)));
}

// Mail
public sealed record ViewMailCommand(long Index) : Command;

public sealed record SetMasterCommand(Player Player) : Command;

public sealed record BrowseShopCommand(bool WeaponStore) : Command;

// Account
/// <summary>
/// Password login: user, password hash (salted with the login count) and login count. A "login
/// count too low" answer brings the right count, so a new LoginCommand sends another hash.
/// </summary>
public sealed record LoginCommand : Command
{
    /// <summary>
    /// The password is joined with GlobalSettings' HashConst and hashed. The login count is
    /// appended to that digest and the result is hashed again, and the count is also sent as its
    /// own third argument. Since the hash depends on LoginCount, the command must be rebuilt after
    /// the count changes.
    /// </summary>
    public LoginCommand(Account acc) : base(nameof(LoginCommand), acc.Settings.User,
        SFTools.GetSHA1(SFTools.GetSHA1(acc.Settings.Password + GlobalSettings.Settings.HashConst) + acc.Settings.LoginCount),
        acc.Settings.LoginCount) { }
}

/// <summary>
/// The token goes in the Authorization header (ServerRequestSender), not into the arguments.
/// </summary>
public sealed record SFAccountCharLoginCommand(string Uuid, string CharacterId, string BearerToken)
    : Command(nameof(SFAccountCharLoginCommand), Uuid, CharacterId);

public sealed record PollCommand : Command;

public sealed record CharacterCommand(string Name) : Command;

/// <summary>
/// Position -4 asks for a suggested opponent; 0 with a name looks the name up.
/// </summary>
public sealed record HallOfFameCharacterCommand(int Position, string Name, int Before, int After) : Command
{
    /// <summary>
    /// The two shorter constructors fill in the field the caller leaves out: a position-only call
    /// gets an empty Name, and a name-only call gets Position 0.
    /// </summary>
    public HallOfFameCharacterCommand(int position, int before, int after) : this(position, "", before, after) { }

    public HallOfFameCharacterCommand(string name, int before, int after) : this(0, name, before, after) { }
}

public sealed record AttackCommand(string Opponent) : Command;

public sealed record UnlockFeatureCommand(UnlockableFeatureType Type, int SubType) : Command;

// Tavern
public sealed record BuyBeerCommand : Command;

public sealed record StartQuestCommand(int Index) : Command;

public sealed record FinishQuestCommand(SkipType Skip) : Command;

public sealed record StopQuestCommand : Command;

public sealed record CityGuardCommand(int Hours) : Command;

public sealed record FinishCityGuardCommand : Command;

public sealed record StopWorkCommand : Command;

// Dungeons
/// <summary>
/// Fights that enter a dungeon; their results carry the companions (Response).
/// </summary>
public abstract record EnterBaseDungeonCommand : Command;

/// <summary>
/// Like the shadow and tower entries, it derives from EnterBaseDungeonCommand, so handlers of the
/// shared result can match on the base type.
/// </summary>
public sealed record EnterLightDungeonCommand(DungeonType Dungeon, bool Mushroom) : EnterBaseDungeonCommand;

public sealed record EnterShadowDungeonCommand(DungeonType Dungeon, bool Mushroom) : EnterBaseDungeonCommand;

/// <summary>
/// Progress takes the place of the DungeonType that the light and shadow entries carry.
/// </summary>
public sealed record EnterTowerCommand(int Progress, bool Mushroom) : EnterBaseDungeonCommand;

public sealed record PlayerPortalBattleCommand : Command;

public sealed record StoreLastFightCommand : Command;

// Items
public sealed record ToiletFlushCommand : Command;

public sealed record WashItemCommand(BagPosition Pos) : Command;

/// <summary>
/// Target None lets the item's own type choose the slot.
/// </summary>
public sealed record EquipCommand(BagPosition Pos, Item Item, ItemType Target = ItemType.None) : Command;

/// <summary>
/// Takes the same fields as EquipCommand plus the companion class whose gear is targeted. Target
/// again defaults to None.
/// </summary>
public sealed record EquipCompanionCommand(BagPosition Pos, ClassType Companion, Item Item, ItemType Target = ItemType.None) : Command;

public sealed record EquipMannequinCommand(BagPosition Pos, Item Item, ItemEquipPos Slot) : Command;

public sealed record SwapMannequinCommand : Command;

public sealed record BlacksmithCommand(BlacksmithCommandType Type, BagPosition Pos) : Command;

/// <summary>
/// Names an equipment inventory, a slot within it and how many levels to add.
/// </summary>
public sealed record ItemUpgradeCommand(EquipmentInventory Inventory, int Slot, int Levels) : Command;

public sealed record LeaseMountCommand(Mount Mount) : Command;

// Witch
public sealed record WitchCommand : Command;

public sealed record WitchDropCommand(BagPosition Pos) : Command;

public sealed record WitchEnchantCommand(EquipmentInventory Inventory, ItemEquipPos Slot) : Command;

// Mail
public sealed record DeleteMailCommand(long Index) : Command;

public sealed record ReliveFightCommand(long Index) : Command;

public sealed record MarkCombatLogCommand(long Index, bool Saved) : Command;

public sealed record SendMailCommand(Player Receiver, string Subject, string Message) : Command;

// Rewards
public sealed record CollectDailyQuestReward(int Index) : Command;

public sealed record CollectEventTaskReward(int Index) : Command;

public sealed record CollectAdventCalendarCommand : Command;

public sealed record PollScrapbookCommand : Command;

// Guild
public sealed record GuildPollCommand : Command;

/// <summary>
/// Looks a guild up by id, or by name (id 0).
/// </summary>
public sealed record GuildCommand(long Id, string Name) : Command
{
    /// <summary>
    /// Follows the same pattern as HallOfFameCharacterCommand: an id-only call leaves Name empty,
    /// and a name-only call sets Id to 0.
    /// </summary>
    public GuildCommand(long id) : this(id, "") { }

    public GuildCommand(string name) : this(0, name) { }
}

public sealed record AttackGuildCommand(Guild Guild) : Command;

public sealed record AttackHydraCommand(bool Mushroom) : Command;

public sealed record JoinAttackCommand : Command;

public sealed record StartRaidCommand : Command;

public sealed record IncreaseGuildSkillCommand(GuildBuildingType Building, int CurrentLevel) : Command;

/// <summary>
/// Passes the literal "InvitePlayer" and the player's Name to the Command base constructor. The
/// literal differs from the record's own type name, while LoginCommand uses nameof.
/// </summary>
public sealed record InvitePlayerCommand(Player Player) : Command("InvitePlayer", Player.Name);

public sealed record KickPlayerCommand(GuildPlayer Player) : Command;

/// <summary>
/// Carries an Account alongside the guild member and the Officer state to set.
/// </summary>
public sealed record ToggleOfficerCommand(GuildPlayer Player, Account Account, bool Officer) : Command;

public sealed record SetGuildInfoCommand(string Description, string Emblem) : Command;

// Fortress
public sealed record FortressGatherCommand(FortressResourceType Resource) : Command;

public sealed record FortressRerollEnemyCommand(bool Mushroom, long MailIndex) : Command;

public sealed record FortressUpgradeUnitCommand(FortressUnitType Unit) : Command;

// Underworld
public sealed record UnderworldBuildStopCommand(UnderworldBuildingType Building) : Command;

// Pets
public sealed record PetPVPFightCommand(long EnemyId, PetClass Habitat) : Command;

public sealed record ProduceJuiceCommand(PetClass Type) : Command;

// Legendary dungeon
public sealed record LegendaryDungeonEnterCommand(long Theme) : Command;

public sealed record LegendaryDungeonRoomLeaveCommand : Command;

public sealed record LegendaryDungeonForcedContinueCommand : Command;

public sealed record LegendaryDungeonMonsterCollectKeyCommand : Command;

public sealed record LegendaryDungeonPickDoorCommand(int Index, DoorType Door) : Command;

/// <summary>
/// Keys is unsigned, so the key cost cannot be negative. The curse record below takes the same
/// fields.
/// </summary>
public sealed record LegendaryDungeonBuyBlessingCommand(DungeonEffectType Effect, uint Keys) : Command;

public sealed record LegendaryDungeonBuyCurseCommand(DungeonEffectType Effect, uint Keys) : Command;

// World boss
public sealed record WorldBossBuyUpgradeCommand(int OfferIndex, bool Mushroom) : Command;

/// <summary>
/// OfferIndex picks the offer and Quantity how many projectiles to buy.
/// </summary>
public sealed record WorldBossProjectileBuyCommand(int OfferIndex, ProjectileOfferQuantity Quantity) : Command;

/// <summary>
/// The catalyst amount is a long count.
/// </summary>
public sealed record WorldBossBuyCatapultCommand(long Catalysts) : Command;
