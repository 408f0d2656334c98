/*
 * Gives each pet element its localized display name.
 */
namespace TorleLix.Common;

public static class PetClassExtensions
{
    public static string LocalizedName(this PetClass petClass) => petClass.ToLocalizedString();
}
