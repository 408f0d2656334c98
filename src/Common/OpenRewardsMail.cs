/*
 * Immutable command record holding a long Index and passing KindCode to Command.
 */
namespace TorleLix.Common;
public sealed record class OpenRewardsMail(long Index) : Command(KindCode);
