namespace TorleLix.Common;

/// <summary>How log entries of notifying accounts are sent; One sends none.</summary>
public enum NotifyType
{
    One = 0,
    Email = 1
}
