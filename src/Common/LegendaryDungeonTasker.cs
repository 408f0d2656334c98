/*
 * Plays the Legendary Dungeon event one step at a time. Each call to DoLegendaryDungeon reads the
 * dungeon status from the account, runs the single handler for that status, and sends at most a
 * few commands. The handlers decide what to do from the character's HP percent, floor, keys and
 * settings, and several static scoring functions rank doors, gems and blessings. Two pieces of
 * state carry over between calls: NextLegendaryDungeonCheck, which pauses the tasker until a set
 * time, and a counter of room visits that made no progress. When a room does not progress,
 * EnsureProgress tries a list of fallback commands and then pauses for a long time.
 */
namespace TorleLix.Common;

using System;
using System.Collections.Generic;
using System.Linq;
using TorleLix.Properties;

/// <summary>
/// Automates the Legendary Dungeon event.
/// </summary>
public sealed class LegendaryDungeonTasker : Tasker
{
    /// <summary>
    /// Kept alongside the base class so the handlers can send commands and read the bag, level and
    /// dungeon state directly.
    /// </summary>
    private Account account;

    /// <summary>
    /// Passes the account to the base with the Dungeon log source and also stores it in the field
    /// used by every handler.
    /// </summary>
    public LegendaryDungeonTasker(Account acc) : base(acc, LogSource.Dungeon) => account = acc;

    /// <summary>
    /// Counts consecutive Room steps after which the dungeon still looked the same as before the
    /// action. A step that shows progress resets it to 0.
    /// </summary>
    private int LegendaryDungeonRoomLoops;

    /// <summary>
    /// Earliest time the next step may run. It starts at DateTime's default value, so the first
    /// call always proceeds. PauseLegendaryDungeon, InteractWithSpiderRoom and EnsureProgress push
    /// it forward.
    /// </summary>
    public DateTime NextLegendaryDungeonCheck { get; private set; }

    /// <summary>
    /// Goes through the account on every access, so reads made after a command see whatever state
    /// the account holds at that moment. HasProgressesRoom depends on this.
    /// </summary>
    private LegendaryDungeonEvent Ld => account.LegendaryDungeon;

    /// <summary>
    /// Plays the Legendary Dungeon event.
    /// </summary>
    public void DoLegendaryDungeon()
    {
        // A pause set by an earlier step makes this call return without sending anything.
        if (DateTime.Now < NextLegendaryDungeonCheck)
        {
            return;
        }

        // Nothing runs below level 50 or while the setting is off. The pause time is left
        // unchanged in that case.
        if (!this.Settings.LegendaryDungeonActive || this.account.Level < 50)
        {
            return;
        }

        // Each status performs one action and returns. A status with no case here does nothing on
        // this call.
        switch (this.Ld.GetStatus())
        {
            // Both statuses count as a closed event. The call pauses for 15–30 minutes and checks
            // again later.
            case LegendaryDungeonStatus.Unavailable:
            case LegendaryDungeonStatus.Ended:
                this.PauseLegendaryDungeon();
                return;

            // An unknown state is not acted on, so no command is sent from a state the code cannot
            // read.
            case LegendaryDungeonStatus.Unknown:
                this.Warn("Legendary dungeon is in an unknown state, pausing.");
                this.PauseLegendaryDungeon();
                return;

            // Hands the current door set, key count, floor and HP percent to PickDoor, which
            // scores the doors and picks one.
            case LegendaryDungeonStatus.DoorSelect:
                var door = this.Ld.Active;
                this.PickDoor(door.Doors, door.Keys, door.CurrentFloor, HpPercent(door));
                return;

            // Starts a run with the event theme. The same EnterDungeon call is used in the healing
            // case to re-enter.
            case LegendaryDungeonStatus.NotEntered:
                var theme = this.Ld.Theme;
                this.EnterDungeon(theme.Value);
                return;

            // Gems are offered after a boss. An empty offer list is treated as a boss room to
            // leave with a forced continue.
            case LegendaryDungeonStatus.PickGem:
                var availableGems = this.Ld.Active.AvailableGems;

                if (availableGems.Count == 0)
                {
                    // Gets past the boss room when there are no gems to choose from. A failure
                    // pauses the tasker.
                    var leave = new LegendaryDungeonForcedContinueCommand();
                    var leaveResponse = this.account.Send(leave);

                    if (leaveResponse.IsError)
                    {
                        this.Error("Could not leave the boss room: " + leaveResponse.ErrorString);
                        this.PauseLegendaryDungeon();
                        return;
                    }

                    this.Debug("Exited the boss room.");
                    return;
                }

                this.PickGemOfFate(availableGems);
                return;

            // While the character heals between runs, the code re-enters only once HP reaches a
            // minimum percent. Otherwise it pauses and waits.
            case LegendaryDungeonStatus.Healing:
                var healingDungeon = this.Ld.Active;
                var percent = healingDungeon.GetHealingHealthPercent();
                this.Info($"Legendary dungeon is healing ({percent}%).");
                var healingFloor = healingDungeon.CurrentFloor;
                // The configured minimum acts as a floor. The low-HP entry setting can only raise
                // it.
                var minHealing = this.Settings.LegendaryDungeonMinHealingPercent;

                // With low-HP entry on, the minimum follows the same floor bands that
                // InteractWithRoom uses to judge damage.
                if (this.Settings.LegendaryDungeonLowHpEntry)
                {
                    // Floors below 25 raise the minimum to at least 80 percent.
                    if (healingFloor < 25)
                    {
                        minHealing = Math.Max(minHealing, 80);
                    }
                    else
                    {
                        // Position within the current 25-floor block. For example, floor 70 gives
                        // 20 and floor 30 gives 5.
                        var floorInFourBlock = healingFloor % 25;

                        // The last five floors of a block (positions 20–24) use the target HP
                        // band: 50 above floor 75, 30 above floor 25, else 20. Five points are
                        // added, so floor 95 needs 55 and floor 70 needs 35.
                        if (floorInFourBlock >= 20 && floorInFourBlock < 25)
                        {
                            var minHpPercent = healingFloor > 75 ? 50
                                : healingFloor > 25 ? 30
                                : 20;

                            minHealing = Math.Max(minHealing, minHpPercent + 5);
                        }
                        else if (healingFloor > 25)
                        {
                            // Other floors above 25 need at least 27 percent. Floor 30 gives 27.
                            // Floor 25 lies in neither branch and keeps the configured value.
                            minHealing = Math.Max(minHealing, 27);
                        }
                    }
                }

                // Below the minimum the call only pauses, so healing continues until a later call
                // finds enough HP.
                if (percent < minHealing)
                {
                    this.PauseLegendaryDungeon();
                    return;
                }

                // The theme is checked here before re-entry. A missing value or one below 1 pauses
                // instead of entering.
                var theme2 = this.Ld.Theme;

                if (!theme2.HasValue || theme2 < 1)
                {
                    this.Warn("Legendary dungeon is healing but the event theme is missing.");
                    this.PauseLegendaryDungeon();
                    return;
                }

                this.EnterDungeon(theme2.Value);
                return;

            case LegendaryDungeonStatus.TakeItem:
                this.TakeItem(this.Ld.Active.PendingItems);
                return;

            // Takes a snapshot before acting, so EnsureProgress can compare the state after the
            // command with the state before it.
            case LegendaryDungeonStatus.Room:
                var oldDungeon = this.Ld.Active;
                var status = oldDungeon.GetRoomStatus();
                // A missing encounter becomes an Unknown encounter with id 0, so the handlers and
                // log messages below never see null.
                var encounter = oldDungeon.Encounter ?? new RoomEncounter(RoomEncounterType.Unknown, 0);
                var roomType = oldDungeon.RoomType;
                var dungeonSnapshot = oldDungeon.Snapshot();
                this.InteractWithRoom(status, encounter, roomType, oldDungeon);
                // Runs after the room action, whatever it did, including actions that only logged
                // a warning. Unhandled rooms reach the fallback commands this way.
                this.EnsureProgress(status, encounter, dungeonSnapshot);
                return;
        }
    }

