namespace TorleLix.Utilities;

/// <summary>
/// Kind of a stored guild chat row (<see cref="TorleLix.Common.MessageType"/> is the mail kind):
/// 0 guild chat, 2 a real whisper, anything else a standard whisper.
/// </summary>
public enum MessageType
{
    Guild = 0,
    StandardWhisper = 1,
    RealWhisper = 2
}
