namespace TorleLix.Common;

/// <summary>A log that entries are written to (implemented by Log).</summary>
public interface ILogger
{
    /// <summary>Null when the entry falls below Log.Minweight.</summary>
    LogEntry writeLog(string entry, LogWeight weight, LogSource source, Exception ex, bool suppressReporting);

    /// <summary>Logs the exception's message as an Error of LogSource.Core.</summary>
    LogEntry writeLog(Exception ex);

    LogEntry[] GetEntries();
}
