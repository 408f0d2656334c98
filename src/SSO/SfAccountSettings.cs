/*
 * Stores one SSO account's identifier and its JSON-serialized credentials as settings in a block
 * named "SSO:" plus the upper-cased account id. Each property forwards to GetSetting or
 * ChangeValue. These use the calling property's name to find its setting key in the base class's
 * _propertyKeyMap, then read or write that key in the block.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using TorleLix.Common;

namespace TorleLix.SSO;

/// <summary>
/// Settings component for the sf account
/// </summary>
public class SfAccountSettings : SettingBase
{
    /// <summary>
    /// accountId must be non-null, since ToUpper runs while the base block name is built; a null
    /// creds leaves Credentials untouched.
    /// </summary>
    public SfAccountSettings(string accountId, SfAccountCredentials? creds)
        : base("SSO:" + accountId.ToUpper(), true, typeof(SfAccountSettings).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
    {
        AccountId = accountId;
        if (creds != null)
        {
            Credentials = creds.ToJson();
        }
    }

    /// <summary>
    /// The indexer takes a setting key directly, while the properties translate their own names
    /// into keys through the map.
    /// </summary>
    public override string this[string key]
    {
        get => GetValue(Block, key);
        set => changeValue(Block, key, value);
    }

    [Setting("CREDENTIALS", "", true, false)]
    [TypeValidation(typeof(string))]
    [SensitiveUserData]
    public string Credentials
    {
        get => GetSetting()!;
        set => ChangeValue(value);
    }

    [Setting("Identifier", "", true, false)]
    [TypeValidation(typeof(string))]
    [SensitiveUserData]
    public string AccountId
    {
        get => GetSetting()!;
        set => ChangeValue(value);
    }

    [Setting("LOGINTYPE", "", true, false)]
    [NumberValidation(min: 0, max: 3, precision: 0)]
    [Obsolete("We only support SF Accounts")]
    public string LoginType
    {
        get => GetSetting()!;
        set => ChangeValue(value);
    }

    /// <summary>
    /// CallerMemberName fills in the calling property's name, for example "AccountId"; the null
    /// check fails only if a caller passes null explicitly.
    /// </summary>
    private string? GetSetting([CallerMemberName] string? name = null)
    {
        ArgumentNullException.ThrowIfNull(name);
        return GetValue(_blockname, _propertyKeyMap[name]);
    }

    /// <summary>
    /// This works the same way as GetSetting, so a new setting property needs an entry in
    /// _propertyKeyMap under its own name.
    /// </summary>
    private void ChangeValue(string? newValue, [CallerMemberName] string? name = null)
    {
        ArgumentNullException.ThrowIfNull(name);
        changeValue(_blockname, _propertyKeyMap[name], newValue);
    }
}
