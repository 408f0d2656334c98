/*
 * Wraps an enum value so it converts implicitly to and from the bare enum. Equality and hashing
 * follow the wrapped value, so a wrapper equals another wrapper or a bare value of the same
 * member, and ToString gives the member name.
 */
using System;

namespace TorleLix.Common
{
    public sealed class LocalizedEnum<T> where T : struct, Enum
    {
        private readonly T _type;
        public LocalizedEnum(T t)
        {
            _type = t;
        }

        public override bool Equals(object obj)
        {
            if (obj is LocalizedEnum<T> o)
                return _type.Equals(o._type);

            if (obj is T t)
                return _type.Equals(t);

            return false;
        }

        public T GetEnum()
        {
            return _type;
        }

        public override int GetHashCode()
        {
            return _type.GetHashCode();
        }

        public override string ToString()
        {
            return _type.ToString();
        }

        public static implicit operator T(LocalizedEnum<T> v)
        {
            return v._type;
        }

        public static implicit operator LocalizedEnum<T>(T t)
        {
            return new LocalizedEnum<T>(t);
        }
    }
}
