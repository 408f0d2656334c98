/*
 * Upgrade kinds numbered from 1; Unknown, value 0, is the default.
 */
namespace TorleLix.Common;

public enum WorldBossCatapultUpgradeType
{
    Unknown = 0,
    Motor = 1,
    Thread = 2,
    AimingDevice = 3,
    Bowl = 4
}
