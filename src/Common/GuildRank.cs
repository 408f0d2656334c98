namespace TorleLix.Common;

/// <summary>Ordered so that a higher rank compares greater.</summary>
public enum GuildRank
{
    None, Invited, Member, Officer, Founder
}
