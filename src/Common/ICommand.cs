namespace TorleLix.Common;

/// <summary>
/// A request to the game server: <c>req=CommandName()</c>, <c>params=</c> the base64 of CommandArgs().
/// </summary>
public interface ICommand
{
    string CommandName();

    string CommandArgs();

    /// <summary>
    /// Name and arguments; the key of the account's failure counts.
    /// </summary>
    string CommandString() => CommandName() + ":" + CommandArgs();
}
