/*
 * Tunes a set of bounded, optionally stepped variables against one objective callback by driving a
 * genetic search session over an OptimizationProblem. Callers fill the per-variable arrays through
 * the array properties, set the objective and search settings, and call Run. RunWithParameters and
 * RunAdaptive do the same work on arrays the caller passes in. Each path maps enabled variables
 * onto genes in [0,1], seeds the session with the normalized start positions, and tracks the best
 * rank value across generations. It then maps the best genes back into bounds, snapping stepped
 * variables to their grid. Stop and pause flags are passed by reference so they can be changed
 * while a run loops, and the activation flags, name and key are static and so shared by every
 * instance.
 */
using System;
using System.Threading;
using SiMoPO;
using SiMoPO.GA;

/// <summary>
/// Owns arrays of length capacity that Run works on; the other two entry points use caller arrays
/// and share only the record, problem field and, for RunWithParameters, the score and running flag.
/// </summary>
internal sealed class Optimizer : IParameterOptimization, IGeneticAlgorithm, IDisposable
{

    /// <summary>
    /// Reaches the same path as Dispose, which only marks the object disposed and raises the stop
    /// request.
    /// </summary>
    ~Optimizer()
    {
        Dispose(false);
    }

    /// <summary>
    /// Raising the stop request through Dispose makes a run that is looping leave at its next stop
    /// check.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Capacity is at least 1, so every per-variable array exists even when capacity is 0 or negative.
    /// Every variable starts enabled, with zero value, zero bounds and zero step.
    /// </summary>
    public Optimizer(int capacity)
    {
        capacity = Math.Max(1, capacity);
        this.capacity = capacity;
        // Run passes activeCount as the variable count, so only this many leading entries of each
        // array take part in a search.
        this.activeCount = this.capacity;
        this.values = new double[this.capacity];
        this.lowerBounds = new double[this.capacity];
        this.upperBounds = new double[this.capacity];
        this.steps = new double[this.capacity];
        this.enabled = new byte[this.capacity];
        this.markers = new byte[this.capacity];
        this.bestValues = new double[this.capacity];
        this.changed = new byte[this.capacity];
        int i = 0;
        while (i < this.capacity)
        {
            this.values[i] = 0.0;
            this.lowerBounds[i] = 0.0;
            this.upperBounds[i] = 0.0;
            this.steps[i] = 0.0;
            this.enabled[i] = 1;
            this.markers[i] = 0;
            this.bestValues[i] = 0.0;
            this.changed[i] = 0;
            i++;
        }

        // ParameterHost writes straight into the record field, so these defaults become the record
        // that Run hands to Optimize; Migration and Restart at 0 mean no auxiliary operator until
        // a caller turns one on.
        this.parameters = new Optimizer.ParameterHost(this);
        this.parameters.AuxiliaryInterval = 5;
        this.parameters.Migration = 0;
        this.parameters.MigrationThreshold = 1E-05;
        this.parameters.Restart = 0;
        this.parameters.RestartThreshold = 1E-05;
    }

