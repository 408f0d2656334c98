/*
 * Three modes with None first, so an unset field reads None.
 */
namespace TorleLix.Common;

public enum UnderworldAttackMode
{
    None, Suggestions, Favorized
}
