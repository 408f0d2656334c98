/*
 * Pet dungeon fight command pairing a dungeon level with a Pet; the constructor fills both, and
 * Deconstruct returns them in that order.
 */
namespace TorleLix.Common;

public sealed record PetDungeonFightCommand : Command
{
    public PetDungeonFightCommand(int dungeonLevel, Pet pet) => (DungeonLevel, Pet) = (dungeonLevel, pet);

    public int DungeonLevel { get; init; }

    public Pet Pet { get; init; }

    public void Deconstruct(out int DungeonLevel, out Pet Pet)
    {
        DungeonLevel = this.DungeonLevel;
        Pet = this.Pet;
    }
}