    /// <summary>
    /// Detects a room step that changed nothing. On the second such step in a row it sends eight
    /// fallback commands in a fixed order until one moves the dungeon. If none does, it pauses for
    /// one to ten hours.
    /// </summary>
    private void EnsureProgress(
        RoomStatus status,
        RoomEncounter encounter,
        LegendaryDungeon oldDungeon)
    {
        // Any visible change resets the counter, so only consecutive unchanged steps count.
        if (HasProgressesRoom(oldDungeon))
        {
            this.LegendaryDungeonRoomLoops = 0;
            return;
        }

        // First unchanged step: the counter goes to 1 and the method returns, so the normal
        // handler gets one more try. Second step: 2, and the fallbacks run.
        this.LegendaryDungeonRoomLoops++;

        if (this.LegendaryDungeonRoomLoops < 2)
        {
            return;
        }

        this.Warn(
            $"Legendary dungeon did not progress the room after 2 attempts " +
            $"({encounter.Type}, {status}). Trying every command...");

        // The order matters, because the list stops at the first command that both succeeds and
        // changes the state. Commands after that one are never sent.
        var fallbacks = new ICommand[]
        {
            new LegendaryDungeonRoomLeaveCommand(),
            new LegendaryDungeonEncounterEscapeCommand(),
            new LegendaryDungeonEncounterLeaveCommand(),
            new LegendaryDungeonRoomInteractCommand(),
            new LegendaryDungeonForcedContinueCommand(),
            new LegendaryDungeonEncounterInteractCommand(),
            new LegendaryDungeonMonsterEscapeCommand(),
            new LegendaryDungeonMonsterFightCommand(),
        };

        for (var index = 0; index < fallbacks.Length; index++)
        {
            // A command that returns an error is skipped without a pause. Only a command that
            // succeeds and also changes the state ends the loop.
            if (!this.account.Send(fallbacks[index]).IsError
                && HasProgressesRoom(oldDungeon))
            {
                this.Info($"Legendary dungeon fallback command {index + 1} succeeded.");
                this.LegendaryDungeonRoomLoops = 0;
                return;
            }
        }

        // All eight commands failed to move the room.
        this.Warn(
            $"Legendary dungeon is stuck in the room ({encounter.Type}, {status}). " +
            $"Pausing for a long time.");

        // Random.Next excludes the upper bound, so the pause lasts from 3600 up to 35999 seconds.
        // The counter is not reset here. The next unchanged room step therefore goes straight to
        // the fallbacks.
        this.NextLegendaryDungeonCheck = DateTime.Now.AddSeconds(Random.Shared.Next(3600, 36000));
    }

    /// <summary>
    /// Progress means anything except "still in a room, with an active dungeon equal to the
    /// snapshot". Leaving the Room status, or any change in the dungeon state, counts.
    /// </summary>
    private bool HasProgressesRoom(LegendaryDungeon oldDungeon) => !(this.Ld.GetStatus()
        == LegendaryDungeonStatus.Room
        && this.Ld.Active != null
        && this.Ld.Active.Equals(oldDungeon));

