/*
 * Builds a task from a packed row of longs: type, current progress, target and point reward, in
 * that order.
 */
using System;
using TorleLix.Properties;
using System.Resources;
namespace TorleLix.Common;
public struct GameTask
{
    public GameTask(ReadOnlySpan<long> data)
    {
        // The row must have at least four entries. Casting to an enum never fails, so an
        // out-of-range number needs the check below to become Unknown.
        Type = (TaskType)(int)data[0];
        if (!Enum.IsDefined(Type))
            Type = TaskType.Unknown;

        Current = data[1];
        Target = data[2];
        PointReward = data[3];
    }

    public TaskType Type { get; set; }
    public long Current { get; set; }
    public long Target { get; set; }
    public long PointReward { get; set; }
}
