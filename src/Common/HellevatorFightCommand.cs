/*
 * Hellevator fight command with one WithMushrooms flag, set only by initializer and false by
 * default.
 */
namespace TorleLix.Common;

public sealed record HellevatorFightCommand : Command
{
    public bool WithMushrooms { get; init; }

    public void Deconstruct(out bool WithMushrooms)
    {
        WithMushrooms = this.WithMushrooms;
    }
}