    /// <summary>
    /// Chooses an action from the room's stage first and then, for entered rooms, from the room
    /// type. It works out whether the character can afford damage, using HP thresholds by floor
    /// that match the healing minimum in DoLegendaryDungeon.
    /// </summary>
    private void InteractWithRoom(
        RoomStatus status,
        RoomEncounter encounter,
        RoomType roomType,
        LegendaryDungeon dungeon)
    {
        // These three encounter types lead to a fight. The stage guards below treat them
        // differently from chests and barrels.
        var encounterIsFight = encounter.Type is RoomEncounterType.Monster
            or RoomEncounterType.Fiend or RoomEncounterType.MimicChest;
        switch (status)
        {
            // A non-fight encounter that has already been interacted with is closed with the
            // collect-key command.
            case RoomStatus.Interacted when !encounterIsFight:
                var leave = new LegendaryDungeonMonsterCollectKeyCommand();
                var leaveResponse = this.account.Send(leave);

                if (leaveResponse.IsError)
                {
                    this.Error($"Could not leave the encounter ({encounter.Type}): " +
                        leaveResponse.ErrorString);
                    this.PauseLegendaryDungeon();
                    return;
                }

                this.Debug($"Left the encounter ({encounter.Type}).");
                return;

            // A fight encounter in the special stage is resolved by leaving the room.
            case RoomStatus.Special when encounterIsFight:
                var leaveForFight = new LegendaryDungeonRoomLeaveCommand();
                var leaveForFightResponse = this.account.Send(leaveForFight);

                if (leaveForFightResponse.IsError)
                {
                    this.Error($"Could not leave the room to fight " +
                        $"({encounter.Type}): {leaveForFightResponse.ErrorString}");
                    this.PauseLegendaryDungeon();
                    return;
                }

                this.Debug($"Left the room to fight ({encounter.Type}).");
                return;

            // Any other special stage is only logged. EnsureProgress then deals with it through
            // the fallbacks if it stays stuck.
            case RoomStatus.Special:
                this.Warn($"Unexpected special stage in room {roomType} with " +
                    $"encounter {encounter.Type}.");
                return;

            // A finished room is passed with a forced continue.
            case RoomStatus.Finished:
                this.Debug($"Finishing the room ({roomType}).");
                var forceContinue = new LegendaryDungeonForcedContinueCommand();
                var forceContinueResponse = this.account.Send(forceContinue);

                if (forceContinueResponse.IsError)
                {
                    this.Error($"Could not finish the room ({roomType}): " +
                        forceContinueResponse.ErrorString);
                    this.PauseLegendaryDungeon();
                }

                return;

            // The default also catches Interacted with a fight encounter, because the first case's
            // guard rejects it. For encounter rooms that then reaches HandleEncounterRoom, where
            // Fiend and MimicChest in the Interacted stage go to the fight handler.
            case RoomStatus.Entered:
            default:
                var floor = dungeon.CurrentFloor;
                // HP threshold used outside the last five floors of each block: 14 below floor 25,
                // 20 below 50, 22 below 75, 25 from floor 75 on.
                var maxHpPercentToEnter = floor < 25 ? 14
                    : floor < 50 ? 20
                    : floor < 75 ? 22
                    : 25;

                // True on block positions 20–24, for example floors 20–24, 45–49 and 70–74.
                var floorInFourBlock = floor % 25;
                var inTargetHpRange = floorInFourBlock >= 20 && floorInFourBlock < 25;

                // Stricter threshold for those positions, rising to 50 above floor 75.
                var targetHpPercentToEnter = floor > 75 ? 50
                    : floor > 25 ? 30 : 20;

                var hpPercent = HpPercent(dungeon);

                // HP must be more than five points above the threshold. On floor 60 with 40
                // percent: position 10, threshold 22, 40 > 27, so true. On floor 70 with 33
                // percent: position 20, target 30, 33 > 35 fails, so false.
                var canTakeDamage = inTargetHpRange
                    ? hpPercent > targetHpPercentToEnter + 5
                    : hpPercent > maxHpPercentToEnter + 5;

                // Below floor 25 the key-farming setting lets encounter rooms be fought or opened
                // even at low HP.
                var farmingKeys = this.Settings.LegendaryDungeonFarmKeys && floor < 25;

                switch (roomType)
                {
                    // Nothing is sent here. EnsureProgress sends the fallbacks if the room stays
                    // unchanged.
                    case RoomType.Unknown:
                        this.Warn("Unknown legendary dungeon room type, will be " +
                            "handled by the progress fallback.");
                        return;

                    case RoomType.Encounter:
                    case RoomType.Generic:
                        this.HandleEncounterRoom(encounter,
                            canTakeDamage || farmingKeys, status);
                        return;

                    // Floor divided by 25, rounded down, gives the gem count expected at this
                    // point. Floor 50 needs 2 gems and floor 49 needs 1.
                    case RoomType.BossRoom:
                    case RoomType.FinalBossRoom:
                        var requiredGems = (int)(dungeon.CurrentFloor / 25);

                        // Once that many gems are active, the boss counts as beaten and the room
                        // is left instead of fought again.
                        if (dungeon.ActiveGems.Count >= requiredGems)
                        {
                            var bossLeave = new LegendaryDungeonForcedContinueCommand();
                            var bossLeaveResponse = this.account.Send(bossLeave);

                            if (bossLeaveResponse.IsError)
                            {
                                this.Error("Could not leave the boss room: " +
                                    bossLeaveResponse.ErrorString);
                                this.PauseLegendaryDungeon();
                                return;
                            }

                            this.Debug("Left the boss room (reward already obtained).");
                            return;
                        }

                        var fight = new LegendaryDungeonMonsterFightCommand();
                        var fightResponse = this.account.Send(fight);

                        if (fightResponse.IsError)
                        {
                            this.Error("Could not fight the boss: " +
                                fightResponse.ErrorString);
                            this.PauseLegendaryDungeon();
                            return;
                        }

                        this.Info("Fighting the boss.");
                        return;

                    // Empty rooms are passed with a forced continue.
                    case RoomType.Empty:
                        this.HandleEmptyRoom();
                        return;

                    // These rooms are always activated, whatever the HP.
                    case RoomType.FountainOfLife:
                    case RoomType.HoleInTheFloor:
                    case RoomType.PileOfRocks:
                    case RoomType.TheFloorIsLava:
                    case RoomType.DungeonNarrator:
                    case RoomType.FloodedRoom:
                    case RoomType.UnlockedSarcophagus:
                    case RoomType.PileOfWood:
                    case RoomType.SoulBath:
                    case RoomType.ArcaneSplintersCave:
                    case RoomType.Armory:
                        this.HandleGoodRoom(roomType);
                        return;

                    // Damage rooms are activated only at 80 percent HP or less, and then when HP
                    // is below 30 or damage is affordable. At 90 percent they are skipped; at 25
                    // percent they are taken.
                    case RoomType.UndeadFiend:
                    case RoomType.Valaraukar:
                    case RoomType.WheelOfFortune:
                    case RoomType.BetaRoom:
                    case RoomType.FlyingTube:
                    case RoomType.RainbowRoom:
                    case RoomType.PigRoom:
                    case RoomType.MonsterCat1:
                    case RoomType.MonsterCat2:
                        var shouldTakeDamage = hpPercent <= 80 && (hpPercent < 30
                            || canTakeDamage);
                        this.HandleDamageRoom(roomType, shouldTakeDamage);
                        return;

                    // Buys the best affordable blessing, then leaves.
                    case RoomType.KeyMasterShop:
                        this.HandleBlessingShop(dungeon);
                        return;

                    case RoomType.SpiderWeb:
                        this.InteractWithSpiderRoom();
                        return;

                    // Buys a curse only when damage is affordable, then leaves.
                    case RoomType.KeyToFailureShop:
                        this.HandleCurseShop(dungeon, canTakeDamage);
                        return;

                    // These rooms give an item, so they need a free bag slot first.
                    case RoomType.WishingWell:
                    case RoomType.Sewers:
                    case RoomType.LockerRoom:
                    case RoomType.AuctionHouse:
                        this.HandleItemRoom(roomType);
                        return;

                    case RoomType.RockPaperScissors:
                        this.HandleRpsRoom(canTakeDamage);
                        return;
                }

                // A room type with no case above sends nothing, and the progress check deals with
                // it.
                return;
        }
    }

