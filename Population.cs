/*
 * Keeps the state of a genetic search over genes held as doubles. The state is the current
 * Solutions, the offspring Candidates that operators change in place, the parent Assignments from
 * selection, a BestSolution reference and running statistics. The constructors read
 * OptimizationProblem settings to build the solution arrays and to choose the selection, crossover
 * and local-search operators, and in single-objective mode they rank the starting population once.
 * ApplySenseToCandidates turns objectives into rank values where larger is better, fitness scaling
 * and sharing may rewrite those values, and SelectSurvivors builds the next Solutions from
 * Solutions and Candidates. RankedPopulation adds multi-objective fronts, crowding distances and
 * per-objective statistics over Solutions, Candidates or a combined array of 2*PopulationSize.
 */
using System;
public class Population
{
    /// <summary>
    /// Current population, PopulationSize entries. SelectSurvivors either replaces this array with
    /// a new one or swaps it with Candidates, so holding on to the array object across a generation
    /// is not enough to follow the population.
    /// </summary>
    public Solution[] Solutions;
    /// <summary>
    /// Offspring that crossover, mutation, local search and ranking change in place. After a full
    /// replacement swap, this array holds the objects that were the previous Solutions.
    /// </summary>
    public Solution[] Candidates;
    /// <summary>
    /// Parent indices written by the selection operator in SelectParents, one slot per population
    /// member.
    /// </summary>
    public int[] Assignments;
    /// <summary>
    /// Set by UpdateMetricStatistics to the candidate object judged best, not to a copy of it, so
    /// later changes to that candidate also show here.
    /// </summary>
    public Solution BestSolution;
    /// <summary>
    /// Passed by ref to each Solution, operator and local search built here, so they all work on
    /// the one settings object held by this population.
    /// </summary>
    public OptimizationProblem Settings;
    /// <summary>
    /// Selection operator. It fills Assignments, and its Compare also decides best and worst in
    /// UpdateMetricStatistics and ties in rank-based fitness.
    /// </summary>
    protected SelectionOperator Comparer;
    protected CrossoverOperator Crossover;
    /// <summary>
    /// Stays null unless the mode is single-objective and LocalSearch is Simplex. ApplyLocalSearch
    /// checks the same two settings before using it.
    /// </summary>
    protected OptimizerBase LocalSearch;
    /// <summary>
    /// One flag per variable: 1 marks a variable held at BestSolution's gene, 0 leaves it free.
    /// Mutation and local search receive this array. It is allocated only in single-objective mode.
    /// </summary>
    protected int[] FixedVariables;
    /// <summary>
    /// Only read and written through the accessors below.
    /// </summary>
    protected int IterationCount;
    /// <summary>
    /// Value statistics come from raw objectives and Metric statistics come from rank values. In
    /// this class each array holds one element, and RankedPopulation allocates seven of them with
    /// one element per objective.
    /// </summary>
    protected double[] MinValue;
    protected double[] MaxValue;
    protected double[] MeanValue;
    protected double[] MinMetric;
    protected double[] MaxMetric;
    protected double[] MeanMetric;
    protected double[] VarianceMetric;
    /// <summary>
    /// Each Change field holds the absolute difference between the statistic before and after the
    /// latest update, for example a MinMetric going from 4 to 3.5 gives 0.5.
    /// </summary>
    protected double[] MinMetricChange;
    protected double[] MeanMetricChange;
    protected double[] VarianceChange;
    protected double[] MinValueChange;
    protected double[] MeanValueChange;
    /// <summary>
    /// Builds a population from default settings, with every solution made by the settings-only
    /// Solution constructor.
    /// </summary>
    public Population()
    {
        // Every size and kind used below comes from this new settings object, so the defaults of
        // OptimizationProblem decide PopulationSize, modes and operators.
        this.Settings = new OptimizationProblem();
        // In multi-objective mode both arrays are created again as RankedSolution[] further down.
        // These Solution[] arrays are only kept in single-objective mode.
        this.Solutions = new Solution[this.Settings.PopulationSize];
        this.Candidates = new Solution[this.Settings.PopulationSize];

        if (this.Settings.ObjectiveMode == ObjectiveKind.Single)
        {
            this.BestSolution = new Solution(ref this.Settings);
            // All flags start at 0, so no variable is fixed when the search begins.
            this.FixedVariables = new int[this.Settings.VariableCount];
            for (int i = 0; i < this.Settings.VariableCount; i++)
            {
                this.FixedVariables[i] = 0;
            }
            for (int i = 0; i < this.Settings.PopulationSize; i++)
            {
                this.Solutions[i] = new Solution(ref this.Settings);
                // Each candidate is built from its matching solution through the two-argument
                // constructor, so both arrays start with separate objects at the same indices.
                this.Candidates[i] = new Solution(ref this.Settings, this.Solutions[i]);
            }
        }
        else 
        {
            // The ranked steps cast these arrays to RankedSolution[], so they are made as such.
            this.Solutions = new RankedSolution[this.Settings.PopulationSize];
            this.Candidates = new RankedSolution[this.Settings.PopulationSize];
            this.BestSolution = new RankedSolution(ref this.Settings);
            for (int i = 0; i < this.Settings.PopulationSize; i++)
            {
                this.Solutions[i] = new RankedSolution(ref this.Settings);
                this.Candidates[i] = new RankedSolution(ref this.Settings, this.Solutions[i]);
            }
        }
        // One assignment slot per member in both modes, filled later by SelectParents.
        this.Assignments = new int[this.Settings.PopulationSize];

        // The selection operator receives this population. Tournament, Truncation and
        // RandomTournament also take SelectionParameters[0], so that array must have at least one
        // element for those kinds.
        switch (this.Settings.Selection)
        {
            case SelectionKind.Tournament:
                {
                    this.Comparer = new TournamentSelection(this.Settings.SelectionParameters[0], this);
                    break;
                }
            case SelectionKind.Systematic:
                {
                    this.Comparer = new SystematicSelection(this);
                    break;
                }
            case SelectionKind.Truncation:
                {
                    this.Comparer = new TruncationSelection(this.Settings.SelectionParameters[0], this);
                    break;
                }
            case SelectionKind.RandomTournament:
                {
                    this.Comparer = new RandomTournamentSelection(this.Settings.SelectionParameters[0], this);
                    break;
                }
            case SelectionKind.RouletteWheel:
                {
                    this.Comparer = new RouletteWheelSelection(this);
                    break;
                }
            default:
                {
                    // An unknown selection kind stops construction with an exception.
                    throw new Exception(StringDecoder.LookupString(-468483957));
                }
        }
        // OnePoint and TwoPoint share one operator type that differs only in its integer argument,
        // 1 or 2. Uniform and SimulatedBinary use CrossoverParameters[0] when the array is present
        // and their parameterless constructor when it is null.
        switch (this.Settings.Crossover)
        {
            case CrossoverKind.OnePoint:
                {
                    this.Crossover = new SegmentSwapCrossover(1);
                    break;
                }
            case CrossoverKind.TwoPoint:
                {
                    this.Crossover = new SegmentSwapCrossover(2);
                    break;
                }
            case CrossoverKind.Uniform:
                {
                    if (this.Settings.CrossoverParameters != null)
                    {
                        this.Crossover = new UniformCrossover(this.Settings.CrossoverParameters[0]);
                    }
                    else
                    {
                        this.Crossover = new UniformCrossover();
                    }
                    break;
                }
            case CrossoverKind.SimulatedBinary:
                {
                    if (this.Settings.CrossoverParameters != null)
                    {
                        this.Crossover = new SimulatedBinaryCrossover(this.Settings.CrossoverParameters[0]);
                    }
                    else
                    {
                        this.Crossover = new SimulatedBinaryCrossover();
                    }
                    break;
                }
            default:
                {
                    // An unknown crossover kind stops construction with an exception.
                    throw new Exception(StringDecoder.LookupString(-468483745));
                }
        }
        // The one-element statistic arrays are made only in single-objective mode. In
        // multi-objective mode RankedPopulation allocates its own after this constructor returns.
        if (this.Settings.ObjectiveMode == ObjectiveKind.Single)
        {
            this.MinValue = new double[1];
            this.MinValue[0] = 0;
            this.MaxValue = new double[1];
            this.MaxValue[0] = 0;
            this.MeanValue = new double[1];
            this.MeanValue[0] = 0;
            this.MinMetric = new double[1];
            this.MinMetric[0] = 0;
            this.MaxMetric = new double[1];
            this.MaxMetric[0] = 0;
            this.MeanMetric = new double[1];
            this.MeanMetric[0] = 0;
            this.VarianceMetric = new double[1];
            this.VarianceMetric[0] = 0;
            this.MinMetricChange = new double[1];
            this.MinMetricChange[0] = 0;
            this.MeanMetricChange = new double[1];
            this.MeanMetricChange[0] = 0;
            this.VarianceChange = new double[1];
            this.VarianceChange[0] = 0;
            this.MinValueChange = new double[1];
            this.MinValueChange[0] = 0;
            this.MeanValueChange = new double[1];
            this.MeanValueChange[0] = 0;

            // None leaves LocalSearch null. Simplex builds its optimizer on the shared settings,
            // and any other value throws.
            switch (this.Settings.LocalSearch)
            {
                case LocalSearchKind.None:
                    {
                        break;
                    }
                case LocalSearchKind.Simplex:
                    {
                        this.LocalSearch = new SimplexOptimizer(ref this.Settings);
                        break;
                    }
                default:
                    {
                        throw new Exception(StringDecoder.LookupString(-468483729));
                    }
            }
            // Ranks the starting candidates, then lets SelectSurvivors form Solutions from the two
            // arrays.
            this.RankCandidates();
            this.SelectSurvivors();
            // Statistics and rank values are computed again after SelectSurvivors, which may have
            // swapped Candidates and Solutions, so that they describe the arrays as they stand
            // afterwards.
            this.UpdateValueStatistics();
            this.ApplySenseToCandidates();
            this.UpdateMetricStatistics();
        }
    }
    /// <summary>
    /// Builds a population on given settings, with the first SeededCount members started from
    /// initialGenes and the rest built by the settings-only Solution constructor.
    /// </summary>
    public Population(ref OptimizationProblem problem, double[] initialGenes)
    {
        // Settings is taken from the caller's problem and then passed by ref to everything built
        // below.
        this.Settings = problem;
        this.Solutions = new Solution[this.Settings.PopulationSize];
        this.Candidates = new Solution[this.Settings.PopulationSize];

        if (this.Settings.ObjectiveMode == ObjectiveKind.Single)
        {
            this.FixedVariables = new int[this.Settings.VariableCount];
            for (int i = 0; i < this.Settings.VariableCount; i++)
            {
                this.FixedVariables[i] = 0;
            }
            // The first SeededCount slots are seeded from initialGenes. This needs SeededCount <=
            // PopulationSize, or the loop runs past the array.
            for (int i = 0; i < this.Settings.SeededCount; i++)
            {
                // The solution and the candidate in a seeded slot are built separately from the
                // same initialGenes.
                this.Solutions[i] = new Solution(ref this.Settings, initialGenes);
                this.Candidates[i] = new Solution(ref this.Settings, initialGenes);
            }
            for (int i = this.Settings.SeededCount; i < this.Settings.PopulationSize; i++)
            {
                this.Solutions[i] = new Solution(ref this.Settings);
                this.Candidates[i] = new Solution(ref this.Settings, this.Solutions[i]);
            }
            // BestSolution is a placeholder here. UpdateMetricStatistics later points it at a
            // candidate.
            this.BestSolution = new Solution(ref this.Settings);
        }
        else
        {
            // In multi-objective mode every slot is first built unseeded, and then the first
            // SeededCount slots of both arrays get initialGenes through SetGenes.
            this.Solutions = new RankedSolution[this.Settings.PopulationSize];
            this.Candidates = new RankedSolution[this.Settings.PopulationSize];
            for (int i = 0; i < this.Settings.PopulationSize; i++)
            {
                this.Solutions[i] = new RankedSolution(ref this.Settings);
                this.Candidates[i] = new RankedSolution(ref this.Settings, this.Solutions[i]);
            }
            for (int i = 0; i < this.Settings.SeededCount; i++)
            {
                this.Solutions[i].SetGenes(ref this.Settings, initialGenes);
                this.Candidates[i].SetGenes(ref this.Settings, initialGenes);
            }
            this.BestSolution = new RankedSolution(ref this.Settings);
        }
        this.Assignments = new int[this.Settings.PopulationSize];

        // The operator choice repeats the default constructor, with the same parameter rules and
        // exceptions.
        switch (this.Settings.Selection)
        {
            case SelectionKind.Tournament:
                {
                    this.Comparer = new TournamentSelection(this.Settings.SelectionParameters[0], this);
                    break;
                }
            case SelectionKind.Systematic:
                {
                    this.Comparer = new SystematicSelection(this);
                    break;
                }
            case SelectionKind.Truncation:
                {
                    this.Comparer = new TruncationSelection(this.Settings.SelectionParameters[0], this);
                    break;
                }
            case SelectionKind.RandomTournament:
                {
                    this.Comparer = new RandomTournamentSelection(this.Settings.SelectionParameters[0], this);
                    break;
                }
            case SelectionKind.RouletteWheel:
                {
                    this.Comparer = new RouletteWheelSelection(this);
                    break;
                }
            default:
                {
                    throw new Exception(StringDecoder.LookupString(-468483957));
                }
        }
        switch (this.Settings.Crossover)
        {
            case CrossoverKind.OnePoint:
                {
                    this.Crossover = new SegmentSwapCrossover(1);
                    break;
                }
            case CrossoverKind.TwoPoint:
                {
                    this.Crossover = new SegmentSwapCrossover(2);
                    break;
                }
            case CrossoverKind.Uniform:
                {
                    if (this.Settings.CrossoverParameters != null)
                    {
                        this.Crossover = new UniformCrossover(this.Settings.CrossoverParameters[0]);
                    }
                    else
                    {
                        this.Crossover = new UniformCrossover();
                    }
                    break;
                }
            case CrossoverKind.SimulatedBinary:
                {
                    if (this.Settings.CrossoverParameters != null)
                    {
                        this.Crossover = new SimulatedBinaryCrossover(this.Settings.CrossoverParameters[0]);
                    }
                    else
                    {
                        this.Crossover = new SimulatedBinaryCrossover();
                    }
                    break;
                }
            default:
                {
                    throw new Exception(StringDecoder.LookupString(-468483745));
                }
        }
        if (this.Settings.ObjectiveMode == ObjectiveKind.Single)
        {
            this.MinValue = new double[1];
            this.MinValue[0] = 0;
            this.MaxValue = new double[1];
            this.MaxValue[0] = 0;
            this.MeanValue = new double[1];
            this.MeanValue[0] = 0;
            this.MinMetric = new double[1];
            this.MinMetric[0] = 0;
            this.MaxMetric = new double[1];
            this.MaxMetric[0] = 0;
            this.MeanMetric = new double[1];
            this.MeanMetric[0] = 0;
            this.VarianceMetric = new double[1];
            this.VarianceMetric[0] = 0;
            this.MinMetricChange = new double[1];
            this.MinMetricChange[0] = 0;
            this.MeanMetricChange = new double[1];
            this.MeanMetricChange[0] = 0;
            this.VarianceChange = new double[1];
            this.VarianceChange[0] = 0;
            this.MinValueChange = new double[1];
            this.MinValueChange[0] = 0;
            this.MeanValueChange = new double[1];
            this.MeanValueChange[0] = 0;

            switch (this.Settings.LocalSearch)
            {
                case LocalSearchKind.None:
                    {
                        break;
                    }
                case LocalSearchKind.Simplex:
                    {
                        this.LocalSearch = new SimplexOptimizer(ref this.Settings);
                        break;
                    }
                default:
                    {
                        throw new Exception(StringDecoder.LookupString(-468483729));
                    }
            }
            // The order is: rank the candidates, evaluate and rank the Solutions, then alias
            // Candidates to those Solutions before SelectSurvivors.
            this.RankCandidates();
            this.EvaluateSolutions();
            this.ApplySenseToSolutions();
            int index;
            // Afterwards Candidates[index] and Solutions[index] refer to the same object, and the
            // separately built candidate objects are dropped.
            for (index = 0; index < this.Settings.PopulationSize; index++)
            {
                this.Candidates[index] = this.Solutions[index];
            }
            // With both arrays aliased, the survivor step and the statistics that follow work on
            // the seeded, evaluated Solutions.
            this.SelectSurvivors();
            this.UpdateValueStatistics();
            this.ApplySenseToCandidates();
            this.UpdateMetricStatistics();
        }
    }
    /// <summary>
    /// Getters and setters for the statistics read or write element 0 only. In RankedPopulation
    /// that is the first objective, and the indexed accessors there reach the others.
    /// </summary>
    public int GetIterationCount()
    {
        return this.IterationCount;
    }
    public double GetMinValue()
    {
        return this.MinValue[0];
    }
    public double GetMaxValue()
    {
        return this.MaxValue[0];
    }
    public double GetMeanValue()
    {
        return this.MeanValue[0];
    }
    public double GetMinMetric()
    {
        return this.MinMetric[0];
    }
    public double GetMaxMetric()
    {
        return this.MaxMetric[0];
    }
    public double GetMeanMetric()
    {
        return this.MeanMetric[0];
    }
    public double GetVarianceMetric()
    {
        return this.VarianceMetric[0];
    }
    public double GetMeanValueChange()
    {
        return this.MeanValueChange[0];
    }
    public double GetMinValueChange()
    {
        return this.MinValueChange[0];
    }
    public double GetVarianceChange()
    {
        return this.VarianceChange[0];
    }
    public double GetMeanMetricChange()
    {
        return this.MeanMetricChange[0];
    }
    public double GetMinMetricChange()
    {
        return this.MinMetricChange[0];
    }
    public void SetIterationCount(int value)
    {
        this.IterationCount = value;

        return;
    }
    public void SetMinValue(double value)
    {
        this.MinValue[0] = value;

        return;
    }
    public void SetMaxValue(double value)
    {
        this.MaxValue[0] = value;

        return;
    }
    public void SetMeanValue(double value)
    {
        this.MeanValue[0] = value;

        return;
    }
    public void SetMinMetric(double value)
    {
        this.MinMetric[0] = value;

        return;
    }
    public void SetMaxMetric(double value)
    {
        this.MaxMetric[0] = value;

        return;
    }
    public void SetMeanMetric(double value)
    {
        this.MeanMetric[0] = value;

        return;
    }
    public void SetVarianceMetric(double value)
    {
        this.VarianceMetric[0] = value;

        return;
    }
    public void SetMeanValueChange(double value)
    {
        this.MeanValueChange[0] = value;

        return;
    }
    public void SetMinValueChange(double value)
    {
        this.MinValueChange[0] = value;

        return;
    }
    public void SetVarianceChange(double value)
    {
        this.VarianceChange[0] = value;

        return;
    }
    public void SetMeanMetricChange(double value)
    {
        this.MeanMetricChange[0] = value;

        return;
    }
    public void SetMinMetricChange(double value)
    {
        this.MinMetricChange[0] = value;

        return;
    }
    /// <summary>
    /// Returns the rank value of a current solution, not its raw objective. Before ranking, that
    /// value is whatever the Solution object holds.
    /// </summary>
    public double GetSolutionMetric(int index)
    {
        return this.Solutions[index].GetRankValue();
    }
    public Solution GetBestSolution()
    {
        return this.BestSolution;
    }
    /// <summary>
    /// Only the first assignment is returned. The full array is the public Assignments field.
    /// </summary>
    public int GetAssignment()
    {
        return this.Assignments[0];
    }
    /// <summary>
    /// Only the first variable's flag is returned.
    /// </summary>
    public int GetFixedVariable()
    {
        return this.FixedVariables[0];
    }
    /// <summary>
    /// The return value is used as an evaluation count and is PopulationSize even when the loop is
    /// skipped.
    /// </summary>
    public int EvaluateCandidates()
    {
        // Evaluation is skipped only when Evaluation is Stochastic and Mutation is not. The
        // evaluation count PopulationSize is returned either way.
        if (this.Settings.Evaluation != EvaluationKind.Stochastic || (this.Settings.Mutation == MutationKind.Stochastic))
        {
            for (int i = 0; i < this.Settings.PopulationSize; i++)
            {
                this.Candidates[i].Evaluate(ref this.Settings);
            }
        }
        return this.Settings.PopulationSize;
    }
    /// <summary>
    /// Works like EvaluateCandidates, with the same skip rule, on the current Solutions.
    /// </summary>
    public int EvaluateSolutions()
    {
        if (this.Settings.Evaluation != EvaluationKind.Stochastic || (this.Settings.Mutation == MutationKind.Stochastic))
        {
            for (int i = 0; i < this.Settings.PopulationSize; i++)
            {
                this.Solutions[i].Evaluate(ref this.Settings);
            }
        }
        return this.Settings.PopulationSize;
    }
    public void ResetState()
    {
        
    }
    /// <summary>
    /// Fills Assignments through the selection operator chosen in the constructor.
    /// </summary>
    public void SelectParents()
    {
        this.Comparer.Select(ref this.Settings, this.Assignments);
    }
    public void CrossoverPairs()
    {
        // Pairs neighbours (0,1), (2,3) and so on. With an odd PopulationSize, the last candidate has no
        // partner and is left as it is.
        for (int i = 0; i + 1 < this.Settings.PopulationSize; i += 2)
        {
            // Each neighbour pair recombines with probability CrossoverRate. Recombine receives
            // both candidates and works on them in place.
            if (this.Settings.Random.NextBernoulli(this.Settings.CrossoverRate))
            {
                this.Crossover.Recombine(ref this.Settings, this.Candidates[i], this.Candidates[i + 1]);
            }
        }
    }
    /// <summary>
    /// Every candidate is mutated, and the FixedVariables flags go with it so that the mutation can
    /// see which genes are held.
    /// </summary>
    public void MutateCandidates()
    {
        for (int i = 0; i < this.Settings.PopulationSize; i++)
        {
            this.Candidates[i].Mutate(ref this.Settings, this.FixedVariables);
        }
    }
    /// <summary>
    /// Returns the number of evaluations spent by local search, summed over the candidates it ran
    /// on. The result is 0 in multi-objective mode or when LocalSearch is None.
    /// </summary>
    public int ApplyLocalSearch()
    {
        int geneIndex;
        int i, total = 0;
        Solution improved = new Solution(ref this.Settings);
        if (this.Settings.ObjectiveMode == ObjectiveKind.Single && (this.Settings.LocalSearch != LocalSearchKind.None))
        {
            for (i = 0; i < this.Settings.PopulationSize; i++)
            {
                // LocalSearchRate is used as the chance of applying local search to each candidate.
                if (this.Settings.Random.NextBernoulli(this.Settings.LocalSearchRate))
                {
                    improved = new Solution(ref this.Settings);
                    // Optimize starts from the candidate, writes its result into the fresh
                    // improved solution and returns its evaluation count.
                    int evaluations = this.LocalSearch.Optimize(this.Candidates[i], improved, this.FixedVariables);
                    total += evaluations;
                    // With probability LocalSearchKeepRate the improved solution replaces the
                    // candidate as it is.
                    if (Settings.Random.NextBernoulli(Settings.LocalSearchKeepRate))
                    {
                        this.Candidates[i] = improved;
                    }
                    else
                    {
                        // Otherwise improved receives the candidate's genes one by one before it
                        // replaces the candidate, so the candidate's genes are unchanged by this
                        // branch.
                        for (geneIndex = 0; geneIndex < Settings.VariableCount; geneIndex++)
                        {
                            improved.SetGene(geneIndex, Candidates[i].GetGene(geneIndex));
                        }
                        this.Candidates[i] = improved;
                    }
                }
            }
        }
        return total;
    }
    /// <summary>
    /// Chooses the next Solutions in one of three ways: a win-count tournament over both arrays
    /// when both Evaluation and Mutation are Stochastic, an array swap when ReplacementRate is 1,
    /// or otherwise a rank-sorted merge of the best current solutions and the best candidates.
    /// </summary>
    public void SelectSurvivors()
    {
        int position, i, trial, wins;
        // Stochastic tournament between old and new: each individual of both sets plays 10 random
        // opponents from the combined 2*PopulationSize pool and is bucketed by its win count.
        if (Settings.Evaluation == EvaluationKind.Stochastic && Settings.Mutation == MutationKind.Stochastic)
        {
            // A new array, so the old Solutions and Candidates stay readable while it is filled.
            Solution[] survivors = new Solution[Settings.PopulationSize];
            // One bucket per possible nonzero win count, 1..10. An entry with zero wins is
            // dropped, so fewer than PopulationSize survivors can be filled.
            int[] levelCounts = new int[10];
            // Each bucket can hold up to 2*PopulationSize entries, because every solution and candidate may
            // land in the same bucket.
            int[,] levels = new int[10, 2 * Settings.PopulationSize];
            // Clears the ten bucket sizes. The entries in levels are only read up to these counts.
            for (trial = 0; trial < 10; trial++)
            {
                levelCounts[trial] = 0;
            }
            for (i = 0; i < Settings.PopulationSize; i++)
            {
                wins = 0;
                // The cast truncates toward zero. For example, with PopulationSize 4 a draw of 5.7
                // gives position 5, which is Candidates[1].
                for (trial = 0; trial < 10; trial++)
                {
                    // Draws an index into the combined pool. Values below PopulationSize refer to Solutions,
                    // and the rest refer to Candidates shifted by PopulationSize.
                    position = (int)Settings.Random.NextRange(0d, (double)(2 * Settings.PopulationSize));
                    if (position < Settings.PopulationSize)
                    {
                        // Larger rank values are better. A draw against itself counts as a win,
                        // because of the >= comparison.
                        if (Solutions[i].GetRankValue() >= Solutions[position].GetRankValue())
                        {
                            wins++;
                        }
                    }
                    else
                    {
                        position = position - Settings.PopulationSize;
                        if (Solutions[i].GetRankValue() >= Candidates[position].GetRankValue())
                        {
                            wins++;
                        }
                    }
                }
                // An individual with w wins goes into bucket w-1. For example, 7 wins puts its
                // index into levels[6, …].
                if (wins != 0)
                {
                    levels[wins - 1, levelCounts[wins - 1]] = i;
                    levelCounts[wins - 1]++;
                }
                // Candidate i now plays ten draws of its own against the same combined pool.
                wins = 0;
                for (trial = 0; trial < 10; trial++)
                {
                    position = (int)Settings.Random.NextRange(0d, (double)(2 * Settings.PopulationSize));
                    if (position < Settings.PopulationSize)
                    {
                        if (Candidates[i].GetRankValue() >= Solutions[position].GetRankValue())
                        {
                            wins++;
                        }
                    }
                    else
                    {
                        position = position - Settings.PopulationSize;
                        if (Candidates[i].GetRankValue() >= Candidates[position].GetRankValue())
                        {
                            wins++;
                        }
                    }
                }
                // Zero-win candidates are dropped the same way as zero-win solutions.
                if (wins != 0)
                {
                    // Candidates are stored with an offset of PopulationSize so that the merge loop can tell
                    // the two sources apart.
                    levels[wins - 1, levelCounts[wins - 1]] = Settings.PopulationSize + i;
                    levelCounts[wins - 1]++;
                }
            }
            // position is reused from here on as the next free slot in survivors.
            position = 0;

            // Fills survivors from the most wins (bucket 9, 10 wins) downward until PopulationSize are
            // taken.
            for (trial = 9; trial >= 0; trial--)
            {
                for (i = 0; i < levelCounts[trial]; i++)
                {
                    if (levels[trial, i] < Settings.PopulationSize)
                    {
                        // Each survivor is a new Solution built from its source, so survivors
                        // share no objects with the old arrays.
                        survivors[position] = new Solution(ref Settings, Solutions[levels[trial, i]]);
                    }
                    else
                    {
                        // Removes the PopulationSize offset to index back into Candidates.
                        levels[trial, i] = levels[trial, i] - Settings.PopulationSize;
                        survivors[position] = new Solution(ref Settings, Candidates[levels[trial, i]]);
                    }
                    position++;
                    // Both breaks are needed. The inner one stops the current bucket and the outer
                    // check stops the walk down the buckets.
                    if (position == Settings.PopulationSize)
                    {
                        break;
                    }
                }
                if (position == Settings.PopulationSize)
                {
                    break;
                }
            }
            this.Solutions = survivors;
        }
        else
        {
            // ReplacementRate equal to 1 within 1e-10 means full generational replacement: the arrays are
            // swapped, with no copying.
            if (Math.Abs(this.Settings.ReplacementRate - 1) <= 0.0000000001)
            {
                // The swap moves references only. The old Solutions objects become the Candidates
                // that the next generation will change in place.
                Solution[] swap = this.Candidates;
                this.Candidates = this.Solutions;
                this.Solutions = swap;
            }
            else
            {
                // Each index array starts as the identity and is then sorted ascending by rank
                // value, so the best index ends up last.
                int[] candidateOrder = new int[Settings.PopulationSize];
                int[] solutionOrder = new int[Settings.PopulationSize];
                for (position = 0; position < Settings.PopulationSize; position++)
                {
                    candidateOrder[position] = position;
                    solutionOrder[position] = position;
                }
                this.SortByRank(this.Candidates, candidateOrder, 0, Settings.PopulationSize - 1);
                this.SortByRank(this.Solutions, solutionOrder, 0, Settings.PopulationSize - 1);

                Solution[] merged = new Solution[Settings.PopulationSize];
                // Number of current solutions kept, truncated. Example: ReplacementRate 0.3, PopulationSize 10 gives
                // (int)7.0 = 7 kept and 3 candidates taken in.
                int keepCount = (int)((1 - Settings.ReplacementRate) * Settings.PopulationSize);
                // Kept solutions are taken best first from the end of solutionOrder. With
                // PopulationSize 10 and keepCount 7, position 0 reads solutionOrder[9] and
                // position 6 reads solutionOrder[3].
                for (position = 0; position < keepCount; position++)
                {
                    merged[position] = new Solution(ref Settings, Solutions[solutionOrder[Settings.PopulationSize - 1 - position]]);
                }
                // With keepCount 7 and PopulationSize 10, position 7 reads candidateOrder[9] and
                // position 9 reads candidateOrder[7]. ReplacementRate 0 gives keepCount 10, so no
                // candidate enters.
                for (position = keepCount; position < Settings.PopulationSize; position++)
                {
                    // Takes the top PopulationSize-keepCount candidates by rank value. The index runs
                    // from PopulationSize-1 down to keepCount.
                    merged[position] = new Solution(ref Settings, Candidates[candidateOrder[Settings.PopulationSize - 1 - position + keepCount]]);
                }
                // Every entry of merged is a new Solution, so the new Solutions share no objects
                // with Candidates.
                this.Solutions = merged;
            }
        }
    }
    /// <summary>
    /// Ranks the evaluated candidates before the survivors are chosen, as the constructors and
    /// every generation (SearchSession.NextGeneration) do.
    /// </summary>
    public void RankCandidates()
    {
        // Raw objective statistics come first, then rank values from the optimization sense, then
        // rank-value statistics, which AssignFitness reads for sigma scaling and shifting.
        this.UpdateValueStatistics();
        this.ApplySenseToCandidates();
        this.UpdateMetricStatistics();
        // Fitness is rescaled only for Systematic or RouletteWheel selection or for Sharing
        // evaluation. Other setups rank on the sense-adjusted objectives as they are.
        if (this.Settings.Selection == SelectionKind.Systematic || this.Settings.Selection == SelectionKind.RouletteWheel || this.Settings.Evaluation == EvaluationKind.Sharing)
        {
            this.AssignFitness();
            if (this.Settings.Evaluation == EvaluationKind.Sharing)
            {
                this.ApplyFitnessSharing();
            }
            // AssignFitness and sharing overwrite the rank values, so the rank statistics and
            // BestSolution are computed again from the new values.
            this.UpdateMetricStatistics();
        }
    }
    /// <summary>
    /// Sets each candidate's rank value from its objective so that larger is better. Maximize uses
    /// the objective and any other sense uses its negation. The sense of the first objective
    /// decides for all candidates.
    /// </summary>
    public void ApplySenseToCandidates()
    {
        int i;
        if (this.Settings.OptimizationSenses[0] == OptimizationSense.Maximize)
        {
            switch (this.Settings.Comparison)
            {
                case ComparisonKind.SoleObjective:
                    {
                        for (i = 0; i < this.Settings.PopulationSize; i++)
                        {
                            this.Candidates[i].SetRankValue(ref this.Settings, this.Candidates[i].GetObjective());
                        }
                        break;
                    }
                case ComparisonKind.Penalty:
                    {
                        for (i = 0; i < this.Settings.PopulationSize; i++)
                        {
                            // Penalty subtracts the violation in both senses, so a violation
                            // always lowers the rank value. For example, minimizing with objective
                            // 3 and violation 2 gives -3 - 2 = -5.
                            this.Candidates[i].SetRankValue(ref this.Settings, this.Candidates[i].GetObjective() - this.Candidates[i].GetViolation());
                        }
                        break;
                    }
                case ComparisonKind.Constraint:
                    {
                        for (i = 0; i < this.Settings.PopulationSize; i++)
                        {
                            // Constraint gives the same rank value as SoleObjective. The violation
                            // does not enter the rank value in this method.
                            this.Candidates[i].SetRankValue(ref this.Settings, this.Candidates[i].GetObjective());
                        }
                        break;
                    }
                default:
                    {
                        // An unknown comparison kind throws. The minimize branch below throws the
                        // same way.
                        throw new Exception(StringDecoder.LookupString(-468483785));
                    }
            }
        }
        else
        {
            switch (this.Settings.Comparison)
            {
                case ComparisonKind.SoleObjective:
                    {
                        for (i = 0; i < this.Settings.PopulationSize; i++)
                        {
                            this.Candidates[i].SetRankValue(ref this.Settings, -this.Candidates[i].GetObjective());
                        }
                        break;
                    }
                case ComparisonKind.Penalty:
                    {
                        for (i = 0; i < this.Settings.PopulationSize; i++)
                        {
                            this.Candidates[i].SetRankValue(ref this.Settings, -this.Candidates[i].GetObjective() - this.Candidates[i].GetViolation());
                        }
                        break;
                    }
                case ComparisonKind.Constraint:
                    {
                        for (i = 0; i < this.Settings.PopulationSize; i++)
                        {
                            this.Candidates[i].SetRankValue(ref this.Settings, -this.Candidates[i].GetObjective());
                        }
                        break;
                    }
                default:
                    {
                        throw new Exception(StringDecoder.LookupString(-468483785));
                    }
            }
        }
        return;
    }
    /// <summary>
    /// Applies the same sense and penalty rules as ApplySenseToCandidates, to Solutions instead of
    /// Candidates.
    /// </summary>
    public void ApplySenseToSolutions()
    {
        int i;
        if (this.Settings.OptimizationSenses[0] == OptimizationSense.Maximize)
        {
            switch (this.Settings.Comparison)
            {
                case ComparisonKind.SoleObjective:
                    {
                        for (i = 0; i < this.Settings.PopulationSize; i++)
                        {
                            this.Solutions[i].SetRankValue(ref this.Settings, this.Solutions[i].GetObjective());
                        }
                        break;
                    }
                case ComparisonKind.Penalty:
                    {
                        for (i = 0; i < this.Settings.PopulationSize; i++)
                        {
                            this.Solutions[i].SetRankValue(ref this.Settings, this.Solutions[i].GetObjective() - this.Solutions[i].GetViolation());
                        }
                        break;
                    }
                case ComparisonKind.Constraint:
                    {
                        for (i = 0; i < this.Settings.PopulationSize; i++)
                        {
                            this.Solutions[i].SetRankValue(ref this.Settings, this.Solutions[i].GetObjective());
                        }
                        break;
                    }
                default:
                    {
                        throw new Exception(StringDecoder.LookupString(-468483607));
                    }
            }
        }
        else
        {
            switch (this.Settings.Comparison)
            {
                case ComparisonKind.SoleObjective:
                    {
                        for (i = 0; i < this.Settings.PopulationSize; i++)
                        {
                            this.Solutions[i].SetRankValue(ref this.Settings, -this.Solutions[i].GetObjective());
                        }
                        break;
                    }
                case ComparisonKind.Penalty:
                    {
                        for (i = 0; i < this.Settings.PopulationSize; i++)
                        {
                            this.Solutions[i].SetRankValue(ref this.Settings, -this.Solutions[i].GetObjective() - this.Solutions[i].GetViolation());
                        }
                        break;
                    }
                case ComparisonKind.Constraint:
                    {
                        for (i = 0; i < this.Settings.PopulationSize; i++)
                        {
                            this.Solutions[i].SetRankValue(ref this.Settings, -this.Solutions[i].GetObjective());
                        }
                        break;
                    }
                default:
                    {
                        throw new Exception(StringDecoder.LookupString(-468483607));
                    }
            }
        }
    }
    /// <summary>
    /// Updates the mean, best and worst raw objective over Candidates. It needs PopulationSize of
    /// at least 1, because Candidates[0] seeds the loop.
    /// </summary>
    public void UpdateValueStatistics()
    {
        int i, best, worst;
        // Weight is 1/PopulationSize, so the loop accumulates the mean directly. previousMin and
        // previousMean are captured before overwriting so that the change values can be formed.
        double weight = 1 / (1.0 * this.Settings.PopulationSize), previousMin = this.MinValue[0], previousMean = this.MeanValue[0];
        // best and worst start at the first candidate. The loop then compares every later
        // candidate with the current holders.
        best = worst = 0;
        this.MeanValue[0] = weight * this.Candidates[0].GetObjective();
        for (i = 1; i < this.Settings.PopulationSize; i++)
        {
            this.MeanValue[0] += weight * this.Candidates[i].GetObjective();
            // Candidates[0] is only the object the call is made on. IsBetter judges its two
            // arguments, and best moves to i only when i is judged better than the current best,
            // so among tied candidates the earliest index stays.
            if (this.Candidates[0].IsBetter(ref this.Settings, this.Candidates[i], this.Candidates[best]))
            {
                best = i;
            }
            if (this.Candidates[0].IsBetter(ref this.Settings, this.Candidates[worst], this.Candidates[i]))
            {
                worst = i;
            }
        }
        // MinValue is the objective of the candidate judged best and MaxValue that of the one
        // judged worst, whichever the optimization sense is.
        this.MinValue[0] = this.Candidates[best].GetObjective();
        this.MaxValue[0] = this.Candidates[worst].GetObjective();
        this.MinValueChange[0] = Math.Abs(previousMin - this.MinValue[0]);
        this.MeanValueChange[0] = Math.Abs(previousMean - this.MeanValue[0]);
    }
    /// <summary>
    /// Computes mean, population variance, best and worst over the candidates' rank values, and
    /// points BestSolution at the best candidate.
    /// </summary>
    public void UpdateMetricStatistics()
    {
        int i, best, worst;
        double weight = 1 / (1.0 * this.Settings.PopulationSize), previousMin = this.MinMetric[0], previousMean, previousVariance = this.VarianceMetric[0];
        previousMean = this.MeanMetric[0];
        // The variance starts as the weighted sum of squared rank values and becomes E[r²] minus
        // the squared mean after the loop. For example, rank values 1 and 3 give 5 - 4 = 1.
        this.VarianceMetric[0] = weight * this.Candidates[0].GetRankValue() * this.Candidates[0].GetRankValue();
        this.MeanMetric[0] = weight * this.Candidates[0].GetRankValue();
        best = worst = 0;
        for (i = 1; i < this.Settings.PopulationSize; i++)
        {
            this.MeanMetric[0] += weight * this.Candidates[i].GetRankValue();
            this.VarianceMetric[0] += weight * this.Candidates[i].GetRankValue() * this.Candidates[i].GetRankValue();
            // best moves to i whenever Compare(Candidates[i], Candidates[best]) is nonzero, and
            // worst moves to i whenever Compare(Candidates[worst], Candidates[i]) is nonzero. The
            // selection operator decides both.
            if (this.Comparer.Compare(ref this.Settings, this.Candidates[i], this.Candidates[best]) != 0)
            {
                best = i;
            }
            if (this.Comparer.Compare(ref this.Settings, this.Candidates[worst], this.Candidates[i]) != 0)
            {
                worst = i;
            }
        }
        this.VarianceMetric[0] = this.VarianceMetric[0] - this.MeanMetric[0] * this.MeanMetric[0];
        this.MinMetric[0] = this.Candidates[best].GetRankValue();
        this.MaxMetric[0] = this.Candidates[worst].GetRankValue();
        // BestSolution refers to the candidate object itself. It follows any later change to that
        // object, for example by mutation.
        this.BestSolution = this.Candidates[best];
        this.MinMetricChange[0] = Math.Abs(previousMin - this.MinMetric[0]);
        this.MeanMetricChange[0] = Math.Abs(previousMean - this.MeanMetric[0]);
        this.VarianceChange[0] = Math.Abs(previousVariance - this.VarianceMetric[0]);
    }
    /// <summary>
    /// Rewrites each candidate's rank value as a fitness. Ranking uses sorted positions,
    /// SigmaScaling uses distance from the mean in standard deviations, and any other kind shifts
    /// all values up when the worst one is negative.
    /// </summary>
    public void AssignFitness()
    {
        double scale;
        int[] order = new int[this.Settings.PopulationSize];
        int i;
        double deviation;
        double fitness;
        switch (this.Settings.FitnessScaling)
        {
            case FitnessScaling.Ranking:
                {
                    // order starts as the identity and SortByRank sorts it ascending by rank
                    // value, so order[PopulationSize-1] is the top candidate.
                    for (i = 0; i < this.Settings.PopulationSize; i++)
                    {
                        order[i] = i;
                    }
                    this.SortByRank(this.Candidates, order, 0, this.Settings.PopulationSize - 1);
                    // Linear ranking: the top-ranked candidate gets PopulationSize, and each step down
                    // subtracts 1. Candidates the comparer treats as equal share a value. Example
                    // with PopulationSize 5 and no ties: 5,4,3,2,1.
                    fitness = this.Settings.PopulationSize;
                    this.Candidates[order[this.Settings.PopulationSize - 1]].SetRankValue(ref Settings, fitness);
                    for (i = this.Settings.PopulationSize - 2; i >= 0; i--)
                    {
                        // The top candidate is already written. Moving down, the fitness drops by
                        // 1 below the neighbour's new value only when Compare separates the two,
                        // otherwise the previous fitness is reused.
                        if (this.Comparer.Compare(ref this.Settings, this.Candidates[order[i + 1]], this.Candidates[order[i]]) != 0)
                        {
                            fitness = this.Candidates[order[i + 1]].GetRankValue() - 1;
                        }
                        this.Candidates[order[i]].SetRankValue(ref Settings, fitness);
                    }
                    break;
                }
            case FitnessScaling.SigmaScaling:
                {
                    // ScalingParameters[0] multiplies the standard deviation taken from
                    // VarianceMetric, so UpdateMetricStatistics must run before this.
                    scale = Settings.ScalingParameters[0];
                    deviation = Math.Sqrt(this.VarianceMetric[0]);
                    for (i = 0; i < this.Settings.PopulationSize; i++)
                    {
                        if (deviation >= 0.0001)
                        {
                            double divisor = scale * deviation;
                            // This equals 1 + (r - mean)/(scale*deviation). For example, scale 2,
                            // deviation 1, mean 5 and rank 6 give (6 - 5 + 2)/2 = 1.5.
                            fitness = (this.Candidates[i].GetRankValue() - this.MeanMetric[0] + divisor) / divisor;
                        }
                        else if (this.MeanMetric[0] != 0)
                        {
                            // Near-zero spread uses (r+mean)/(2*mean), which is 1 at the mean.
                            fitness = (this.Candidates[i].GetRankValue() + this.MeanMetric[0]) / (2 * this.MeanMetric[0]);
                        }
                        else
                        {
                            // With no spread and a mean of 0, every candidate is at the mean.
                            fitness = 1;
                        }
                        // A negative scaled fitness is replaced by 0.1 rather than 0, so a
                        // candidate far below the mean keeps a small nonzero value.
                        if (fitness < 0)
                        {
                            fitness = 0.1;
                        }
                        this.Candidates[i].SetRankValue(ref this.Settings, fitness);
                    }
                    break;
                }
            default:
                {
                    // MaxMetric holds the rank value of the candidate judged worst. Shifting only
                    // happens when that value is below 0.
                    if (this.MaxMetric[0] < 0)
                    {
                        for (i = 0; i < this.Settings.PopulationSize; i++)
                        {
                            // Subtracting the negative worst value lifts all rank values. For
                            // example, rank values -5 and -2 with worst -5 become 0 and 3.
                            fitness = this.Candidates[i].GetRankValue() - this.MaxMetric[0];
                            this.Candidates[i].SetRankValue(ref Settings, fitness);
                        }
                    }
                    break;
                }
        }
        return;
    }
    /// <summary>
    /// Quicksorts the index array order over the inclusive range low..high, ascending by the items'
    /// rank values. The items array itself is not reordered.
    /// </summary>
    private void SortByRank(Solution[] items, int[] order, int low, int high)
    {
        if (low < high)
        {
            int pivotIndex = this.Partition(items, order, low, high);
            this.SortByRank(items, order, low, pivotIndex - 1);
            this.SortByRank(items, order, pivotIndex + 1, high);
        }
    }
    /// <summary>
    /// Partitions order[low..high] around the rank value at order[low] and returns the pivot's
    /// final slot. Values equal to the pivot go to its left.
    /// </summary>
    private int Partition(Solution[] items, int[] order, int low, int high)
    {
        int left = low + 1;
        double pivot = items[order[low]].GetRankValue();
        int right = high;
        while (true)
        {
    		// left skips values not above the pivot and right skips values above it. A pair that
    		// is out of place is swapped and both scans go on.
    		while  (left <= right && items[order[left]].GetRankValue() <= pivot)
            {
    			left++;
    		}
    		while  (left <= right && items[order[right]].GetRankValue() > pivot)
            {
    			right--;
            }
    		if  (left >= right)
            {
    			break;
            }
    		int temp;
    		temp = order[left];
            order[left] = order[right];
            order[right] = temp;
    		left++;
    		right--;
    	}
        // The pivot moves into the last slot of the left part. For example, with rank values 3, 1,
        // 2 in that order, left runs past the end, order[0] and order[2] swap to give 2, 1, 3, and
        // 2 is returned.
        int swapped;
        swapped = order[low];
        order[low] = order[right];
        order[right] = swapped;
        return right;
    }
    /// <summary>
    /// Holds one variable at the best solution's gene across the whole population. This only
    /// happens in single-objective mode with Standard evaluation, and a second call for a variable
    /// that is already fixed does nothing.
    /// </summary>
    public void FixVariable(int variable)
    {
        if ((this.Settings.ObjectiveMode == ObjectiveKind.Single) && (this.Settings.Evaluation == EvaluationKind.Standard))
        {
            if (this.FixedVariables[variable] == 0)
            {
                this.FixedVariables[variable] = 1;
                for (int i = 0; i < this.Settings.PopulationSize; i++)
                {
                    // Both arrays are set, so the next generation's parents and offspring agree on
                    // the fixed gene.
                    this.Solutions[i].SetGene(variable, this.BestSolution.GetGene(variable));
                    this.Candidates[i].SetGene(variable, this.BestSolution.GetGene(variable));
                }
            }
        }
        return;
    }
    /// <summary>
    /// The flag is cleared in any mode, but new random values for the gene in both arrays are drawn
    /// only in single-objective mode with Standard evaluation.
    /// </summary>
    public void UnfixVariable(int variable)
    {
        this.FixedVariables[variable] = 0;
        if ((this.Settings.ObjectiveMode == ObjectiveKind.Single) && (this.Settings.Evaluation == EvaluationKind.Standard))
        {
            for (int i = 0; i < this.Settings.PopulationSize; i++)
            {
                this.Solutions[i].RandomizeGene(ref Settings, variable);
                this.Candidates[i].RandomizeGene(ref Settings, variable);
            }
        }
    }
    public Solution GetSolution(int index)
    {
        return this.Solutions[index];
    }
    /// <summary>
    /// Divides each candidate's rank value by its niche count: 1 for itself plus a sharing value
    /// for every other candidate closer than the radius in Euclidean gene distance.
    /// </summary>
    public void ApplyFitnessSharing()
    {
        // SharingParameters[0] is the radius and SharingParameters[1] the exponent of the sharing
        // function 1 - (d/radius)^exponent.
        double radius = this.Settings.SharingParameters[0];
        double exponent = this.Settings.SharingParameters[1];
        // One sharing value per unordered pair, PopulationSize*(PopulationSize-1)/2 slots; each pair is computed once
        // and reused for both members.
        double[] sharing = new double[this.Settings.PopulationSize * (this.Settings.PopulationSize - 1) / 2];
        int pairIndex = 0;
        // The last candidate (i = PopulationSize-1) has no pairs left to compute, only stored ones to add.
        for (int i = 0; i < this.Settings.PopulationSize; i++)
        {
            // nicheCount starts at 1 for the candidate itself, so the divisor is never below 1.
            double nicheCount = 1;
            for (int j = i + 1; j < this.Settings.PopulationSize; j++)
            {
                double distance = 0;
                for (int k = 0; k < this.Settings.VariableCount; k++)
                {
                    double geneI = this.Candidates[i].GetGene(k);
                    double geneJ = this.Candidates[j].GetGene(k);
                    distance += (geneI - geneJ) * (geneI - geneJ);
                }
                distance = Math.Sqrt(distance);
                // With radius 2 and exponent 1, a distance of 1 gives 1 - 0.5 = 0.5, and a
                // distance of 2 or more gives 0.
                if (distance < radius)
                {
                    sharing[pairIndex] = 1 - Math.Pow(distance / radius, exponent);
                }
                else
                {
                    sharing[pairIndex] = 0;
                }
                // pairIndex moves through the pairs in the same row order as the index formula
                // below, so values written here are found again from the other member of the pair.
                nicheCount = nicheCount + sharing[pairIndex++];
            }
            for (int j = 0; j < i; j++)
            {
                // Index of pair (j,i) with j<i in the packed upper-triangle array, where rows are
                // laid out j=0,1,... each holding pairs (j, j+1..PopulationSize-1). Example with PopulationSize=4:
                // pair (1,3) gives 4*1 + (3-1-1) - 1 = 4, matching the order
                // (0,1),(0,2),(0,3),(1,2),(1,3).
                int index = this.Settings.PopulationSize * j + (i - j - 1) - j * (j + 1) / 2;
                nicheCount = nicheCount + sharing[index];
            }
            // For example, rank value 6 with a niche count of 1.5 becomes 4. Every candidate is
            // scaled in place after its own niche count is complete.
            double sharedFitness = this.Candidates[i].GetRankValue() / nicheCount;
            this.Candidates[i].SetRankValue(ref this.Settings, sharedFitness);
        }
        return;
    }
    /// <summary>
    /// Lets each candidate replace the solution nearest to it among a few random probes when the
    /// candidate is better, and then puts the resulting set into Candidates.
    /// </summary>
    public void ApplyRandomReplacement()
    {
        // SharingParameters[0] is read as the number of random probes. It is the same slot used as the
        // sharing radius.
        int tournamentSize = (int)this.Settings.SharingParameters[0];
        int nearest = 0;
        // replacements starts as new Solution objects built from the current Solutions, so the
        // Solutions array itself is left unchanged.
        Solution[] replacements = new Solution[this.Settings.PopulationSize];
        for (int i = 0; i < this.Settings.PopulationSize; i++)
        {
            replacements[i] = new Solution(ref this.Settings, this.Solutions[i]);
        }
        // maxDistance is the sum of squared variable widths, the squared diagonal of the search
        // box. Distances below are also squared, so the two can be compared.
        double maxDistance = 0;
        for (int i = 0; i < this.Settings.VariableCount; i++)
        {
            maxDistance += (Settings.VariableRanges[i, 1] - Settings.VariableRanges[i, 0]) * (Settings.VariableRanges[i, 1] - Settings.VariableRanges[i, 0]);
        }
        for (int i = 0; i < this.Settings.PopulationSize; i++)
        {
            // nearest is not reset for each candidate. If no probe comes strictly closer than
            // maxDistance, the index left from the previous candidate, or 0 for the first one, is
            // used.
            double bestDistance = maxDistance;
            for (int t = 0; t < tournamentSize; t++)
            {
                double distance = 0;
                int pick = this.Settings.Random.NextInt(0, this.Settings.PopulationSize);
                for (int k = 0; k < this.Settings.VariableCount; k++)
                {
                    distance += (replacements[pick].GetGene(k) - this.Candidates[i].GetGene(k)) * (replacements[pick].GetGene(k) - this.Candidates[i].GetGene(k));
                }
                // A strictly smaller distance is needed to move nearest, so among equally close
                // probes the first one drawn stays.
                if (distance < bestDistance)
                {
                    nearest = pick;
                    bestDistance = distance;
                }
            }
            // A better candidate goes into replacements by reference, and a later candidate may
            // replace that entry again.
            if (this.Candidates[0].IsBetter(ref Settings, this.Candidates[i], replacements[nearest]))
            {
                replacements[nearest] = this.Candidates[i];
            }
        }
        // Candidates ends up holding the copied solutions and any candidate objects that won their
        // comparison.
        for (int i = 0; i < this.Settings.PopulationSize; i++)
        {
            this.Candidates[i] = replacements[i];
        }
        return;
    }
}

