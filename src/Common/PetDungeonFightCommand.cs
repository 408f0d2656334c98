namespace TorleLix.Common;

/// <summary>
/// With no constructor, both values keep their defaults unless set in an initializer.
/// </summary>
public sealed record PetDungeonFightCommand : Command
{
    public int DungeonLevel { get; init; }

    public Pet Pet { get; init; }

    public void Deconstruct(out int DungeonLevel, out Pet Pet)
    {
        DungeonLevel = this.DungeonLevel;
        Pet = this.Pet;
    }
}
