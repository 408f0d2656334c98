// Stand-in for the game server (cmd.php): the pet arena (a fight a habitat a day against the
// announced opponent, written in ownpets at the PetCollection positions), the pet dungeons, juice and the unlocking of a hatched
// pet or the nest.
using TorleLix.Common;

namespace TorleLix.Stubs;

public sealed partial class GameServer
{
    /// <summary>Arguments: opponent id, habitat (PetClass). The habitat needs a pet and no fight today;
    /// the fight is won and the next free fight is an hour away.</summary>
    private static GameAnswer? PetArenaFight(GameCharacter c, long[] n, string[] a)
    {
        var habitat = (int)n[1] - 1;
        if (n[0] != c.PetEnemy.Id || habitat is < 0 or > 4 || c.PetFightsDone[habitat] != 0
            || !c.HasPetIn(habitat))
            return GameAnswer.Error("cannot do this right now");
        if (c.PetNextFreeFight > Now) return GameAnswer.Error("need more coins");
        (c.PetFightsDone[habitat], c.PetNextFreeFight) = (1, Now + 3600);
        return GameState.Fight(c, "Pet", 0, 0, answer: GameState.Write(c));
    }

    /// <summary>Arguments: the dungeon's next monster (1 based), the pet's index, which tells the habitat. The pet has to be
    /// there and the free fight due; the fight is won and the next free fight is an hour away.</summary>
    private static GameAnswer? PetDungeonFight(GameCharacter c, long[] n, string[] a)
    {
        var habitat = (int)(n[1] - 1) / 20;
        if (n[1] is < 1 or > PetCollection.PetCount || c.Pets[n[1] - 1] == 0 || n[0] != c.PetDungeonWins[habitat] + 1)
            return GameAnswer.Error("cannot do this right now");
        if (c.NextFreePetDungeon > Now) return GameAnswer.Error("need more coins");
        (c.PetDungeonWins[habitat], c.NextFreePetDungeon) = (n[0], Now + 3600);
        return GameState.Fight(c, "Pet dungeon", 0, 0, answer: GameState.Write(c));
    }

    /// <summary>Arguments: UnlockableFeatureType, sub type, as unlockfeature offered them. A pet starts at level 1.</summary>
    private static GameAnswer? UnlockFeature(GameCharacter c, long[] n, string[] a)
    {
        if (!c.Unlockable.Remove(((int)n[0], (int)n[1]))) return GameAnswer.Error("cannot do this right now");
        if (n[0] == (long)UnlockableFeatureType.PetNest) c.PetNest = true;
        else c.Pets[n[1]] = Math.Max(c.Pets[n[1]], 1);
        return null;
    }

    /// <summary>Argument: PetClass. Once the witch has every enchantment, ten fruits of the element make a
    /// large potion in the bag (the attribute potion of the element's number).</summary>
    private static GameAnswer? ProduceJuice(GameCharacter c, long[] n, string[] a)
    {
        var all = Witch.SlotEnchantments.Values.Aggregate(0L, (s, e) => s | (long)e);
        if ((c.WitchEnchantments & all) != all || n[0] is < 1 or > 5 || c.Fruits[n[0] - 1] < 10)
            return GameAnswer.Error("cannot do this right now");
        var potion = GameItems.Empty();
        (potion[Item.RecType], potion[Item.RecModel]) = ((long)ItemType.Potion, n[0] * 10 + (long)PotionSize.Large);
        if (c.AddToBag(potion) < 0) return GameAnswer.Error("need free backpack slot");
        c.Fruits[n[0] - 1] -= 10;
        return null;
    }
}
