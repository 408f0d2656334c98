using System;

namespace TorleLix.Common
{
    /// <summary>
    /// Besides the contract, this interface owns the shared instance, so callers reach the
    /// evaluator through IItemEvaluator.Instance rather than constructing one.
    /// </summary>
    public interface IItemEvaluator
    {
        /// <summary>
        /// Lazy in its default mode builds the evaluator once, on first access, and is thread-safe,
        /// so concurrent first callers still get the same object.
        /// </summary>
        private static readonly Lazy<IItemEvaluator> _instance =
            new(() =>
            {
                return new ItemEvaluator();
            });

        // Summary:
        //   Method used to compare two items and decide if we should change from item Old to item A in our calculations
        //
        // Parameters:
        //   p - The character wearing the current items
        //
        //   i - The item that is dropped by a monster and being evaluated
        //
        //   old - optional item to compare against. Only relevant to Food items as replacements slots for food are calculated differently
        //
        // Returns:
        //   True if we want to use the item to replace it
        bool IsUsefulFor(IEquippable p, Item i, Settings settings, Item old = null);

        // Summary:
        //   Method used to sum all of the modifiers for a specific Item
        //
        // Parameters:
        //   i - The item being evaluated
        //
        // Returns:
        //   A value that is a sum of all modifiers for the Item 
        double CheckItemBoost(IEquippable p, Item i, ItemType position = ItemType.None, bool checkAllPossibleSlots = false);

        // Parameters:
        //   item - The item being evaluated
        //   gems - A list of working gems with their associated bag slot
        //
        // Summary:
        //   Returns the BagPosition of the most beneficial gem in a passed collection
        (BagPosition bagPosition, Gem gem)? GetBestGemFor(IEquippable equippable, Item item, System.Collections.Generic.List<(BagPosition, Gem)> gems);
        
        int GetGemValueForClass(ClassType classType, Gem gem);

        // Parameters:
        //   equippable - The current character
        //   item - The item being evaluated for type
        //
        // Summary:
        //   Returns whether the item can be equipped based on type
        bool CanEquipItem(IEquippable equippable, Item item);

        // Parameters:
        //   equippable: The character equipping an item
        //   itemToEquip: The item to equip
        //   overridePosition: Override the automatic detection of the slot for the item
        void EquipItem(IEquippable equippable, IItem itemToEquip, ItemType overridePosition = ItemType.None);

        // Parameters:
        //   equippable: The character removing an item
        //   position: The slot of the item to remove
        void DeleteItem(IEquippable equippable, ItemType position);

        /// <summary>
        /// Every read returns that one instance and nothing here replaces it, so any state the
        /// evaluator holds is shared by all callers.
        /// </summary>
        static IItemEvaluator Instance => _instance.Value;
    }
}