    /// <summary>
    /// Acts on the encounter type and stage in an encounter or generic room. canTakeDamage already
    /// includes key farming, and it decides between fighting and escaping, or between opening and
    /// leaving.
    /// </summary>
    private void HandleEncounterRoom(
        RoomEncounter encounter,
        bool canTakeDamage,
        RoomStatus status)
    {
        this.Debug($"Encounter in the legendary dungeon room: {encounter.Type} " +
            $"(status: {status}).");

        switch (encounter.Type)
        {
            // Chests of these kinds are always opened, with no HP check.
            case RoomEncounterType.BronzeChest:
            case RoomEncounterType.SilverChest:
            case RoomEncounterType.EpicChest:
            case RoomEncounterType.PrizeChest:
            case RoomEncounterType.SatedChest:
                var collect = new LegendaryDungeonEncounterInteractCommand();
                var collectResponse = this.account.Send(collect);

                if (collectResponse.IsError)
                {
                    this.Error($"Could not collect the reward ({encounter.Type}): " +
                        collectResponse.ErrorString);
                    this.PauseLegendaryDungeon();
                    return;
                }

                this.Info($"Collected the reward ({encounter.Type}).");
                return;

            case RoomEncounterType.Monster:
                this.Info($"Monster encounter in the legendary dungeon room " +
                    $"(id: {encounter.MonsterId}, status: {status}).");

                // Fights when damage is affordable and then calls update() on the account.
                // Otherwise it escapes with the monster escape command.
                if (canTakeDamage)
                {
                    var fight = new LegendaryDungeonMonsterFightCommand();
                    var fightResponse = this.account.Send(fight);

                    if (fightResponse.IsError)
                    {
                        this.Error("Could not fight the monster: " +
                            fightResponse.ErrorString);
                        this.PauseLegendaryDungeon();
                        return;
                    }

                    this.Info("Fighting the monster.");
                    this.account.update();
                }
                else
                {
                    var escape = new LegendaryDungeonMonsterEscapeCommand();
                    var escapeResponse = this.account.Send(escape);

                    if (escapeResponse.IsError)
                    {
                        this.Error("Could not escape from the monster: " +
                            escapeResponse.ErrorString);
                        this.PauseLegendaryDungeon();
                        return;
                    }

                    this.Info("Escaped from the monster.");
                }

                return;

            // On entry these encounters are either interacted with or left, depending on
            // affordable damage.
            case RoomEncounterType.Barrel when status == RoomStatus.Entered:
            case RoomEncounterType.SacrificialChest when status == RoomStatus.Entered:
            case RoomEncounterType.CurseChest when status == RoomStatus.Entered:
            case RoomEncounterType.Fiend when status == RoomStatus.Entered:
            case RoomEncounterType.MimicChest when status == RoomStatus.Entered:
                this.HandleEncounterInteraction(encounter, canTakeDamage);
                return;

            // After the interaction, Fiend and MimicChest become fights, which are either fought
            // or escaped.
            case RoomEncounterType.Fiend when status == RoomStatus.Interacted:
            case RoomEncounterType.MimicChest when status == RoomStatus.Interacted:
                this.HandleEncounterFight(encounter, canTakeDamage);
                return;

            // Only logged. The fallback in EnsureProgress takes over if the room stays the same.
            case RoomEncounterType.Unknown:
                this.Warn("Unknown encounter in the legendary dungeon room, will be " +
                    "handled by the progress fallback.");
                return;

            // Other types and stages are only logged, for example a Barrel in the Interacted
            // stage.
            default:
                this.Warn($"Unhandled encounter in the legendary dungeon room " +
                    $"({encounter.Type}, status: {status}).");
                return;
        }
    }

