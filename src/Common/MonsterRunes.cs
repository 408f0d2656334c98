/*
 * Holds a monster's elemental attack rune and its per-element resistances.
 */
using TorleLix.Common.Harp;

namespace TorleLix.Common
{

    public class MonsterRunes
    {
        public int Damage;
        public Element DamageType;
        public EnumMap<Element, int> Resistences = new EnumMap<Element, int>();
    }
}
