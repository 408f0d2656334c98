namespace TorleLix.Common;

/// <summary>
/// Marks a property as a stored setting: its ini key, the resource name of its description, whether
/// the remote API may change it and whether it counts as an advanced setting.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class SettingAttribute(string key, string descriptionKey, bool allowRemoteModifications, bool isAdvancedSetting = false) : Attribute
{
    public string Key { get; } = key;
    public string DescriptionKey { get; } = descriptionKey;
    public bool AllowRemoteModifications { get; } = allowRemoteModifications;
    public bool IsAdvancedSetting { get; } = isAdvancedSetting;
}
