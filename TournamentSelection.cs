using System;

public sealed class TournamentSelection : SelectionOperator
{
    private int tournamentSize;
    /// <summary>
    /// Constructor: a is the number of competitors per tournament
    /// </summary>
    public TournamentSelection(int a, Population m) : base(m)
    {
        tournamentSize = a;
    }
    public override void Select(ref OptimizationProblem a, int[] f)
    {
        int i, j, k;
        int count = 0;
        int first, second;
        int[] order = new int[Context.Settings.PopulationSize];
        int[] winners = new int[Context.Settings.PopulationSize];
        for (i = 0; i < Context.Settings.PopulationSize; i++)
        {
            order[i] = i;
        }
        // Runs tournamentSize rounds, each producing PopulationSize / tournamentSize winners, giving about
        // PopulationSize picks in total.
        for (i = 0; i < tournamentSize; i++)
        {
            Context.Settings.Random.Shuffle(order, Context.Settings.PopulationSize);
            j = 0;
            while (j < Context.Settings.PopulationSize)
            {
                first = order[j];
                for (k = 1; k < tournamentSize; k++)
                {
                    // Reads order[j + k], so PopulationSize should be a multiple of tournamentSize to stay
                    // in bounds.
                    second = order[j + k];
                    if (Compare(ref a, Context.GetSolution(first), Context.GetSolution(second)) != 0)
                        winners[count] = first;
                    else
                        winners[count] = second;
                    // The winner carries forward and meets the next competitor.
                    first = winners[count];
                }
                count++;
                j += tournamentSize;
            }
        }
        for (i = 0; i < Context.Settings.PopulationSize; i++)
        {
            f[i] = winners[i];
        }
    }
}
