namespace TorleLix.Common;

/// <summary>
/// Claims the final hellevator reward
/// </summary>
public sealed record ClaimFinalHellevatorRewardCommand() : Command("GroupTournamentClaim","");
