namespace TorleLix.Common;

/// <summary>
/// One guild chat line. A chat history line reads "&lt;time&gt; &lt;author&gt;:§ &lt;encoded text&gt;"; a line
/// without "§ " is a game notice. Such lines carry no date.
/// </summary>
[Serializable]
public class GuildMessage
{
    public const string AuthorSF = "Game";

    public string Date { get; set; } = "--.--.----";
    public string Time { get; set; } = "--:--";
    public string Author { get; set; } = AuthorSF;
    public string GuildName { get; set; } = "";
    public virtual string Message { get; protected set; } = "";

    public GuildMessage(Player author, string message)
    {
        Author = author.Name;
        GuildName = author.Guild?.Name ?? "";
        Message = message;
        Date = DateTime.Now.ToShortDateString();
        Time = DateTime.Now.ToLongTimeString();
    }

    public GuildMessage(string rawChatLine, Guild g)
    {
        GuildName = g.Name;
        var parts = rawChatLine.Split(' ', 2);
        Time = parts[0];
        var text = parts.Length > 1 ? parts[1] : "";
        var split = text.IndexOf("§ ", StringComparison.Ordinal);
        if (split < 0)
        {
            Message = text;
            return;
        }

        Author = text[..split].Split(':')[0];
        Message = SFTools.GetSFDecString(text[(split + 2)..]);
    }

    public GuildMessage(string author, string message, string guildName, string date, string time)
    {
        (Author, Message, GuildName, Date, Time) = (author, message, guildName, date, time);
    }

    /// <summary>Author, time and text always count; strict also compares date and guild.</summary>
    public bool Equals(GuildMessage? other, bool strict) =>
        other != null && Author == other.Author && Time == other.Time && Message == other.Message &&
        (!strict || (Date == other.Date && GuildName == other.GuildName));

    public override bool Equals(object? obj) => Equals(obj as GuildMessage, true);

    public override int GetHashCode() => HashCode.Combine(Author, Time, Message);
}
