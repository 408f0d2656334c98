/*
 * Stored guild chat line with its date and time kept as plain strings, indexed by GuildId to look
 * up one guild's messages.
 */
using Microsoft.EntityFrameworkCore;

namespace TorleLix.Utilities;

[Index(nameof(GuildId))]
public class DbGuildMessage
{
    public int Id { get; set; }

    public int GuildId { get; set; }

    public string Author { get; set; } = "";

    public string Message { get; set; } = "";

    public string Receiver { get; set; } = "";

    public string Date { get; set; } = "";

    public string Time { get; set; } = "";

    /// <summary>
    /// Saved as the enum's integer in an INTEGER column.
    /// </summary>
    public MessageType MessageType { get; set; }
}
