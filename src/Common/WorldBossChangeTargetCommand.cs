/*
 * The argument is the segment's integer value as text, so enum value 2 becomes "2".
 */
namespace TorleLix.Common;

public sealed record WorldBossChangeTargetCommand
    (WorldBossTowerSegment target) : Command("WorldBossTowerChangeMonsterType",((int)target).ToString());
