/*
 * Immutable command record holding a soldier count; its base Command receives KindCode.
 */
namespace TorleLix.Common;
public sealed record class FortressStartPlayerFightCommand(int SoldierCount) : Command(KindCode);
