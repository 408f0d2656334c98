/*
 * Immutable command record holding one integer WithMush; its base Command receives KindCode.
 */
namespace TorleLix.Common;
public sealed record class FortressGemStoneFinishCommand(int WithMush) : Command(KindCode);
