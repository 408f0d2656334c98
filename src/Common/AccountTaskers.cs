/*
 * Holds one tasker per game feature for a single account. The constructor builds every tasker from
 * the same Account, so they all act on that shared account. The fields are readonly, so the set is
 * fixed once built, and callers reach a feature's tasker through its matching field.
 */
namespace TorleLix.Common;


public class AccountTaskers
{
    public readonly ArenaTasker Arena;
    public readonly BlacksmithTasker Blacksmith;
    public readonly CalendarTasker Calendar;
    public readonly DiceGameTasker DiceGame;
    public readonly DungeonTasker Dungeon;
    public readonly FortressTasker Fortress;
    public readonly GuildTasker Guild;
    public readonly HellevatorTasker Hellevator;
    public readonly IdleGameTasker IdleGame;
    public readonly ItemTasker Item;
    public readonly MoneySaverTasker MoneySaver;
    public readonly MountTasker Mount;
    public readonly PetTasker Pet;
    public readonly PotionTasker Potion;
    public readonly RewardTasker Reward;
    public readonly AdventureTasker Adventure;
    public readonly ToiletTasker Toilet;
    public readonly UnderworldTasker Underworld;
    public readonly WebShopTasker WebShop;
    public readonly WorldBossTasker WorldBoss;
    public readonly LegendaryDungeonTasker LegendaryDungeon;

    /// <summary>
    /// Each tasker is built here with the same account. A new feature needs both a readonly field
    /// and a construction line in this constructor, or its field stays null.
    /// </summary>
    public AccountTaskers(Account a)
    {
        Arena = new ArenaTasker(a);
        Blacksmith = new BlacksmithTasker(a);
        Calendar = new CalendarTasker(a);
        DiceGame = new DiceGameTasker(a);
        Dungeon = new DungeonTasker(a);
        Fortress = new FortressTasker(a);
        Guild = new GuildTasker(a);
        Hellevator = new HellevatorTasker(a);
        IdleGame = new IdleGameTasker(a);
        Item = new ItemTasker(a);
        MoneySaver = new MoneySaverTasker(a);
        Mount = new MountTasker(a);
        Pet = new PetTasker(a);
        Potion = new PotionTasker(a);
        Reward = new RewardTasker(a);
        Adventure = new AdventureTasker(a);
        Toilet = new ToiletTasker(a);
        Underworld = new UnderworldTasker(a);
        WebShop = new WebShopTasker(a);
        WorldBoss = new WorldBossTasker(a);
        LegendaryDungeon = new LegendaryDungeonTasker(a);
    }
}
