namespace TorleLix.Api;

/// <summary>A resource of the maker's API; its name is the last part of the path resources/{name}.</summary>
public enum RemoteResource
{
    BotStatus,
    Pets,
    GuildRaids,
    GuildPortal,
    Dungeons,
    sf_data
}
