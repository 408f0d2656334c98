namespace TorleLix.Common;

/// <summary>
/// Dungeon entries that need more than <see cref="Dungeon.Enter"/>.
/// </summary>
public sealed class DungeonTasker(Account acc) : Tasker(acc, LogSource.Dungeon)
{
    /// <summary>
    /// Fights the class portal once its free attempt is due and a bag slot is free. Returns null
    /// when nothing is sent.
    /// </summary>
    public Response? EnterClassPortalManually()
    {
        if (Account.DungeonCollection[DungeonType.Aberrations] is not { } portal)
            return null;
        if (portal.NextFreeAttempt() > DateTime.Now)
        {
            Warn("The class portal can be entered again at " + portal.NextFreeAttempt());
            return null;
        }
        if (Account.Bag.MakeFreeSlot() == null)
        {
            Warn(Properties.Resources.inventarVollDungeon);
            return null;
        }
        var response = Account.Send(portal.GetDungeonEntryCommand(mush: false));
        if (response.IsError)
            Error("Could not enter the class portal: " + response.ErrorString);
        else
            response.FightResponse?.LogDungeon(portal);
        return response;
    }
}
