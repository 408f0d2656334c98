/*
 * Checks that a duration setting lies within an inclusive range of milliseconds. The value may be
 * given as whole milliseconds or as a TimeSpan string, and the attribute also reports that range
 * and a default.
 */
namespace TorleLix.Common;

public class TimeSpanValidationAttribute : BaseValidationAttribute
{
    private readonly int _defaultMs;
    private readonly int _maxTimeSpanMs;
    private readonly int _minTimeSpanMs;

    /// <summary>
    /// Sets the default to zero milliseconds, which formats as "00:00:00".
    /// </summary>
    public TimeSpanValidationAttribute(int minTimeSpanMs, int maxTimeSpanMs)
        : this(minTimeSpanMs, maxTimeSpanMs, 0)
    {
    }

    public TimeSpanValidationAttribute(int minTimeSpanMs, int maxTimeSpanMs, int defaultMs)
    {
        _minTimeSpanMs = minTimeSpanMs;
        _maxTimeSpanMs = maxTimeSpanMs;
        _defaultMs = defaultMs;
    }

    /// <summary>
    /// In the invariant "c" format the setters write, e.g. 25 hours is "1.01:00:00".
    /// </summary>
    public override string DefaultValue => TimeSpan.FromMilliseconds(_defaultMs).ToString("c");

    public override string ValidationName => "TimeSpan";

    public override Dictionary<string, object> ValidationRestrictions => new() { { MIN_VALUE, _minTimeSpanMs }, { MAX_VALUE, _maxTimeSpanMs } };

    public override bool Validate(string value)
    {
        // A plain integer is read as milliseconds first, so "5000" means 5 seconds and not the
        // 5000 days TimeSpan.TryParse would give.
        if (!int.TryParse(value, out var intValue))
        {
            var timeSpan = TimeSpan.TryParse(value, out var timeSp);

            if (!timeSpan)
                return false;

            // Fractional milliseconds are truncated, so "00:00:01.5" gives 1500.
            intValue = (int)timeSp.TotalMilliseconds;
        }

        // Both bounds are inclusive: with a range of 1000 to 5000, both "1000" and "5000" pass.
        return intValue >= _minTimeSpanMs && intValue <= _maxTimeSpanMs;
    }
}
