namespace TorleLix.Common;

/// <summary>
/// Marks a collection of monsters to fight, such as a dungeon.
/// </summary>
public interface IOpponentCollectionBase;
