/*
 * Flattens an expedition's state for remote callers: floor, heroism, search target and its
 * progress, collected things, busy time, and the current stage as a name plus its choices.
 * Targets, things and reward types are turned into localized text, so callers receive display
 * strings rather than enum values.
 */
using TorleLix.Common;

namespace TorleLix.Remote.Data;

public class RemoteExpedition : RemoteBaseClass
{
    public RemoteExpedition() : base(nameof(RemoteExpedition)) { }

    /// <summary>
    /// The stage type decides Stage and Choices together. Encounters list each path with its
    /// heroism, and rewards list each reward with its amount. Boss, Waiting, Finished and any
    /// unknown stage give an empty list.
    /// </summary>
    public RemoteExpedition(Common.Expedition expedition) : base(nameof(RemoteExpedition))
    {
        Floor = expedition.CurrentFloor;
        Heroism = expedition.Heroism;
        Target = expedition.TargetThing.ToLocalizedString();
        TargetCurrent = expedition.TargetCurrent;
        TargetAmount = expedition.TargetAmount;
        // Nothing entries are dropped, so Items holds only things that were actually collected.
        Items = expedition.Items.Where(i => i != ExpeditionThing.Nothing).Select(i => i.ToLocalizedString()).ToList();
        BusyUntil = expedition.BusyUntil;
        (Stage, Choices) = expedition.CurrentStage() switch
        {
            ExpeditionEncounterStage encounters => ("Encounter", encounters.Encounters.Select(e => new RemoteExpeditionChoice(e.Type.ToLocalizedString(), e.Heroism)).ToList()),
            ExpeditionBossStage => ("Boss", new List<RemoteExpeditionChoice>()),
            ExpeditionRewardStage rewards => ("Reward", rewards.Rewards.Select(r => new RemoteExpeditionChoice(new RewardTypeLocalized(r.Type).ToString(), r.Amount)).ToList()),
            ExpeditionWaitingStage => ("Waiting", new List<RemoteExpeditionChoice>()),
            ExpeditionFinishedStage => ("Finished", new List<RemoteExpeditionChoice>()),
            _ => ("Unknown", new List<RemoteExpeditionChoice>()),
        };
    }

    [DataMember]
    [Comment("the current floor, 1-10")]
    public int Floor { get; set; }

    [DataMember]
    public int Heroism { get; set; }

    [DataMember]
    [Comment("Encounter, Boss, Reward, Waiting, Finished or Unknown")]
    public string Stage { get; set; } = "";

    [DataMember]
    [Comment("the thing this expedition is searching for")]
    public string Target { get; set; } = "";

    [DataMember]
    public int TargetCurrent { get; set; }

    [DataMember]
    public int TargetAmount { get; set; }

    [DataMember(false)]
    [Comment("things collected so far")]
    public List<string> Items { get; set; } = new();

    [DataMember]
    public DateTime? BusyUntil { get; set; }

    [DataMember(false)]
    [Comment("paths to pick from in the Encounter stage, rewards in the Reward stage - see ChooseExpeditionOption")]
    public List<RemoteExpeditionChoice> Choices { get; set; } = new();
}

public class RemoteExpeditionChoice : RemoteBaseClass
{
    public RemoteExpeditionChoice() : base(nameof(RemoteExpeditionChoice)) { }
    public RemoteExpeditionChoice(string name, long amount) : base(nameof(RemoteExpeditionChoice))
    {
        Name = name;
        Amount = amount;
    }

    [DataMember]
    public string Name { get; set; } = "";

    [DataMember]
    [Comment("heroism for an encounter, amount for a reward")]
    public long Amount { get; set; }
}