    /// <summary>
    /// Without affordable damage it leaves the encounter with the encounter leave command.
    /// Otherwise it interacts. Any command error pauses the tasker.
    /// </summary>
    private void HandleEncounterInteraction(RoomEncounter encounter, bool canTakeDamage)
    {
        if (!canTakeDamage)
        {
            var leave = new LegendaryDungeonEncounterLeaveCommand();
            var leaveResponse = this.account.Send(leave);

            if (leaveResponse.IsError)
            {
                this.Error($"Could not leave the encounter ({encounter.Type}): " +
                    leaveResponse.ErrorString);
                this.PauseLegendaryDungeon();
                return;
            }

            this.Info($"Left the encounter room without taking damage " +
                $"({encounter.Type}).");

            return;
        }

        var interact = new LegendaryDungeonEncounterInteractCommand();
        var interactResponse = this.account.Send(interact);

        if (interactResponse.IsError)
        {
            this.Error($"Could not interact with the encounter ({encounter.Type}): " +
                interactResponse.ErrorString);
            this.PauseLegendaryDungeon();
            return;
        }

        this.Info($"Interacted with the encounter ({encounter.Type}).");
    }

    /// <summary>
    /// Without affordable damage it uses the encounter escape command, not the monster escape
    /// command. Otherwise it fights with the monster fight command. Any command error pauses the
    /// tasker.
    /// </summary>
    private void HandleEncounterFight(RoomEncounter encounter, bool canTakeDamage)
    {
        if (!canTakeDamage)
        {
            var escape = new LegendaryDungeonEncounterEscapeCommand();
            var escapeResponse = this.account.Send(escape);

            if (escapeResponse.IsError)
            {
                this.Error($"Could not escape from the fight ({encounter.Type}): " +
                    escapeResponse.ErrorString);
                this.PauseLegendaryDungeon();
                return;
            }

            this.Info($"Escaped from the fight ({encounter.Type}).");
            return;
        }

        var fight = new LegendaryDungeonMonsterFightCommand();
        var fightResponse = this.account.Send(fight);

        if (fightResponse.IsError)
        {
            this.Error($"Could not fight the encounter ({encounter.Type}): " +
                fightResponse.ErrorString);
            this.PauseLegendaryDungeon();
            return;
        }

        this.Info($"Fighting the encounter ({encounter.Type}).");
    }

    /// <summary>
    /// Passes the empty room with a forced continue and pauses if the server returns an error.
    /// </summary>
    private void HandleEmptyRoom()
    {
        var leave = new LegendaryDungeonForcedContinueCommand();
        var response = this.account.Send(leave);

        if (response.IsError)
        {
            this.Error("Could not leave the empty room: " + response.ErrorString);
            this.PauseLegendaryDungeon();
            return;
        }

        this.Debug("Left the empty room.");
    }

    /// <summary>
    /// Activates the room with the room interact command. Callers reach this only for beneficial
    /// room types, regardless of HP.
    /// </summary>
    private void HandleGoodRoom(RoomType roomType)
    {
        var interact = new LegendaryDungeonRoomInteractCommand();
        var response = this.account.Send(interact);

        if (response.IsError)
        {
            this.Error($"Could not interact with the room ({roomType}): " +
                response.ErrorString);
            this.PauseLegendaryDungeon();
            return;
        }

        this.Info($"Activated the room bonus ({roomType}).");
    }

    /// <summary>
    /// Collects an item room's item with the room interact command once the bag has a free slot.
    /// Otherwise it leaves the room.
    /// </summary>
    private void HandleItemRoom(RoomType roomType)
    {
        // MakeFreeSlot returns a nullable slot. No value means no room in the bag, so interacting
        // would produce an item with nowhere to go.
        if (!this.account.Bag.MakeFreeSlot().HasValue)
        {
            this.Warn($"No free inventory slot for the legendary dungeon item room " +
                $"({roomType}).");

            var leave = new LegendaryDungeonRoomLeaveCommand();
            var leaveResponse = this.account.Send(leave);

            if (leaveResponse.IsError)
            {
                this.Error($"Could not leave the room ({roomType}): " +
                    leaveResponse.ErrorString);
                this.PauseLegendaryDungeon();
            }

            return;
        }

        // A successful collection is not logged. Only a failure logs and pauses.
        var interact = new LegendaryDungeonRoomInteractCommand();
        var interactResponse = this.account.Send(interact);

        if (interactResponse.IsError)
        {
            this.Error($"Could not collect the item ({roomType}): " +
                interactResponse.ErrorString);
            this.PauseLegendaryDungeon();
        }
    }

    /// <summary>
    /// Plays one round with a uniformly random move when damage is affordable. Otherwise it leaves
    /// the room.
    /// </summary>
    private void HandleRpsRoom(bool canTakeDamage)
    {
        if (canTakeDamage)
        {
            var moves = new[] { RPSChoice.Paper, RPSChoice.Rock, RPSChoice.Scissors };
            var choice = moves[Random.Shared.Next(moves.Length)];
            var play = new LegendaryDungeonPlayRpsCommand(choice);
            var response = this.account.Send(play);

            if (response.IsError)
            {
                this.Error("Could not play rock-paper-scissors: " + response.ErrorString);
                this.PauseLegendaryDungeon();
                return;
            }

            this.Info($"Playing rock-paper-scissors ({choice}).");
            return;
        }

        var leave = new LegendaryDungeonRoomLeaveCommand();
        var leaveResponse = this.account.Send(leave);

        if (leaveResponse.IsError)
        {
            this.Error("Could not leave the rock-paper-scissors room: " +
                leaveResponse.ErrorString);
            this.PauseLegendaryDungeon();
            return;
        }

        this.Info("Skipping rock-paper-scissors.");
    }

    /// <summary>
    /// Pauses the tasker for between 900 and 1799 seconds (Random.Next excludes 1800) and logs the
    /// resume time from the resource string.
    /// </summary>
    private void PauseLegendaryDungeon()
    {
        var until = DateTime.Now.AddSeconds(Random.Shared.Next(900, 1800));
        this.NextLegendaryDungeonCheck = until;
        this.DebugFmt(Resources.LegendaryDungeonPausedUntil, until);
    }

