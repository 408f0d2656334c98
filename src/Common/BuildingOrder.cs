namespace TorleLix.Common;

/// <summary>Order of the fortress and underworld building upgrades.</summary>
public enum BuildingOrder
{
    Even, Custom, SFTavern, TunyGhost
}
