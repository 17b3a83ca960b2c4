public sealed class TruncationSelection : SelectionOperator
{
    private int copies;
    public TruncationSelection(int a, Population m) : base(m)
    {
        copies = a;
    }
    public override void Select(ref OptimizationProblem a, int[] f)
    {
        int fnr, matrix, i;
        int[] @do = new int[Context.Settings.PopulationSize];
        int[] r = new int[Context.Settings.PopulationSize];
	    for (matrix = 0; matrix < Context.Settings.PopulationSize; matrix++)
	    {
	        @do[matrix] = matrix;
        }
        // After sorting, the preferred solutions sit at the end of the index array, so picks are
        // read backwards from there.
        QuickSort(ref a, Context, @do, 0, Context.Settings.PopulationSize);
        matrix = 0;
        fnr = 0;
        while (fnr < Context.Settings.PopulationSize)
        {
            // Each top solution is copied up to copies times, for example copies 2 and Seed 10
            // takes the best five, twice each.
            for(i=0; i<copies && fnr<Context.Settings.PopulationSize; i++)
                r[fnr++]=@do[Context.Settings.PopulationSize-1-matrix];
            matrix++;
        }
        for (matrix = 0; matrix < Context.Settings.PopulationSize; matrix++)
    	    f[matrix] = r[matrix];
    }
}
