namespace TorleLix.Common
{
    /// <summary>
    /// Position and HasSocket are read-only through this interface; callers can change only the
    /// Enchantment and the planted gem, through changeGem.
    /// </summary>
    public interface IItem
    {
        // Summary:
        //   The slot type of the Item
        //
        // Value:
        //   ItemType of the item
        ItemType Position { get; }

        // Summary:
        //   Used to determine if the item is capable of having a gem placed in it
        //
        // Value:
        //   True/False depending on if the item has a socket
        bool HasSocket { get; }

        // Summary:
        //   The Enchantment of the Item
        //
        // Value:
        //   Enchantment of the item
        Enchantment Enchantment { get; set; }

        // Parameters:
        //   pGem: The Gem being planted
        //
        // Summary:
        //   Used to plant a gem in an item
        void changeGem(Gem pGem);

        // Summary:
        //   Used to return the Gem in an item
        //
        // Returns:
        //   The Gem that is planted in the item
        Gem getGem();

        IItem Clone(bool toZero = false);

        //Shorter formatted string
        string ToShortString();
    }
}
