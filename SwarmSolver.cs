/*
 * Assigns item values to groups under a capacity limit with an evolutionary search. Optimize
 * checks the instance fields and then calls OptimizeGrouped. OptimizeGrouped cuts the pending
 * items into subsets, runs OptimizeSubset on each one, keeps groups whose leftover space is small
 * against the capacity and sends the rest of the items into another round. OptimizeSubset builds a
 * single-objective problem, steps a SearchContext one generation at a time and maps the best
 * solution's blocks back to item indices. The finish, stop and pause bytes reach the loops by
 * reference, so other threads can change them through the properties while a run is in progress.
 */
using System;
using System.Threading;
using Part.Text;

/* this class is used for parameter optimization using a simple genetical algorithm */

internal sealed class SwarmSolver : IBinPacker, IDisposable
{
    /// <summary>
    /// The capacity is raised to at least 1 and fixes the length of Values, Groups and
    /// GroupResults. All slots start active, groups and results start at -1, the subset size at 50
    /// and the ratio limit at 0.01.
    /// </summary>
    public SwarmSolver(int capacity)
    {
        capacity = Math.Max(1, capacity);
        this.capacity = capacity;
        this.activeCount = this.capacity;
        this.Values = new double[this.capacity];
        this.SetGroups(new int[this.capacity]);
        this.SetGroupResults(new double[this.capacity]);

        for (int i = 0; i < this.capacity; i++)
        {
            this.Values[i] = 0;
            this.Groups[i] = -1;
            this.GroupResults[i] = -1;
        }

        this.groupSize = 50;
        this.ratioLimit = 0.01;
    }

    /// <summary>
    /// Finalization only raises stopRequest through ReleaseResources.
    /// </summary>
    ~SwarmSolver()
    {
        this.ReleaseResources(false);
    }

    private bool disposed = false;

    private OptimizationProblem problem;

    private int capacity, activeCount;

    private double binCapacity;

    private double[] values;

    private int groupCount;

    private int[] groups;

    private double[] groupResults;

    /// <summary>
    /// The running loops read these by reference; any value above 0 means finish, stop or pause.
    /// </summary>
    private byte finishRequest, stopRequest, pauseRequest;

    /// <summary>
    /// Set from OptimizeGrouped's result. SolverPool.RunBest keeps the solver with the lowest
    /// Score.
    /// </summary>
    private double score;

    private int groupSize;

    private double ratioLimit;

    /// <summary>
    /// 0 while idle and 1 while Optimize runs; Optimize checks it to refuse a second concurrent
    /// run.
    /// </summary>
    private byte state;

    /// <summary>
    /// Static, so one registration is shared by every instance in the process.
    /// </summary>
    private static bool registered = false;

    private static string registeredName = string.Empty;

    private static string registrationKey = string.Empty;

    public void Dispose()
    {
        this.ReleaseResources(true);
    }

    /// <summary>
    /// The first call sets stopRequest to 1 and marks the object disposed. A running OptimizeSubset
    /// then breaks after its current generation, and OptimizeGrouped's round loop ends; later calls
    /// do nothing.
    /// </summary>
    protected void ReleaseResources(bool disposing)
    {
        if (this.disposed == false)
        {
            this.stopRequest = 1;
            this.disposed = true;
        }
    }

    public int ActiveCount
    {
        get { return this.activeCount; }
        // Only the upper bound is clamped, to capacity. Values below 1 are stored, and Optimize
        // then rejects them with -2.
        set { this.activeCount = Math.Min(value, this.capacity); }
    }

    public double BinCapacity
    {
        get { return this.binCapacity; }
        set { this.binCapacity = value; }
    }

    public double[] Values
    {
        get { return this.values; }
        // The setter replaces the array without checking its length. Optimize reads the first
        // ActiveCount entries, so a shorter array makes it fail with -100.
        set { this.values = value; }
    }

    public int GroupCount
    {
        get { return this.groupCount; }
    }

    public int[] Groups
    {
        get { return this.groups; }
    }

    private void SetGroups(int[] groups)
    {
        this.groups = groups;
    }

    public double[] GroupResults
    {
        get { return this.groupResults; }
    }

    private void SetGroupResults(double[] groupResults)
    {
        this.groupResults = groupResults;
    }

