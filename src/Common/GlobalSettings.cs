/*
 * Keeps the program's global options in one lazily created instance that maps typed properties
 * onto string values stored under the COMMON block of a SettingBase store. Each attributed
 * property converts its value on the way in and out: booleans become "1"/"0", numbers go through
 * Parse and ToString, TimeSpans use the "c" format, enums are stored by name, and the remote user
 * list becomes one delimited string. These properties reach the store through GetValue and
 * changeValue, using the key that _propertyKeyMap holds under the property's name. On first
 * access, the Settings getter builds the instance and writes every writable property back through
 * its own setter. A smaller group of properties uses the .NET application settings in
 * Properties.Settings.Default instead, and MigrateUserConfig brings both stores up to the running
 * file version.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TorleLix.Updater;

namespace TorleLix.Common;

/// <summary>
/// Provides tools to save and job with configurable stuff.
/// </summary>
public class GlobalSettings : SettingBase
{
    /// <summary>
    /// Block name passed to every GetValue, changeValue and HasSetting call in this class, so all
    /// these options share one section of the store.
    /// </summary>
    public const string BLOCK = "COMMON";

    /// <summary>
    /// Backing field for the Settings getter; it stays null until the first access creates the
    /// instance.
    /// </summary>
    private static GlobalSettings _settings;

    /// <summary>
    /// The constructor is private, so the Settings getter is the only way to obtain an instance. It
    /// hands the base class the block name, a true flag and all instance properties, public and
    /// non-public, found by reflection.
    /// </summary>
    private GlobalSettings()
    : base(BLOCK, true, typeof(GlobalSettings).GetProperties(BindingFlags.Instance | BindingFlags.Public |
                                                             BindingFlags.NonPublic))
    { }

    public static GlobalSettings Settings
    {
        get {
            // Only the first call constructs the instance. SaveDefaults runs right after
            // construction, so every later caller gets an instance whose writable properties have
            // already been written back once.
            if (_settings == null)
            {
                _settings = new GlobalSettings();
                _settings.SaveDefaults();
            }
            return _settings;
        }
    }

    /// <summary>
    /// Brings both stores up to the running file version. It has to run before any other code
    /// depends on stored versions, because each branch below compares a stored version with
    /// BaseProgram.GetFileVersion().
    /// </summary>
    public static void MigrateUserConfig()
    {
        // The getter is read here for its side effect: the first access creates the instance and
        // runs SaveDefaults before the block's VERSION value is compared below.
        GlobalSettings settings
            = Settings; // dont remove the call, first getter used for creating an initial instance.

#pragma warning disable CA1416 // Platform compatibility
        if (Properties.Settings.Default.version != BaseProgram.GetFileVersion())
        {
            // ApplicationSettingsBase.Upgrade copies values from the previous version's user
            // settings. An ArgumentNullException from it is ignored, so the version stamp below is
            // still written.
            try { Properties.Settings.Default.Upgrade(); }
            catch (ArgumentNullException) { /*do nothing*/ }
            // Stamping the current version and saving means the next start finds matching versions
            // and skips the Upgrade call.
            Properties.Settings.Default.version = BaseProgram.GetFileVersion();
            Properties.Settings.Default.Save();
        }
#pragma warning restore CA1416 // Platform compatibility

        // The block store is versioned separately through the VERSION property. A mismatch calls
        // upgrade and then records the running version, so the branch runs once for each new file
        // version.
        if (settings.Version != BaseProgram.GetFileVersion())
        {
            //migrate settings
            settings.upgrade(settings.Version);
            settings.Version = BaseProgram.GetFileVersion();
        }
    }

    /// <summary>
    /// Gives raw string access to any key in the COMMON block, skipping the typed conversions and
    /// the _propertyKeyMap lookup that the properties below use.
    /// </summary>
    public override string this[string key]
    {
        get => GetValue(BLOCK, key);
        set => changeValue(BLOCK, key, value);
    }

#region Launcher options
    [Setting("HIDE_STILLRUNNING_POPUP", "", true)]
    [BooleanValidation(false)]
    public bool HideStillRunningInfo
    {
        // Only the exact string "1" reads as true, so a missing, empty or malformed value reads as
        // false. The setter always writes "1" or "0".
        get{ return GetValue(BLOCK, _propertyKeyMap["HideStillRunningInfo"]) == "1";}
        set{ changeValue(BLOCK, _propertyKeyMap["HideStillRunningInfo"], value ? "1" : "0");}
    }

    [Setting("HIDE_UPDATE_POPUP", "HIDE_UPDATE_POPUP", true)]
    [BooleanValidation(false)]
    public bool HideUpdateInfo
    {
        get{ return GetValue(BLOCK, _propertyKeyMap["HideUpdateInfo"]) == "1";}
        set{ changeValue(BLOCK, _propertyKeyMap["HideUpdateInfo"], value ? "1" : "0");}
    }

    [Setting("HIDE_CLOSE_POPUP", "", true)]
    [BooleanValidation(false)]
    public bool HideCloseQuestion
    {
        get{ return GetValue(BLOCK, _propertyKeyMap["HideCloseQuestion"]) =="1";}
        set{ changeValue(BLOCK, _propertyKeyMap["HideCloseQuestion"], value ? "1" : "0");}
    }

