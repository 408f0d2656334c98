namespace TorleLix.Common;

/// <summary>The parts the guild window shows.</summary>
public enum GuildWindowParts
{
    All = 0
}
