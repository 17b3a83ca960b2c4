using System;
using System.Threading;
using Part.Text;

/* this class is used for parameter optimization using a simple genetical algorithm */

internal sealed class SwarmSolver : IBinPacker, IDisposable
{
    public SwarmSolver(int capacity)
    {
        capacity = Math.Max(1, capacity);
        this.capacity = capacity;
        this.count = this.capacity;
        this.Values = new double[this.capacity];
        this.SetGroups(new int[this.capacity]);
        this.SetGroupResults(new double[this.capacity]);

        for (int i = 0; i < this.capacity; i++)
        {
            this.Values[i] = 0;
            this.Groups[i] = -1;
            this.GroupResults[i] = -1;
        }

        this.generations = 50;
        this.precision = 0.01;
    }

    ~SwarmSolver()
    {
        this.ReleaseResources(false);
    }

    private bool disposed = false;

    private SearchConfig config;

    private int capacity, count;

    private double threshold;

    private double[] values;

    private int groupCount;

    private int[] groups;

    private double[] groupResults;

    private byte pauseFlag, abortFlag, restartFlag;

    private double score;

    private int generations;

    private double precision;

    private byte state;

    private static bool registered = false;

    private static string registeredName = string.Empty;

    private static string registrationKey = string.Empty;

    public void Dispose()
    {
        this.ReleaseResources(true);
    }

    protected void ReleaseResources(bool disposing)
    {
        if (this.disposed == false)
        {
            this.abortFlag = 1;
            this.disposed = true;
        }
    }

    public int Count
    {
        get { return this.count; }
        set { this.count = Math.Min(value, this.capacity); }
    }

    public double BinCapacity
    {
        get { return this.threshold; }
        set { this.threshold = value; }
    }

