/*
 * Reports one socket the bot would fill with a bag gem, pairing the value socketed there now with
 * the bag gem's value so the two can be compared. The four-argument constructor sets every
 * property at once.
 */
using TorleLix.Common;
using TorleLix.Remote.Data;

namespace TorleLix.Remote.Data
{
    /// <summary>
    /// A slot the bot would socket a bag gem into.
    /// </summary>
    public class RemoteGemTarget : RemoteBaseClass
    {
        /// <summary>
        /// Leaves Companion null, which stands for the character, Slot at its default and both
        /// values at 0.
        /// </summary>
        public RemoteGemTarget() : base("RemoteGemTarget")
        {
        }

        public RemoteGemTarget(CompanionClass? companion, ItemType slot, int currentValue, int newValue) : base("RemoteGemTarget")
        {
            Companion = companion;
            Slot = slot;
            CurrentValue = currentValue;
            NewValue = newValue;
        }

        [Comment("the companion wearing the item, missing for the character")]
        [DataMember(true)]
        public CompanionClass? Companion { get; set; }
        [Comment("the worn item the gem would be socketed into")]
        [DataMember(true)]
        public ItemType Slot { get; set; }
        [Comment("value of the gem socketed there now, 0 for an empty socket. Values are adjusted to the class, like the bot compares them")]
        [DataMember(true)]
        public int CurrentValue { get; set; }
        [Comment("value of the bag gem in that socket")]
        [DataMember(true)]
        public int NewValue { get; set; }
    }
}
