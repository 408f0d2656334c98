/*
 * Bundles a win rate with the win and simulation counts behind it.
 */
namespace TorleLix.Common;

public record struct SimulationResult(double winRate, int wins, int totalSimulation);