    /// <summary>
    /// Looks only at the first merchant offer. It buys it when damage is affordable, then leaves
    /// the shop. A failed buy pauses and skips the leave.
    /// </summary>
    private void HandleCurseShop(LegendaryDungeon dungeon, bool canTakeDamage)
    {
        // No offers gives null, and the code goes straight to leaving.
        var offer = dungeon.MerchantOffers.FirstOrDefault();

        if (offer != null && canTakeDamage)
        {
            var buy = new LegendaryDungeonBuyCurseCommand(offer.Typ, offer.Keys);
            var buyResponse = this.account.Send(buy);

            if (buyResponse.IsError)
            {
                this.Error($"Could not buy the curse ({offer.Typ}): " +
                    buyResponse.ErrorString);
                this.PauseLegendaryDungeon();
                return;
            }

            this.Info($"Bought the curse ({offer.Typ}).");
        }

        var leave = new LegendaryDungeonRoomLeaveCommand();
        var leaveResponse = this.account.Send(leave);

        if (leaveResponse.IsError)
        {
            this.Error("Could not leave the curse shop: " + leaveResponse.ErrorString);
            this.PauseLegendaryDungeon();
            return;
        }

        this.Info("Left the curse shop.");
    }

    /// <summary>
    /// Always leaves the spider room and never interacts with it.
    /// </summary>
    private void InteractWithSpiderRoom()
    {
        var leave = new LegendaryDungeonRoomLeaveCommand();
        var response = this.account.Send(leave);

        if (response.IsError)
        {
            this.Error("Could not leave the spider room: " + response.ErrorString);
            // Sets its own 600–1799 second pause here instead of calling PauseLegendaryDungeon, so
            // no paused-until message is logged.
            this.NextLegendaryDungeonCheck = DateTime.Now.AddSeconds(Random.Shared.Next(600, 1800));
            return;
        }

        this.Info("Left the spider room.");
    }

    /// <summary>
    /// Sends the room interact command when the room should be taken and the room leave command
    /// otherwise. The log message then reports which one was done.
    /// </summary>
    private void HandleDamageRoom(RoomType roomType, bool shouldTakeFights)
    {
        ICommand arg = shouldTakeFights ? new LegendaryDungeonRoomInteractCommand() : new LegendaryDungeonRoomLeaveCommand();

        var response = this.account.Send(arg);

        if (response.IsError)
        {
            this.Error($"Could not interact with the room ({roomType}): " +
                response.ErrorString);
            this.PauseLegendaryDungeon();
            return;
        }

        if (shouldTakeFights)
        {
            this.Info($"Activated the room bonus ({roomType}).");
            return;
        }

        this.Info($"Skipped the damaging room ({roomType}).");
    }

    /// <summary>
    /// Buys the highest-scoring offer the current keys can pay for, then leaves the shop. A failed
    /// buy pauses and skips the leave.
    /// </summary>
    private void HandleBlessingShop(LegendaryDungeon dungeon)
    {
        // Offers costing more keys than the dungeon holds are dropped before scoring.
        var offers = dungeon.MerchantOffers
            .Where(a => a.Keys <= dungeon.Keys)
            .ToList();

        var lowHpEntry = this.Settings.LegendaryDungeonLowHpEntry;
        var hpPercent = HpPercent(dungeon);
        var keys = dungeon.Keys;
        // The score starts at int.MinValue and the comparison is strict. Any scored offer, even
        // one of -1 for an unlisted type, therefore beats the start value. On a tie, the earlier
        // offer wins.
        MerchantOffer? best = null;
        var bestScore = int.MinValue;

        foreach (var offer in offers)
        {
            var score = ScoreBlessing(offer.Typ, offer.MaxUses, offer.Strength, (uint)hpPercent, keys, lowHpEntry);

            if (score > bestScore)
            {
                bestScore = score;
                best = offer;
            }
        }

        // No affordable offers leaves best null. The shop is then left without buying.
        if (best != null)
        {
            var buy = new LegendaryDungeonBuyBlessingCommand(best.Typ, best.Keys);
            var buyResponse = this.account.Send(buy);

            if (buyResponse.IsError)
            {
                this.Error($"Could not buy the blessing ({best.Typ}): " +
                    buyResponse.ErrorString);
                this.PauseLegendaryDungeon();
                return;
            }

            this.Info($"Bought the blessing ({best.Typ}).");
        }

        var leave = new LegendaryDungeonRoomLeaveCommand();
        var leaveResponse = this.account.Send(leave);

        if (leaveResponse.IsError)
        {
            this.Error("Could not leave the blessing shop: " +
                leaveResponse.ErrorString);
            this.PauseLegendaryDungeon();
            return;
        }

        this.Info("Left the blessing shop.");
    }

    /// <summary>
    /// Scores every door with ScoreDoor and sends the index and type of the best one. It logs the
    /// choice and pauses if the server rejects it.
    /// </summary>
    private void PickDoor(Door[] doors, uint keys, uint floor, long hpPercent)
    {
        // Builds the log summary, for example "GoldenDoor, Monster1 (trap)", with the trap value
        // in parentheses.
        var description = string.Join(", ", doors.Select(d => d.Trap.HasValue
            ? $"{d.Typ} ({d.Trap})"
            : $"{d.Typ}"));

        this.Info($"Legendary dungeon door selection (floor: {floor}, keys: {keys}, " +
            $"hp: {hpPercent}%, doors: {description}).");

        var bestIndex = -1;
        var bestScore = int.MinValue;

        for (var index = 0; index < doors.Length; index++)
        {
            var score = ScoreDoor(doors[index], keys, floor, hpPercent);

            // The comparison is strict, so the lowest index wins a tie. A door scoring
            // int.MinValue can never be chosen.
            if (score > bestScore)
            {
                bestScore = score;
                bestIndex = index;
            }
        }

        // Reached when every door scored int.MinValue, or the array is empty. No door is picked
        // this call.
        if (bestIndex < 0)
        {
            return;
        }

        var selectedDoor = doors[bestIndex];
        var command = new LegendaryDungeonPickDoorCommand(bestIndex, selectedDoor.Typ);
        var response = this.account.Send(command);

        if (response.IsError)
        {
            this.Error($"Could not pick the door ({selectedDoor.Typ}): " +
                response.ErrorString);
            this.PauseLegendaryDungeon();
            return;
        }

        this.Info($"Picked door {bestIndex + 1} ({selectedDoor.Typ}).");
    }

