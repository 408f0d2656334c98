/*
 * Choices for a full inventory; Wait is 0, so it is the enum's default value.
 */
namespace TorleLix.Common;

public enum InventoryFullHandling
{
    Wait,
    DoCityGuard,
    DoCityguardIfMirror,
    Ignore
}
