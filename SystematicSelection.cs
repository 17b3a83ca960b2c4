using System;

public sealed class SystematicSelection : SelectionOperator
{
    public SystematicSelection(Population m) : base(m)
    {
    }
    public override void Select(ref OptimizationProblem a, int[] m)
    {
        int n;
        int fnr=0;
        // Seed is used as the population size here.
        int[] @int = new int[Context.Settings.PopulationSize];
        double q = Context.Settings.Random.NextUniform();
        double or = 0.0;
        for (n=0; n<Context.Settings.PopulationSize; n++)
        {
            // Expected copies equal metric divided by mean; a single random offset q in [0,1)
            // spaces all picks one unit apart.
            or += Context.GetSolutionMetric(n)/Context.GetMeanMetric();
            // If rounding pushes the running total past Seed, the fill can write beyond the array.
            for (; or > q; q++)
            {
                @int[fnr++]=n;
            }
        }
        for (n=0; n<Context.Settings.PopulationSize; n++)
        {
            m[n] = @int[n];
        }
    }
}
