/*
 * Base for objects tied to an account. It keeps the account, reads its settings, and forwards
 * Warn, Info, Error and Debug messages to the account's log. Messages are tagged with the
 * LogSource chosen at construction, and a single call can override it. The Fmt variants format the
 * message with string.Format and always use that default source.
 */
using System.Diagnostics.CodeAnalysis;

namespace TorleLix.Common;

public abstract class GameElement : BaseClass
{
    /// <summary>
    /// className is passed to the BaseClass constructor. FortressUnits, for example, builds it from
    /// the server URL and character name.
    /// </summary>
    protected GameElement(string className, Account account, LogSource logSource = LogSource.Account) : base(className)
    {
        _logSource = logSource;
        Account = account;
    }

    public Account Account { get; }

    /// <summary>
    /// Read through the account on every access, so changes to the account's settings are seen at
    /// once.
    /// </summary>
    protected Settings Settings => Account.Settings;

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    private readonly LogSource _logSource;

    protected void Warn(string entryLazy, LogSource? source = null, Exception ex = null,
        bool suppressReporting = false)
    {
        Account.Log.Warn(entryLazy, source ?? _logSource, ex, suppressReporting);
    }

    protected void WarnFmt(string format, params object[] args)
    {
        Warn(string.Format(format, args));
    }


    protected void Info(string entryLazy, LogSource? source = null, Exception ex = null, bool suppressReporting = false)
    {
        Account.Log.Info(entryLazy, source ?? _logSource, ex, suppressReporting);
    }

    protected void InfoFmt(string format, params object[] args)
    {
        Info(string.Format(format, args));
    }

    protected void Error(string entryLazy, LogSource? source = null, Exception ex = null, bool suppressReporting = false)
    {
        Account.Log.Error(entryLazy, source ?? _logSource, ex, suppressReporting);
    }

    protected void ErrorFmt(string format, params object[] args)
    {
        Error(string.Format(format, args));
    }

    protected void Debug(string entryLazy, LogSource? source = null, Exception ex = null,
        bool suppressReporting = false)
    {
        Account.Log.Debug(entryLazy, source ?? _logSource, ex, suppressReporting);
    }

    protected void DebugFmt(string format, params object[] args)
    {
        Debug(string.Format(format, args));
    }
}
