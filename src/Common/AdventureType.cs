namespace TorleLix.Common;

/// <summary>Preferred tavern adventure; the server setting "b" (or "0") means Quest, "a" Expedition.</summary>
public enum AdventureType
{
    Quest = 0,
    Expedition = 1
}