#region Remote.XXX
    [Setting("REMOTE", "", false, true)]
    [BooleanValidation(false)]
    public bool EnableRemoteAccess
    {
        get { return GetValue(BLOCK, _propertyKeyMap["EnableRemoteAccess"]) == "1"; }
        set { changeValue(BLOCK, _propertyKeyMap["EnableRemoteAccess"], value ? "1" : "0");}
    }

    [Setting("REMOTE.DEBUG", "", false, true)]
    [BooleanValidation(false)]
    public bool RemoteDebug
    {
        get { return GetValue(BLOCK, _propertyKeyMap["RemoteDebug"]) == "1"; }
        set { changeValue(BLOCK, _propertyKeyMap["RemoteDebug"], value ? "1" : "0"); }
    }
#endregion

    [Setting("REMOTE.MASTER", "", false, true)]
    [TypeValidation(typeof(string))]
    [SensitiveUserData()]
    public string RemoteAccessUser
    {
        get => GetValue(BLOCK, _propertyKeyMap["RemoteAccessUser"]);
        set => changeValue(BLOCK, _propertyKeyMap["RemoteAccessUser"], value);
    }

    [Setting("REMOTE.MASTERPASSWORD", "", false, true)]
    [TypeValidation(typeof(string))]
    [SensitiveUserData()]
    public string RemoteAccessPassword
    {
        get { return GetValue(BLOCK, _propertyKeyMap["RemoteAccessPassword"]); }
        set { changeValue(BLOCK, _propertyKeyMap["RemoteAccessPassword"], value); }
    }

    [Setting("REMOTE.IP", "", false, true)]
    [IpValidation(true)]
    [SensitiveUserData()]
    public string RemoteIP
    {
        get { return GetValue(BLOCK, _propertyKeyMap["RemoteIP"]); }
        set { changeValue(BLOCK, _propertyKeyMap["RemoteIP"], value); }
    }

    [Setting("REMOTE.PORT", "", false, true)]
    [NumberValidation(1, 65535, 0, 1024)]
    public int RemotePort
    {
        // int.Parse throws a FormatException when the stored text is not an integer. The same
        // holds for every int and long getter that follows.
        get { return int.Parse(GetValue(BLOCK, _propertyKeyMap["RemotePort"])); }
        set { changeValue(BLOCK, _propertyKeyMap["RemotePort"], value.ToString()); }
    }

    [Setting("REMOTE.USER", "", false, true)]
    [RemoteUserValidation]
    [SensitiveUserData()]
    public List<RemoteUser> RemoteUser
    {
        // The list is stored as a single string in the form user//password//acc1|acc2@@. For
        // example, "bob//pw//a|b@@" reads back as one user, bob, with accounts a and b. Each read
        // builds a new list, so changing the returned list alters nothing until it is assigned
        // back.
        get
        {
            string stored = GetValue(BLOCK, _propertyKeyMap["RemoteUser"]);
            List<RemoteUser> users = new List<RemoteUser>();
            // The setter ends every entry with "@@", including the last one. RemoveEmptyEntries
            // drops the empty piece after that final separator, and an empty stored string gives
            // an empty list.
            foreach (string entry in stored.Split(new[] { "@@" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(new[] { "//" }, StringSplitOptions.None);
                // Entries with fewer than three "//"-separated parts are skipped without an error,
                // and parts after the third are ignored. The user, password and account fields
                // therefore must not contain "//" or "@@", and account names must not contain "|",
                // or they will not read back as written.
                if (parts.Length > 2)
                {
                    users.Add(new RemoteUser { User = parts[0], Password = parts[1], Accounts = parts[2].Split('|').ToList() });
                }
            }
            return users;
        }
        set
        {
            // Writes each user in the order of the list, in the same format the getter parses.
            StringBuilder sb = new StringBuilder();
            foreach (RemoteUser ru in value)
            {
                sb.Append(ru.User);
                sb.Append("//");
                sb.Append(ru.Password);
                sb.Append("//");
                sb.Append(ru.Accounts.Join('|'));
                sb.Append("@@");
            }
            changeValue(BLOCK, _propertyKeyMap["RemoteUser"], sb.ToString());
        }
    }

    [Setting("UPDATE_CONSOLE", "", true, false)]
    [BooleanValidation(true)]
    public bool AutomaticConsoleUpdate
    {
        // Unlike the "== 1" pattern, only an explicit "0" reads as false here, so a missing or
        // malformed value reads as true.
        get{ return GetValue(BLOCK, _propertyKeyMap["AutomaticConsoleUpdate"]) != "0";}
        set{ changeValue(BLOCK, _propertyKeyMap["AutomaticConsoleUpdate"], value ? "1" : "0");}
    }

    [Setting("MULTI_THREAD", "", true, true)]
    [BooleanValidation(true)]
    public bool MultiThread
    {
        get{ return GetValue(BLOCK, _propertyKeyMap["MultiThread"]) == "1";}
        set{ changeValue(BLOCK, _propertyKeyMap["MultiThread"], value ? "1" : "0");}
    }

    [Setting("ADVANCED_SETTINGS", "", true, false)]
    [BooleanValidation(false)]
    public bool AdvancedSettings
    {
        get{ return GetValue(BLOCK, _propertyKeyMap["AdvancedSettings"]) == "1";}
        set{ changeValue(BLOCK, _propertyKeyMap["AdvancedSettings"], value ? "1" : "0");}
    }
#endregion

    #region Instances.Settings
    [Setting("AUTO_LOGIN.DELAY", "", true, true)]
    [BooleanValidation(false)]
    public bool AutoLoginDelay
    {
        get{ return GetValue(BLOCK, _propertyKeyMap["AutoLoginDelay"]) == "1";}
        set{ changeValue(BLOCK, _propertyKeyMap["AutoLoginDelay"], value ? "1" : "0");}
    }
    [Setting("WAIT_TIME", "", true, true)]
    [NumberValidation(0, 100000, 0, 50)]
    public int LoginWaitTime
    {
        get{ return int.Parse(GetValue(BLOCK, _propertyKeyMap["LoginWaitTime"])); }
        set{ changeValue(BLOCK, _propertyKeyMap["LoginWaitTime"], value.ToString()); }
    }
    [Setting("LOGOUT_WAIT_TIME", "", true, true)]
    [NumberValidation(0, 100000, 0, 5)]
    public int LogoutWaitTime
    {
        get{ return int.Parse(GetValue(BLOCK, _propertyKeyMap["LogoutWaitTime"])); }
        set{ changeValue(BLOCK, _propertyKeyMap["LogoutWaitTime"], value.ToString()); }
    }
    [Setting("SIM.RELATIVELEVEL", "", true, true)]
    [NumberValidation(-500, 500, 0, 0)]
    public int SimulationRelativeLevel
    {
        get{ return int.Parse(GetValue(BLOCK, _propertyKeyMap["SimulationRelativeLevel"])); }
        set { changeValue(BLOCK, _propertyKeyMap["SimulationRelativeLevel"], value.ToString()); }
    }
    [Setting("BOTTLES.RESTRICT_LUCK", "", true, true)]
    [BooleanValidation(false)]
    public bool RestrictLuckBottlesCompat
    {
        // This property has no setter, so SaveDefaults skips it. It serves only as the read
        // fallback for RestrictLuckItems.
        get { return GetValue(BLOCK, _propertyKeyMap["RestrictLuckBottlesCompat"]) == "1"; }
    }
    [Setting("ITEMS.RESTRICT_LUCK", "", true, true)]
    [BooleanValidation(false)]
    public bool RestrictLuckItems
    {
        // When the ITEMS key is absent from the block, the value falls back to the older BOTTLES
        // key. Once the setter writes the ITEMS key, the BOTTLES value is no longer consulted.
        get{ return HasSetting(BLOCK, _propertyKeyMap["RestrictLuckItems"]) ? GetValue(BLOCK, _propertyKeyMap["RestrictLuckItems"]) == "1" : RestrictLuckBottlesCompat; }
        set{ changeValue(BLOCK, _propertyKeyMap["RestrictLuckItems"], value ? "1" : "0");}
    }
    [Setting("BOTTLES.RESTRICT_LUCK.LEVEL", "", true, true)]
    [NumberValidation(-400, 400)]
    public int RestrictLuckBottlesLevelDiffCompat
    {
        // Read-only fallback for RestrictLuckItemsLevelDiff. SaveDefaults skips it because it has
        // no setter.
        get{ return int.Parse(GetValue(BLOCK, _propertyKeyMap["RestrictLuckBottlesLevelDiffCompat"])); }
    }
    [Setting("ITEMS.RESTRICT_LUCK.LEVEL", "", true, true)]
    [NumberValidation(-500, 500)]
    public int RestrictLuckItemsLevelDiff
    {
        // Same fallback as RestrictLuckItems: the ITEMS level wins when present, otherwise the
        // level is parsed from the BOTTLES key.
        get { return HasSetting(BLOCK, _propertyKeyMap["RestrictLuckItemsLevelDiff"]) ? int.Parse(GetValue(BLOCK, _propertyKeyMap["RestrictLuckItemsLevelDiff"])) : RestrictLuckBottlesLevelDiffCompat; }
        set { changeValue(BLOCK, _propertyKeyMap["RestrictLuckItemsLevelDiff"], value.ToString());}
    }
#endregion

#region Actions Settings
#region WaitingTimes
    [Setting("min_time_short", "", true, true)]
    [NumberValidation(0, 60000, 0, 8)]
    public int MinWaitTime
    {
        // MinWaitTime and MaxWaitTime are stored independently. Nothing in this class compares
        // them, so callers that pick a value between them must handle min greater than max
        // themselves. The same applies to the arena and mushroom wait pairs below.
        get{ return int.Parse(GetValue(BLOCK, _propertyKeyMap["MinWaitTime"])); }
        set{ changeValue(BLOCK, _propertyKeyMap["MinWaitTime"], value.ToString()); }
    }
    [Setting("max_time_short", "", true, true)]
    [NumberValidation(0, 60000, 0, 10)]
    public int MaxWaitTime
    {
        get{ return int.Parse(GetValue(BLOCK, _propertyKeyMap["MaxWaitTime"])); }
        set{ changeValue(BLOCK, _propertyKeyMap["MaxWaitTime"], value.ToString()); }
    }
    [Setting("RELOG_WAIT_TIME", "", true, true)]
    [NumberValidation(0, 30, 0, 0)]
    public int RelogWaitTime
    {
        get{ return int.Parse(GetValue(BLOCK, _propertyKeyMap["RelogWaitTime"])); }
        set{ changeValue(BLOCK, _propertyKeyMap["RelogWaitTime"], value.ToString()); }
    }
#endregion

#region ArenaSettings
    [Setting("ARENA.MIN_CHANCE", "", true, true)]
    [NumberValidation(0, 100, 0, 50)]
    public int MinArenaChance
    {
        get { return int.Parse(GetValue(BLOCK, _propertyKeyMap["MinArenaChance"])); }
        set { changeValue(BLOCK, _propertyKeyMap["MinArenaChance"], value.ToString()); }
    }
    [Setting("ARENA.MIN_WAIT", "", true, true)]
    [NumberValidation(0, 600, 0, 11)]
    public int ArenaMinWaitTime
    {
        get { return int.Parse(GetValue(BLOCK, _propertyKeyMap["ArenaMinWaitTime"])); }
        set { changeValue(BLOCK, _propertyKeyMap["ArenaMinWaitTime"], value.ToString()); }
    }
    [Setting("ARENA.MAX_WAIT", "", true, true)]
    [NumberValidation(0, 600, 0, 15)]
    public int ArenaMaxWaitTime
    {
        get { return int.Parse(GetValue(BLOCK, _propertyKeyMap["ArenaMaxWaitTime"])); }
        set { changeValue(BLOCK, _propertyKeyMap["ArenaMaxWaitTime"], value.ToString()); }
    }
#endregion ArenaSettings

    [Setting("WEBSHOP.COLLECT_FREE_MUSH.MIN_WAIT", "", true)]
    [NumberValidation(0, 60, 0, 1)]
    public int CollectFreeMushroomMinWait
    {
        get{ return int.Parse(GetValue(BLOCK, _propertyKeyMap["CollectFreeMushroomMinWait"]))
        ; }
        set{ changeValue(BLOCK, _propertyKeyMap["CollectFreeMushroomMinWait"], value.ToString()); }
    }
    [Setting("WEBSHOP.COLLECT_FREE_MUSH.MAX_WAIT", "", true)]
    [NumberValidation(0, 60, 0, 2)]
    public int CollectFreeMushroomMaxWait
    {
        get{ return int.Parse(GetValue(BLOCK, _propertyKeyMap["CollectFreeMushroomMaxWait"])); }
        set{ changeValue(BLOCK, _propertyKeyMap["CollectFreeMushroomMaxWait"], value.ToString()); }
    }
#endregion

#region GUI Options
    [Setting("LANG", "", true)]
    [TypeValidation(typeof(string), "en")]
    public string Language
    {
        get{ return GetValue(BLOCK, _propertyKeyMap["Language"]); }
        set{ changeValue(BLOCK, _propertyKeyMap["Language"], value); }
    }
#endregion

#region Update Options
    [Setting("UPDATECHANNEL", "", true)]
    [EnumValidation(typeof(UpdateChannel), UpdateChannel.Stable)]
    public UpdateChannel UpdateChannel
    {
        // Enum.Parse is called with ignoreCase true, so "stable" and "Stable" both read as
        // UpdateChannel.Stable. A name that is not in the enum throws an ArgumentException.
        get{ return (UpdateChannel)Enum.Parse(typeof(UpdateChannel), GetValue(BLOCK, _propertyKeyMap["UpdateChannel"]), true); }
        set
        {
            // Both branches write the value, so assigning the channel that is already stored still
            // goes through changeValue.
            if (UpdateChannel != value)
            {
                changeValue(BLOCK, _propertyKeyMap["UpdateChannel"], value.ToString());
            }
            else
            { // Force file-overwrite
                changeValue(BLOCK, _propertyKeyMap["UpdateChannel"], value.ToString());
            }
        }
    }
    [Setting("UPDATE.CHECKHOURLY", "", true)]
    [BooleanValidation(true)]
    public bool CheckHourlyUpdates
    {
        // Reads as true unless the stored value is exactly "0". The same holds for UseCaching and
        // BackupIni below.
        get{ return GetValue(BLOCK, _propertyKeyMap["CheckHourlyUpdates"]) != "0";}
        set{ changeValue(BLOCK, _propertyKeyMap["CheckHourlyUpdates"], value ? "1" : "0");}
    }
#endregion

#region Backup Options
    [Setting("CACHING", "", true)]
    [BooleanValidation(true)]
    public bool UseCaching
    {
        get{ return GetValue(BLOCK, _propertyKeyMap["UseCaching"]) != "0";}
        set{ changeValue(BLOCK, _propertyKeyMap["UseCaching"], value ? "1" : "0");}
    }
    [Setting("BACKUP_INI", "", true)]
    [BooleanValidation(true)]
    public bool BackupIni
    {
        get{ return GetValue(BLOCK, _propertyKeyMap["BackupIni"]) != "0";}
        set { changeValue(BLOCK, _propertyKeyMap["BackupIni"], value ? "1" : "0"); }
    }

    [Setting("BACKUP_INI.TIMES", "", true)]
    [NumberValidation(0, 100, 0, 3)]
    public int BackupIniTimes
    {
        get{ return int.Parse(GetValue(BLOCK, _propertyKeyMap["BackupIniTimes"])); }
        set{ changeValue(BLOCK, _propertyKeyMap["BackupIniTimes"], value.ToString()); }
    }
#endregion

#region Internal
    [Setting("HIDEWINDOW", "", true, false)]
    [BooleanValidation(false)]
    public bool HideWindow
    {
        get { return GetValue(BLOCK, _propertyKeyMap["HideWindow"]) == "1"; }
        set { changeValue(BLOCK, _propertyKeyMap["HideWindow"], value ? "1" : "0"); }
    }
    [Setting("VERSION", "", false, false)]
    [TypeValidation(typeof(System.Version), "1.0.0.0")]
    public string Version
    {
        get{ return GetValue(BLOCK, _propertyKeyMap["Version"]); }
        set{ changeValue(BLOCK, _propertyKeyMap["Version"], value); }
    }
#endregion

#region Crash support
    [Setting("SEND_ERRORMESSAGES", "", true)]
    [EnumValidation(typeof(SendErrorMessage), SendErrorMessage.Ask)]
    public SendErrorMessage SendErrorMessages
    {
        // Stored by enum name, as written by value.ToString(), and read back case-insensitively.
        get{ return (SendErrorMessage) Enum.Parse(typeof(SendErrorMessage), GetValue(BLOCK, _propertyKeyMap["SendErrorMessages"]), true); }
        set{ changeValue(BLOCK, _propertyKeyMap["SendErrorMessages"], value.ToString()); }
    }
#endregion

#region Driver Info
    [Setting("USERAGENT", "", true, false)]
    [NoValidation("TorleLix.Common.UserAgents", "GetDefaultUserAgent")]
    public string UserAgent
    {
        get { return GetValue(BLOCK, _propertyKeyMap["UserAgent"]); }
        set { changeValue(BLOCK, _propertyKeyMap["UserAgent"], value); }
    }
#endregion


#region Proxy
    [Setting("PROXY", "", true, true)]
    [TypeValidation(typeof(string))]
    [SensitiveUserData()]
    public string Proxy
    {
        get{ return GetValue(BLOCK, _propertyKeyMap["Proxy"]); }
        set{ changeValue(BLOCK, _propertyKeyMap["Proxy"], value); }
    }

    [Setting("PROXY.USER", "", true, true)]
    [TypeValidation(typeof(string))]
    [SensitiveUserData()]
    public string ProxyUser
    {
        get { return GetValue(BLOCK, _propertyKeyMap["ProxyUser"]); }
        set { changeValue(BLOCK, _propertyKeyMap["ProxyUser"], value); }
    }

    [Setting("PROXY.PASSWORD", "", true, true)]
    [TypeValidation(typeof(string))]
    [SensitiveUserData()]
    public string ProxyPasswd
    {
        get { return GetValue(BLOCK, _propertyKeyMap["ProxyPasswd"]); }
        set { changeValue(BLOCK, _propertyKeyMap["ProxyPasswd"], value); }
    }
#endregion

#region Logging
    //Stat settings
    [Setting("STATISTIC.SEND", "", true)]
    [BooleanValidation(false)]
    public bool SendProgress
    {
        get { return GetValue(BLOCK, _propertyKeyMap["SendProgress"]) == "1"; }
        set { changeValue(BLOCK, _propertyKeyMap["SendProgress"], value ? "1" : "0"); }
    }

    [Setting("STATISTIC.MAX_AGE", "", true)]
    [NumberValidation(0, 3650, 0, 180)]//10y, 180 by default
    public int KeepStatisticsDays
    {
        get{ return int.Parse(GetValue(BLOCK, _propertyKeyMap["KeepStatisticsDays"])); }
        set{ changeValue(BLOCK, _propertyKeyMap["KeepStatisticsDays"], value.ToString()); }
    }

    [Setting("LOG.BYTE_COUNT", "", true, true)]
    [NumberValidation(0, 107_374_182_400)]
    public long MaxLogBytesCount
    {
        // Parsed as a long because the byte count can exceed the int range.
        get{ return long.Parse(GetValue(BLOCK, _propertyKeyMap["MaxLogBytesCount"])); }
        set{ changeValue(BLOCK, _propertyKeyMap["MaxLogBytesCount"], value.ToString()); }
    }
    /// <summary>
    /// Reads and writes the same stored byte count as MaxLogBytesCount, expressed in mebibytes.
    /// This property has no Setting attribute but does have a setter, so SaveDefaults also reads it
    /// and writes it back.
    /// </summary>
    public long MaxLogMBCount
    {
        // Integer division truncates: a stored value of 1,500,000 bytes reads as 1.
        get{ return long.Parse(GetValue(BLOCK, _propertyKeyMap["MaxLogBytesCount"])) / 1024 / 1024; }
        // Writing 10 stores 10 × 1024 × 1024 = 10,485,760 bytes.
        set{ changeValue(BLOCK, _propertyKeyMap["MaxLogBytesCount"], (value * 1024 * 1024).ToString()); }
    }
    [Setting("LOG.KEEP_OLD_LOGFILES_COUNT", "", true, true)]
    [NumberValidation(0, 100)]
    public int MaxHistoryLogFileCount
    {
        get{ return int.Parse(GetValue(BLOCK, _propertyKeyMap["MaxHistoryLogFileCount"])); }
        set{ changeValue(BLOCK, _propertyKeyMap["MaxHistoryLogFileCount"], value.ToString()); }
    }

    [Setting("LOG_SENT_COMMANDS", "", true)]
    [BooleanValidation(false)]
    public bool LogSentCommands
    {
        get { return GetValue(BLOCK, _propertyKeyMap["LogSentCommands"]) == "1"; }
        set{ changeValue(BLOCK, _propertyKeyMap["LogSentCommands"], value ? "1" : "0"); }
    }
#endregion

#region Notify
    [Setting("NOTIFY", "", true)]
    [BooleanValidation(false)]
    public bool Notify
    {
        get{ return GetValue(BLOCK, _propertyKeyMap["Notify"]) == "1";}
        set{ changeValue(BLOCK, _propertyKeyMap["Notify"], value ? "1" : "0");}
    }
    [Setting("NOTIFY.EMAIL_ADDR", "", true)]
    [EmailValidation("")]
    [SensitiveUserData()]
    public string NotifyEmail
    {
        get{ return GetValue(BLOCK, _propertyKeyMap["NotifyEmail"]);}
        set{ changeValue(BLOCK, _propertyKeyMap["NotifyEmail"], value);}
    }
    [Setting("NOTIFY.INTERVAL", "", true)]
    [TimeSpanValidation(0, int.MaxValue, 0)]
    public TimeSpan NotifyInterval
    {
        // Read and written with the invariant "c" format, so 22:30 is stored as "22:30:00" and
        // a day and a half as "1.12:00:00".
        get{ return TimeSpan.ParseExact(GetValue(BLOCK, _propertyKeyMap["NotifyInterval"]),"c", CultureInfo.InvariantCulture); }
        // The setter formats with the same "c" pattern that the getter parses with ParseExact, so
        // the two stay symmetric.
        set{ changeValue(BLOCK, _propertyKeyMap["NotifyInterval"], value.ToString("c"));}
    }
    [Setting("NOTIFY.LEVEL", "", true, true)]
    [EnumValidation(typeof(LogWeight), LogWeight.Fatal)]
    public LogWeight NotifyLevel
    {
        // Stored by name and read back case-insensitively.
        get{ return (LogWeight)Enum.Parse(typeof(LogWeight), GetValue(BLOCK, _propertyKeyMap["NotifyLevel"]), true); }
        set
        {
            // Log.Minweight is updated before the value is stored, so assigning changes the
            // logger's threshold at once. Because SaveDefaults invokes every setter, building the
            // instance also sets Log.Minweight to the stored level; reading the property does not
            // touch Log.
            Log.Minweight = value;
            changeValue(BLOCK, _propertyKeyMap["NotifyLevel"], value.ToString());
        }
    }
    [Setting("NOTIFY.TYPE", "", true)]
    [EnumValidation(typeof(NotifyType), NotifyType.One)]
    public NotifyType NotifyType
    {
        get{ return (NotifyType) Enum.Parse(typeof(NotifyType), GetValue(BLOCK, _propertyKeyMap["NotifyType"]),true); }
        set{ changeValue(BLOCK, _propertyKeyMap["NotifyType"], value.ToString()); }
    }
#endregion

#region Internal Hardware Stuff
    public string HWID
    {
        // This group lives in the .NET application settings, not in the COMMON block. Changes
        // there persist only when Properties.Settings.Default.Save() is called, as
        // MigrateUserConfig does.
        get{ return Properties.Settings.Default.HWID;}
        set{ Properties.Settings.Default.HWID = value; }
    }

    public string ShockwaveVer
    {
        get{ return Properties.Settings.Default.ShockwaveFlashHeader;}
        // An empty string is ignored, so the stored header cannot be cleared through this
        // property. CryptoKey, CryptoIV and HashConst use the same guard.
        set{ if (value != "") Properties.Settings.Default.ShockwaveFlashHeader = value;}
    }

    [SensitiveUserData()]
    public string CryptoKey
    {
        get{ return Properties.Settings.Default.CryptoKey;}
        set{ if (value != "") Properties.Settings.Default.CryptoKey = value; }
    }

    [SensitiveUserData()]
    public string CryptoIV {
        // Each doubled backslash in the stored text is returned as a single one. The setter stores
        // its input unchanged.
        get{ return Properties.Settings.Default.CryptoIV.Replace(@"\\", @"\");}
        set{ if (value != "")Properties.Settings.Default.CryptoIV = value; }
    }

    public string HashConst
    {
        get{ return Properties.Settings.Default.HashConst;}
        set{ if (value != "") Properties.Settings.Default.HashConst = value; }
    }

    public long AppVersion
    {
        // The getter never returns less than 2,700,000,000,000: a smaller stored value is raised
        // to that floor, while the setter stores whatever it is given.
        get{ return Math.Max(Properties.Settings.Default.AppVersion, 2_700_000_000_000L);}
        set{ Properties.Settings.Default.AppVersion = value; }
    }
#endregion

#region Sleep-Night

    public bool SleepNight
    {
        // Equal start and end times mean the sleep window is off. Any other pair turns it on.
        get { return SleepNightStart != SleepNightEnd; }
    }

    [Setting("SLEEP.NIGHT.EVENING", "", true)]
    [TimeSpanValidation(0, 86400000, 0)]
    public TimeSpan SleepNightStart
    {
        get { return TimeSpan.ParseExact(GetValue(BLOCK, _propertyKeyMap["SleepNightStart"]), "c", CultureInfo.InvariantCulture); }
        set { changeValue(BLOCK, _propertyKeyMap["SleepNightStart"], value.ToString("c")); }
    }

    [Setting("SLEEP.NIGHT.MORNING", "", true)]
    [TimeSpanValidation(0, 86400000, 0)]
    public TimeSpan SleepNightEnd
    {
        get{ return TimeSpan.ParseExact(GetValue(BLOCK, _propertyKeyMap["SleepNightEnd"]),"c", CultureInfo.InvariantCulture); }
        set{ changeValue(BLOCK, _propertyKeyMap["SleepNightEnd"], value.ToString("c")); }
    }

    public TimeWindow SleepNightWindow
    {
        // Builds a new TimeWindow from the two stored times on each read.
        get { return new TimeWindow(SleepNightStart, SleepNightEnd); }
    }

    public bool IsCurrentlySleepNightTime
    {
        // Uses the local time of day and delegates to the static checkSleepNightTime with the two
        // stored times.
        get { return checkSleepNightTime(DateTime.Now.TimeOfDay, SleepNightStart, SleepNightEnd); }
    }

    public TimeSpan realSleepNightEndTime
    {
        // When the end is at or before the start, the window runs past midnight, so one day is
        // added. For example, a start of 22:00 and an end of 06:00 give 1.06:00:00, while 01:00 to
        // 05:00 returns 05:00 unchanged.
        get { return SleepNightEnd > SleepNightStart ? SleepNightEnd : SleepNightEnd.Add(TimeSpan.FromDays(1)); }
    }
#endregion

#region Auto-Shutdown
    [Setting("AUTO_SHUTDOWN.PC", "", true)]
    [BooleanValidation(false)]
    public bool AutoShutdownPC
    {
        get{ return GetValue(BLOCK, _propertyKeyMap["AutoShutdownPC"]) == "1"; }
        set{ changeValue(BLOCK, _propertyKeyMap["AutoShutdownPC"], value ? "1" : "0"); }
    }
    [Setting("AUTO_SHUTDOWN", "", true)]
    [BooleanValidation(false)]
    public bool AutoShutdown
    {
        get{ return GetValue(BLOCK, _propertyKeyMap["AutoShutdown"]) == "1"; }
        set{ changeValue(BLOCK, _propertyKeyMap["AutoShutdown"], value ? "1" : "0"); }
    }
#endregion

#region Smart
    [Setting("TAVERN.SMART.MODIFIER", "", true, true)]
    [NumberValidation(0, 1, 2, 0.98)]
    public double SmartMod
    {
        // Both reading and writing use the invariant culture, so "0.98" is stored with a dot
        // whatever the machine's locale.
        get { return double.Parse(GetValue(BLOCK, _propertyKeyMap["SmartMod"]), CultureInfo.InvariantCulture); }
        set { changeValue(BLOCK, _propertyKeyMap["SmartMod"], value.ToString(CultureInfo.InvariantCulture)); }
    }
#endregion

#region skillMod
    [Setting("SKILLS.MODDUNG", "", true, true)]
    [NumberValidation(0, 1, 2, 0.5)]
    public double SkillModDungeon
    {
        get { return double.Parse(GetValue(BLOCK, _propertyKeyMap["SkillModDungeon"]), CultureInfo.InvariantCulture); }
        // The value is rounded to two places and written with a fixed two-decimal format: 0.456 is
        // stored as "0.46" and 0.5 as "0.50".
        set { changeValue(BLOCK, _propertyKeyMap["SkillModDungeon"], Math.Round(value,2).ToString("0.00", CultureInfo.InvariantCulture)); }
    }
    [Setting("SKILLS.MODARENA", "", true, true)]
    [NumberValidation(0, 1, 2, 0.5)]
    public double SkillModArena
    {
        get { return double.Parse(GetValue(BLOCK, _propertyKeyMap["SkillModArena"]), CultureInfo.InvariantCulture); }
        set { changeValue(BLOCK, _propertyKeyMap["SkillModArena"], Math.Round(value,2).ToString("0.00", CultureInfo.InvariantCulture)); }
    }
#endregion

#region Misc
    [Setting("GUILD.STOREMESSAGES", "", true)]
    [BooleanValidation(false)]
    public bool StoreGuildMessages
    {
        get{ return GetValue(BLOCK, _propertyKeyMap["StoreGuildMessages"]) == "1";}
        set{ changeValue(BLOCK, _propertyKeyMap["StoreGuildMessages"], value ? "1" : "0");}
    }

    [Setting("SIMULATION.ENABLEFANCY", "", true, true)]
    [BooleanValidation(false)]
    public bool EnableNewSimulation
    {
        get{ return GetValue(BLOCK, _propertyKeyMap["EnableNewSimulation"]) == "1";}
        set{ changeValue(BLOCK, _propertyKeyMap["EnableNewSimulation"], value ? "1" : "0"); }
    }

    [Setting("ARENA.LOCK_OP_TIME", "", true, true)]
    [TimeSpanValidation(0, 1209600000, 86400000)]
    public TimeSpan ArenaLockOpponentsTime
    {
        get{ return TimeSpan.ParseExact(GetValue(BLOCK, _propertyKeyMap["ArenaLockOpponentsTime"]), "c", CultureInfo.InvariantCulture); }
        set{ changeValue(BLOCK, _propertyKeyMap["ArenaLockOpponentsTime"], value.ToString("c")); }
    }

    /// <summary>
    /// Always returns false and has no setter, so SaveDefaults never touches it.
    /// </summary>
    public bool GLOBALDEBUG
    {
        get => false;
    }

    [Setting("GUILD.WINDOW.LAYOUT", "", false, true)]
    [EnumValidation(typeof(GuildWindowParts), GuildWindowParts.All)]
    public GuildWindowParts GuildWindowLayout
    {
        // Unlike the other enum getters, this Enum.Parse call has no ignoreCase argument, so the
        // stored name must match the enum member's case exactly.
        get { return (GuildWindowParts)Enum.Parse(typeof(GuildWindowParts), GetValue(BLOCK, _propertyKeyMap["GuildWindowLayout"])); }
        set { changeValue(BLOCK, _propertyKeyMap["GuildWindowLayout"], value.ToString()); }
    }
    [Setting("MISC.USEBLUEBGFOREPICS", "", true)]
    [BooleanValidation(true)]
    public bool UseBlueBGForEpics
    {
        get { return GetValue(BLOCK, _propertyKeyMap["UseBlueBGForEpics"]) != "0"; }
        set { changeValue(BLOCK, _propertyKeyMap["UseBlueBGForEpics"], value ? "1" : "0"); }
    }
    [Setting("MISC.COUNTALLUNREADMESSAGES", "", true)]
    [BooleanValidation(false)]
    public bool CountAllUnreadMessages
    {
        get { return GetValue(BLOCK, _propertyKeyMap["CountAllUnreadMessages"]) == "1"; }
        set { changeValue(BLOCK, _propertyKeyMap["CountAllUnreadMessages"], value ? "1" : "0"); }
    }

    [Setting("GLOBDEB", "", false, false)]
    [TypeValidation(typeof(string), "")]
    public string GLOBALDEBUGKEY
    {
        get { return GetValue(BLOCK, _propertyKeyMap["GLOBALDEBUGKEY"]); }
        set { changeValue(BLOCK, _propertyKeyMap["GLOBALDEBUGKEY"], value); }
    }

    [Setting("GLOBDSKIN", "", false, false)]
    [BooleanValidation(false)]
    public bool GLOBALDSKIN
    {
        get { return GetValue(BLOCK, _propertyKeyMap["GLOBALDSKIN"]) == "1"; }
        set { changeValue(BLOCK, _propertyKeyMap["GLOBALDSKIN"], value ? "1" : "0"); }
    }

    [Setting("GLOBDSKINCONT", "", false, false)]
    [BooleanValidation(false)]
    public bool GLOBALDSKINContrast
    {
        get { return GetValue(BLOCK, _propertyKeyMap["GLOBALDSKINContrast"]) == "1"; }
        set { changeValue(BLOCK, _propertyKeyMap["GLOBALDSKINContrast"], value ? "1" : "0"); }
    }

    [Setting("IDLEGAME.GROUPLOGGING", "", true)]
    [BooleanValidation(true)]
    public bool IdleGameGroupLog
    {
        get { return GetValue(BLOCK, _propertyKeyMap["IdleGameGroupLog"]) != "0"; }
        set { changeValue(BLOCK, _propertyKeyMap["IdleGameGroupLog"], value ? "1" : "0"); }
    }

    [Setting("EVENTS.CALENDAR", "", true)]
    [TypeValidation(typeof(string), "")]
    public string EventCalendarString
    {
        get { return GetValue(BLOCK, _propertyKeyMap["EventCalendarString"]); }
        set { changeValue(BLOCK, _propertyKeyMap["EventCalendarString"], value); }
    }
#endregion

#region StaticHelper

    /// <summary>
    /// Static, so the sleep check can be run on arbitrary times without the instance;
    /// IsCurrentlySleepNightTime passes the current time and the stored window.
    /// </summary>
    public static bool checkSleepNightTime(TimeSpan toCheck, TimeSpan SleepNightStart, TimeSpan SleepNightEnd)
    {
        return toCheck.isTimeBetween(SleepNightStart, SleepNightEnd, false);
    }

#endregion

#region Internal Methods
    /// <summary>
    /// Writes each writable public property back with the value its own getter returns. As a
    /// result, every value passes through its setter's formatting once, and side effects such as
    /// NotifyLevel updating Log.Minweight also run at construction.
    /// </summary>
    private void SaveDefaults()
    {
        foreach (PropertyInfo prop in typeof(GlobalSettings).GetProperties())
        {
            // The indexer appears to reflection as "Item" and is excluded, as is GLOBALDEBUGKEY
            // while its current value is empty. Properties without a setter, such as
            // RestrictLuckBottlesCompat, GLOBALDEBUG and the Settings getter, fail the CanWrite
            // test.
            if (prop.CanWrite && prop.Name != "Item" // Exclude indexer 
                    && ! (prop.Name == "GLOBALDEBUGKEY" && (string?)prop.GetValue(this, null) == ""))
            {
                // Both accessors are invoked through reflection. The null-conditional calls skip a
                // property whose get or set method is not public.
                prop.GetSetMethod()?.Invoke(this, new object?[] { prop.GetGetMethod()?.Invoke(this, Array.Empty<object>()) });
            }
        }
    }

    /// <summary>
    /// Assigns the given string to the VERSION key. MigrateUserConfig overwrites that key with the
    /// running file version right after this call.
    /// </summary>
    private void upgrade(string newVersion)
    {
        Version = newVersion;
    }
#endregion
}
