/*
 * Reports the outcome of a fight to remote callers, either as a refusal with a reason or as the
 * reward changes of a fight that took place.
 */
using TorleLix.Common;

namespace TorleLix.Remote.Data;

public class RemoteFightResult : RemoteBaseClass
{
    public RemoteFightResult() : base(nameof(RemoteFightResult)) { }

    [DataMember] public bool Success { get; set; }

    [DataMember]
    [Comment("why there was no fight, either our own check or the game server's error text. Missing on success")]
    public string? Error { get; set; }

    [DataMember] public bool Won { get; set; }
    [DataMember] public double GoldChange { get; set; }
    [DataMember] public int ExperienceChange { get; set; }

    [DataMember]
    [Comment("mushrooms won minus a mushroom paid for the fight")]
    public int MushroomChange { get; set; }

    [DataMember]
    [Comment("arena honor gained or lost")]
    public int HonorChange { get; set; }

    /// <summary>
    /// A refusal leaves Success false and every change at zero.
    /// </summary>
    public static RemoteFightResult Refused(string reason) => new() { Error = reason };

    /// <summary>
    /// A server error becomes a refusal carrying its text, and so does a response without a fight.
    /// The mushroom change is supplied by the caller, not read from the response.
    /// </summary>
    public static RemoteFightResult From(Response response, int mushroomChange) => response.IsError
        ? Refused(response.ErrorString)
        : response.FightResponse is { } fight
            ? new RemoteFightResult { Success = true, Won = fight.Reward.Won, GoldChange = fight.Reward.GoldChange, ExperienceChange = fight.Reward.XPChange, MushroomChange = mushroomChange, HonorChange = fight.Reward.HonorChange }
            : Refused("The game server sent no fight");
}
