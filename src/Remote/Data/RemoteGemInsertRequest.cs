/*
 * Carries the arguments for socketing one bag gem: its bag position, the worn item's slot and,
 * optionally, the wearing companion, the last two as text.
 */
namespace TorleLix.Remote.Data
{
    public class RemoteGemInsertRequest : RemoteBaseClass
    {
        /// <summary>
        /// Defaults to -1, below every 0-based position.
        /// </summary>
        [Comment("0-based bag position of the gem")]
        [DataMember(false)]
        public int Position { get; set; } = -1;
        [Comment("the worn item to socket the gem into, e.g. Weapon or Ring. Names and numbers both work")]
        [DataMember(false)]
        public string Slot { get; set; } = "";

        public RemoteGemInsertRequest() : base("RemoteGemInsertRequest")
        {
        }

        [Comment("companion wearing the item (Warrior, Mage or Scout), empty or missing for the character. Names and numbers both work")]
        [DataMember(false)]
        public string Companion { get; set; }
    }
}
