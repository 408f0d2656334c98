namespace TorleLix.Common;

/// <summary>What happens to a potion made from pet fruits.</summary>
public enum JuiceBehaviour
{
    AlwaysStore, UseOrSell, UseOrStore, AlwaysSell
}
