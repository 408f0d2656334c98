/*
 * Parameterless record passing WorldBossEventPoll with an empty argument and no fields.
 */
namespace TorleLix.Common;

public sealed record WorldBossUpdateCommand() : Command("WorldBossEventPoll", "");
