namespace TorleLix.Common;

/// <summary>
/// Lossless signed enum parsing for Legendary Dungeon server values.
/// Unknown codes map to -1 instead of being coerced to 0.
/// </summary>
internal static class LegendaryDungeonParser
{
    #region Methods

    /// <summary>
    /// Converts the raw DB integer to the enum. Returns -1 for unknown/undefined codes.
    /// </summary>
    public static T FromInt<T>(this long value) where T : struct, Enum
    {
        // Undefined codes become -1 even when T has no -1 member, so callers can receive an
        // undefined value.
        var result = (T)Enum.ToObject(typeof(T), value);
        return Enum.IsDefined(typeof(T), result) ? result : (T)Enum.ToObject(typeof(T), -1);
    }

    #endregion
}
