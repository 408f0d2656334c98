/*
 * Guild row keyed by GuildId. The unique index allows each guild name only once per server.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace TorleLix.Utilities;

[Index(nameof(ServerId), nameof(GuildName), IsUnique = true)]
public class DbGuild
{
    [Key]
    public int GuildId { get; set; }

    public string GuildName { get; set; } = "";

    public int ServerId { get; set; }
}
