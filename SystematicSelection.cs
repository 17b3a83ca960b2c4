/*
 * Systematic sampling: one uniform offset q starts a pointer, and each solution adds its metric
 * divided by the mean to a running total. An index is picked once for each unit step of q that the
 * total passes.
 */
using System;

public sealed class SystematicSelection : SelectionOperator
{
    public SystematicSelection(Population m) : base(m)
    {
    }
    public override void Select(ref OptimizationProblem a, int[] m)
    {
        int n;
        int count=0;
        int[] picks = new int[Context.Settings.PopulationSize];
        double q = Context.Settings.Random.NextUniform();
        double expected = 0.0;
        for (n=0; n<Context.Settings.PopulationSize; n++)
        {
            // A solution whose metric is twice the mean adds 2, which usually yields two picks.
            expected += Context.GetSolutionMetric(n)/Context.GetMeanMetric();
            // If rounding pushes the running total past PopulationSize, the fill can write beyond the array.
            for (; expected > q; q++)
            {
                picks[count++]=n;
            }
        }
        for (n=0; n<Context.Settings.PopulationSize; n++)
        {
            m[n] = picks[n];
        }
    }
}