//! A class that implements the Pareto-related tasks.
public sealed class RankedPopulation : Population
{
    /// <summary>
    /// Parents plus offspring, 2*PopulationSize RankedSolution objects, used when a method is
    /// called with source 2.
    /// </summary>
    public RankedSolution[] CombinedSolutions;

    /// <summary>
    /// FrontSizes[f] is the number of members of front f. The entry after the last non-empty front
    /// is 0 after AssignDominanceRanks.
    /// </summary>
    public int[] FrontSizes;
    /// <summary>
    /// Number of non-empty fronts found by the last AssignDominanceRanks call.
    /// AssignCrowdingDistances loops over this many fronts.
    /// </summary>
    protected int FrontCount;
    /// <summary>
    /// FrontMembers[f, k] is the index, within the ranked set, of the k-th member of front f.
    /// </summary>
    public int[,] FrontMembers;
    /// <summary>
    /// Absolute change in FrontCount between the two latest AssignDominanceRanks calls.
    /// </summary>
    protected int FrontCountChange;
    /// <summary>
    /// The base constructor runs first and, with multi-objective settings, fills Solutions and
    /// Candidates with RankedSolution objects. That is what the casts in this class rely on.
    /// </summary>
    public RankedPopulation()
    {
        int i;
        // Combined arrays hold parents plus offspring, 2*PopulationSize entries. The front tables are sized
        // for the worst case of one front per solution.
        int size = 2 * this.Settings.PopulationSize;
        this.FrontCount = 0;
        this.FrontCountChange = 0;
        this.CombinedSolutions = new RankedSolution[size];
        this.FrontSizes = new int[size];
        this.FrontMembers = new int[size, size];
        for (i = 0; i < size; i++)
        {
            this.CombinedSolutions[i] = new RankedSolution(ref this.Settings);
        }
        // The statistic arrays are replaced with one element per objective, so the indexed
        // accessors below can reach every objective.
        this.MinValue = new double[this.Settings.ObjectiveCount];
        this.MaxValue = new double[this.Settings.ObjectiveCount];
        this.MeanValue = new double[this.Settings.ObjectiveCount];
        this.MinMetric = new double[this.Settings.ObjectiveCount];
        this.MaxMetric = new double[this.Settings.ObjectiveCount];
        this.MeanMetric = new double[this.Settings.ObjectiveCount];
        this.VarianceMetric = new double[this.Settings.ObjectiveCount];
        // Objective statistics must come before NegateValues writes sense-adjusted rank values,
        // and those values must exist before ComputeMetricStatistics reads them.
        this.ComputeValueStatistics(0);
        this.NegateValues(0);
        this.ComputeMetricStatistics(0);
    }
    /// <summary>
    /// Sorts the chosen set into nondominated fronts and gives each member the index of its front
    /// as its rank. For example, if A dominates B and B dominates C, the fronts are {A}, {B}, {C}
    /// and FrontCount is 3.
    /// </summary>
    public void AssignDominanceRanks(int source)
    {
        int i, j;
        // source selects the set: 0 means Solutions (PopulationSize entries) and 2 means CombinedSolutions
        // (2*PopulationSize entries). Any other value leaves count at 2 over Solutions.
        int count = 2;
        RankedSolution[] items = (RankedSolution[])this.Solutions;
        int comparison, frontSize;
        if (source == 0)
        {
            count = this.Settings.PopulationSize;
        }
        else if (source == 2)
        {
            count = 2 * this.Settings.PopulationSize;
            items = this.CombinedSolutions;
        }
        // dominatedBy[i] counts the members that dominate i, dominatesCount[i] counts those i
        // dominates, and dominated[i, *] lists them. The last table takes count² ints.
        int[] dominatedBy = new int[count];
        int[] dominatesCount = new int[count];
        int[,] dominated = new int[count, count];
        int previousFrontCount;
        previousFrontCount = this.FrontCount;
        for (i = 0; i < count; i++)
        {
            dominatedBy[i] = dominatesCount[i] = 0;
        }
        for (i = 0; i < count - 1; i++)
        {
            for (j = i + 1; j < count; j++)
            {
                // A result of 1 is treated as items[i] dominating items[j] and -1 as the reverse.
                // Any other result records no relation, so the two can share a front.
                comparison = items[0].CompareObjectives(ref this.Settings, items[i], items[j]);
                if (comparison == 1)
                {
                    dominated[i, dominatesCount[i]] = j;
                    dominatesCount[i]++;
                    dominatedBy[j]++;
                }
                else if (comparison == -1)
                {
                    dominated[j, dominatesCount[j]] = i;
                    dominatesCount[j]++;
                    dominatedBy[i]++;
                }
            }
        }
        // Members that nothing dominates form front 0 with rank 0.
        frontSize = 0;
        for (i = 0; i < count; i++)
        {
            if (dominatedBy[i] == 0)
            {
                this.FrontMembers[0, frontSize++] = i;
                items[i].SetRank(0);
            }
        }
        this.FrontSizes[0] = frontSize;
        int front;
        front = 0;
        // Each pass lowers dominatedBy for everything the current front dominates. A member whose
        // count reaches 0 joins the next front, and the loop ends at the first empty front.
        while (this.FrontSizes[front] != 0)
        {
            frontSize = 0;
            for (i = 0; i < this.FrontSizes[front]; i++)
            {
                for (j = 0; j < dominatesCount[this.FrontMembers[front, i]]; j++)
                {
                    dominatedBy[dominated[this.FrontMembers[front, i], j]]--;
                    if (dominatedBy[dominated[this.FrontMembers[front, i], j]] == 0)
                    {
                        this.FrontMembers[front + 1, frontSize++] = dominated[this.FrontMembers[front, i], j];
                        items[dominated[this.FrontMembers[front, i], j]].SetRank(front + 1);
                    }
                }
            }
            front++;
            this.FrontSizes[front] = frontSize;
        }
        // front has been advanced past the last non-empty front, so it equals the number of
        // non-empty fronts.
        this.FrontCount = front;
        this.FrontCountChange = Math.Abs(previousFrontCount - this.FrontCount);
        if (source == 0)
        {
            for (i = 0; i < count; i++)
            {
                this.Solutions[i] = items[i];
            }
        }
        else
        {
            if (source == 2)
            {
                for (i = 0; i < count; i++)
                {
                    this.CombinedSolutions[i] = items[i];
                }
            }
        }
    }
    /// <summary>
    /// Gives each member of the chosen set a crowding distance from the fronts of the last
    /// AssignDominanceRanks call, so that call must be made first with the same source.
    /// </summary>
    public void AssignCrowdingDistances(int source)
    {
        int front, objective, k, first, last, next, previous, current;
        int count = 2;
        int[] members;
        double nextValue, previousValue;
        double[] distances;
        RankedSolution[] items = (RankedSolution[])this.Solutions;
        if (source == 0)
        {
            count = this.Settings.PopulationSize;
        }
        else
        {
            if (source == 2)
            {
                count = 2 * this.Settings.PopulationSize;
                items = this.CombinedSolutions;
            }
        }
        // Members outside every front keep a distance of 0.
        distances = new double[count];
        for (front = 0; front < count; front++)
        {
            distances[front] = 0;
        }
        for (front = 0; front < this.FrontCount; front++)
        {
            members = new int[this.FrontSizes[front]];
            for (objective = 0; objective < this.Settings.ObjectiveCount; objective++)
            {
                for (k = 0; k < this.FrontSizes[front]; k++)
                {
                    members[k] = this.FrontMembers[front, k];
                }
                // Member indices are sorted ascending by this objective's rank value. The call
                // passes the front size as an exclusive upper bound.
                this.SortSolutionsByObjective(items, members, 0, this.FrontSizes[front], objective);
                first = members[0];
                last = members[this.FrontSizes[front] - 1];
                // The two ends of each sorted front get 1e+20, so they rank ahead of interior
                // members. A one-member front sets the same entry twice.
                distances[first] = distances[last] = 1e+20;
                for (k = 1; k < this.FrontSizes[front] - 1; k++)
                {
                    current = members[k];
                    next = members[k + 1];
                    previous = members[k - 1];
                    // Neighbour gaps are divided by 1 + MinMetric[objective], which
                    // ComputeMetricStatistics sets to the largest rank value. For example,
                    // neighbours 1 and 4 with MinMetric 3 add 3/4 = 0.75.
                    nextValue = items[next].GetRankValue(objective) / (1 + this.MinMetric[objective]);
                    previousValue = items[previous].GetRankValue(objective) / (1 + this.MinMetric[objective]);
                    distances[current] += Math.Abs(nextValue - previousValue);
                }
            }
        }
        if (source == 0)
        {
            for (front = 0; front < count; front++)
            {
                ((RankedSolution)this.Solutions[front]).SetCrowdingDistance(distances[front]);
            }
        }
        else
        {
            if (source == 2)
            {
                for (front = 0; front < count; front++)
                {
                    this.CombinedSolutions[front].SetCrowdingDistance(distances[front]);
                }
            }
        }
        return;
    }
    /// <summary>
    /// Quicksorts the index array order over the half-open range low..high-1, ascending by the rank
    /// value of one objective. The pivot is the last element in the range.
    /// </summary>
    public void SortSolutionsByObjective(RankedSolution[] items, int[] order, int low, int high, int objective)
    {
        if (high > low)
        {
            int left, right, temp;
            double pivot = items[order[high - 1]].GetRankValue(objective);
            left = low - 1;
            right = high - 1;
            while (true)
            {
            	// Both scans advance before they test. left stops at the first value not below the
            	// pivot and right at the first value not above it.
            	while  (left < high - 1 && items[order[left = left + 1]].GetRankValue(objective) < pivot)
                {
                }
            	while  (right > 0 && items[order[right = right - 1]].GetRankValue(objective) > pivot)
                {
                }
            	if  (left >= right)
                {
            		break;
                }
            	temp = order[left];
            	order[left] = order[right];
            	order[right] = temp;
            }
            // The pivot moves to slot left, and the two sides are sorted on their own. For
            // example, values 5, 1, 3 become 1, 5, 3 after one swap, then 1, 3, 5 after the pivot
            // moves into slot 1.
            temp = order[left];
            order[left] = order[high - 1];
            order[high - 1] = temp;
            this.SortSolutionsByObjective(items, order, low, left, objective);
            this.SortSolutionsByObjective(items, order, left + 1, high, objective);
        }
    }
    /// <summary>
    /// Sorts the index array order over low..high-1, ascending by plain double values, with the
    /// same partition scheme as SortSolutionsByObjective.
    /// </summary>
    public void SortIndicesByValue(double[] values, int[] order, int low, int high)
    {
        if (high > low)
        {
            int left, right, temp;
            double pivot = values[order[high - 1]];
            left = low - 1;
            right = high - 1;
            while (true)
            {
            	while  (left < high - 1 && values[order[left = left + 1]] < pivot)
                {
                }
            	while  (right > 0 && values[order[right = right - 1]] > pivot)
                {
                }
            	if  (left >= right)
                {
            		break;
                }
            	temp = order[left];
            	order[left] = order[right];
            	order[right] = temp;
            }
            temp = order[left];
            order[left] = order[high - 1];
            order[high - 1] = temp;
            this.SortIndicesByValue(values, order, low, left);
            this.SortIndicesByValue(values, order, left + 1, high);
        }
    }
    /// <summary>
    /// Computes per-objective mean, best and worst raw objectives over the chosen set. Source 0 is
    /// Solutions, 1 is Candidates and 2 is CombinedSolutions.
    /// </summary>
    public void ComputeValueStatistics(int source)
    {
        int i, objective;
        int count = 2;
        double weight;
        RankedSolution[] items = (RankedSolution[])this.Solutions;
        if (source == 0)
        {
            count = this.Settings.PopulationSize;
        }
        else
        {
            if (source == 1)
            {
                count = this.Settings.PopulationSize;
                items = (RankedSolution[])this.Candidates;
            }
            else
            {
                if (source == 2)
                {
                    count = 2 * this.Settings.PopulationSize;
                    items = this.CombinedSolutions;
                }
            }
        }
        // The weight is 1 over the set size, so the loop adds up the mean directly.
        weight = 1 / (1.0 * count);
        for (objective = 0; objective < this.Settings.ObjectiveCount; objective++)
        {
            this.MinValue[objective] = this.MaxValue[objective] = items[0].GetObjective(objective);
            this.MeanValue[objective] = weight * items[0].GetObjective(objective);
            for (i = 1; i < count; i++)
            {
                this.MeanValue[objective] += weight * items[i].GetObjective(objective);
                // MinValue follows the best objective and MaxValue the worst for the sense of that
                // objective. For example, maximizing over 2, 7 and 4 gives MinValue 7, MaxValue 2
                // and a mean of 13/3.
                if (this.Settings.OptimizationSenses[objective] == OptimizationSense.Maximize)
                {
                    if (items[i].GetObjective(objective) > this.MinValue[objective])
                    {
                        this.MinValue[objective] = items[i].GetObjective(objective);
                    }
                    if (items[i].GetObjective(objective) < this.MaxValue[objective])
                    {
                        this.MaxValue[objective] = items[i].GetObjective(objective);
                    }
                }
                if (this.Settings.OptimizationSenses[objective] == OptimizationSense.Minimize)
                {
                    if (items[i].GetObjective(objective) < this.MinValue[objective])
                    {
                        this.MinValue[objective] = items[i].GetObjective(objective);
                    }
                    if (items[i].GetObjective(objective) > this.MaxValue[objective])
                    {
                        this.MaxValue[objective] = items[i].GetObjective(objective);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Computes per-objective mean, population variance, largest and smallest rank value over the
    /// chosen set, using the same source codes as ComputeValueStatistics.
    /// </summary>
    public void ComputeMetricStatistics(int source)
    {
        int i, objective;
        int count = 2;
        double weight;
        RankedSolution[] items = (RankedSolution[])this.Solutions;
        if (source == 0)
        {
            count = this.Settings.PopulationSize;
        }
        else
        {
            if (source == 1)
            {
                count = this.Settings.PopulationSize;
                items = (RankedSolution[])this.Candidates;
            }
            else
            {
                if (source == 2)
                {
                    count = 2 * this.Settings.PopulationSize;
                    items = this.CombinedSolutions;
                }
            }
        }
        weight = 1 / (1.0 * count);
        for (objective = 0; objective < this.Settings.ObjectiveCount; objective++)
        {
            this.MinMetric[objective] = this.MaxMetric[objective] = items[0].GetRankValue(objective);
            this.MeanMetric[objective] = weight * items[0].GetRankValue(objective);
            this.VarianceMetric[objective] = weight * items[0].GetRankValue(objective) * items[0].GetRankValue(objective);
            for (i = 1; i < count; i++)
            {
                this.MeanMetric[objective] += weight * items[i].GetRankValue(objective);
                this.VarianceMetric[objective] += weight * items[i].GetRankValue(objective) * items[i].GetRankValue(objective);
                // Larger rank values are better, so MinMetric keeps the largest value and
                // MaxMetric the smallest.
                if (items[i].GetRankValue(objective) > this.MinMetric[objective])
                {
                    this.MinMetric[objective] = items[i].GetRankValue(objective);
                }
                if (items[i].GetRankValue(objective) < this.MaxMetric[objective])
                {
                    this.MaxMetric[objective] = items[i].GetRankValue(objective);
                }
            }
            // The variance is E[r²] minus the squared mean. For example, values 2 and 4 give 10 -
            // 9 = 1.
            this.VarianceMetric[objective] = this.VarianceMetric[objective] - this.MeanMetric[objective] * this.MeanMetric[objective];
        }
    }
    /// <summary>
    /// Writes a rank value per objective so that larger is better: the objective itself for
    /// Maximize and its negation for any other sense.
    /// </summary>
    public void NegateValues(int source)
    {
        int i, objective;
        int count = 2;
        RankedSolution[] items = (RankedSolution[])this.Solutions;
        if (source == 0)
        {
            count = this.Settings.PopulationSize;
        }
        else
        {
            if (source == 1)
            {
                count = this.Settings.PopulationSize;
                items = (RankedSolution[])this.Candidates;
            }
            else
            {
                if (source == 2)
                {
                    count = 2 * this.Settings.PopulationSize;
                    items = this.CombinedSolutions;
                }
            }
        }
        for (objective = 0; objective < this.Settings.ObjectiveCount; objective++)
        {
            if (this.Settings.OptimizationSenses[objective] == OptimizationSense.Maximize)
            {
                for (i = 0; i < count; i++)
                {
                    items[i].SetRankValue(objective, items[i].GetObjective(objective));
                }
            }
            else
            {
                for (i = 0; i < count; i++)
                {
                    items[i].SetRankValue(objective, -items[i].GetObjective(objective));
                }
            }
        }
    }
    /// <summary>
    /// Reads from CombinedSolutions, so the index refers to the combined set, not to Solutions.
    /// </summary>
    public double GetCrowdingDistance(int index)
    {
        return this.CombinedSolutions[index].GetCrowdingDistance();
    }
    /// <summary>
    /// Size of the first nondominated front from the last ranking.
    /// </summary>
    public int GetFirstFrontSize()
    {
        return this.FrontSizes[0];
    }
    public int GetFirstFrontCount()
    {
        return this.FrontSizes[0];
    }
    /// <summary>
    /// Returns the array itself, not a copy, so changes made by the caller change this population's
    /// front table.
    /// </summary>
    public int[,] GetFrontMembers()
    {
        return this.FrontMembers;
    }
    /// <summary>
    /// Returns the array itself, not a copy.
    /// </summary>
    public RankedSolution[] GetCombinedSolutions()
    {
        return this.CombinedSolutions;
    }
    public int GetFrontCount()
    {
        return this.FrontCount;
    }
    public int GetFrontCountChange()
    {
        return this.FrontCountChange;
    }
    /// <summary>
    /// The indexed accessors read and write one objective's statistic, so the index must be below
    /// ObjectiveCount.
    /// </summary>
    public double GetObjectiveMinValue(int index)
    {
        return this.MinValue[index];
    }
    public double GetObjectiveMaxValue(int index)
    {
        return this.MaxValue[index];
    }
    public double GetObjectiveMeanValue(int index)
    {
        return this.MeanValue[index];
    }
    public double GetObjectiveMinMetric(int index)
    {
        return this.MinMetric[index];
    }
    public double GetObjectiveMaxMetric(int index)
    {
        return this.MaxMetric[index];
    }
    public double GetObjectiveMeanMetric(int index)
    {
        return this.MeanMetric[index];
    }
    public double GetObjectiveVarianceMetric(int index)
    {
        return this.VarianceMetric[index];
    }
    /// <summary>
    /// Sets the stored front count directly. AssignCrowdingDistances loops over this many fronts,
    /// so the value must not exceed the fronts that FrontSizes and FrontMembers actually hold.
    /// </summary>
    public void SetFrontCount(int value)
    {
        this.FrontCount = value;
    }
    public void SetFrontCountChange(int value)
    {
        this.FrontCountChange = value;
    }
    public void SetObjectiveMinValue(int index, double value)
    {
        this.MinValue[index] = value;
    }
    public void SetObjectiveMaxValue(int index, double value)
    {
        this.MaxValue[index] = value;
    }
    public void SetObjectiveMeanValue(int index, double value)
    {
        this.MeanValue[index] = value;
    }
    public void SetObjectiveMinMetric(int index, double value)
    {
        this.MinMetric[index] = value;
    }
    public void SetObjectiveMaxMetric(int index, double value)
    {
        this.MaxMetric[index] = value;
    }
    public void SetObjectiveMeanMetric(int index, double value)
    {
        this.MeanMetric[index] = value;
    }
    public void SetObjectiveVarianceMetric(int index, double value)
    {
        this.VarianceMetric[index] = value;
    }
}