    /// <summary>
    /// Builds a problem from the given arrays, aligns lower bounds of stepped variables to their
    /// start values, and normalizes positions in place to [0,1]. It then runs generations, keeping
    /// the decoded best in positions, and copies it into values for enabled variables. It returns
    /// 0; failures come out as exceptions that the callers catch.
    /// </summary>
    private int Optimize(ref byte sense, ref int count, double[] values, double[] lowerBounds, double[] upperBounds, double[] steps, byte[] enabled, byte[] markers, double[] positions, byte[] changed, ref byte primary, ref byte stop, ref byte pause, ValueFactory evaluate, int populationSize, int maxIterations, double crossoverRate, double mutationRate, SampleRecord record)
    {
        // A new problem replaces the previous one on each call, and it is passed by reference to
        // the session and to every solution below.
        this.problem = new OptimizationProblem();
        this.problem.ObjectiveFunction = evaluate;
        this.problem.ObjectiveMode = ObjectiveKind.Single;
        // In Run this is activeCount, so entries past it are neither searched nor written back.
        this.problem.VariableCount = count;
        this.problem.VariableKinds = new VariableKind[this.problem.VariableCount];
        this.problem.VariableRanges = new double[this.problem.VariableCount, 2];
        this.problem.EnabledFlags = enabled;
        this.problem.VariableValues = values;
        this.problem.LowerBounds = lowerBounds;
        this.problem.UpperBounds = upperBounds;
        this.problem.Steps = steps;
        this.problem.PopulationSize = populationSize;
        // SeededCount is the population scaled by (1 - randomShare). For example, 100 * (1 - 0.99) = 1.
        // Step alignment below runs only while SeededCount is above 0.
        this.problem.SeededCount = (int)((double)this.problem.PopulationSize * (1.0 - this.randomShare));
        // Below a random share of 1, truncation could still give 0, so SeededCount is raised to at least 1. At
        // a share of 1 it stays 0 and step alignment is skipped.
        if (this.randomShare < 1.0)
        {
            this.problem.SeededCount = Math.Max(1, this.problem.SeededCount);
        }

        int index = 0;
        while (index < this.problem.VariableCount)
        {
            // Enabled variables become real genes over [0,1], whatever their real bounds; the real
            // bounds are applied only when decoding.
            if (enabled[index] > 0)
            {
                this.problem.VariableKinds[index] = VariableKind.Real;
                this.problem.VariableRanges[index, 0] = 0.0;
                this.problem.VariableRanges[index, 1] = 1.0;
                // A variable is treated as stepped when its step holds a whole number other than
                // zero; a zero step is no grid.
                if (this.problem.SeededCount > 0 && steps[index] != 0.0 && (int)steps[index] == steps[index])
                {
                    // Example: value 7, lower 0, step 2 gives 3.5 steps, which is not whole, so
                    // the branch below moves the lower bound onto the value's grid.
                    double stepsFromLower = (this.problem.VariableValues[index] - this.problem.LowerBounds[index]) / this.problem.Steps[index];
                    if ((int)stepsFromLower != stepsFromLower)
                    {
                        // With value 7, lower 0 and step 2, the offset 7 exceeds the step, the
                        // remainder is 7 - 2*3 = 1, and the lower bound becomes 1, so (7 - 1) / 2
                        // = 3 is whole.
                        if (this.problem.VariableValues[index] - this.problem.LowerBounds[index] > this.problem.Steps[index])
                        {
                            double offset = this.problem.VariableValues[index] - this.problem.LowerBounds[index];
                            double step = this.problem.Steps[index];
                            // Remainder that keeps the sign of offset, matching the C# % operator on
                            // doubles.
                            double remainder = (Math.Abs(offset) - Math.Abs(step) * Math.Floor(Math.Abs(offset) / Math.Abs(step))) * (double)Math.Sign(offset);
                            this.problem.LowerBounds[index] += remainder;
                        }
                        else
                        {
                            // When the offset is at most one step, for example value 1.5 with
                            // lower 0 and step 2, the lower bound moves up to the value itself.
                            this.problem.LowerBounds[index] = this.problem.VariableValues[index];
                        }

                        // Writes the aligned bound back to the caller's array, so the decode below
                        // and the caller see the same lower bound.
                        lowerBounds[index] = this.problem.LowerBounds[index];
                    }
                }
            }
            else
            {
                // Disabled variables are marked Fixed but still get a [0,1] range, so the mutation
                // widths below stay defined for every index.
                this.problem.VariableKinds[index] = VariableKind.Fixed;
                this.problem.VariableRanges[index, 0] = 0.0;
                this.problem.VariableRanges[index, 1] = 1.0;
            }

            index++;
        }

        this.problem.DeclaredObjectiveCount = 1;
        this.problem.ObjectiveCount = this.problem.DeclaredObjectiveCount;
        this.problem.OptimizationSenses = new OptimizationSense[this.problem.ObjectiveCount];
        index = 0;
        while (index < this.problem.ObjectiveCount)
        {
            // Any sense above 0 means maximize; in Run this is the maximize field, which defaults
            // to 1.
            if (sense > 0)
            {
                this.problem.OptimizationSenses[index] = OptimizationSense.Maximize;
            }
            else
            {
                this.problem.OptimizationSenses[index] = OptimizationSense.Minimize;
            }
            index++;
        }

        this.problem.ConstraintCount = 0;
        this.problem.AuxiliaryCount = this.problem.ConstraintCount;
        // MaxGenerations takes maxIterations, which the property setter keeps at 1 or more.
        this.problem.MaxGenerations = maxIterations;
        this.problem.ReplacementRate = 0.9;
        this.problem.Evaluation = EvaluationKind.Standard;
        this.problem.SharingParameters = null;
        // Tournament selection with a size of 2 and simulated binary crossover with fixed
        // parameters; only the two rates come from the caller.
        this.problem.Selection = SelectionKind.Tournament;
        this.problem.SelectionParameters = new int[1];
        this.problem.SelectionParameters[0] = 2;
        this.problem.CrossoverRate = crossoverRate;
        this.problem.Crossover = CrossoverKind.SimulatedBinary;
        this.problem.CrossoverParameters = new double[2];
        this.problem.CrossoverParameters[0] = 0.5;
        this.problem.CrossoverParameters[1] = 10.0;
        this.problem.MutationRate = mutationRate;
        this.problem.Mutation = MutationKind.Real;
        this.problem.MutationParameters = new double[this.problem.VariableCount];
        index = 0;
        while (index < this.problem.VariableCount)
        {
            // Every range is [0,1], so each mutation width is 0.05 * (1 - 0) = 0.05.
            this.problem.MutationParameters[index] = 0.05 * (this.problem.VariableRanges[index, 1] - this.problem.VariableRanges[index, 0]);
            index++;
        }

        this.problem.FitnessScaling = FitnessScaling.Generational;
        this.problem.Comparison = ComparisonKind.SoleObjective;
        this.problem.LocalSearch = LocalSearchKind.None;
        // One auxiliary operator per enabled option. Migration always comes before Restart, and
        // AuxiliaryThresholds[i] pairs with AuxiliaryOperators[i].
        this.problem.AuxiliaryOperatorCount = 0;
        if (record.Migration > 0)
        {
            this.problem.AuxiliaryOperatorCount++;
        }

        if (record.Restart > 0)
        {
            this.problem.AuxiliaryOperatorCount++;
        }

        // The interval and operator arrays are set only when at least one auxiliary operator is
        // on; otherwise the problem keeps its defaults for them.
        if (this.problem.AuxiliaryOperatorCount > 0)
        {
            this.problem.AuxiliaryInterval = record.AuxiliaryInterval;
            this.problem.AuxiliaryOperators = new AuxiliaryOperator[this.problem.AuxiliaryOperatorCount];
            this.problem.AuxiliaryThresholds = new double[this.problem.AuxiliaryOperatorCount];
            index = 0;
            if (record.Migration > 0)
            {
                this.problem.AuxiliaryOperators[index] = AuxiliaryOperator.Migration;
                this.problem.AuxiliaryThresholds[index] = record.MigrationThreshold;
                index++;
            }

            if (record.Restart > 0)
            {
                this.problem.AuxiliaryOperators[index] = AuxiliaryOperator.Restart;
                this.problem.AuxiliaryThresholds[index] = record.RestartThreshold;
                index++;
            }
        }

        // Positions arrive in real units (Run copies the clamped start values into them). Example:
        // lower 10, upper 20, position 15 becomes (15 - 10) / 10 = 0.5, and a zero or negative
        // width gives 0.
        index = 0;
        while (index < this.problem.VariableCount)
        {
            if (enabled[index] > 0)
            {
                if (this.problem.UpperBounds[index] - this.problem.LowerBounds[index] > 0.0)
                {
                    positions[index] = (positions[index] - this.problem.LowerBounds[index]) / (this.problem.UpperBounds[index] - this.problem.LowerBounds[index]);
                }
                else
                {
                    positions[index] = 0.0;
                }
            }

            index++;
        }

        // The session takes the normalized positions as its seed genes; the SeededCount set above
        // governs the step alignment in this method.
        SearchSession session = new SearchSession(ref this.problem, positions);
        if (this.problem.ObjectiveMode == ObjectiveKind.Single)
        {
            Solution solution = new Solution(ref this.problem);
            solution = session.CopyBestSolution();
            solution.Evaluate(ref this.problem);
            // A larger rank value counts as better here, for both senses; best holds the rank of
            // the session's best solution so far.
            double best = solution.GetRankValue();
            index = 0;
            while (index < this.problem.VariableCount)
            {
                if (enabled[index] > 0)
                {
                    if (this.problem.Steps[index] != 0.0 && (int)this.problem.Steps[index] == this.problem.Steps[index])
                    {
                        // A stepped variable has range/step + 1 grid points. Example: lower 0,
                        // upper 10, step 2 gives 6 points, so gene 0.5 gives (int)3.0 = 3, and 3 *
                        // 2 + 0 = 6.
                        positions[index] = (int)(((this.problem.UpperBounds[index] - this.problem.LowerBounds[index]) / this.problem.Steps[index] + 1.0) * solution.GetGene(index)) * this.problem.Steps[index] + this.problem.LowerBounds[index];
                    }
                    else
                    {
                        // A variable whose step is zero or not whole maps linearly: gene 0.25 over
                        // [10,20] gives 12.5.
                        positions[index] = (this.problem.UpperBounds[index] - this.problem.LowerBounds[index]) * solution.GetGene(index) + this.problem.LowerBounds[index];
                    }

                    // Gene 1.0 on the stepped example gives 6 * 2 = 12, past the upper bound 10,
                    // so the clamp brings it back to 10.
                    if (positions[index] > this.problem.UpperBounds[index])
                    {
                        positions[index] = this.problem.UpperBounds[index];
                    }

                    if (positions[index] < this.problem.LowerBounds[index])
                    {
                        positions[index] = this.problem.LowerBounds[index];
                    }
                }
                index++;
            }

            // Each pass advances one generation; positions change only when the best rank strictly
            // improves.
            while (session.NextGeneration())
            {
                solution = session.CopyBestSolution();
                solution.Evaluate(ref this.problem);
                double current = solution.GetRankValue();
                if (current > best)
                {
                    best = current;
                    index = 0;
                    while (index < this.problem.VariableCount)
                    {
                        if (enabled[index] > 0)
                        {
                            if (this.problem.Steps[index] != 0.0 && (int)this.problem.Steps[index] == this.problem.Steps[index])
                            {
                                positions[index] = (int)(((this.problem.UpperBounds[index] - this.problem.LowerBounds[index]) / this.problem.Steps[index] + 1.0) * solution.GetGene(index)) * this.problem.Steps[index] + this.problem.LowerBounds[index];
                            }
                            else
                            {
                                positions[index] = (this.problem.UpperBounds[index] - this.problem.LowerBounds[index]) * solution.GetGene(index) + this.problem.LowerBounds[index];
                            }

                            if (positions[index] > this.problem.UpperBounds[index])
                            {
                                positions[index] = this.problem.UpperBounds[index];
                            }

                            if (positions[index] < this.problem.LowerBounds[index])
                            {
                                positions[index] = this.problem.LowerBounds[index];
                            }
                        }
                        index++;
                    }
                }

                // A pause sets stop before waiting, so once pause returns to 0 the check below
                // ends the run instead of resuming it.
                if (pause > 0)
                {
                    stop = 1;
                    while (pause > 0)
                    {
                        // Polls once a second; the wait ends only when something outside this loop
                        // sets pause back to 0.
                        Thread.Sleep(1000);
                    }
                }

                // Stop is checked after each generation's best has been recorded, so the result
                // includes that generation.
                if (stop > 0)
                {
                    break;
                }
            }
        }
        else
        {
            while (session.NextParetoGeneration())
            {
            }
        }

        // Only enabled entries are written back; disabled values keep what the caller put there.
        index = 0;
        while (index < this.problem.VariableCount)
        {
            if (enabled[index] > 0)
            {
                values[index] = positions[index];
            }
            index++;
        }

        return 0;
    }

