/*
 * Immutable command record holding one integer WithMush and handing KindCode to its Command base.
 */
namespace TorleLix.Common;
public sealed record class FortressGemStoneStartCommand(int WithMush) : Command(KindCode);
