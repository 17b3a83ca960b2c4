/*
 * Base for selection operators. It holds the population being selected from, and each Select
 * writes the chosen indices into the given array. Compare returns 1 when its first solution is
 * strictly preferred and 0 otherwise. In single-objective mode it decides by rank value or a
 * constraint test, and in multi-objective mode by rank and crowding distance. QuickSort orders
 * index arrays with Compare.
 */
using System;

public abstract class SelectionOperator
{
    protected readonly Population Context;
	public abstract void Select(ref OptimizationProblem p, int[] m);
	/// <summary>
    /// Constructor
    /// </summary>
    public SelectionOperator(Population m)
	{
        Context = m;
	}
    /// <summary>
    /// Quick sort of the indices in m[n..o) by the comparison below
    /// </summary>
    protected void QuickSort(ref OptimizationProblem p, Population np, int[] m, int n, int o)
    {
        // Partitions around the solution at the last index. left skips entries not preferred over
        // the pivot, and right skips entries that are preferred. After the pivot swap, preferred
        // solutions lie to its right, so the order ascends with the best last.
        if(o > n)
        {
            int left, right, swap;
            Solution pivot = np.GetSolution(m[o-1]);
            left = n-1;
            right = o-1;
            while(true)
            {
                while(Compare(ref p, np.GetSolution(m[++left]), pivot) == 0 && left < o-1);
                if (left >= right) break;
                while(Compare(ref p, np.GetSolution(m[--right]), pivot) != 0 && right > 0);
                if (left >= right) break;
                // Swap
                swap = m[left];
                m[left] = m[right];
                m[right] = swap;
            }
            swap = m[left];
            m[left] = m[o-1];
            m[o-1] = swap;
            // The pivot at left is already in place, so both recursive calls exclude it.
            QuickSort(ref p, np, m, n, left);
            QuickSort(ref p, np, m, left+1, o);
        }
    }
    /// <summary>
    /// Judge two solutions
    /// </summary>
    public int Compare(ref OptimizationProblem p, Solution f, Solution m)
    {
        if(Context.Settings.ObjectiveMode==ObjectiveKind.Single) // Evolutionay algorithm
        {
            ComparisonKind o = Context.Settings.Comparison;
            switch(o)
            {
                case ComparisonKind.SoleObjective:
                case ComparisonKind.Penalty:
                // The larger rank value wins, and equal values return 0.
                if(f.GetRankValue() > m.GetRankValue())
                    return 1;
                else return 0;
                case ComparisonKind.Constraint:
                if(f.IsPreferredByIndex(ref p, f, m, 1))
                    return 1;
                else return 0;
                default:
                throw new Exception("Wrong algorithm? There are single-, multi-, many-objective algorithms. Please verify the 'algorithmID' and 'dims'.");
            }
        }
        else if(Context.Settings.ObjectiveMode==ObjectiveKind.Multi) // NSGA-II/MOEA/D-II judger
        {
            RankedSolution n = (RankedSolution)f;
            RankedSolution o = (RankedSolution)m;
            if (n.IsPreferredTo(n, o))
                return 1;
            else return 0;
        }
        // Any other ObjectiveMode returns 0, so no solution is preferred.
        return 0;
    }
}
