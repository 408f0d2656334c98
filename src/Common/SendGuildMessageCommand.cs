#pragma warning disable IDE0130 // Namespace does not match folder structure
namespace TorleLix.Common;

/// <summary>
/// Command to send a guild message.
/// </summary>
/// <param name="Message">The message to send.</param>
public sealed record class SendGuildMessageCommand(string Message) : Command("GroupChat", Message) { }
