namespace TorleLix.Common;

/// <summary>How heavy a log entry is. Log compares weights, so the order counts: lowest first.</summary>
public enum LogWeight
{
    UnderTrace = 0,
    Trace = 1,
    Debug = 2,
    Info = 3,
    Warn = 4,
    Error = 5,
    HeavyError = 6,
    Fatal = 7
}
