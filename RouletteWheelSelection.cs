/*
 * Fitness-proportional selection: builds running totals of each solution's metric, then for each
 * slot draws r in [0, total) and picks the first index whose total reaches r.
 */
using System;

public sealed class RouletteWheelSelection : SelectionOperator
{
    public RouletteWheelSelection(Population m) : base(m)
    {
    }
    public override void Select(ref OptimizationProblem a, int[] f)
    {
        int i, j;
        int[] picks = new int[Context.Settings.PopulationSize];
        double r;
        double[] cumulative = new double[Context.Settings.PopulationSize];
        // Metrics 1, 3, 6 give totals 1, 4, 10, so r = 5 picks index 2 and r = 0.5 picks index 0.
        // The metrics need to be non-negative for the totals to rise.
        cumulative[0] = Context.GetSolutionMetric(0);
        for (i = 1; i < Context.Settings.PopulationSize; i++)
        {
            cumulative[i] = cumulative[i - 1] + Context.GetSolutionMetric(i);
        }
        for (i = 0; i < Context.Settings.PopulationSize; i++)
        {
            r = Context.Settings.Random.NextRange(0d, cumulative[Context.Settings.PopulationSize - 1]);
            for (j = 0; j < Context.Settings.PopulationSize; j++)
            {
                if (cumulative[j] >= r)
                {
                    picks[i] = j;
                    break;
                }
            }
        }
        for (i = 0; i < Context.Settings.PopulationSize; i++)
        {
            f[i] = picks[i];
        }
    }
}
