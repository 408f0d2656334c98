/*
 * Declares an empty attribute type with no members or usage restrictions.
 */
using System;

namespace TorleLix.Common
{
    public class SensitiveUserDataAttribute : Attribute
    {
    }
}
