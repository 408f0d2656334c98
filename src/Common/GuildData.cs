namespace TorleLix.Common;

/// <summary>
/// One guild of a hall of fame page.
/// </summary>
public class GuildData
{
    public int Rank { get; set; }
    public string Name { get; set; } = "";
    public string Leader { get; set; } = "";
    public int Member { get; set; }
    public int Honor { get; set; }
    public bool UnderAttack { get; set; }
}
