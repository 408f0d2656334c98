/*
 * Exposes the SERVER block of the settings file through a lazily created shared instance. Reads
 * and writes go through the SettingBase validation, with strict key checks turned off.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common;

public class ServerSettings : SettingBase
{
    public ServerSettings() : base(BLOCK, false, typeof(ServerSettings).GetProperties(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)) { }
    public const string BLOCK = "SERVER";

    private static ServerSettings? _settings;
    public static ServerSettings Settings
    {
        get
        {
            if (_settings == null)
            {
                _settings = new ServerSettings();
            }
            return _settings;
        }
    }

    public override string this[string key]
    {
        // With strict checks off, keys without a registered property are read and written
        // unvalidated.
        get => GetValue(BLOCK, key);
        set => changeValue(BLOCK, key, value);
    }

    [Setting("USELOWERCASE", "", true, false)]
    [RegExValidation(@"(.*\.[a-z]+;)*(.*\.[a-z]+)|^$", "")]
    public List<string> UseLowerCaseServerList
    {
        // The list is stored as one semicolon-joined string, and empty entries are dropped:
        // "a.de;;b.com" reads back as [a.de, b.com].
        get => GetValue(BLOCK, _propertyKeyMap[nameof(UseLowerCaseServerList)]).Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
        set => changeValue(BLOCK, _propertyKeyMap[nameof(UseLowerCaseServerList)], string.Join(";", value));
    }
}
