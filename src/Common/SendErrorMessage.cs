namespace TorleLix.Common;

/// <summary>Whether error entries are reported to the maker's API.</summary>
public enum SendErrorMessage
{
    Ask = 0,
    YES = 1,
    NO = 2
}