    /// <summary>
    /// Ranks a door from a base score by type, plus bonuses for element doors in the first 25
    /// floors of each 100, mystery doors and locked doors at low HP, and a penalty for traps.
    /// int.MinValue marks a door that cannot be used.
    /// </summary>
    internal static int ScoreDoor(Door door, uint keys, uint floor, long hpPercent)
    {
        // Floors left before the next multiple of 100. Floor 130 gives 70.
        var remainingFloorsInCurrentWorld = 100 - (int)(floor % 100);

        // Keys count as enough when twice the key count covers the floors left. With floor 130 and
        // 40 keys, 80 >= 70 is true, so a locked door scores 1550 instead of 1350.
        var hasEnoughKeysForTimeTravel = keys > 0
            && ((uint)(keys * 2) >= remainingFloorsInCurrentWorld);

        int doorTypeScore;

        switch (door.Typ)
        {
            // Boss doors outrank everything, even with the trap penalty.
            case DoorType.Boss1:
            case DoorType.Boss2:
                doorTypeScore = 9999;
                break;
            // Epic doors need more than one key. With fewer, the door falls to the default and
            // cannot be picked.
            case DoorType.EpicDoor when keys > 1:
                doorTypeScore = 2100;
                break;
            case DoorType.GoldenDoor:
                doorTypeScore = 2000;
                break;
            case DoorType.KeyMasterShop:
                doorTypeScore = 1800;
                break;
            case DoorType.BlessingDoor:
                doorTypeScore = 1700;
                break;
            case DoorType.Wheel:
                doorTypeScore = 1600;
                break;
            case DoorType.OpenDoor:
                doorTypeScore = 1500;
                break;
            case DoorType.TrialRoomExit:
                doorTypeScore = 1450;
                break;
            case DoorType.Wood:
            case DoorType.Stone:
            case DoorType.Souls:
            case DoorType.Metal:
            case DoorType.Arcane:
            case DoorType.QuicksandGlasses:
                doorTypeScore = 1420;
                break;
            case DoorType.Monster1:
                doorTypeScore = 1400;
                break;
            case DoorType.Monster2:
                doorTypeScore = 1390;
                break;
            case DoorType.Monster3:
                doorTypeScore = 1380;
                break;
            case DoorType.TrialRoom1:
            case DoorType.TrialRoom2:
            case DoorType.TrialRoom3:
            case DoorType.TrialRoom4:
            case DoorType.TrialRoom5:
                doorTypeScore = 1350;
                break;
            case DoorType.MysteryDoor:
                doorTypeScore = 1300;
                break;
            // A locked door without keys, or a double-locked door with fewer than two keys, falls
            // to the default and scores int.MinValue.
            case DoorType.LockedDoor when keys > 0:
                doorTypeScore = hasEnoughKeysForTimeTravel ? 1550 : 1350;
                break;
            case DoorType.DoubleLockedDoor when keys > 1:
                doorTypeScore = hasEnoughKeysForTimeTravel ? 1540 : 1340;
                break;
            case DoorType.SacrificialDoor:
                doorTypeScore = 100;
                break;
            case DoorType.CursedDoor:
                doorTypeScore = 50;
                break;
            case DoorType.Unknown:
                doorTypeScore = 0;
                break;
            // Any type not listed scores int.MinValue, so PickDoor never selects it.
            default:
                doorTypeScore = int.MinValue;
                break;
        }

        var score = doorTypeScore;

        // The `or` patterns bind inside `is`, so this reads as floor position below 25 and one of
        // the five element doors. An element door on floor 110 scores 1420 + 500 = 1920.
        var isWorldOne = floor % 100 < 25
            && door.Typ is DoorType.Wood
            or DoorType.Stone
            or DoorType.Souls
            or DoorType.Metal
            or DoorType.Arcane;

        if (isWorldOne)
        {
            score += 500;
        }

        // Mystery doors score 1300 + 250 = 1550, level with a locked door when the keys are
        // enough.
        if (door.Typ is DoorType.MysteryDoor)
        {
            score += 250;
        }

        // Below 30 percent HP, locked and double-locked doors get 200 extra.
        var lowHpEntryActive = hpPercent < 30;

        var inKeyFarmingWorldOne = lowHpEntryActive
            && door.Typ is DoorType.LockedDoor
            or DoorType.DoubleLockedDoor;

        if (inKeyFarmingWorldOne)
        {
            score += 200;
        }

        // Trapped doors lose 400. Unusable doors are excluded, so subtracting from int.MinValue
        // cannot wrap it around to a large positive score.
        if (door.Trap != null && doorTypeScore != int.MinValue)
        {
            score -= 400;
        }

        return score;
    }

    /// <summary>
    /// Fixed rank for each gem type. With the low-HP setting, GreasyHealingStone rises from 50 to
    /// 95. Unlisted types score 0, and two types score below zero.
    /// </summary>
    internal static int ScoreGem(GemOfFateType typ, bool isLowHpStrat)
    {
        return typ switch
        {
            GemOfFateType.SoulOfTheRabbit => 100,
            GemOfFateType.GreasyHealingStone => isLowHpStrat ? 95 : 50,
            GemOfFateType.EmeraldOfTheExplorer => 90,
            GemOfFateType.PendantOfTheKeyMaster => 85,
            GemOfFateType.SpyingGem => 80,
            GemOfFateType.EyeOfTheBull => 75,
            GemOfFateType.BoulderOfGreed => 70,
            GemOfFateType.HopeOfTheThirstyOne => 65,
            GemOfFateType.DiamondOfTheTimetraveler => 60,
            GemOfFateType.CrownJewelOfTheDevil => 55,
            GemOfFateType.TreasureOfTheHero => 50,
            GemOfFateType.PearlOfTheMasochist => 45,
            GemOfFateType.BoulderOfTheGambler => 40,
            GemOfFateType.KidneyStoneOfDetermination => 35,
            GemOfFateType.ErraticBoulderOfTheHip => 30,
            GemOfFateType.SaphireOfTheMisadventurer => 25,
            GemOfFateType.OldSacrificialStone => 20,
            GemOfFateType.BloodDropOfSacrifice => 15,
            GemOfFateType.CursedMoonstone => 10,
            GemOfFateType.CursedPearl => 5,
            GemOfFateType.RustyHealingStone => 1,
            GemOfFateType.PebbleOfDeceit => -10,
            GemOfFateType.LodeStone => -20,
            _ => 0,
        };
    }

