/*
 * Holds one event's theme, optional start and end times, and its tasks and reward chests. Both
 * lists start empty.
 */
using System;
using System.Collections.Generic;

namespace TorleLix.Common;
public class EventTasks
{
    public EventTaskTheme Theme;

    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    
    public List<GameTask> Tasks { get; set; } = new();
    public List<RewardChest> Rewards { get; set; } = new();
}
