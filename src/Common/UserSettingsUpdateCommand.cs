#pragma warning disable IDE0130 // Namespace does not match folder structure

namespace TorleLix.Common;

/// <summary>
/// Command used to update user settings. Note: Only flags 5, 35 (unknown), and 36 (unknown) are supported by this command.
/// </summary>
/// <param name="Pos">The user settings flag to update. Must be 5 (otherwise the function is useless), 35, or 36.</param>
/// <param name="Val">The new value to set.</param>
public sealed record class UserSettingsUpdateCommand(int Pos, string Val) : Command(nameof(UserSettingsUpdateCommand), string.Join("/", Pos + 1, string.Empty, Val)) {
    /// <summary>
    /// Initializes a new instance of the <see cref="UserSettingsUpdateCommand"/> class.
    /// </summary>
    /// <param name="setting">The leveling setting to update.</param>
    public UserSettingsUpdateCommand(AdventureType setting) : this(5, (int)setting == 0 ? "b" : "a") { }
}
