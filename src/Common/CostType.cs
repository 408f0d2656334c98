namespace TorleLix.Common;

/// <summary>Kinds of cost in the price lists of buildings and units.</summary>
public enum CostType
{
    Time, Silver, Wood, Stone, Souls, NextLevel
}