    public byte FinishRequest
    {
        get { return this.finishRequest; }
        set { this.finishRequest = value; }
    }

    public byte StopRequest
    {
        get { return this.stopRequest; }
        set { this.stopRequest = value; }
    }

    public byte PauseRequest
    {
        get { return this.pauseRequest; }
        set { this.pauseRequest = value; }
    }

    public double Score
    {
        get { return this.score; }
    }

    private void SetScore(double score)
    {
        this.score = score;
    }

    public int GroupSize
    {
        get { return this.groupSize; }
        set
        {
            this.groupSize = value;
            // Negative sizes become 0, and 0 makes OptimizeGrouped run one OptimizeSubset over all
            // items with no subsets.
            if (this.groupSize < 0) this.groupSize = 0;
        }
    }

    public double RatioLimit
    {
        get { return this.ratioLimit; }
        set
        {
            this.ratioLimit = value;
            // Kept at 0.001 or more, so a group is only accepted when a small positive share of
            // the capacity is left free.
            if (this.ratioLimit < 0.001) this.ratioLimit = 0.001;
        }
    }

    public string RegisteredName
    {
        get
        {
            this.CheckRegistration();
            return SwarmSolver.registeredName;
        }
        set
        {
            // An empty name clears the shared name and flag for every instance. Any other name is
            // passed to ConfigHelper.Validate with module 3 and the shared key, and only a
            // non-empty answer is stored. With the Validate shown, that answer is empty, so the
            // state stays as it was.
            if (value == string.Empty)
            {
                SwarmSolver.registeredName = string.Empty;
                SwarmSolver.registered = false;
            }
            else
            {
                string temp = ConfigHelper.Validate(3, value, ref SwarmSolver.registrationKey);
                if (temp != string.Empty)
                {
                    SwarmSolver.registeredName = temp;
                    SwarmSolver.registered = true;
                }
            }
        }
    }

    /// <summary>
    /// Both branches return true, and the first call also sets the shared flag.
    /// </summary>
    private bool CheckRegistration()
    {
        if (SwarmSolver.registered == false)
        {
            SwarmSolver.registered = true;
            return true;
        }
        else
        {
            return true;
        }
    }

    /* single pass of an evolutionary algorithm (ie. just using genetic mutation) */

