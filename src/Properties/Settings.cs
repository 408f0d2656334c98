/*
 * Holds per-user strings and one number that persist through .NET application settings. Each
 * property reads and writes the base indexer under its own name through nameof, so renaming a
 * property also changes the key it is stored under.
 */
using System.Configuration;

namespace TorleLix.Properties;

/// <summary>
/// The per-user application settings (user.config). Values that the code does not reveal start
/// empty.
/// </summary>
public sealed class Settings : ApplicationSettingsBase
{
    /// <summary>
    /// Default wraps one instance with Synchronized, so calls from several threads on the shared
    /// object go through one lock.
    /// </summary>
    public static Settings Default { get; } = (Settings)Synchronized(new Settings());

    [UserScopedSetting, DefaultSettingValue("")]
    public string version { get => (string)this[nameof(version)]; set => this[nameof(version)] = value; }

    [UserScopedSetting, DefaultSettingValue("")]
    public string LastUserAgent { get => (string)this[nameof(LastUserAgent)]; set => this[nameof(LastUserAgent)] = value; }

    [UserScopedSetting, DefaultSettingValue("")]
    public string HWID { get => (string)this[nameof(HWID)]; set => this[nameof(HWID)] = value; }

    [UserScopedSetting, DefaultSettingValue("")]
    public string ShockwaveFlashHeader { get => (string)this[nameof(ShockwaveFlashHeader)]; set => this[nameof(ShockwaveFlashHeader)] = value; }

    [UserScopedSetting, DefaultSettingValue("")]
    public string CryptoKey { get => (string)this[nameof(CryptoKey)]; set => this[nameof(CryptoKey)] = value; }

    [UserScopedSetting, DefaultSettingValue("")]
    public string CryptoIV { get => (string)this[nameof(CryptoIV)]; set => this[nameof(CryptoIV)] = value; }

    [UserScopedSetting, DefaultSettingValue("")]
    public string HashConst { get => (string)this[nameof(HashConst)]; set => this[nameof(HashConst)] = value; }

    /// <summary>
    /// The default text "0" is converted to a long when the setting is created, and the getter
    /// unboxes the stored object as a long.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("0")]
    public long AppVersion { get => (long)this[nameof(AppVersion)]; set => this[nameof(AppVersion)] = value; }
}