    /// <summary>
    /// Combines a type rank with the offer's strength and uses. The type rank dominates, because it
    /// is multiplied by 1000.
    /// </summary>
    internal static int ScoreBlessing(DungeonEffectType typ, uint maxUses, uint strength, uint hpPercent, uint keys, bool isLowHpStrat)
    {
        // ElixirOfLife ranks high with the low-HP setting or below 50 percent HP. KeyMoment ranks
        // high with fewer than 5 keys.
        var baseScore = typ switch
        {
            DungeonEffectType.RoadToRecovery => 100,
            DungeonEffectType.ElixirOfLife => isLowHpStrat || hpPercent < 50 ? 95 : 40,
            DungeonEffectType.KeyMoment => keys < 5 ? 90 : 50,
            DungeonEffectType.OneHitWonder => 85,
            DungeonEffectType.LockPick => 80,
            DungeonEffectType.DisarmTraps => 70,
            DungeonEffectType.EscapeAssistant => 60,
            DungeonEffectType.Raider => 20,
            _ => -1,
        };

        // Unlisted types return -1 without the strength and uses terms.
        if (baseScore < 0)
        {
            return baseScore;
        }

        // LockPick with strength 3 and 2 uses gives 80000 + 30 + 10 = 80040.
        return (baseScore * 1000) + ((int)strength * 10) + ((int)maxUses * 5);
    }

    /// <summary>
    /// Picks the highest-scoring gem of a known type and sends it. Score ties go to the first gem
    /// in the list.
    /// </summary>
    private void PickGemOfFate(List<GemOfFate> availableGems)
    {
        var lowHpEntry = this.Settings.LegendaryDungeonLowHpEntry;

        GemOfFate? selected = null;
        var selectedScore = int.MinValue;

        foreach (GemOfFate gem in availableGems)
        {
            // Unknown gems are never picked, even when they are the only ones offered.
            if (gem.Typ == GemOfFateType.Unknown)
            {
                continue;
            }

            var gemScore = ScoreGem(gem.Typ, lowHpEntry);

            // Starting at int.MinValue means negatively scored gems are still chosen when nothing
            // better is offered.
            if (gemScore > selectedScore)
            {
                selectedScore = gemScore;
                selected = gem;
            }
        }

        // Every offered gem was Unknown.
        if (selected == null)
        {
            this.Warn("No usable gem of fate available.");
            this.PauseLegendaryDungeon();
            return;
        }

        var command = new LegendaryDungeonPickGemCommand(selected.Typ);
        var response = this.account.Send(command);

        // A failed pick is logged without a pause, so the next call is not delayed.
        if (response.IsError)
        {
            this.Error("Could not pick the gem of fate: " + response.ErrorString);
            return;
        }

        this.Info($"Picked the gem of fate ({selected.Typ}).");
    }

    /// <summary>
    /// Moves the first pending item into a free bag slot and then calls update() on the account.
    /// Without a free slot, it pauses instead.
    /// </summary>
    private void TakeItem(List<Item> items)
    {
        if (items.Count == 0)
        {
            this.Warn("No item to take in the legendary dungeon.");
            return;
        }

        var item = items[0];
        var bagPosition = this.account.Bag.MakeFreeSlot();

        if (!bagPosition.HasValue)
        {
            this.Warn("No free inventory slot for the legendary dungeon item.");
            this.PauseLegendaryDungeon();
            return;
        }

        // The first argument is 0, which matches taking items[0].
        var takeCommand = new LegendaryDungeonTakeItemCommand(0, bagPosition.Value, item);
        var takeResponse = this.account.Send(takeCommand);

        if (takeResponse.IsError)
        {
            this.Error("Could not take the legendary dungeon item: " +
                takeResponse.ErrorString);
            this.PauseLegendaryDungeon();
            return;
        }

        this.Info("Took the legendary dungeon item.");
        this.account.update();
    }

    /// <summary>
    /// Sends the enter command for the theme number. The theme is mapped to the enum name only for
    /// the log message.
    /// </summary>
    private void EnterDungeon(long theme)
    {
        var command = new LegendaryDungeonEnterCommand(theme);
        var response = this.account.Send(command);

        if (response.IsError)
        {
            this.Error($"Could not enter the legendary dungeon ({theme}): " +
                response.ErrorString);
            this.PauseLegendaryDungeon();
            return;
        }

        // Enum.IsDefined is checked against the value cast to int. Numbers outside the enum log as
        // Unknown.
        var themeType = Enum.IsDefined(typeof(LegendaryDungeonEventTheme), (int)theme)
            ? (LegendaryDungeonEventTheme)(int)theme
            : LegendaryDungeonEventTheme.Unknown;

        this.Info($"Entered the legendary dungeon ({themeType}).");
    }

    /// <summary>
    /// Whole-number HP percent from the dungeon's current and maximum HP.
    /// </summary>
    private static long HpPercent(LegendaryDungeon dungeon)
    {
        // A maximum of zero or less counts as full HP, so the division below never divides by
        // zero.
        if (dungeon.MaxHp <= 0)
        {
            return 100;
        }

        // Integer division rounds down. 37 of 120 HP gives 3700 / 120 = 30.
        return (dungeon.CurrentHp * 100) / dungeon.MaxHp;
    }
}
