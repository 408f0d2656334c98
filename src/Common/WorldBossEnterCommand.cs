/*
 * Parameterless record passing the name WorldBossEnter and an empty argument.
 */
namespace TorleLix.Common;

public sealed record WorldBossEnterCommand() : Command("WorldBossEnter", "");
