/*
 * Immutable command record holding a description string; its base Command receives KindCode.
 */
namespace TorleLix.Common;
public sealed record class SetCharacterDescriptionCommand(string Description) : Command(KindCode);
