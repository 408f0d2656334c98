/*
 * Request body for entering a dungeon, naming which dungeon and whether a mushroom may pay for a
 * fight that isn't free yet. Dungeon stays None when omitted.
 */
namespace TorleLix.Remote.Data;

public class RemoteDungeonEntryRequest : RemoteBaseClass
{
    public RemoteDungeonEntryRequest() : base(nameof(RemoteDungeonEntryRequest)) { }

    [DataMember(false)]
    [Comment("true pays with a mushroom when the free fight isn't ready. Missing or false refuses such a fight")]
    public bool Mushrooms { get; set; }

    [DataMember(false)]
    public TorleLix.Common.DungeonType Dungeon { get; set; } = TorleLix.Common.DungeonType.None;
}
