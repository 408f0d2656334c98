/*
 * Describes a game server by id, domain, country and type, along with the domain and date of a
 * merge; all values are fixed when it is constructed.
 */
#pragma warning disable CA1848

using TorleLix.Common;

namespace TorleLix.Utilities;

public class GameServerInformation
{
    public GameServerInformation(int id, string domain, ServerCountry country, string mergeDomain, DateTime mergeDate, ServerType serverType)
    {
        Id = id;
        Domain = domain;
        Country = country;
        MergeDomain = mergeDomain;
        MergeDate = mergeDate;
        ServerType = serverType;
    }

    public int Id { get; }
    public string Domain { get; }
    public ServerCountry Country { get; }
    public string MergeDomain { get; }
    public DateTime MergeDate { get; }
    /// <summary>
    /// A non-empty MergeDomain alone marks the server as merged.
    /// </summary>
    public bool HasBeenMerged => !string.IsNullOrEmpty(MergeDomain);
    public ServerType ServerType { get; }
}
