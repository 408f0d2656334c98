#pragma warning disable IDE0130 // Namespace does not match folder structure

namespace TorleLix.Common;

/// <summary>
/// Command to send a whisper message.
/// </summary>
/// <param name="Message">The message to send.</param>
/// <param name="Player">The player to send the message to.</param>
public sealed record class SendWhisperMessageCommand(string Message, Player Player) : Command("ChatWhisper", Player.Name, Message) { }
