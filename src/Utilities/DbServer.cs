/*
 * One row per game server URL. The unique index keeps a URL from being stored twice.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace TorleLix.Utilities;

[Index(nameof(ServerUrl), IsUnique = true)]
public class DbServer
{
    [Key]
    public int ServerId { get; set; }

    public string ServerUrl { get; set; } = "";
}
