/*
 * Authenticates remote requests and counts failed attempts. Validate first tries a Session-Id
 * request header, looked up under the caller's IP joined to that id. Without one, it checks the
 * single remote-access account from global settings and then the RemoteUser list, and stores the
 * accepted name in RequestInformation.Username. CreateSession issues a new id bound to that stored
 * name and returns it in a response header, so the name must already be set, as Validate does.
 * Sessions and login errors live in static dictionaries shared by every instance, each guarded by
 * its own lock.
 */
namespace TorleLix.Remote
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Net;
    using System.Net.Mail;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using TorleLix.Common;
    using TorleLix.Remote.Data;

    public class MyCustomUserNameValidator
    {
        /// <summary>
        /// Validate reads this header from requests, and CreateSession writes it to responses.
        /// </summary>
        private const string HEADER_SESSION_ID = "Session-Id";
        /// <summary>
        /// Validate rejects sessions older than this many hours, and CreateSession purges them.
        /// </summary>
        private const int SESSION_TIMEOUT_HOURS = 3;

        // Read live, as CheckAuthentication reads it, so users changed after the first request count.
        private List<RemoteUser> _user => GlobalSettings.Settings.RemoteUser;

        /// <summary>
        /// Failed attempts are keyed by "user@ip", and each entry counts the tries and stamps the
        /// last one. The dictionary is public and static, so outside readers see the same one;
        /// writes here go through _loginErrorsLock.
        /// </summary>
        public static Dictionary<string, RemoteLoginError> LoginErrors { get; set; } = new();

        /// <summary>
        /// Keys are IP + "_" + session id, so an id presented from a different address is not
        /// found.
        /// </summary>
        private static readonly Dictionary<string, SessionInfo> _sessions = new();

        private static readonly object _sessionLock = new();

        private static readonly object _loginErrorsLock = new();

        /// <summary>
        /// Discards the result and passes an empty ip and port, so the session key starts with "_"
        /// and errors are logged with an empty IP.
        /// </summary>
        public void Validate(string userName, string password)
        {
            this.Validate(userName, password, "", "");
        }

        /// <summary>
        /// Returns the accepted user name or throws SecurityException; a session whose stored name
        /// is null falls through to the credential checks below.
        /// </summary>
        public string? Validate(string? userName, string? password, string ip, string port)
        {
            string? validatedUserName = null;

            // Wenn ein Sessionheader vorhanden ist, versucht der Server diese Sessoin zu nutzen
            if (RequestInformation.Headers.ContainsKey(HEADER_SESSION_ID))
            {
                var sessionId = RequestInformation.Headers[HEADER_SESSION_ID];
                var sessionKey = ip + "_" + sessionId;
                lock (_sessionLock)
                {
                    // An unknown id counts as a failed attempt and throws at once; supplied
                    // credentials are not tried as a fallback.
                    if (!_sessions.ContainsKey(sessionKey))
                    {
                        this.logLoginError(userName, ip, port);
                        LoggerExtensionsWithOptionalParameters.writeLog(Log.GeneralLog, string.Format(Properties.Resources.remoteSessionError, ip), LogWeight.Warn, LogSource.Remoting);
                        throw new System.Security.SecurityException("Unknown Sessionid");
                    }

                    var session = _sessions[sessionKey];

                    // An expired session is removed when it is presented again or when a new session is created.
                    if (session.creationDate < DateTime.Now.AddHours(-SESSION_TIMEOUT_HOURS))
                    {
                        this.logLoginError(userName, ip, port);
                        LoggerExtensionsWithOptionalParameters.writeLog(Log.GeneralLog, string.Format(Properties.Resources.remoteSessionExpiredError, ip), LogWeight.Warn, LogSource.Remoting);
                        _sessions.Remove(sessionKey);
                        throw new System.Security.SecurityException("Expired Sessionid");
                    }
                    else
                    {
                        validatedUserName = session.username;
                    }
                }
            }

            // Only when no session supplied a name is a null user or password refused, and this
            // refusal is not recorded in LoginErrors.
            if (validatedUserName == null)
            {
                if (userName == null || password == null)
                {
                    throw new System.Security.SecurityException("anonymous access not allowed");
                }
            }

            // The global remote-access account is checked before the RemoteUser list and wins if
            // both would match.
            if (validatedUserName == null && userName == GlobalSettings.Settings.RemoteAccessUser && password == GlobalSettings.Settings.RemoteAccessPassword)
            {
                validatedUserName = GlobalSettings.Settings.RemoteAccessUser;
            }

            // Username und Password prüfen
            if (validatedUserName == null)
            {
                // Both user and password must match exactly with ordinal string equality, and the
                // first matching entry is used.
                var foundEntry = this._user.Where(ent => ent.User == userName && ent.Password == password).FirstOrDefault();
                if (foundEntry == null)
                {
                    this.logLoginError(userName, ip, port);
                    LoggerExtensionsWithOptionalParameters.writeLog(Log.GeneralLog, string.Format(Properties.Resources.remoteLoginError, userName), LogWeight.Warn, LogSource.Remoting);
                    throw new System.Security.SecurityException("Unknown Username or Password");
                }

                validatedUserName = foundEntry.User;
            }

            // Stored for later steps of the same request; CreateSession reads it as the session
            // owner.
            RequestInformation.Username = validatedUserName;

            return validatedUserName;
        }

        private void logLoginError(string? username, string ip, string port)
        {
            // Joining name and IP makes the same name from two addresses count separately; a null
            // name yields the key "@ip".
            var loginkey = username + "@" + ip;
            lock (_loginErrorsLock)
            {
                if (!LoginErrors.ContainsKey(loginkey))
                {
                    LoginErrors.Add(loginkey, new RemoteLoginError { User = username, IP = ip, Port = port, TryCount = 1, LastTry = DateTime.Now });
                }
                else
                {
                    var logging = LoginErrors[loginkey];
                    logging.LastTry = DateTime.Now;
                    logging.TryCount++;
                }
            }
        }

        /// <summary>
        /// 16 random bytes encode in Base64 to a 24-character string ending in "==".
        /// </summary>
        private static string GenerateSessionID()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
        }

        /// <summary>
        /// Creates a session only for requests without a Session-Id header, so an existing session
        /// is never replaced; the client must send the id back from the same IP.
        /// </summary>
        public static void CreateSession(System.Net.HttpListenerContext ctx)
        {
            if (!RequestInformation.Headers.ContainsKey(HEADER_SESSION_ID))
            {
                var ip = ctx.Request.RemoteEndPoint.Address.ToString();
                var sessionId = $"SID:ANON:www.sessions.example:{GenerateSessionID()}-{Thread.CurrentThread.ManagedThreadId}";

                var sessionKey = ip + "_" + sessionId;
                lock (_sessionLock)
                {
                    // Expired sessions of all clients are purged here under the same lock; ToList
                    // collects the keys first, so the dictionary is not changed while it is
                    // enumerated.
                    var expiredKeys = _sessions.Where(s => s.Value.creationDate < DateTime.Now.AddHours(-SESSION_TIMEOUT_HOURS)).Select(s => s.Key).ToList();
                    foreach (var expiredKey in expiredKeys)
                    {
                        _sessions.Remove(expiredKey);
                    }

                    // Indexer assignment overwrites an entry with the same key instead of
                    // throwing.
                    _sessions[sessionKey] = new SessionInfo
                    {
                        username = RequestInformation.Username,
                        creationDate = DateTime.Now,
                    };
                }
                // The header is added after the lock is released, because only the response needs
                // it.
                ctx.Response.Headers.Add(HEADER_SESSION_ID, sessionId);
            }
        }

        /// <summary>
        /// Mutable per-session record whose fields are read and written only while _sessionLock is
        /// held.
        /// </summary>
        private class SessionInfo
        {
            public DateTime creationDate;
            public string? username;
        }
    }
}
