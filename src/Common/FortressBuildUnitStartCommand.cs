/*
 * Immutable command record holding a fortress unit type and count; KindCode(BType) makes its base
 * code depend on the type.
 */
namespace TorleLix.Common;
public sealed record class FortressBuildUnitStartCommand(FortressUnitType BType, int Count) : Command(KindCode(BType));
