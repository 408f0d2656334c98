namespace TorleLix.Common;

/// <summary>
/// A member of a guild as the guild save lists it (Guild.UpdateGroupSave). A bot account is a
/// guild player too.
/// </summary>
public class GuildPlayer : Player
{
    public GuildPlayer(Server s) : base(s) { }

    public DateTime LastOnline { get; set; }
    public int OwnTreasureSkill { get; set; }
    public int OwnMasterSkill { get; set; }
    public long GuildPetSkill { get; set; }
    public GuildRank GuildRank { get; set; }
    public AttackState AttackStatus { get; set; }
    public DateTime LastGuildPortalFought { get; set; }

    /// <summary>
    /// True when the last portal fight lies on the current server day.
    /// </summary>
    public bool HasGuildPortalFought => LastGuildPortalFought != default && Server is { } s
        && (LastGuildPortalFought - s.TimeDiff).Date == s.CurrentTime.Date;
}
