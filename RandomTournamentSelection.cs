/*
 * Fills f with PopulationSize winner indices, each from its own tournament. One entrant is drawn
 * at random, then tournamentSize-1 challengers follow, and each challenger takes over unless
 * Compare prefers the current holder.
 */
using System;

public sealed class RandomTournamentSelection : SelectionOperator
{
    private int tournamentSize;
    /// <summary>
    /// Constructor: a is the number of competitors per tournament
    /// </summary>
    public RandomTournamentSelection(int a, Population m) : base(m)
    {
        tournamentSize = a;
    }
    public override void Select(ref OptimizationProblem a, int[] f)
    {
        int i, j, first, second;
        int[] winners = new int[Context.Settings.PopulationSize];
        for (i = 0; i < Context.Settings.PopulationSize; i++)
        {
            first = Context.Settings.Random.NextInt(0, Context.Settings.PopulationSize);
            // A tournamentSize of 1 holds no contest, so the drawn entrant is the winner.
            winners[i] = first;
            for (j = 1; j < tournamentSize; j++)
            {
                do
                {
                    // Only the current holder is excluded, so a challenger may repeat one seen
                    // earlier in the same tournament.
                    second = Context.Settings.Random.NextInt(0, Context.Settings.PopulationSize);
                } while (second == first);
                // Compare returns nonzero only for a strict preference of its first argument, so a
                // tie goes to the challenger.
                if (Compare(ref a, Context.GetSolution(first), Context.GetSolution(second)) != 0)
                    winners[i] = first;
                else
                    winners[i] = second;
                first = winners[i];
            }
        }
        for (i = 0; i < Context.Settings.PopulationSize; i++)
        {
            f[i] = winners[i];
        }
    }
}
