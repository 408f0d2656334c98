/*
 * A log entry that may report itself when constructed and splits its text into one child entry per
 * line. A top-level entry sends itself when reporting is not suppressed, SendErrorMessages is YES,
 * and it has an exception or Error weight or above. Child entries are built with multiline set, so
 * they neither report nor split again. send reports a given failure once per process, keyed by a
 * SHA-256 hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Security.Cryptography;
using System.Text;

namespace TorleLix.Common
{
    public class LogEntry : BaseClass
    {
        public const string OneIndent = "    ";

        private static readonly ResourceManager rm = Properties.Resources.ResourceManager;
        /// <summary>
        /// Hashes of reports already sent or in progress, shared by all entries; a hash is removed
        /// only when its report throws.
        /// </summary>
        private static readonly List<string> _sentErrors = new List<string>();
        private static readonly Dictionary<int, string> weightCache = new Dictionary<int, string>();

        public LogEntry(LogSource source, LogWeight weight, string entry, string name, Exception ex, bool suppressReport = false, bool showNotification = false, bool multiline = false, string settings = "") : base("LogEntry")
        {
            Settings = settings;
            Name = name;
            Source = source;
            Weight = weight;
            Entry = entry;
            Exception = ex;
            Time = DateTime.Now;
            // Sent starts as suppressReport and becomes true after a successful send.
            Sent = suppressReport;
            ShowNotification = showNotification;
            IsMultiLineEntry = multiline;

            if (!IsMultiLineEntry)
            {
                if (!suppressReport && GlobalSettings.Settings.SendErrorMessages == SendErrorMessage.YES)
                {
                    if (ex != null || weight >= LogWeight.Error)
                    {
                        send();
                    }
                }

                var l = new List<LogEntry>();
                var first = true;
                // Splitting on CRLF or LF keeps empty lines, and lines after the first are
                // indented with OneIndent. Each child takes the current time plus its index in
                // ticks, so for the text a\nb the indented b child is timed one tick after the a
                // child.
                foreach (var e in Entry.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
                {
                    var le = new LogEntry(Source, Weight, (first ? e : OneIndent + e), Name, Exception, suppressReport: true, showNotification: false, multiline: true);
                    le.addTicksToTime(l.Count);
                    l.Add(le);
                    first = false;
                }

                MultiLines = l.ToArray();
            }
        }

        public string Entry { get; }

        public string Name { get; }

        public LogWeight Weight { get; }

        public string WeightString
        {
            get
            {
                lock (weightCache)
                {
                    if (!weightCache.TryGetValue((int)Weight, out string weightString))
                    {
                        // Falls back to the enum name when the resources have no text for it; the
                        // cache is keyed by the weight's numeric value.
                        weightString = rm.GetString(Weight.ToString()) ?? Weight.ToString();
                        weightCache.Add((int)Weight, weightString);
                    }

                    return weightString;
                }
            }
        }

        public LogSource Source { get; }

        public string SourceString => rm.GetString(Source.ToString()) ?? Source.ToString();

        public Exception Exception { get; }

        public DateTime Time { get; private set; }

        public bool Sent { get; private set; }

        public bool ShowNotification { get; private set; }

        public bool SentNotification { get; set; }

        public bool IsMultiLineEntry { get; }

        public LogEntry[] MultiLines { get; private set; }

        public string Settings { get; private set; }

        protected void addTicksToTime(long ticksToAdd)
        {
            Time = Time.AddTicks(ticksToAdd);
        }

        private static string GetHash(string input)
        {
            var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(input));
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// With an exception, the key is source, exception type and stack trace, or the message
        /// when there is no stack trace; without one it is source, weight and text. The hash is
        /// added before reporting, so a concurrent duplicate stops at the check. A failed report
        /// removes the hash so a later entry can retry, and Sent keeps its value.
        /// </summary>
        public void send(string userComment = "")
        {
            string stack = Exception?.StackTrace;
            string hashInput = Exception != null
                ? $"{Source}|{Exception.GetType().FullName}|{(string.IsNullOrEmpty(stack) ? Exception.Message : stack)}"
                : $"{Source}|{Weight}|{Entry}";

            string hash = GetHash(hashInput);
            lock (_sentErrors)
            {
                if (_sentErrors.Contains(hash))
                {
                    return;
                }

                _sentErrors.Add(hash);
            }

            try
            {
                Api.TorleLixApi.Errors.ReportException(this, userComment);
                Sent = true;
            }
            catch (Exception)
            {
                lock (_sentErrors)
                {
                    _sentErrors.Remove(hash);
                }
            }
        }
    }
}
