/*
 * Carries a whisper through the remote API as two strings, the receiving player's name and the
 * text, both empty by default.
 */
namespace TorleLix.Remote.Data;

/// <summary>
/// A whisper to one player.
/// </summary>
public class RemoteWhisperRequest : RemoteBaseClass
{
    public RemoteWhisperRequest() : base(nameof(RemoteWhisperRequest)) { }

    [Comment("name of the receiving player")]
    [DataMember(false)]
    public string Target { get; set; } = "";

    [DataMember(false)]
    public string Message { get; set; } = "";
}
