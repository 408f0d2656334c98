using TorleLix.Common;

namespace TorleLix.Api;

/// <summary>Error reports to the maker.</summary>
public sealed class ApiErrorService
{
    /// <summary>Sends at once; throws when the report was not accepted.</summary>
    public void ReportException(LogEntry entry, string userComment)
    {
        TorleLixApiClient.PostAsync("errors/exception", new ErrorReport
        {
            HWID = GlobalSettings.Settings.HWID,
            Version = BaseProgram.FullVersion,
            Entry = TorleLixLogEntry.From(entry.Name, entry),
            Comment = userComment,
            Settings = entry.Settings
        }, SFSerializerContext.Default.ErrorReport).GetAwaiter().GetResult();
    }

    /// <summary>Sends in the background, so the response is not held up; a failure is only traced.</summary>
    public void ReportServerError(Account? account, ICommand cmd, ResponseType? type, string error)
    {
        ServerErrorReport report = new()
        {
            HWID = GlobalSettings.Settings.HWID,
            Version = BaseProgram.FullVersion,
            Account = account?.Identifier,
            Command = cmd.CommandName(),
            ResponseType = type?.ToString(),
            Error = error
        };
        _ = Task.Run(async () =>
        {
            try
            {
                await TorleLixApiClient.PostAsync("errors/server", report, SFSerializerContext.Default.ServerErrorReport);
            }
            catch (Exception e)
            {
                Log.GeneralLog.writeLog("Server error report failed", LogWeight.Trace, LogSource.Core, e, true);
            }
        });
    }
}
