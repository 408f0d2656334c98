namespace TorleLix.Common;

/// <summary>
///     Base class for elements that schedule or execute recurring tasks within the bot.
/// </summary>
public abstract class Tasker : GameElement
{
    /// <summary>
    /// Every subclass registers under the same element name "Tasker".
    /// </summary>
    protected Tasker(Account acc, LogSource ls)
        : base("Tasker", acc, ls)
    {
    }
}
