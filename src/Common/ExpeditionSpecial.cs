namespace TorleLix.Common;

/// <summary>Extra reward marked on an expedition offer (server code).</summary>
public enum ExpeditionSpecial
{
    None = 0,
    Egg = 1,
    DailyTask = 2
}
