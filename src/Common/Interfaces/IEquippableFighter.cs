/*
 * Extends IFighter with a simulation flag, cloning and copying, item equipping and lookup by
 * ItemType, conversion to a class-specific IFighter, and a 64-bit hash.
 */
namespace TorleLix.Common.Interfaces
{
    public interface IEquippableFighter : IFighter
    {
        bool IsSimulation { get; set; }

        IEquippableFighter Clone(bool isSimulation = false);

        void equipItem(IItem pItem, ItemType overridePosition = ItemType.None);

        IItem getIItem(ItemType position);

        /// <summary>
        /// The two overloads differ only in whether potion and pet bonus jars are passed
        /// explicitly.
        /// </summary>
        IFighter convertToClass(ClassType ct, DSkillJar PotionBoni, DSkillJar PetBoni, bool pOverride = false, double druidFactor = 1.0);
        IFighter convertToClass(ClassType ct, bool pOverride = false, double druidFactor = 1.0);

        IEquippableFighter Copy(bool isSimulation = false);

        long Get64HashCode();
    }
}
