/*
 * Packs item sizes into bins of a fixed capacity, using a genetic search to order the items and
 * reading the bins off the best ordering. Solve checks the inputs held in the properties, then
 * calls SolveGrouped with those fields by reference, so a caller's later writes to FinishRequest,
 * StopRequest and PauseRequest reach the running search. SolveGrouped either sends all items to
 * SolveBatch at once or splits them into chunks over several passes. In the chunked case it keeps
 * only bins that are nearly full and re-packs the items of the other bins. SolveBatch runs one
 * search and writes each item's bin index and each bin's leftover space into caller arrays.
 */
using System;

/// <summary>
/// The three result arrays are sized once to maxCount and are reused by every Solve and Run call.
/// </summary>
internal sealed class BinPacker : IBinPacker, IDisposable
{
    private bool disposed;
    private OptimizationProblem problem;
    private int maxCount;
    private int activeCount;
    private double threshold;
    private double[] values;
    private int resultCount;
    private int[] assignments;
    private double[] results;
    private byte mode;
    private byte abort;
    private byte pause;
    private double score;
    private int groupSize;
    private double ratioLimit;
    private byte running;

    public BinPacker(int maxCount)
    {
        // At least one slot is always allocated, so a count of zero or below still yields arrays
        // of length 1.
        this.maxCount = Math.Max(1, maxCount);
        this.activeCount = this.maxCount;
        this.Values = new double[this.maxCount];
        this.Assignments = new int[this.maxCount];
        this.Results = new double[this.maxCount];
        for (int i = 0; i < this.maxCount; i++)
        {
            this.Values[i] = 0.0;
            // -1 marks an item with no bin and a bin slot with no residue; Solve and Run reset to
            // these values before each search.
            this.Assignments[i] = -1;
            this.Results[i] = -1.0;
        }
        // A group size of 50 makes SolveGrouped split any set of 100 or more items into chunks.
        this.groupSize = 50;
        this.ratioLimit = 0.01;
    }

    private static bool licensed = false;
    private static string label = string.Empty;
    private static string labelKey = string.Empty;

