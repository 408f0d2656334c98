namespace TorleLix.Common;

/// <summary>
/// One written setting: its block and key with the new and the former value.
/// </summary>
public class SettingsChangedEventArgs(string block, string key, string newValue, string oldValue) : EventArgs
{
    public string Block { get; } = block;
    public string Key { get; } = key;
    public string NewValue { get; } = newValue;
    public string OldValue { get; } = oldValue;
}
