using System.Text.Json.Nodes;
using TorleLix.Api;

namespace TorleLix.Common;

/// <summary>
/// The guild portal: Progress counts the defeated monsters of the list Monster (the resource GuildPortal, a
/// JSON array of monsters), LifePercent is the life left to the current one.
/// </summary>
public sealed class GuildPortal(Guild guild)
{
    private static readonly Lazy<List<Monster>> Monsters = new(() =>
    {
        try
        {
            return TorleLixApi.Resources.UpdateResourceAsync(RemoteResource.GuildPortal, raw =>
                JsonNode.Parse(raw)?.AsArray().OfType<JsonNode>()
                    .Select(m => Common.Monster.ParseJson(m, null)).ToList()).Result ?? [];
        }
        catch (Exception e)
        {
            Log.GeneralLog.writeLog(e);
            return [];
        }
    });

    public static List<Monster> Monster => Monsters.Value;

    public Guild Guild { get; } = guild;
    public int LifePercent { get; init; }
    public int Progress { get; init; }

    public bool isCompleted => Monster.Count > 0 && Progress >= Monster.Count;

    public Monster? CurrentMonster => Monster.ElementAtOrDefault(Progress);

    /// <summary>Fights the current portal monster once; null without a guild or with the portal done.</summary>
    public static Response? enter(Account acc)
    {
        if (acc.Guild?.Portal is not { isCompleted: false })
            return null;
        var response = acc.Send(new GuildPortalBattleCommand());
        if (!response.IsError)
            response.FightResponse?.LogGuildPortal();
        return response;
    }
}
