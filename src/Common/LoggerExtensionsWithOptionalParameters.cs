/*
 * Extension overloads on ILogger that forward every call to its five-argument writeLog, fixing the
 * weight in all but the first.
 */
using System;

namespace TorleLix.Common
{
    /// <summary>
    /// Shortcuts that fix the weight. Only writeLog returns the entry, which is null when it falls
    /// below Minweight. A weight left out is Info, a source left out is Core.
    /// </summary>
    public static class LoggerExtensionsWithOptionalParameters
    {
        public static LogEntry writeLog(
            this ILogger logger,
            string entryLazy,
            LogWeight weight = LogWeight.Info,
            LogSource source = LogSource.Core,
            Exception ex = null,
            bool suppress = false) => logger.writeLog(entryLazy, weight, source, ex, suppress);

        /// <summary>
        /// Warn and Info have no default source, so callers must name one, unlike writeLog, Error
        /// and Debug.
        /// </summary>
        public static void Warn(
            this ILogger logger,
            string logMsg,
            LogSource source,
            Exception ex = null,
            bool suppress = false)
            => logger.writeLog(logMsg, LogWeight.Warn, source, ex, suppress);

        public static void Info(
            this ILogger logger,
            string logMsg,
            LogSource source,
            Exception ex = null,
            bool suppress = false)
            => logger.writeLog(logMsg, LogWeight.Info, source, ex, suppress);

        public static void Error(
            this ILogger logger,
            string logMsg,
            LogSource source = LogSource.Core,
            Exception ex = null,
            bool suppress = false)
            => logger.writeLog(logMsg, LogWeight.Error, source, ex, suppress);

        /// <summary>
        /// With Log as the logger, Debug entries are kept only when Minweight is Debug or lower or
        /// GLOBALDEBUG is on.
        /// </summary>
        public static void Debug(
            this ILogger logger,
            string logMsg,
            LogSource source = LogSource.Core,
            Exception ex = null,
            bool suppress = false)
            => logger.writeLog(logMsg, LogWeight.Debug, source, ex, suppress);
    }
}