    ~BinPacker()
    {
        this.Dispose(false);
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    protected void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            // Raising the stop flag makes a search still running on this instance break after its
            // current generation.
            this.abort = 1;
            this.disposed = true;
        }
    }

    public int ActiveCount
    {
        get { return this.activeCount; }
        // Only the upper bound is enforced here; a value below 1 is rejected later by Solve with
        // -2.
        set { this.activeCount = Math.Min(value, this.maxCount); }
    }

    public double BinCapacity
    {
        get { return this.threshold; }
        set { this.threshold = value; }
    }

    /// <summary>
    /// The setter can swap in an array of any length; Solve checks ActiveCount against its length
    /// before use.
    /// </summary>
    public double[] Values
    {
        get { return this.values; }
        set { this.values = value; }
    }

    public int ResultCount
    {
        get { return this.resultCount; }
    }

    public int[] Assignments
    {
        get { return this.assignments; }
        private set { this.assignments = value; }
    }

    public double[] Results
    {
        get { return this.results; }
        private set { this.results = value; }
    }

    public byte FinishRequest
    {
        get { return this.mode; }
        set { this.mode = value; }
    }

    public byte StopRequest
    {
        get { return this.abort; }
        set { this.abort = value; }
    }

    public byte PauseRequest
    {
        get { return this.pause; }
        set { this.pause = value; }
    }

    public double Score
    {
        get { return this.score; }
        private set { this.score = value; }
    }

    public int GroupSize
    {
        // 0 turns chunking off, so SolveGrouped packs all items in one SolveBatch call; negative
        // values become 0.
        get { return this.groupSize; }
        set
        {
            this.groupSize = value;
            if (this.groupSize < 0)
            {
                this.groupSize = 0;
            }
        }
    }

    public double RatioLimit
    {
        // This is the largest residue/capacity ratio at which a chunked pass keeps a bin, floored
        // at 0.001.
        get { return this.ratioLimit; }
        set
        {
            this.ratioLimit = value;
            if (this.ratioLimit < 0.001)
            {
                this.ratioLimit = 0.001;
            }
        }
    }

    public string Label
    {
        get
        {
            this.CheckLicense();
            return label;
        }
        set
        {
            if (value == string.Empty)
            {
                label = string.Empty;
                licensed = false;
            }
            else
            {
                string code = StringResolver.dy(3, value, ref labelKey);
                if (code != string.Empty)
                {
                    label = code;
                    licensed = true;
                }
            }
        }
    }

    private bool CheckLicense()
    {
        if (!licensed)
        {
            licensed = true;
            return true;
        }
        return true;
    }

    /// <summary>
    /// Runs one genetic search over count items and decodes the best solution seen into bins,
    /// returning the negated best rank value. Variables are reals in [0,1], the population is 300
    /// for up to 200 generations, crossover rate is 0 and mutation permutes, so the search only
    /// reorders the sizes passed to SearchSession.
    /// </summary>
    private double SolveBatch(ref int count, ref double binCapacity, double[] sizes, ref int groupCount, int[] assignment, double[] residues, ref byte stop, ref byte pause)
    {
        int i;
        int group;
        int index;
        int start;
        double best = 0.0;
        this.problem = new OptimizationProblem();
        this.problem.ObjectiveMode = ObjectiveKind.Single;
        this.problem.VariableCount = count;
        this.problem.BlockCapacity = binCapacity;
        this.problem.VariableKinds = new VariableKind[this.problem.VariableCount];
        bool[] used = new bool[this.problem.VariableCount];
        double candidate;
        double[] genes = new double[this.problem.VariableCount];
        this.problem.VariableRanges = new double[this.problem.VariableCount, 2];
        for (i = 0; i < this.problem.VariableCount; i++)
        {
            this.problem.VariableKinds[i] = VariableKind.Real;
            this.problem.VariableRanges[i, 0] = 0.0;
            this.problem.VariableRanges[i, 1] = 1.0;
        }
        this.problem.DeclaredObjectiveCount = 1;
        this.problem.ObjectiveCount = this.problem.DeclaredObjectiveCount;
        this.problem.OptimizationSenses = new OptimizationSense[this.problem.ObjectiveCount];
        this.problem.ConstraintCount = 0;
        this.problem.AuxiliaryCount = this.problem.ConstraintCount;
        this.problem.PopulationSize = 300;
        this.problem.MaxGenerations = 200;
        this.problem.ReplacementRate = 0.9;
        this.problem.Evaluation = EvaluationKind.Standard;
        this.problem.Selection = SelectionKind.Tournament;
        this.problem.SelectionParameters = new int[1];
        this.problem.SelectionParameters[0] = 2;
        this.problem.CrossoverRate = 0.0;
        this.problem.Crossover = CrossoverKind.SimulatedBinary;
        this.problem.CrossoverParameters = new double[2];
        this.problem.CrossoverParameters[0] = 0.5;
        this.problem.CrossoverParameters[1] = 10.0;
        this.problem.MutationRate = 0.1;
        this.problem.Mutation = MutationKind.Permutation;
        this.problem.FitnessScaling = FitnessScaling.Generational;
        this.problem.Comparison = ComparisonKind.SoleObjective;
        this.problem.LocalSearch = LocalSearchKind.None;
        this.problem.AuxiliaryOperatorCount = 0;
        this.problem.SeededCount = this.problem.PopulationSize;
        SearchSession session = new SearchSession(ref this.problem, sizes);
        Solution bestSolution = new Solution(ref this.problem);
        Solution current = new Solution(ref this.problem);
        // ObjectiveMode is set to Single a few lines above, so the first branch is the one taken.
        if (this.problem.ObjectiveMode == ObjectiveKind.Single)
        {
            bestSolution = session.CopyBestSolution();
            bestSolution.Evaluate(ref this.problem);
            for (i = 0; i < this.problem.VariableCount; i++)
            {
                genes[i] = bestSolution.GetGene(i);
                used[i] = false;
            }
            best = bestSolution.GetRankValue();
            // The best rank value is kept across generations, so a later, worse generation never
            // replaces an earlier best.
            while (session.NextGeneration())
            {
                // While paused, the search waits and then goes on; only stop ends it early.
                if (pause > 0)
                {
                    // pause is a ref to the caller's field, so this loop sees a reset made from
                    // another thread and rechecks it once a second.
                    while (pause > 0)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }
                current = session.CopyBestSolution();
                current.Evaluate(ref this.problem);
                candidate = current.GetRankValue();
                if (candidate > best)
                {
                    best = candidate;
                    // Only the reference is kept here; the genes are copied into their own array
                    // on the next lines.
                    bestSolution = current;
                    for (i = 0; i < this.problem.VariableCount; i++)
                    {
                        genes[i] = current.GetGene(i);
                    }
                }
                // A stop still lets the best solution found so far be decoded below, so the
                // outputs are filled.
                if (stop > 0)
                {
                    break;
                }
            }
            groupCount = bestSolution.GetBlockCount();
            for (group = 0; group < groupCount; group++)
            {
                residues[group] = bestSolution.GetBlockRemaining(group);
                if (group != 0)
                {
                    // Blocks lie end to end in gene order: block g covers genes from block g-1's
                    // end plus one through its own end.
                    start = bestSolution.GetBlockEnd(group - 1) + 1;
                }
                else
                {
                    start = 0;
                }
                for (index = start; index <= bestSolution.GetBlockEnd(group); index++)
                {
                    for (i = 0; i < this.problem.VariableCount; i++)
                    {
                        // Genes hold item sizes, so an item is found by matching a size to the
                        // first unused item of equal size; items of equal size are
                        // interchangeable, and used stops one item from filling two slots.
                        if ((!used[i] && (genes[index] == sizes[i])))
                        {
                            used[i] = true;
                            assignment[i] = group;
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            do
            {
            }
            while (session.NextParetoGeneration());
        }
        return -best;
    }

    /// <summary>
    /// Packs items in passes when GroupSize is nonzero and returns a score built from the final
    /// bins' leftover space. passesLeft starts at 2 and counts down once the leftover items are
    /// fewer than GroupSize, or at once to 0 when finish is set. A pass run with passesLeft at 0,
    /// or after a stop, takes every bin, so each item ends up assigned.
    /// </summary>
    private double SolveGrouped(ref int count, ref double binCapacity, double[] sizes, ref int groupCount, int[] assignment, double[] residues, ref byte finish, ref byte stop, ref byte pause)
    {
        int chunk;
        int item;
        int passBins;
        int offset;
        int bin;
        int chunkCount;
        int chunkLength;
        double result = 0.0;
        int remaining = count;
        double[] chunkSizes = new double[remaining];
        int[] binOfItem = new int[remaining];
        int[] chunkAssignment = new int[remaining];
        double[] passResidues = new double[remaining];
        double[] chunkResidues = new double[remaining];
        double[] remainingSizes = new double[remaining];
        int[] originalIndex = new int[remaining];
        bool[] placed = new bool[remaining];
        int placedBins = 0;
        int passesLeft = 2;
        int size = this.groupSize;
        if (!this.CheckLicense())
        {
            return -1.0;
        }
        if (size != 0)
        {
            for (chunk = 0; chunk < remaining; chunk++)
            {
                remainingSizes[chunk] = sizes[chunk];
                originalIndex[chunk] = chunk;
                placed[chunk] = false;
            }
            do
            {
                passBins = 0;
                offset = 0;
                // For example, 130 remaining items with size 50 give 2 chunks of 65 each; 30 items
                // give a single chunk of 30.
                chunkCount = remaining / size;
                if (chunkCount == 0)
                {
                    chunkCount = 1;
                }
                chunk = 1;
                while (chunk <= chunkCount)
                {
                    if (chunk == chunkCount)
                    {
                        chunkLength = remaining - offset;
                    }
                    else
                    {
                        // Every chunk but the last has remaining / chunkCount items, and the last
                        // chunk takes the rest of the division.
                        chunkLength = remaining / chunkCount;
                    }
                    for (item = 0; item < chunkLength; item++)
                    {
                        chunkSizes[item] = remainingSizes[offset + item];
                    }
                    result = this.SolveBatch(ref chunkLength, ref binCapacity, chunkSizes, ref groupCount, chunkAssignment, chunkResidues, ref stop, ref pause);
                    for (item = 0; item < chunkLength; item++)
                    {
                        // SolveBatch numbers bins from 0 in each chunk, so adding passBins keeps
                        // bin numbers unique within the pass.
                        binOfItem[offset + item] = chunkAssignment[item] + passBins;
                    }
                    for (bin = 0; bin < groupCount; bin++)
                    {
                        passResidues[passBins + bin] = chunkResidues[bin];
                    }
                    offset += chunkLength;
                    passBins += groupCount;
                    chunk++;
                }
                int accepted = 0;
                for (bin = 0; bin < passBins; bin++)
                {
                    // Bin indices in the final output continue after bins accepted in earlier
                    // passes (placedBins).
                    // A stopped run takes every bin of its last pass, so no item is left unplaced.
                    if (((passResidues[bin] / binCapacity) <= this.ratioLimit) || (passesLeft == 0) || (stop > 0))
                    {
                        residues[placedBins + accepted] = passResidues[bin];
                        for (item = 0; item < remaining; item++)
                        {
                            if (binOfItem[item] == bin)
                            {
                                placed[originalIndex[item]] = true;
                                assignment[originalIndex[item]] = placedBins + accepted;
                            }
                        }
                        accepted++;
                    }
                }
                placedBins += accepted;
                // The items not yet placed are rebuilt in their original order, with originalIndex
                // mapping each back to its slot in sizes.
                remaining = 0;
                for (item = 0; item < count; item++)
                {
                    if (!placed[item])
                    {
                        remainingSizes[remaining] = sizes[item];
                        originalIndex[remaining] = item;
                        remaining++;
                    }
                }
                if ((remaining < size) || (finish > 0))
                {
                    if (finish > 0)
                    {
                        // Finish cuts the passes left to at most one, so after the decrement here
                        // the next pass takes every bin.
                        passesLeft = Math.Min(passesLeft, 1);
                    }
                    if (passesLeft != 0)
                    {
                        passesLeft--;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            while (stop <= 0);
            // The bin count returned to the caller is the total kept over all passes, not the
            // count from the last SolveBatch call.
            groupCount = placedBins;
        }
        else
        {
            result = this.SolveBatch(ref count, ref binCapacity, sizes, ref groupCount, assignment, residues, ref stop, ref pause);
        }
        if (size != 0)
        {
            result = 0.0;
            for (bin = 0; bin < groupCount; bin++)
            {
                if (residues[bin] > 0.0)
                {
                    // Each bin with space left adds the square root of its fill gap plus
                    // 1/groupCount. For example, capacity 10 and residues 0, 2.5, 0 in 3 bins give
                    // (0.5 + 0.3333) / 4, about 0.208.
                    result += Math.Sqrt(residues[bin] / binCapacity) + (1.0 / ((double)groupCount));
                }
            }
            result /= (((double)groupCount) + 1.0);
        }
        return result;
    }

    public byte Running
    {
        get { return this.running; }
    }

    double IBinPacker.Optimize() { return this.Solve(); }

    /// <summary>
    /// Runs a search on caller-supplied arrays rather than the instance's own. The first maxCount
    /// entries of assignment and residues are reset, so both arrays must be at least that long.
    /// </summary>
    public double Run(ref int count, ref double binCapacity, double[] sizes, ref int groupCount, int[] assignment, double[] residues, ref byte finish, ref byte stop, ref byte pause)
    {
        for (int i = 0; i < this.maxCount; i++)
        {
            assignment[i] = -1;
            residues[i] = -1.0;
        }
        this.Score = this.SolveGrouped(ref count, ref binCapacity, sizes, ref groupCount, assignment, residues, ref finish, ref stop, ref pause);
        return this.Score;
    }

    public double Solve()
    {
        // A second call while a search is under way returns -4 without touching the result arrays.
        if (this.running == 1)
        {
            return -4.0;
        }
        this.running = 1;
        this.resultCount = 0;
        for (int i = 0; i < this.maxCount; i++)
        {
            this.Assignments[i] = -1;
            this.Results[i] = -1.0;
        }
        // -2 covers an item count outside 1..maxCount or longer than Values, and a capacity of
        // zero or less.
        if (((this.activeCount < 1) || (this.activeCount > this.maxCount) || (this.activeCount > this.values.Length)) || (this.threshold <= 0.0))
        {
            this.running = 0;
            return -2.0;
        }
        for (int j = 0; j < this.activeCount; j++)
        {
            // -3 means some item is larger than the capacity and so cannot fit in any bin.
            if (this.Values[j] > this.threshold)
            {
                this.running = 0;
                return -3.0;
            }
        }
        try
        {
            // Passing the fields by reference lets resultCount receive the bin count and lets the
            // request flags act on the search while it runs.
            this.Score = this.SolveGrouped(ref this.activeCount, ref this.threshold, this.Values, ref this.resultCount, this.Assignments, this.Results, ref this.mode, ref this.abort, ref this.pause);
            this.running = 0;
            return this.Score;
        }
        catch (ArithmeticException arithmeticException)
        {
            this.running = 0;
            Console.WriteLine(StringDecoder.LookupString(-468483583), arithmeticException.ToString());
            return -101.0;
        }
        catch (Exception exception)
        {
            this.running = 0;
            Console.WriteLine(StringDecoder.LookupString(-468474824), exception.ToString());
            return -100.0;
        }
    }
}
