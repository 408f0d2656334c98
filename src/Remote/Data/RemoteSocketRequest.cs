namespace TorleLix.Remote.Data;

/// <summary>
/// A request to add a socket to a bag item.
/// </summary>
public class RemoteSocketRequest : RemoteBaseClass
{
    public RemoteSocketRequest() : base(nameof(RemoteSocketRequest)) { }

    [Comment("0-based bag position of the item")]
    [DataMember(false)]
    public int Position { get; set; } = -1;

    [Comment("pay with mushrooms instead of metal and arcane")]
    [DataMember(false)]
    public bool Mushrooms { get; set; }
}
