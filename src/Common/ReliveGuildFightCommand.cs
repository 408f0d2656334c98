#pragma warning disable IDE0130 // Namespace does not match folder structure

namespace TorleLix.Common;

/// <summary>
/// A command to relive a previous guild portal fight
/// </summary>
/// <param name="Index">The index of the fight to relive</param>
/// <param name="OtherGuild">The guild the previous fight was against</param>
public sealed record class ReliveGuildFightCommand(long Index, Guild OtherGuild) : Command(nameof(ReliveGuildFightCommand), OtherGuild.Id, Index) { }
