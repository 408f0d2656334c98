namespace TorleLix.Common;

/// <summary>
/// What happened to an account in the bot's list (Bot.OnAccountStatusChanged).
/// </summary>
public enum TypeOfAccountChange
{
    DeleteAdd
}
