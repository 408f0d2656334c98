/*
 * Wraps a DungeonType so that ToString returns its localized name, while equality and hashing
 * follow the wrapped value. Equals also accepts a raw DungeonType, and implicit conversions in
 * both directions let the wrapper stand in wherever a DungeonType is expected.
 */
namespace TorleLix.Common
{
    /// <summary>
    /// Provides a wrapper around <see cref="DungeonType"/>
    /// which causes ToString() to return a localized name
    /// </summary>
    public class LocalizedDungeonType
    {
        private readonly DungeonType _type;
        public LocalizedDungeonType(DungeonType t)
        {
            _type = t;
        }

        public override bool Equals(object obj)
        {
            if (obj is LocalizedDungeonType)
            {
                return _type.Equals((obj as LocalizedDungeonType)!._type);
            }

            if (obj is DungeonType v)
            {
                return _type.Equals(v);
            }

            return false;
        }

        public override string ToString() => _type.ToLocalizedString();

        public override int GetHashCode() => _type.GetHashCode();

        /// <summary>
        /// Reads v's field, so a null wrapper cannot be converted.
        /// </summary>
        public static implicit operator DungeonType(LocalizedDungeonType v)
        {
            return v._type;
        }

        public static implicit operator LocalizedDungeonType(DungeonType t)
        {
            return new LocalizedDungeonType(t);
        }
    }
}
