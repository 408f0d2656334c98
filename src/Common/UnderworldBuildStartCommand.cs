/*
 * Immutable command record for an underworld building type; WithMush defaults to 0, and
 * KindCode(BType) makes its base code depend on the building type.
 */
namespace TorleLix.Common;
public sealed record class UnderworldBuildStartCommand(UnderworldBuildingType BType, int WithMush = 0) : Command(KindCode(BType));
