namespace TorleLix.Common;

/// <summary>
/// Feeds one fruit of its element to a pet.
/// </summary>
public sealed record class FeedPetCommand(Pet Pet) : Command;
