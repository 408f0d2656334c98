/*
 * Turns a server event-status string into an event type, an optional world boss theme and local
 * start and end times.
 */
using System;

namespace TorleLix.Common;

public sealed class EventStatus
{
    public SpecialEventType Type { get; set; }
    public long? WorldBossTheme { get; set; }
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    public DateTime? ExtraEnd { get; set; }

    public static EventStatus? Parse(string? dataStr, Server server)
    {
        if (String.IsNullOrWhiteSpace(dataStr))
        {
            return null;
        }
        // Fields are positional (id, boss theme, start, end, extra end), and any missing trailing
        // field counts as 0.
        var data = SFTools.MakeLongList(dataStr);
        if (data.Length < 1)
        {
            return null;
        }
        var eventID = data[0];
        var bossThemeID = data.Length > 1 ? data[1] : 0;

        var start = data.Length > 2 ? data[2] : 0;
        var end = data.Length > 3 ? data[3] : 0;
        var extraEnd = data.Length > 4 ? data[4] : 0;

        return new EventStatus
        {
            Type = eventID switch
            {
                1 => SpecialEventType.LegendaryDungeon,
                2 => SpecialEventType.Hellevator,
                3 => SpecialEventType.DrivingDungeon,
                4 => SpecialEventType.TravelingCircus,
                6 => SpecialEventType.WorldBoss,
                _ => SpecialEventType.Unknown
            },
            WorldBossTheme = eventID == 6 ? bossThemeID : null,
            Start = start <= 0 ? null : server.GetLocalTime(start),
            End = end <= 0 ? null : server.GetLocalTime(end),
            ExtraEnd = extraEnd <= 0 ? null : server.GetLocalTime(extraEnd),
        };
    }
}