    private double OptimizeSubset(ref int itemCount, ref double limit, double[] items, ref int resultCount, int[] memberships, double[] results, ref byte stopRequest, ref byte holdRequest)
    {
        // Writes the block count to resultCount, each block's remaining capacity to results and
        // each item's block index to memberships, then returns the negated best rank value. The
        // arrays must hold at least itemCount entries.
        int i, j, k, start;
        bool[] assigned = null;
        double best = 0;

        // A new problem replaces the field on every call, so nothing carries over between subsets.
        this.problem = new OptimizationProblem();
        this.problem.ObjectiveMode = ObjectiveKind.Single; // hardcoded for evolutionary algorithm
        this.problem.VariableCount = itemCount;
        this.problem.BlockCapacity = limit;
        this.problem.VariableKinds = new VariableKind[this.problem.VariableCount];
        assigned = new bool[this.problem.VariableCount];
        double current;
        double[] bestValues = new double[this.problem.VariableCount];
        this.problem.VariableRanges = new double[this.problem.VariableCount, 2];

        // Each item gets one real variable ranged 0 to 1.
        for (i = 0; i < this.problem.VariableCount; i++)
        {
            this.problem.VariableKinds[i] = VariableKind.Real;
            this.problem.VariableRanges[i, 0] = 0;
            this.problem.VariableRanges[i, 1] = 1;
        }

        this.problem.DeclaredObjectiveCount = 1;
        this.problem.ObjectiveCount = this.problem.DeclaredObjectiveCount;
        this.problem.OptimizationSenses = new OptimizationSense[this.problem.ObjectiveCount];
        this.problem.ConstraintCount = 0;
        this.problem.AuxiliaryCount = this.problem.ConstraintCount;
        // The search runs with population 300 and at most 200 generations. Crossover is off (rate
        // 0), mutation is permutation at rate 0.1 and selection is a tournament of 2. SeededCount
        // equals the population size, so every individual is seeded.
        this.problem.PopulationSize = 300;
        this.problem.MaxGenerations = 200;
        this.problem.ReplacementRate = 0.9;
        this.problem.Evaluation = EvaluationKind.Standard;
        this.problem.Selection = SelectionKind.Tournament;
        this.problem.SelectionParameters = new int[1];
        this.problem.SelectionParameters[0] = 2;
        this.problem.CrossoverRate = 0;
        this.problem.Crossover = CrossoverKind.SimulatedBinary;
        this.problem.CrossoverParameters = new double[2];
        this.problem.CrossoverParameters[0] = 0.5;
        this.problem.CrossoverParameters[1] = 10;
        this.problem.MutationRate = 0.1;
        this.problem.Mutation = MutationKind.Permutation;
        this.problem.FitnessScaling = FitnessScaling.Generational;
        this.problem.Comparison = ComparisonKind.SoleObjective;
        this.problem.LocalSearch = LocalSearchKind.None;
        this.problem.AuxiliaryOperatorCount = 0;
        this.problem.SeededCount = this.problem.PopulationSize;

        // Passing items seeds the single-objective population from the item values.
        SearchContext search = new SearchContext(ref this.problem, items);
        Solution bestSolution = new Solution(ref this.problem);
        Solution candidate = new Solution(ref this.problem);

        if (this.problem.ObjectiveMode == ObjectiveKind.Single)
        {
            bestSolution = search.CopyBestSolution();
            bestSolution.Evaluate(ref this.problem);

            for (i = 0; i < this.problem.VariableCount; i++)
            {
                // bestValues keeps the best genes separately because the later mapping needs them
                // after the loop, and the candidate objects are replaced each generation.
                bestValues[i] = bestSolution.GetGene(i);
                assigned[i] = false;
            }

            best = bestSolution.GetRankValue();

            while (search.NextGeneration())
            {
                // A pause blocks this worker in one-second sleeps until holdRequest returns to 0.
                // The stop check comes only after the generation's best has been recorded.
                if (holdRequest > 0)
                {
                    while (holdRequest > 0) Thread.Sleep(1000);
                }

                candidate = search.CopyBestSolution();
                candidate.Evaluate(ref this.problem);
                current = candidate.GetRankValue();

                // Only a strictly higher rank value replaces the best, so ties keep the earlier
                // solution.
                if (current > best)
                {
                    best = current;
                    bestSolution = candidate;

                    for (i = 0; i < this.problem.VariableCount; i++)
                    {
                        bestValues[i] = candidate.GetGene(i);
                    }
                }

                if (stopRequest > 0) break;
            }

            // Blocks are consecutive gene ranges: block j runs from one past block j-1's end, or
            // from 0 for the first block, up to GetBlockEnd(j). Each gene value is matched by
            // exact equality to the first unassigned item with that value, so duplicate values are
            // handed out in item order. Example: items {3, 5, 3} with block genes {3, 3} put items
            // 0 and 2 in that block.
            resultCount = bestSolution.GetBlockCount();
            for (j = 0; j < resultCount; j++)
            {
                results[j] = bestSolution.GetBlockRemaining(j);

                if (j != 0)
                {
                    start = bestSolution.GetBlockEnd(j - 1) + 1;
                }
                else
                {
                    start = 0;
                }

                for (k = start; k <= bestSolution.GetBlockEnd(j); k++)
                {
                    for (i = 0; i < this.problem.VariableCount; i++)
                    {
                        if (assigned[i] == false && bestValues[k] == items[i])
                        {
                            assigned[i] = true;
                            memberships[i] = j;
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
            } while (search.NextParetoGeneration()); // perform optimization until no better result appears
        }

        // When subsetting is on, OptimizeGrouped discards this value and computes its own score.
        return -best;
    }

    /* grouped version of an evolutionary algorithm which optimizes subgroups of individuals */

    private double OptimizeGrouped(ref int itemCount, ref double limit, double[] items, ref int resultCount, int[] memberships, double[] results, ref byte finishRequest, ref byte abortRequest,
                      ref byte holdRequest)
    {
        // Works in rounds: pending items are split into subsets of about GroupSize, each subset is
        // optimized alone, and a group is accepted when its leftover divided by limit is at most
        // RatioLimit. Items in rejected groups return to pending for the next round. Accepted
        // groups are numbered in acceptance order across all rounds, and results and memberships
        // use those numbers.
        int i, j, k, subsetLength, subsetCount, groupOffset, itemOffset, accepted;
        double similarity = 0;
        int remaining = itemCount;
        double[] subsetItems = new double[remaining];
        int[] itemGroups = new int[remaining];
        int[] subsetGroups = new int[remaining];
        double[] groupValues = new double[remaining];
        double[] subsetResults = new double[remaining];
        double[] pendingItems = new double[remaining];
        int[] pendingIndices = new int[remaining];
        bool[] done = new bool[remaining];
        int acceptedTotal = 0;
        // These are the extra rounds allowed once fewer than one subset of items remains. When the
        // count reaches 0, every group of that round is accepted, which gives each remaining item
        // a group.
        int finalPasses = 2;
        int subsetSize = this.groupSize;

        if (this.CheckRegistration() == false) return -1;

        if (subsetSize != 0)
        {
            /* prepare first subgroup of individuals */
            for (i = 0; i < remaining; i++)
            {
                pendingItems[i] = items[i];
                pendingIndices[i] = i;
                done[i] = false;
            }

            do
            {
                /* (re)evaluate subpopulation */
                groupOffset = 0;
                itemOffset = 0;
                // The subset count is remaining / subsetSize, but at least 1. All subsets but the
                // last get remaining / subsetCount items, and the last takes the rest. Example:
                // 125 items with size 50 give 2 subsets of 62 and 63, and 40 items give a single
                // subset of 40.
                subsetCount = remaining/subsetSize;

                if (subsetCount == 0) subsetCount = 1;
                for (i = 1; i <= subsetCount; i++)
                {
                    if (i == subsetCount)
                    {
                        subsetLength = remaining - itemOffset;
                    }
                    else
                    {
                        subsetLength = remaining/subsetCount;
                    }

                    for (j = 0; j < subsetLength; j++)
                    {
                        subsetItems[j] = pendingItems[itemOffset + j];
                    }

                    // resultCount is reused as this subset's group count. Later subsets are
                    // shifted by groupOffset, so group numbers stay unique within the round.
                    similarity = this.OptimizeSubset(ref subsetLength, ref limit, subsetItems, ref resultCount, subsetGroups, subsetResults, ref abortRequest, ref holdRequest);

                    for (j = 0; j < subsetLength; j++)
                    {
                        itemGroups[itemOffset + j] = subsetGroups[j] + groupOffset;
                    }

                    for (k = 0; k < resultCount; k++)
                    {
                        groupValues[groupOffset + k] = subsetResults[k];
                    }

                    itemOffset += subsetLength;
                    groupOffset += resultCount;
                }

                /* overtake good results to target population and extract individuals which were not optimized enough */
                accepted = 0;
                for (k = 0; k < groupOffset; k++)
                {
                    // Example: with limit 100 and ratio 0.01, a group is accepted if at most 1.0
                    // of its space is left free.
                    if (groupValues[k]/limit <= this.ratioLimit || finalPasses == 0)
                    {
                        results[acceptedTotal + accepted] = groupValues[k];

                        for (j = 0; j < remaining; j++)
                        {
                            if (itemGroups[j] == k)
                            {
                                done[pendingIndices[j]] = true;
                                // pendingIndices maps back to the original item index, so
                                // memberships and done are always indexed by the caller's item
                                // positions.
                                memberships[pendingIndices[j]] = acceptedTotal + accepted;
                            }
                        }

                        accepted++;
                    }
                }

                acceptedTotal += accepted;

                /* extract individuals which were not optimized enough */
                remaining = 0;

                // Pending items are rebuilt in original order from the items not yet done.
                for (j = 0; j < itemCount; j++)
                {
                    if (done[j] == false)
                    {
                        pendingItems[remaining] = items[j];
                        pendingIndices[remaining] = j;
                        remaining++;
                    }
                }

                /* check if count of individuals which have to be optimized lt one subgroup, if yes, stop algorithm */
                if (remaining < subsetSize || finishRequest > 0)
                {
                    // A finish request caps finalPasses at 1, so after this round exactly one more
                    // runs, and that round accepts every group. Without a request, two more rounds
                    // run once few items remain. If the loop ends through abortRequest instead,
                    // items not yet accepted keep the -1 written by Optimize or Evaluate.
                    if (finishRequest > 0) finalPasses = Math.Min(finalPasses, 1);

                    if (finalPasses != 0)
                    {
                        finalPasses--;
                    }
                    else
                    {
                        break;
                    }
                }
            } while (abortRequest <= 0);

            resultCount = acceptedTotal;
        }
        else
        {
            // With GroupSize 0, one search over all items writes straight into the caller's
            // arrays, and its negated best rank value becomes the score.
            similarity = this.OptimizeSubset(ref itemCount, ref limit, items, ref resultCount, memberships, results, ref abortRequest, ref holdRequest);
        }

        /* calculate similarity-factor of variables resulting out of optimization, which means how similar two variables are to each other */
        if (subsetSize != 0)
        {
            // For each group with positive leftover, adds sqrt(leftover / limit) + 1 /
            // resultCount, then divides the sum by resultCount + 1. Example: limit 100 and two
            // groups with 4 and 0 left give (sqrt(0.04) + 0.5) / 3 = 0.7 / 3, about 0.233.
            similarity = 0;
            for (k = 0; k < resultCount; k++)
            {
                if (results[k] > 0) similarity += (Math.Sqrt(results[k]/limit) + 1/((double)resultCount));
            }

            similarity /= ((double)resultCount + 1);
        }

        return similarity;
    }

    /* this function is called when the user wants to perform the optimization */

    public double Optimize()
    {
        int i;

        // Returns -4 and changes nothing while a run is in progress.
        if (this.state == 1) return -4;

        this.state = 1;
        // Outputs are reset before validation, so a rejected call still leaves GroupCount at 0 and
        // every group and result at -1.
        this.groupCount = 0;
        for (i = 0; i < this.capacity; i++)
        {
            this.Groups[i] = -1;
            this.GroupResults[i] = -1;
        }

        // Returns -2 for an active count outside 1 to capacity or a bin capacity of 0 or less, and
        // -3 when any active value exceeds the bin capacity. Every return path sets state back to
        // 0.
        if (this.activeCount < 1 || this.activeCount > this.capacity || this.binCapacity <= 0)
        {
            this.state = 0;
            return -2;
        }
        for (i = 0; i < this.activeCount; i++)
        {
            if (this.Values[i] > this.binCapacity)
            {
                this.state = 0;
                return -3;
            }
        }

        try
        {
            // The fields are passed by reference, so the group count lands directly in groupCount,
            // and control bytes changed during the run are seen by the loops.
            this.SetScore(this.OptimizeGrouped(ref this.activeCount, ref this.binCapacity, this.Values, ref this.groupCount,
                            this.Groups, this.GroupResults, ref this.finishRequest, ref this.stopRequest,
                            ref this.pauseRequest));

            this.state = 0;
            return this.Score;
        }
        catch (ArithmeticException e)
        {
            // Arithmetic failures return -101, and any other exception returns -100, after the
            // text is written to the console.
            Console.WriteLine(StringTable.Get(1194987042), e.ToString()); this.state = 0; return -101;
        }
        catch (Exception e)
        {
            Console.WriteLine(StringTable.Get(1194993691), e.ToString()); this.state = 0; return -100;
        }
    }

    /* IBinPacker's label is the registered name */
    string IBinPacker.Label { get { return this.RegisteredName; } set { this.RegisteredName = value; } }

    /* returns state of optimization: 0 = optimization not running (ready); 1 = optimization running */

    public byte State
    {
        get { return this.state; }
    }

    /* this function is called when obtaining a parameter set without blocking return statement (threads!) - format is equal to
     input/outputparameters of OptimizeGrouped(...). */

    public double Evaluate(ref int itemCount, ref double limit, double[] items, ref int resultCount, int[] memberships, double[] results, ref byte finishRequest, ref byte abortRequest,
                     ref byte holdRequest)
    {
        // Works on caller-supplied arrays instead of the instance fields, bypassing Optimize's
        // validation and state flag. Memberships and results are prefilled with -1 for the first
        // itemCount entries, and the score is stored on the instance.
        int i;

        for (i = 0; i < itemCount; i++)
        {
            memberships[i] = -1;
            results[i] = -1;
        }

        this.SetScore(this.OptimizeGrouped(ref itemCount, ref limit, items, ref resultCount, memberships, results, ref finishRequest, ref abortRequest, ref holdRequest));
        return this.Score;
    }
}
