namespace TorleLix.Common;

/// <summary>
/// A pet egg, nest or fruit; the record's model tells which: 1-5 eggs, 6 the nest, 7 and up fruits.
/// </summary>
public class PetItem : Item
{
    public const int NestModel = 6;

    public PetItem(long[] data) : base(data)
    {
    }

    public bool IsEgg => Position == ItemType.PetEgg;
    public bool IsNest => !IsEgg && OrigModel == NestModel;
    public bool IsFood => !IsEgg && OrigModel > NestModel;
}
