/*
 * Request body naming the item position to upgrade and by how many levels, which is one if
 * omitted.
 */
using TorleLix.Common;

namespace TorleLix.Remote.Data;

public class RemoteEquipmentUpgradeRequest : RemoteBaseClass
{
    public RemoteEquipmentUpgradeRequest() : base(nameof(RemoteEquipmentUpgradeRequest)) { }

    [DataMember(false)]
    public ItemType Position { get; set; }

    [DataMember(false)]
    public int Levels { get; set; } = 1;
}
