namespace TorleLix.Common;

/// <summary>What the account is doing; the character parser maps the server code onto these values.</summary>
public enum ActionType
{
    None = 0,
    Work = 1,
    Quest = 2,
    Expedition = 3,
    Tavern = 4,
    Idle = 5
}
