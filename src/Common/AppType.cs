namespace TorleLix.Common;

/// <summary>
/// The kind of host that starts the program (BaseProgram).
/// </summary>
public enum AppType
{
    WinForm,
    Console,
}
