namespace TorleLix.Common;

/// <summary>Which releases the update check offers.</summary>
public enum UpdateChannel
{
    Stable = 0
}
