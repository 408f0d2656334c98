/*
 * Named loggers that keep recent entries in memory and append them to a per-name file in a logs
 * folder, switching to an app-data folder when that folder can't be created. Each constructed log
 * registers itself in a shared registry keyed by its cleaned name, replacing and closing any
 * earlier log of that name, and opens its file with a header. writeLog filters by Minweight,
 * builds a LogEntry, stores it, then either saves it at once or saves the oldest entries in
 * batches when trimming, and raises a per-log and a global event. saveInternal rotates the file to
 * a time-stamped history file once it reaches the configured size and deletes surplus history
 * files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;

namespace TorleLix.Common
{
    public class Log : BaseClass, ILogger
    {
        /// <summary>
        /// Number of entries kept in memory after a trim; trimming starts only once the count
        /// exceeds this by more than five.
        /// </summary>
        public const int MAX_ENTRIES = 1000;
        public const int SAVE_BATCH_SIZE = 5;

        /// <summary>
        /// Turned on when creating ./logs is refused; from then on GetLogName gives every log a
        /// path under the app-data folder.
        /// </summary>
        private static bool AppDataLogging;

        /// <summary>
        /// Registry of live logs keyed by Name, guarded by _logObjectsLock and read by the static
        /// writeLog, LogObjects and Close.
        /// </summary>
        private static readonly Dictionary<string, Log> _logObjects;
        private static readonly Object _logObjectsLock;

        private static LogWeight _minWeight;

        /// <summary>
        /// When true each entry is saved as it is written; otherwise entries reach the file only
        /// when trimmed or at CloseLog.
        /// </summary>
        private readonly bool writeDirectlyToDisk;

        private readonly List<LogEntry> _entries = new();
        private readonly Object _entriesLock = new();

        private string _name;

        /// <summary>
        /// Opened by WriteStartHeader, set to null on rotation and by CloseLog, and used as the
        /// lock object around file writes.
        /// </summary>
        private StreamWriter _writer;

        /// <summary>
        /// Set only while WriteStartHeader is logging its own failure.
        /// </summary>
        private bool _reportingHeaderError;

        /// <summary>
        /// The registry and its lock are created before the General log, because that log's
        /// constructor registers itself in them. With GLOBALDEBUG the threshold is UnderTrace;
        /// otherwise it comes from NotifyLevel, still subject to the Debug floor in the Minweight
        /// setter.
        /// </summary>
        static Log()
        {
            _logObjectsLock = new Object();
            AppDataLogging = false;
            GlobDeb = false;
            _logObjects = new Dictionary<string, Log>();
            GeneralLog = new Log("General", notify: true, writeDirectlyToDisk: true);
            if (GlobalSettings.Settings.GLOBALDEBUG)
            {
                GlobDeb = true;
            }

            if (GlobalSettings.Settings.GLOBALDEBUG)
            {
                Minweight = LogWeight.UnderTrace;
            }
            else
            {
                Minweight = GlobalSettings.Settings.NotifyLevel;
            }
        }

        /// <summary>
        /// Registration takes two locked steps with the header write between them. WriteStartHeader
        /// catches its own failures, so a log whose file can't be opened is still registered; a
        /// newer log with the same name replaces the registered one.
        /// </summary>
        public Log(string name, bool notify, bool writeDirectlyToDisk = false) : base("Log")
        {
            this.writeDirectlyToDisk = writeDirectlyToDisk;
            try
            {
                Name = name;
                ShowNotifications = notify;
                lock (_logObjectsLock)
                {
                    if (_logObjects.TryGetValue(Name, out var otherLog))
                    {
                        // The earlier writer is closed so its handle on the same file is released
                        // before this log opens it for append.
                        otherLog._writer?.Close();
                        _logObjects.Remove(Name);
                    }
                }

                WriteStartHeader();
                lock (_logObjectsLock)
                {
                    _logObjects.Add(Name, this);
                }
            }
            catch (Exception ex)
            {
                reportInternalError("Fehler in Log!", "HeavyLogEx", ex);
            }
        }

        /// <summary>
        /// Builds and sends an Error entry directly instead of through a Log, so a failure inside
        /// logging does not loop back into writeLog. suppressReport stops the constructor from
        /// sending on its own; the explicit send runs for every SendErrorMessages value except NO.
        /// </summary>
        private static void reportInternalError(string message, string name, Exception ex)
        {
            if (GlobalSettings.Settings.SendErrorMessages == SendErrorMessage.NO)
            {
                return;
            }

            new LogEntry(LogSource.Core, LogWeight.Error, message, name, ex, suppressReport: true).send();
        }

        public static bool GlobDeb { get; set; }

        public static ILogger GeneralLog { get; }

        public string Name
        {
            get => _name;
            // Slashes become underscores, so a log created as a/b is registered and written as
            // a_b.
            private set => _name = value.Replace("/", "_");
        }

        /// <summary>
        /// Returns a copied array, so callers can iterate it while logs are added or replaced.
        /// </summary>
        public static Log[] LogObjects
        {
            get
            {
                lock (_logObjectsLock)
                {
                    return _logObjects.Values.ToArray();
                }
            }
        }

        /// <summary>
        /// Debug is the floor unless GLOBALDEBUG is on. The setter ignores a weight below Debug and
        /// keeps the old value, and the getter lifts a stored weight below Debug up to Debug when
        /// the settings are missing or debugging is off.
        /// </summary>
        public static LogWeight Minweight
        {
            get
            {
                if (_minWeight < LogWeight.Debug)
                {
                    if (GlobalSettings.Settings == null || !GlobalSettings.Settings.GLOBALDEBUG)
                    {
                        _minWeight = LogWeight.Debug;
                    }
                }

                return _minWeight;
            }
            set => _minWeight = value >= LogWeight.Debug || (GlobalSettings.Settings != null && GlobalSettings.Settings.GLOBALDEBUG) ? value : _minWeight;
        }

        public bool ShowNotifications { get; }

        public LogEntry[] GetEntries()
        {
            lock (_entriesLock)
            {
                return _entries.ToArray();
            }
        }

        public void ClearEntries()
        {
            lock (_entriesLock)
            {
                _entries.Clear();
            }
        }

        /// <summary>
        /// Flattens every stored entry into its per-line child entries, the form CloseLog writes to
        /// disk.
        /// </summary>
        public List<LogEntry> MultiLineEntries => new List<LogEntry>(GetEntries().SelectMany(e => e.MultiLines));

        public event EventHandler<GenericEventArgs<LogEntry>> OnNewEntry;

        /// <summary>
        /// The text is taken from the Lazy only once the weight passes, so no message is built for
        /// dropped entries. An entry is kept when its weight reaches Minweight or GLOBALDEBUG is
        /// on. The result is null when the entry is dropped, on ThreadAbortException, or when any
        /// step throws, and that failure goes to reportInternalError.
        /// </summary>
        public LogEntry writeLog(
            Lazy<string> entry,
            LogWeight weight,
            LogSource source,
            Exception ex,
            bool suppressReporting)
        {
            if (ex is ThreadAbortException) return null; // Prevents LogEntrys from beeing created when the bot is closed by a signal from system

            try
            {
                if (weight >= Minweight || GlobalSettings.Settings.GLOBALDEBUG)
                {
                    // Only leading and trailing newlines are trimmed; inner newlines stay and
                    // become separate lines in the entry's MultiLines.
                    string entryString = entry.Value.Trim('\n');
                    LogEntry newEntry = new LogEntry(source, weight, entryString, Name, ex,
                        suppressReporting,
                        ShowNotifications,
                        false, CreateSettingsForLogEntry(weight));
                    // Saving happens under _entriesLock, so entries written to this log from
                    // several threads reach the file in list order.
                    lock (_entriesLock)
                    {
                        _entries.Add(newEntry);
                        if (writeDirectlyToDisk)
                        {
                            saveInternal([newEntry]);
                            // Trimming waits until the count exceeds MAX_ENTRIES + 5 and then cuts
                            // back to MAX_ENTRIES. At 1006 entries the oldest 6 are removed (in
                            // the batch branch below they are saved first), so a trim runs about
                            // once every six writes rather than on each write.
                            if (_entries.Count > MAX_ENTRIES + 5)
                            {
                                _entries.RemoveRange(0, _entries.Count - MAX_ENTRIES);
                            }
                        }
                        else if (_entries.Count > MAX_ENTRIES + 5)
                        {
                            // The batch saves the whole entries, not the indented per-line form
                            // that CloseLog writes.
                            saveInternal(_entries.GetRange(0, _entries.Count - MAX_ENTRIES));
                            _entries.RemoveRange(0, _entries.Count - MAX_ENTRIES);
                        }
                    }

                    // Events fire after the lock is released, so a slow handler doesn't block
                    // other threads writing to this log.
                    BaseProgram.InvokeEvent(OnNewEntry, this, new GenericEventArgs<LogEntry> { Value = newEntry });
                    BaseProgram.InvokeEvent(OnAnyNewEntry, this, new GenericEventArgs<LogEntry> { Value = newEntry });
                    return newEntry;
                }

                return null;
            }
            catch (Exception heavyLogEx)
            {
                reportInternalError("Fehler in WriteLog! - LogEntry", "errorLogEx", heavyLogEx);
                return null;
            }
        }

        /// <summary>
        /// Wraps a ready string in a Lazy so every overload goes through the same filtering path.
        /// </summary>
        public LogEntry writeLog(string entry, LogWeight weight, LogSource source, Exception ex, bool suppressReporting) => writeLog(new Lazy<string>(() => entry), weight, source, ex, suppressReporting);

        /// <summary>
        /// The exception's message becomes the text at Error weight, which passes the filter unless
        /// Minweight is set above Error.
        /// </summary>
        public LogEntry writeLog(Exception ex) => writeLog(ex.Message, LogWeight.Error, LogSource.Core, ex, suppressReporting: false);

        public LogEntry writeLog(Exception ex, bool suppressReporting) => writeLog(ex.Message, LogWeight.Error, LogSource.Core, ex, suppressReporting);

        /// <summary>
        /// Writes the in-memory entries in their per-line form (a log that writes directly to disk
        /// has written them already), then a footer, and disposes the writer. A later save reopens
        /// the file with a new header.
        /// </summary>
        public void CloseLog()
        {
            // The check skips a log whose writer is already null, for example after rotation or an
            // earlier CloseLog.
            if (_writer?.BaseStream != null)
            {
                using (_writer)
                {
                    // Through MultiLineEntries each line is written as its own entry, with
                    // continuation lines indented.
                    if (!writeDirectlyToDisk) saveInternal(MultiLineEntries);
                    try
                    {
                        _writer.WriteLine("######################### Closed ############################");
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }

                _writer = null;
            }
        }

        public static event EventHandler<GenericEventArgs<LogEntry>> OnAnyNewEntry;

        /// <summary>
        /// Looks the log up by the exact name given, without the slash-to-underscore change in
        /// Name, so a log created as a/b is found only as a_b. If no log has that name, the entry
        /// is dropped without notice.
        /// </summary>
        public static void writeLog(string logname, string entry, LogWeight weight, LogSource source, Exception ex = null, bool suppressReporting = false)
        {
            Log log;
            lock (_logObjectsLock)
            {
                _logObjects.TryGetValue(logname, out log);
            }

            log?.writeLog(entry, weight, source, ex, suppressReporting);
        }

        /// <summary>
        /// Only entries of Error weight or above carry settings: the anonymised global settings
        /// and, for a log other than the General log once the bot is ready, the anonymised settings
        /// of the first account whose Block equals this log's Name. Below Error the result is an
        /// empty string.
        /// </summary>
        private string CreateSettingsForLogEntry(LogWeight weight)
        {
            var result = "";
            if (weight >= LogWeight.Error)
            {
                result = GlobalSettings.Settings.Anonymize().ToString();
                if (this != GeneralLog && Bot.IsReady)
                {
                    Settings settings = Bot.CurrentBot.ThreadSafeAccounts.Where(a => a.Settings.Block == Name).Select(a => a.Settings).FirstOrDefault();
                    result += Environment.NewLine + settings?.Anonymize();
                }
            }

            return result;
        }

        /// <summary>
        /// Closes each log in the LogObjects snapshot. Logs stay registered, so a later save
        /// reopens their file with a new header.
        /// </summary>
        public static void Close()
        {
            foreach (Log log in LogObjects)
            {
                log.CloseLog();
            }
        }

        /// <summary>
        /// Prefers ./logs under the working directory. If creating it is refused, AppDataLogging is
        /// turned on for all logs and a logs folder under the app-data path is used. Trim removes
        /// invalid file and path characters only from the ends of the name, not from inside it.
        /// </summary>
        private string GetLogName()
        {
            if (!Directory.Exists("logs"))
            {
                // When app-data logging is already on and its folder exists, no attempt is made to
                // create ./logs.
                if (!AppDataLogging || !Directory.Exists(Path.Combine(CommonConstants.PathAppDataTorleLix, "logs")))
                {
                    try
                    {
                        Directory.CreateDirectory("logs");
                    }
                    catch (UnauthorizedAccessException)
                    {
                        AppDataLogging = true;
                        Directory.CreateDirectory(Path.Combine(CommonConstants.PathAppDataTorleLix, "logs"));
                    }
                }
            }

            string cleanName = Name.Trim(Path.GetInvalidFileNameChars());
            cleanName = cleanName.Trim(Path.GetInvalidPathChars());
            if (!AppDataLogging)
            {
                // Relative path, e.g. the name General gives ./logs/General.log with the
                // platform's separator.
                return ("." + Path.DirectorySeparatorChar + "logs" + Path.DirectorySeparatorChar + cleanName + ".log");
            }

            return (Path.Combine(CommonConstants.PathAppDataTorleLix, "logs", cleanName + ".log"));
        }

        /// <summary>
        /// Closes any open writer and reopens the file in append mode with AutoFlush. Each write
        /// therefore reaches the file at once, so the length read by saveInternal's size check is
        /// current. Every open adds a header block with the log name, start time and program
        /// version.
        /// </summary>
        private void WriteStartHeader()
        {
            try
            {
                var fileName = GetLogName();
                if (_writer != null && _writer.BaseStream != null)
                {
                    _writer.Close();
                }
                _writer = new StreamWriter(fileName, append: true, encoding: Encoding.Default, bufferSize: 1024);
                _writer.AutoFlush = true;

                _writer.WriteLine("#####################################################");
                _writer.WriteLine("#### " + Properties.Resources.LogFor + ": " + Name);
                _writer.WriteLine($"#### {Properties.Resources.LogStart}: {DateTime.Now}");
                _writer.WriteLine("#### " + Properties.Resources.BotVersion + ": " + BaseProgram.VersionIdentifier);
                _writer.WriteLine("#####################################################");
            }
            catch (Exception ex)
            {
                // A log that writes directly to disk saves this entry at once, which comes back here;
                // a failure while reporting a failure is not reported again.
                if (_reportingHeaderError) return;
                _reportingHeaderError = true;
                writeLog(string.Format(Properties.Resources.WriteLogFileError, ex.Message), LogWeight.Error, LogSource.Core, null, false);
                _reportingHeaderError = false;
            }
        }

        /// <summary>
        /// Gives null instead of throwing when the writer or its stream is missing, disposed or
        /// unseekable; saveInternal then skips rotation.
        /// </summary>
        private static long? TryGetStreamLength(StreamWriter writer)
        {
            try
            {
                return writer?.BaseStream?.Length;
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }

        /// <summary>
        /// Rotation runs only when MaxLogBytesCount is positive and the open file has reached that
        /// size. After the rotation check, a missing or closed writer is reopened with a header,
        /// and each entry is then written with its own Write call.
        /// </summary>
        private void saveInternal(List<LogEntry> toSaveList)
        {
            long maxFileSize = GlobalSettings.Settings.MaxLogBytesCount;
            if (maxFileSize > 0)
            {
                long? currentLength = TryGetStreamLength(_writer);
                if (currentLength.HasValue && currentLength.Value >= maxFileSize)
                {
                    bool shouldCreateNextLogFile = false;
                    string logName = GetLogName();
                    string logDir = Path.GetDirectoryName(logName);
                    string historyStart = Path.GetFileNameWithoutExtension(logName)
                                                  + "_";
                    // The length is checked again under the writer's lock. When two threads both
                    // saw an oversized file, the second finds _writer null, gets no length and
                    // skips the move.
                    lock (_writer)
                    {
                        if (maxFileSize > 0 && (currentLength = TryGetStreamLength(_writer)).HasValue && currentLength.Value >= maxFileSize)
                        {
                            _writer.Close();
                            _writer = null;
                            // Renames the file in the same folder to its name, an underscore, the
                            // yyyyMMddHHmmss time and the old extension, e.g. General.log becomes
                            // General_ followed by fourteen digits and .log.
                            File.Move(logName, Path.GetDirectoryName(logName)
                                               + Path.DirectorySeparatorChar + historyStart
                                               + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(logName));
                            shouldCreateNextLogFile = true;
                        }
                    }

                    // History files match the name plus an underscore and are ordered newest write
                    // first. The first MaxHistoryLogFileCount are kept; a file that can't be
                    // deleted is reported to the General log and the loop moves on.
                    if (shouldCreateNextLogFile)
                    {
                        // Cleanup
                        foreach (var file in new DirectoryInfo(logDir).EnumerateFiles(historyStart + "*")
                                                                      .OrderByDescending(file => file.LastWriteTime)
                                                                      .Skip(GlobalSettings.Settings.MaxHistoryLogFileCount))
                        {
                            try
                            {
                                file.Delete();
                            }
                            catch (Exception ex)
                            {
                                GeneralLog.writeLog("Couldn't discard old log files. Reason: " + ex.Message, LogWeight.Error, LogSource.Core, ex);
                            }
                        }
                    }
                }
            }
            // A writer that is null after rotation or CloseLog, or whose stream is gone, is
            // reopened with a new header before writing.
            if (_writer != null)
            {
                lock (_writer)
                    if (_writer?.BaseStream == null)
                    {
                        WriteStartHeader();
                    }
            }
            else
            {
                WriteStartHeader();
            }

            // LogFile

            var sb = new StringBuilder();
            // Each entry becomes one line of yyyyMMdd HH:mm:ss time, weight, source and text,
            // followed by exception details when present. A failed write ends the save, and the
            // remaining entries are not written.
            foreach (var m in toSaveList)
            {
                sb.Append(m.Time.ToString("yyyyMMdd HH:mm:ss"));
                sb.Append(" ");
                sb.Append(m.Weight.ToString());
                sb.Append(" ");
                sb.Append(m.Source.ToString());
                sb.Append(" ");
                sb.Append(m.Entry);
                sb.AppendLine();
                if (m.Exception != null)
                {
                    string exceptionDetails = m.Exception.getExceptionDetails();
                    sb.AppendLine(exceptionDetails);
                }

                lock (_writer)
                    try
                    {
                        _writer.Write(sb.ToString());
                    }
                    catch (Exception)
                    {
                        return;
                    }

                sb.Clear();
            }
        }

        /// <summary>
        /// Writes the given entries to a separate file, overwriting it, in the same line format as
        /// saveInternal, independent of any log's writer.
        /// </summary>
        public static void saveLogEntries(IEnumerable<LogEntry> entries, string filename)
        {
            using (var writer = new StreamWriter(filename))
            {
                foreach (var entry in entries)
                {
                    writer.Write(entry.Time.ToString("yyyyMMdd HH:mm:ss"));
                    writer.Write(" ");
                    writer.Write(entry.Weight.ToString());
                    writer.Write(" ");
                    writer.Write(entry.Source.ToString());
                    writer.Write(" ");
                    writer.Write(entry.Entry);
                    writer.WriteLine();
                    writer.WriteLine(entry.Exception.getExceptionDetails());
                }
            }
        }
    }
}
