/*
 * Projectile kinds numbered from 1; Unknown, value 0, is the default.
 */
namespace TorleLix.Common;

public enum WorldBossProjectileType
{
    Unknown = 0,
    Impacting = 1,
    Biting = 2,
    Mangling = 3
}