    /// <summary>
    /// Both the finalizer and Dispose end here; the disposed flag makes every call after the first
    /// do nothing.
    /// </summary>
    protected void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            this.stopRequested = 1;
            this.disposed = true;
        }
    }

    public int ActiveCount
    {
        get
        {
            return this.activeCount;
        }
        set
        {
            // Capped at capacity so Optimize never indexes past the per-variable arrays.
            this.activeCount = Math.Min(value, this.capacity);
        }
    }

    public int WorkerIndex
    {
        get
        {
            return this.workerIndex;
        }
        set
        {
            // Negative indexes are stored as 0.
            this.workerIndex = Math.Max(0, value);
        }
    }

    /// <summary>
    /// Passed by reference to the search as the sense: above 0 maximizes, 0 minimizes.
    /// </summary>
    public byte Maximize
    {
        get
        {
            return this.maximize;
        }
        set
        {
            this.maximize = value;
        }
    }

    /// <summary>
    /// Returns the live array, so callers write start values into it before Run and read the result
    /// from it afterwards.
    /// </summary>
    public double[] Values
    {
        get
        {
            return this.values;
        }
    }

    public double[] LowerBounds
    {
        get
        {
            return this.lowerBounds;
        }
    }

    public double[] UpperBounds
    {
        get
        {
            return this.upperBounds;
        }
    }

    public double[] Steps
    {
        get
        {
            return this.steps;
        }
    }

    public byte[] EnabledFlags
    {
        get
        {
            return this.enabled;
        }
    }

    /// <summary>
    /// Filled by Run with the clamped start values and overwritten with the decoded best during the
    /// search.
    /// </summary>
    public double[] BestValues
    {
        get
        {
            return this.bestValues;
        }
    }

    /// <summary>
    /// Set after a successful run by calling the objective once more, while values hold the result.
    /// </summary>
    public double Score
    {
        get
        {
            return this.score;
        }
    }

    public double GetRandomShare()
    {
        return this.randomShare;
    }

    /// <summary>
    /// Clamped to [0,1]. The random share sets the SeededCount fraction in Optimize, (1 - randomShare) of the
    /// population.
    /// </summary>
    public void SetRandomShare(double share)
    {
        // NaN passes both comparisons unchanged, since every comparison with NaN is false.
        this.randomShare = share;
        if (this.randomShare < 0.0)
        {
            this.randomShare = 0.0;
            return;
        }
        if (this.randomShare > 1.0)
        {
            this.randomShare = 1.0;
        }
    }

    public byte RejectStart
    {
        get
        {
            return this.rejectStart;
        }
        set
        {
            this.rejectStart = value;
        }
    }

    /// <summary>
    /// Passed by reference as the stop flag; a nonzero value ends the generation loop after the
    /// current generation. Nothing in Run clears it, so once it has been set by a caller, a pause
    /// or Dispose, later runs also stop after their first generation until it is set back to 0.
    /// </summary>
    public byte StopRequest
    {
        get
        {
            return this.stopRequested;
        }
        set
        {
            this.stopRequested = value;
        }
    }

    /// <summary>
    /// While this is nonzero, a running search sleeps in one-second steps and has already raised
    /// its stop flag.
    /// </summary>
    public byte PauseRequest
    {
        get
        {
            return this.pauseRequested;
        }
        set
        {
            this.pauseRequested = value;
        }
    }

    /// <summary>
    /// Adapts the objective, which takes the optimizer, to the parameterless ValueFactory that the
    /// search expects; the objective can read the current arrays through this object's properties.
    /// </summary>
    private double Evaluate()
    {
        return this.objective.Invoke(this);
    }

    public TargetFunctionCall Objective
    {
        get
        {
            return this.objective;
        }
        set
        {
            this.objective = value;
        }
    }

    public string Name
    {
        // Reading the name marks the shared activation flag before returning the static name.
        get
        {
            this.Activate();
            return Optimizer.name;
        }
        set
        {
            // An empty value clears the shared name and activation for every instance.
            if (value == string.Empty)
            {
                Optimizer.name = string.Empty;
                Optimizer.activated = false;
                return;
            }
            // The static key is passed by reference and may be updated by the call; a non-empty
            // result replaces the shared name and marks activation, and an empty result leaves
            // both as they were.
            string resolved = StringResolver.dy(1, value, ref Optimizer.resolvedKey);
            if (resolved != string.Empty)
            {
                Optimizer.name = resolved;
                Optimizer.activated = true;
            }
        }
    }

    /// <summary>
    /// Sets the shared activation flag and returns true.
    /// </summary>
    private bool Activate()
    {
        if (!Optimizer.activated)
        {
            Optimizer.activated = true;
        }
        return true;
    }

    /// <summary>
    /// Sets the shared validation flag and returns true.
    /// </summary>
    private bool Validate()
    {
        if (!Optimizer.validated)
        {
            Optimizer.validated = true;
        }
        return true;
    }

    public int PopulationSize
    {
        get
        {
            return this.populationSize;
        }
        // Kept even and at least 2. Example: 7 becomes 6, 1 becomes 2, and 3 becomes 2.
        set
        {
            this.populationSize = value;
            if (this.populationSize < 2)
            {
                this.populationSize = 2;
            }

            if (this.populationSize % 2 != 0)
            {
                this.populationSize--;
            }
        }
    }

    public int MaxIterations
    {
        get
        {
            return this.maxIterations;
        }
        // Values below 1 become 1, so a search always has at least one generation.
        set
        {
            this.maxIterations = value;
            if (this.maxIterations < 1)
            {
                this.maxIterations = 1;
            }
        }
    }

    public double CrossoverRate
    {
        get
        {
            return this.crossoverRate;
        }
        // Clamped to [0,1]; NaN is kept, because both comparisons are false for it.
        set
        {
            this.crossoverRate = value;
            if (this.crossoverRate < 0.0)
            {
                this.crossoverRate = 0.0;
                return;
            }
            if (this.crossoverRate > 1.0)
            {
                this.crossoverRate = 1.0;
            }
        }
    }

    public double MutationRate
    {
        get
        {
            return this.mutationRate;
        }
        // Clamped to [0,1] in the same way as the crossover rate, with NaN kept.
        set
        {
            this.mutationRate = value;
            if (this.mutationRate < 0.0)
            {
                this.mutationRate = 0.0;
                return;
            }
            if (this.mutationRate > 1.0)
            {
                this.mutationRate = 1.0;
            }
        }
    }

    public byte Mode()
    {
        return this.mode;
    }

    /// <summary>
    /// Allocates a fresh, zeroed matrix of PopulationSize rows by activeCount columns and drops the
    /// old one; if activeCount is 0 or less, the old matrix stays, but the mode is still updated.
    /// </summary>
    public void ResizeHistory(byte value)
    {
        if (this.PopulationSize > 0 && this.activeCount > 0)
        {
            this.history = new double[this.PopulationSize, this.activeCount];
        }
        this.mode = value;
    }

    /// <summary>
    /// Returns the matrix itself, so a caller's writes go into this optimizer's copy.
    /// </summary>
    public double[,] History()
    {
        return this.history;
    }

    /// <summary>
    /// Writes through this sink go to the record that Run hands to Optimize.
    /// </summary>
    public IParameterSink Parameters
    {
        get
        {
            return this.parameters;
        }
    }

    /// <summary>
    /// Returns -2 with no objective, -4 while a run is marked running, -100 or -101 on an
    /// exception, and otherwise the search result, which is 0.
    /// </summary>
    public int Run()
    {
        if (!this.Activate())
        {
            return -1;
        }
        if (this.objective == null)
        {
            return -2;
        }
        if (this.activeCount > this.capacity)
        {
            return -3;
        }
        if (this.running == 1)
        {
            return -4;
        }
        this.running = 1;
        int index = 0;
        // Covers the whole capacity, not just activeCount. Applying min before max means a lower
        // bound above the upper one wins: value 10, lower 5, upper 3 gives min(10,3) = 3, then
        // max(3,5) = 5.
        while (index < this.capacity)
        {
            this.values[index] = Math.Min(this.values[index], this.upperBounds[index]);
            this.values[index] = Math.Max(this.values[index], this.lowerBounds[index]);
            // bestValues is passed to Optimize as the positions array, so after the run it
            // holds the decoded result, not the start.
            this.bestValues[index] = this.values[index];
            index++;
        }

        int result;
        try
        {
            // The search runs on this object's own arrays, with bestValues serving as the
            // positions array and the record supplying the auxiliary settings.
            int outcome = this.Optimize(ref this.maximize, ref this.activeCount, this.values, this.lowerBounds, this.upperBounds, this.steps, this.enabled, this.markers, this.bestValues, this.changed, ref this.rejectStart, ref this.stopRequested, ref this.pauseRequested, new ValueFactory(this.Evaluate), this.populationSize, this.maxIterations, this.crossoverRate, this.mutationRate, this.record);
            if (outcome == 0)
            {
                this.score = this.Evaluate();
            }
            // The running flag is cleared on every path, so a later call is not rejected with -4.
            this.running = 0;
            result = outcome;
        }
        catch (ArithmeticException arithmeticException)
        {
            this.running = 0;
            // Writes the exception text to the console using a looked-up format string.
            Console.WriteLine(StringDecoder.LookupString(-468483583), arithmeticException.ToString());
            result = -101;
        }
        catch (Exception exception)
        {
            this.running = 0;
            Console.WriteLine(StringDecoder.LookupString(-468474824), exception.ToString());
            result = -100;
        }
        return result;
    }

    public byte Running
    {
        get
        {
            return this.running;
        }
    }

    /// <summary>
    /// Same flow as Run, but on caller arrays with no clamping of start values. Positions must hold
    /// start values in real units, since Optimize normalizes them in place.
    /// </summary>
    public int RunWithParameters(ref byte sense, ref int count, double[] values, double[] lowerBounds, double[] upperBounds, double[] steps, byte[] enabled, byte[] markers, double[] positions, byte[] changed, ref byte primary, ref byte stop, ref byte pause, ValueFactory evaluate, int populationSize, int maxIterations, double crossoverRate, double mutationRate, IParameterSink parameters)
    {
        if (!this.Activate())
        {
            return -1;
        }
        // The settings are copied into the shared record before the running check, so even a call
        // rejected with -4 overwrites the record.
        this.record.Restart = parameters.Restart;
        this.record.Migration = parameters.Migration;
        this.record.AuxiliaryInterval = parameters.AuxiliaryInterval;
        this.record.RestartThreshold = parameters.RestartThreshold;
        this.record.MigrationThreshold = parameters.MigrationThreshold;
        if (this.running == 1)
        {
            return -4;
        }
        this.running = 1;
        int result;
        try
        {
            int outcome = this.Optimize(ref sense, ref count, values, lowerBounds, upperBounds, steps, enabled, markers, positions, changed, ref primary, ref stop, ref pause, evaluate, populationSize, maxIterations, crossoverRate, mutationRate, this.record);
            if (outcome == 0)
            {
                // The score comes from the caller's evaluate, not from this object's objective.
                this.score = evaluate.Invoke();
            }
            this.running = 0;
            result = outcome;
        }
        catch (ArithmeticException arithmeticException)
        {
            this.running = 0;
            Console.WriteLine(StringDecoder.LookupString(-468483583), arithmeticException.ToString());
            result = -101;
        }
        catch (Exception exception)
        {
            this.running = 0;
            Console.WriteLine(StringDecoder.LookupString(-468474824), exception.ToString());
            result = -100;
        }
        return result;
    }

    /// <summary>
    /// An adaptive loop that restarts the session from the best genes until improvement stalls.
    /// There is no running-flag check, so it can start while another run is marked running; it
    /// leaves that run's flag as it is.
    /// </summary>
    public int RunAdaptive(ref byte sense, ref int count, double[] values, double[] lowerBounds, double[] upperBounds, double[] steps, byte[] enabled, byte[] markers, double[] positions, byte[] changed, ref byte primary, ref byte stop, ref byte pause, ValueFactory evaluate, int populationSize, int maxIterations, double crossoverRate, double mutationRate, IParameterSink parameters)
    {
        if (!Optimizer.activated)
        {
            if (!this.Validate() && !this.Activate())
            {
                return -1;
            }
        }
        else if (!Optimizer.validated && !this.Activate() && !this.Validate())
        {
            return -1;
        }
        // The record is updated here, but the problem below reads these settings straight from
        // parameters.
        this.record.Restart = parameters.Restart;
        this.record.Migration = parameters.Migration;
        this.record.AuxiliaryInterval = parameters.AuxiliaryInterval;
        this.record.RestartThreshold = parameters.RestartThreshold;
        this.record.MigrationThreshold = parameters.MigrationThreshold;
        int result;
        try
        {
            // Builds a problem like Optimize's, but with no step alignment. It uses a random
            // tournament of 3, uniform crossover and a narrower mutation width.
            this.problem = new OptimizationProblem();
            this.problem.ObjectiveFunction = evaluate;
            this.problem.ObjectiveMode = ObjectiveKind.Single;
            this.problem.VariableCount = count;
            this.problem.VariableKinds = new VariableKind[this.problem.VariableCount];
            this.problem.VariableRanges = new double[this.problem.VariableCount, 2];
            this.problem.EnabledFlags = enabled;
            this.problem.VariableValues = values;
            this.problem.LowerBounds = lowerBounds;
            this.problem.UpperBounds = upperBounds;
            this.problem.Steps = steps;
            int index = 0;
            while (index < this.problem.VariableCount)
            {
                if (enabled[index] > 0)
                {
                    this.problem.VariableKinds[index] = VariableKind.Real;
                    this.problem.VariableRanges[index, 0] = 0.0;
                    this.problem.VariableRanges[index, 1] = 1.0;
                }
                else
                {
                    this.problem.VariableKinds[index] = VariableKind.Fixed;
                    this.problem.VariableRanges[index, 0] = 0.0;
                    this.problem.VariableRanges[index, 1] = 1.0;
                }

                index++;
            }

            this.problem.DeclaredObjectiveCount = 1;
            this.problem.ObjectiveCount = this.problem.DeclaredObjectiveCount;
            this.problem.OptimizationSenses = new OptimizationSense[this.problem.ObjectiveCount];
            index = 0;
            while (index < this.problem.ObjectiveCount)
            {
                if (sense > 0)
                {
                    this.problem.OptimizationSenses[index] = OptimizationSense.Maximize;
                }
                else
                {
                    this.problem.OptimizationSenses[index] = OptimizationSense.Minimize;
                }
                index++;
            }

            this.problem.ConstraintCount = 0;
            this.problem.AuxiliaryCount = this.problem.ConstraintCount;
            // The population is also used as SeededCount, so no step alignment happens in this
            // mode.
            this.problem.PopulationSize = populationSize;
            this.problem.MaxGenerations = maxIterations;
            this.problem.ReplacementRate = 0.9;
            this.problem.Evaluation = EvaluationKind.Standard;
            this.problem.SharingParameters = null;
            this.problem.Selection = SelectionKind.RandomTournament;
            this.problem.SelectionParameters = new int[1];
            this.problem.SelectionParameters[0] = 3;
            this.problem.CrossoverRate = crossoverRate;
            this.problem.Crossover = CrossoverKind.Uniform;
            this.problem.CrossoverParameters = new double[1];
            this.problem.CrossoverParameters[0] = 0.5;
            this.problem.MutationRate = mutationRate;
            this.problem.Mutation = MutationKind.Real;
            this.problem.MutationParameters = new double[this.problem.VariableCount];
            index = 0;
            while (index < this.problem.VariableCount)
            {
                // With every range at [0,1], each mutation width is 0.01.
                this.problem.MutationParameters[index] = 0.01 * (this.problem.VariableRanges[index, 1] - this.problem.VariableRanges[index, 0]);
                index++;
            }

            this.problem.FitnessScaling = FitnessScaling.Generational;
            this.problem.Comparison = ComparisonKind.SoleObjective;
            this.problem.LocalSearch = LocalSearchKind.None;
            this.problem.AuxiliaryOperatorCount = 0;
            if (parameters.Migration > 0)
            {
                this.problem.AuxiliaryOperatorCount++;
            }

            if (parameters.Restart > 0)
            {
                this.problem.AuxiliaryOperatorCount++;
            }

            if (this.problem.AuxiliaryOperatorCount > 0)
            {
                this.problem.AuxiliaryInterval = parameters.AuxiliaryInterval;
                this.problem.AuxiliaryOperators = new AuxiliaryOperator[this.problem.AuxiliaryOperatorCount];
                this.problem.AuxiliaryThresholds = new double[this.problem.AuxiliaryOperatorCount];
                index = 0;
                if (parameters.Migration > 0)
                {
                    this.problem.AuxiliaryOperators[index] = AuxiliaryOperator.Migration;
                    this.problem.AuxiliaryThresholds[index] = parameters.MigrationThreshold;
                    index++;
                }

                if (parameters.Restart > 0)
                {
                    this.problem.AuxiliaryOperators[index] = AuxiliaryOperator.Restart;
                    this.problem.AuxiliaryThresholds[index] = parameters.RestartThreshold;
                    index++;
                }
            }

            // Same normalization as in Optimize: real-unit start positions become fractions of
            // each variable's range, and a zero width gives 0.
            index = 0;
            while (index < this.problem.VariableCount)
            {
                if (enabled[index] > 0)
                {
                    if (this.problem.UpperBounds[index] - this.problem.LowerBounds[index] > 0.0)
                    {
                        positions[index] = (positions[index] - this.problem.LowerBounds[index]) / (this.problem.UpperBounds[index] - this.problem.LowerBounds[index]);
                    }
                    else
                    {
                        positions[index] = 0.0;
                    }
                }

                index++;
            }

            this.problem.SeededCount = this.problem.PopulationSize;
            double best;
            double current;
            double previous;

            SearchSession session = new SearchSession(ref this.problem, positions);
            if (this.problem.ObjectiveMode == ObjectiveKind.Single)
            {
                Solution solution = new Solution(ref this.problem);
                bool restart = false;
                solution = session.CopyBestSolution();
                solution.Evaluate(ref this.problem);
                best = solution.GetRankValue();
                previous = best;
                // The first solution's genes stand until a later one beats them.
                index = 0;
                while (index < this.problem.VariableCount)
                {
                    if (enabled[index] > 0)
                    {
                        // Unlike Optimize, positions hold raw genes in [0,1] here; they are
                        // decoded only once, after the loop.
                        positions[index] = solution.GetGene(index);
                    }
                    index++;
                }
                // Each outer pass runs the session until it reports no more generations, checks
                // the gain, and then reseeds from the best genes.
                while (stop < 1)
                {
                    // A pause sets stop, so after the wait one more generation runs, the inner
                    // loop breaks, and the outer loop then exits.
                    if (pause > 0)
                    {
                        stop = 1;
                        while (pause > 0)
                        {
                            Thread.Sleep(1000);
                        }
                    }

                    while (session.NextGeneration())
                    {
                        solution = session.CopyBestSolution();
                        solution.Evaluate(ref this.problem);
                        current = solution.GetRankValue();
                        if (current > best)
                        {
                            best = current;
                            index = 0;
                            while (index < this.problem.VariableCount)
                            {
                                if (enabled[index] > 0)
                                {
                                    positions[index] = solution.GetGene(index);
                                }
                                index++;
                            }
                        }

                        if (stop > 0)
                        {
                            break;
                        }

                        // Once restart is on, every generation reseeds from the best genes while
                        // restoring the generation counter, so reseeding does not reset the
                        // session's generation count.
                        if (restart)
                        {
                            index = session.GetGeneration();
                            session.Reseed(positions);
                            session.SetGeneration(index);
                        }
                    }

                    // Relative gain between passes; rank values grow as they improve. Previous -100
                    // and best -99.9 give 0.001, which counts as a stall because it is under
                    // 0.0025, as does no change from 0 (0 / 0).
                    double relativeGain = (best - previous) / Math.Abs(previous);
                    if (relativeGain < 0.0025 || double.IsNaN(relativeGain))
                    {
                        // Stall handling goes through stages. The first stall turns restart on.
                        // The next raises the mutation rate to 0.2 and, for small runs of at most
                        // 20 individuals and 200 generations, turns restart off again. A stall
                        // with restart on and the rate already 0.2 ends the loop.
                        if (this.problem.MutationRate == 0.2 && restart)
                        {
                            break;
                        }
                        if (restart)
                        {
                            this.problem.MutationRate = 0.2;
                            if (this.problem.PopulationSize <= 20 && this.problem.MaxGenerations <= 200)
                            {
                                restart = false;
                            }
                        }
                        else
                        {
                            restart = true;
                        }
                    }

                    // The next pass measures its gain against this pass's best and starts from the
                    // best genes found so far.
                    previous = best;
                    session.Reseed(positions);
                }
            }

            // Decodes the kept genes into values with the same grid and clamp rules as Optimize;
            // because lower bounds are not aligned in this mode, the grid starts at the caller's
            // lower bound.
            index = 0;
            while (index < this.problem.VariableCount)
            {
                if (enabled[index] > 0)
                {
                    if (this.problem.Steps[index] != 0.0 && (int)this.problem.Steps[index] == this.problem.Steps[index])
                    {
                        values[index] = (int)(((this.problem.UpperBounds[index] - this.problem.LowerBounds[index]) / this.problem.Steps[index] + 1.0) * positions[index]) * this.problem.Steps[index] + this.problem.LowerBounds[index];
                    }
                    else
                    {
                        values[index] = (this.problem.UpperBounds[index] - this.problem.LowerBounds[index]) * positions[index] + this.problem.LowerBounds[index];
                    }

                    if (values[index] > this.problem.UpperBounds[index])
                    {
                        values[index] = this.problem.UpperBounds[index];
                    }

                    if (values[index] < this.problem.LowerBounds[index])
                    {
                        values[index] = this.problem.LowerBounds[index];
                    }

                    // Positions then take the problem's VariableValues entry, which was given the
                    // values array at setup.
                    positions[index] = this.problem.VariableValues[index];
                }
                index++;
            }

            // Neither the running flag nor the score is touched by this method.
            result = 0;
        }
        catch (ArithmeticException arithmeticException)
        {
            Console.WriteLine(StringDecoder.LookupString(-468483583), arithmeticException.ToString());
            result = -101;
        }
        catch (Exception exception)
        {
            Console.WriteLine(StringDecoder.LookupString(-468474824), exception.ToString());
            result = -100;
        }
        return result;
    }

    /// <summary>
    /// Reading through the interface goes through Name, so it also marks activation.
    /// </summary>
    string IParameterOptimization.k() { return this.Name; }

    private bool disposed;

    /// <summary>
    /// Rebuilt by every run; the last one built stays here afterwards.
    /// </summary>
    private OptimizationProblem problem;

    /// <summary>
    /// Auxiliary operator settings, written by ParameterHost and by the two parameter-taking runs,
    /// and read by Optimize.
    /// </summary>
    private SampleRecord record;

    private int capacity;

    /// <summary>
    /// Passed by reference as the variable count; starts at capacity.
    /// </summary>
    private int activeCount;

    private int workerIndex;

    private double[] values;

    private double[] lowerBounds;

    private double[] upperBounds;

    private double[] steps;

    private byte[] enabled;

    private byte[] markers;

    private double[] bestValues;

    private double score;

    private byte[] changed;

    private byte rejectStart;

    /// <summary>
    /// Passed by reference into the search as its stop flag, and also raised by Dispose.
    /// </summary>
    private byte stopRequested;

    private byte pauseRequested;

    private TargetFunctionCall objective;

    private byte mode;

    private double[,] history;

    private Optimizer.ParameterHost parameters;

    /// <summary>
    /// 1 while Run or RunWithParameters is in progress; both reject a new call with -4 while it is
    /// set.
    /// </summary>
    private byte running;

    /// <summary>
    /// Starts at 1, so searches maximize unless a caller sets it to 0.
    /// </summary>
    private byte maximize = 1;

    /// <summary>
    /// With the default population of 100, a random share of 0.99 gives a SeededCount of 1.
    /// </summary>
    private double randomShare = 0.99;

    /// <summary>
    /// The defaults already meet the setter rules: 100 is even and at least 2, and 120 is at least
    /// 1.
    /// </summary>
    private int populationSize = 100;

    private int maxIterations = 120;

    private double crossoverRate = 0.9;

    private double mutationRate = 0.1;

    /// <summary>
    /// Static, so activation set by one instance, for example through Name, counts for all of them.
    /// </summary>
    private static bool activated = false;

    private static bool validated = false;

    private static string name = string.Empty;

    /// <summary>
    /// Updated by reference by the Name setter and shared by all instances.
    /// </summary>
    private static string resolvedKey = string.Empty;

    /// <summary>
    /// Holds only a reference to its optimizer and keeps no state of its own. Passing it to another
    /// optimizer's RunWithParameters copies its current values into that optimizer's record.
    /// </summary>
    private sealed class ParameterHost : IParameterSink
    {
        public ParameterHost(Optimizer optimizer)
        {
            this.owner = optimizer;
        }

        private readonly Optimizer owner;

        // Each setting is a field of the owner's record, which Run passes to the search.
        public int AuxiliaryInterval { get { return this.owner.record.AuxiliaryInterval; } set { this.owner.record.AuxiliaryInterval = value; } }
        public byte Migration { get { return this.owner.record.Migration; } set { this.owner.record.Migration = value; } }
        public double MigrationThreshold { get { return this.owner.record.MigrationThreshold; } set { this.owner.record.MigrationThreshold = value; } }
        public byte Restart { get { return this.owner.record.Restart; } set { this.owner.record.Restart = value; } }
        public double RestartThreshold { get { return this.owner.record.RestartThreshold; } set { this.owner.record.RestartThreshold = value; } }
    }
}
