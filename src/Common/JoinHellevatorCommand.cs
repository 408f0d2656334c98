/*
 * Parameterless record passing the name GroupTournamentJoin and an empty argument.
 */
namespace TorleLix.Common;

public sealed record JoinHellevatorCommand() : Command("GroupTournamentJoin","");
