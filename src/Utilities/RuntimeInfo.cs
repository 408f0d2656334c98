using System.ComponentModel.DataAnnotations;

namespace TorleLix.Utilities;

/// <summary>A named value of the program's state (<see cref="DatabaseManager.GetRuntimeInfo"/>).</summary>
public class RuntimeInfo
{
    [Key]
    public string SettingName { get; set; } = "";

    public string SettingValue { get; set; } = "";
}
