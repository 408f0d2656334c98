namespace TorleLix.Common;

public static class CommonConstants
{
    /// <summary>The bot's folder in the user's application data, used when the program folder is not writable.</summary>
    public static readonly string PathAppDataTorleLix =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "torlelix.de");
}