    public double[] Values
    {
        get { return this.values; }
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

    public byte PauseFlag
    {
        get { return this.pauseFlag; }
        set { this.pauseFlag = value; }
    }

    public byte AbortFlag
    {
        get { return this.abortFlag; }
        set { this.abortFlag = value; }
    }

    public byte RestartFlag
    {
        get { return this.restartFlag; }
        set { this.restartFlag = value; }
    }

    public double Score
    {
        get { return this.score; }
    }

    private void SetScore(double score)
    {
        this.score = score;
    }

    public int Generations
    {
        get { return this.generations; }
        set
        {
            this.generations = value;
            if (this.generations < 0) this.generations = 0;
        }
    }

    public double Precision
    {
        get { return this.precision; }
        set
        {
            this.precision = value;
            if (this.precision < 0.001) this.precision = 0.001;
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
        int i, j, k, l;
        bool[] assigned = null;
        double best = 0;

        this.config = new SearchConfig();
        this.config.Mode = ObjectiveKind.Single; // hardcoded for evolutionary algorithm
        this.config.VariableCount = itemCount;
        this.config.Limit = limit;
        this.config.VariableKinds = new VariableKind[this.config.VariableCount];
        assigned = new bool[this.config.VariableCount];
        double current;
        double[] bestValues = new double[this.config.VariableCount];
        this.config.Bounds = new double[this.config.VariableCount, 2];

        for (i = 0; i < this.config.VariableCount; i++)
        {
            this.config.VariableKinds[i] = VariableKind.Real;
            this.config.Bounds[i, 0] = 0;
            this.config.Bounds[i, 1] = 1;
        }

        this.config.ConstraintCount = 1;
        this.config.ConstraintCapacity = this.config.ConstraintCount;
        this.config.Constraints = new OptimizationSense[this.config.ConstraintCapacity];
        this.config.EqualityCount = 0;
        this.config.EqualityCapacity = this.config.EqualityCount;
        this.config.PopulationSize = 300;
        this.config.MaxGenerations = 200;
        this.config.CrossoverRate = 0.9;
        this.config.Termination = EvaluationKind.Standard;
        this.config.Scaling = SelectionKind.Tournament;
        this.config.StopParameters = new int[1];
        this.config.StopParameters[0] = 2;
        this.config.Tolerance = 0;
        this.config.Selection = CrossoverKind.SimulatedBinary;
        this.config.SelectionParameters = new double[2];
        this.config.SelectionParameters[0] = 0.5;
        this.config.SelectionParameters[1] = 10;
        this.config.MutationRate = 0.1;
        this.config.Crossover = MutationKind.Permutation;
        this.config.Replacement = FitnessScaling.Generational;
        this.config.Elitism = ComparisonKind.SoleObjective;
        this.config.Initialization = LocalSearchKind.None;
        this.config.Seed = 0;
        this.config.OffspringCount = this.config.PopulationSize;

        SearchContext search = new SearchContext(ref this.config, items);
        Solution evbestindividual = new Solution(ref this.config);
        Solution evawindividual = new Solution(ref this.config);

        if (this.config.Mode == ObjectiveKind.Single)
        {
            evbestindividual = search.NextResult();
            evbestindividual.Decode(ref this.config);

            for (i = 0; i < this.config.VariableCount; i++)
            {
                bestValues[i] = evbestindividual.GetGene(i);
                assigned[i] = false;
            }

            best = evbestindividual.GetRankValue();

            while (search.Advance())
            {
                if (holdRequest > 0)
                {
                    while (holdRequest > 0) Thread.Sleep(1000);
                }

                evawindividual = search.NextResult();
                evawindividual.Decode(ref this.config);
                current = evawindividual.GetRankValue();

                if (current > best)
                {
                    best = current;
                    evbestindividual = evawindividual;

                    for (i = 0; i < this.config.VariableCount; i++)
                    {
                        bestValues[i] = evawindividual.GetGene(i);
                    }
                }

                if (stopRequest > 0) break;
            }

            resultCount = evbestindividual.GetBlockCount();
            for (j = 0; j < resultCount; j++)
            {
                results[j] = evbestindividual.GetBlockRemaining(j);

                if (j != 0)
                {
                    l = evbestindividual.GetBlockEnd(j - 1) + 1;
                }
                else
                {
                    l = 0;
                }

                for (k = l; k <= evbestindividual.GetBlockEnd(j); k++)
                {
                    for (i = 0; i < this.config.VariableCount; i++)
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
            } while (search.Refine()); // perform optimization until no better result appears
        }

        return -best;
    }

    /* grouped version of an evolutionary algorithm which optimizes subgroups of individuals */

    private double OptimizeGrouped(ref int itemCount, ref double limit, double[] items, ref int resultCount, int[] memberships, double[] results, ref byte finishRequest, ref byte abortRequest,
                      ref byte holdRequest)
    {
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
        int finalPasses = 2;
        int subsetSize = this.generations;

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
                k = 0;
                for (k = 0; k < groupOffset; k++)
                {
                    if (groupValues[k]/limit <= this.precision || finalPasses == 0)
                    {
                        results[acceptedTotal + accepted] = groupValues[k];

                        for (j = 0; j < remaining; j++)
                        {
                            if (itemGroups[j] == k)
                            {
                                done[pendingIndices[j]] = true;
                                memberships[pendingIndices[j]] = acceptedTotal + accepted;
                            }
                        }

                        accepted++;
                    }
                }

                acceptedTotal += accepted;

                /* extract individuals which were not optimized enough */
                remaining = 0;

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
            similarity = this.OptimizeSubset(ref itemCount, ref limit, items, ref resultCount, memberships, results, ref abortRequest, ref holdRequest);
        }

        /* calculate similarity-factor of variables resulting out of optimization, which means how similar two variables are to each other */
        if (subsetSize != 0)
        {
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

        if (this.state == 1) return -4;

        this.state = 1;
        this.groupCount = 0;
        for (i = 0; i < this.capacity; i++)
        {
            this.Groups[i] = -1;
            this.GroupResults[i] = -1;
        }

        if (this.count < 1 || this.count > this.capacity || this.threshold <= 0)
        {
            this.state = 0;
            return -2;
        }
        for (i = 0; i < this.count; i++)
        {
            if (this.Values[i] > this.threshold)
            {
                this.state = 0;
                return -3;
            }
        }

        try
        {
            this.SetScore(this.OptimizeGrouped(ref this.count, ref this.threshold, this.Values, ref this.groupCount,
                            this.Groups, this.GroupResults, ref this.pauseFlag, ref this.abortFlag,
                            ref this.restartFlag));

            this.state = 0;
            return this.Score;
        }
        catch (ArithmeticException e)
        {
            Console.WriteLine(StringTable.Get(1194987042), e.ToString()); this.state = 0; return -101;
        }
        catch (Exception e)
        {
            Console.WriteLine(StringTable.Get(1194993691), e.ToString()); this.state = 0; return -100;
        }
    }

    /* the same settings and calls under the names of ISolver (IBinaryWriter) */
    int IBinPacker.ActiveCount { get { return this.Count; } set { this.Count = value; } }
    byte IBinPacker.FinishRequest { get { return this.PauseFlag; } set { this.PauseFlag = value; } }
    byte IBinPacker.StopRequest { get { return this.AbortFlag; } set { this.AbortFlag = value; } }
    byte IBinPacker.PauseRequest { get { return this.RestartFlag; } set { this.RestartFlag = value; } }
    string IBinPacker.Label { get { return this.RegisteredName; } set { this.RegisteredName = value; } }
    int IBinPacker.GroupSize { get { return this.Generations; } set { this.Generations = value; } }
    double IBinPacker.RatioLimit { get { return this.Precision; } set { this.Precision = value; } }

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
