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
        int[] winners = new int[Context.Settings.Seed];
        for (i = 0; i < Context.Settings.Seed; i++)
        {
            // Entrants are drawn with replacement across tournaments; only consecutive opponents
            // are kept distinct.
            first = Context.Settings.Random.NextInt(0, Context.Settings.Seed);
            // A tournamentSize of 1 holds no contest, so the drawn entrant is the winner.
            winners[i] = first;
            for (j = 1; j < tournamentSize; j++)
            {
                do
                {
                    second = Context.Settings.Random.NextInt(0, Context.Settings.Seed);
                } while (second == first);
                if (Compare(ref a, Context.GetSolution(first), Context.GetSolution(second)) != 0)
                    winners[i] = first;
                else
                    winners[i] = second;
                first = winners[i];
            }
        }
        for (i = 0; i < Context.Settings.Seed; i++)
        {
            f[i] = winners[i];
        }
    }
}
