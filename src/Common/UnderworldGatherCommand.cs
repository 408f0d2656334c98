#pragma warning disable IDE0130 // Namespace does not match folder structure

namespace TorleLix.Common;

/// <summary>
/// Creates a command to gather a resource in the underworld
/// </summary>
/// <param name="Item">The resource to gather</param>
public sealed record class UnderworldGatherCommand(UnderworldResourceType Item) : Command(nameof(UnderworldGatherCommand), (int)Item) { }
