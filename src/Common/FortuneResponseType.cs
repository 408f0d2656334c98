namespace TorleLix.Common;

/// <summary>
/// Prize of a wheel spin by server code; the names are also the resource keys of their texts.
/// </summary>
public enum FortuneResponseType
{
    Unknown = 0,
    Gold_Small = 1,
    Gold_Large = 2,
    PetItem = 3
}
