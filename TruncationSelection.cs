/// <summary>
/// Sorts the indices by preference with QuickSort, which leaves the best last. It then walks that
/// order from the end and writes each index copies times until PopulationSize picks are filled; the
/// last index used may get fewer copies.
/// </summary>
public sealed class TruncationSelection : SelectionOperator
{
    private int copies;
    public TruncationSelection(int a, Population m) : base(m)
    {
        copies = a;
    }
    public override void Select(ref OptimizationProblem a, int[] f)
    {
        int count, rank, i;
        int[] order = new int[Context.Settings.PopulationSize];
        int[] picks = new int[Context.Settings.PopulationSize];
	    for (rank = 0; rank < Context.Settings.PopulationSize; rank++)
	    {
	        order[rank] = rank;
        }
        QuickSort(ref a, Context, order, 0, Context.Settings.PopulationSize);
        rank = 0;
        count = 0;
        while (count < Context.Settings.PopulationSize)
        {
            // Each top solution is copied up to copies times, for example copies 2 and PopulationSize 10
            // takes the best five, twice each.
            for(i=0; i<copies && count<Context.Settings.PopulationSize; i++)
                picks[count++]=order[Context.Settings.PopulationSize-1-rank];
            // With copies 3 and PopulationSize 10, the best three get three slots each and the
            // fourth gets one.
            rank++;
        }
        for (rank = 0; rank < Context.Settings.PopulationSize; rank++)
    	    f[rank] = picks[rank];
    }
}
