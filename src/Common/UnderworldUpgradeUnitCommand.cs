/*
 * Immutable command record holding an underworld unit type; KindCode(UnitType) makes its base code
 * depend on that unit type.
 */
using System.Numerics;

namespace TorleLix.Common;
public sealed record class UnderworldUpgradeUnitCommand(UnderworldUnitType UnitType) : Command(KindCode(UnitType));
