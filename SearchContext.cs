/* this class drives a single search run */
public sealed class SearchContext
{
    public SearchContext(ref SearchConfig config)
    {
        if (this.config == null)
        {
            this.config = new SearchConfig();
            this.config = config;
        }
        this.generation = 0;
        this.populationSize = this.config.PopulationSize;
        this.evaluationCount = 0;
        if (this.config.Mode == ObjectiveKind.Single)
        {
            this.sampler = new Population();
        }
        else
        {
            this.sampler = new RankedPopulation();
            ((RankedPopulation)this.sampler).AssignDominanceRanks(0);
            ((RankedPopulation)this.sampler).AssignCrowdingDistances(0);
        }
        this.session = new SearchSession(this.config.Problem, this.sampler);
    }

    public SearchContext(ref SearchConfig config, double[] items)
    {
        if (this.config == null)
        {
            this.config = new SearchConfig();
            this.config = config;
        }
        this.generation = 0;
        this.populationSize = this.config.PopulationSize;
        this.evaluationCount = 0;
        if (this.config.Mode == ObjectiveKind.Single)
        {
            this.sampler = new Population(ref config, items);
        }
        else
        {
            this.sampler = new RankedPopulation();
            ((RankedPopulation)this.sampler).AssignDominanceRanks(0);
            ((RankedPopulation)this.sampler).AssignCrowdingDistances(0);
        }
        this.session = new SearchSession(this.config.Problem, this.sampler);
    }

    /* the steps of the search are those of SearchSession, run on this context's sampler */
    private SearchSession session;

    public Solution NextResult()
    {
        return this.session.CopyBestSolution();
    }

    public bool Advance()
    {
        return this.session.NextGeneration();
    }

    public bool Refine()
    {
        return this.session.NextParetoGeneration();
    }

    private int generation, populationSize, evaluationCount;
    private Population sampler;
    private SearchConfig config;
    private int bestIndex, worstIndex, parentIndex, childIndex, mutationIndex, restartIndex;
}

/* the settings of a search under the names these files give them; each one is a field of the
   OptimizationProblem that the search runs on */
public sealed class SearchConfig
{
    public OptimizationProblem Problem = new OptimizationProblem();

    public ObjectiveKind Mode { get { return this.Problem.ObjectiveMode; } set { this.Problem.ObjectiveMode = value; } }
    public int VariableCount { get { return this.Problem.VariableCount; } set { this.Problem.VariableCount = value; } }
    public double Limit { get { return this.Problem.BlockCapacity; } set { this.Problem.BlockCapacity = value; } }
    public VariableKind[] VariableKinds { get { return this.Problem.VariableKinds; } set { this.Problem.VariableKinds = value; } }
    public double[,] Bounds { get { return this.Problem.VariableRanges; } set { this.Problem.VariableRanges = value; } }
    public int ConstraintCount { get { return this.Problem.DeclaredObjectiveCount; } set { this.Problem.DeclaredObjectiveCount = value; } }
    public int ConstraintCapacity { get { return this.Problem.ObjectiveCount; } set { this.Problem.ObjectiveCount = value; } }
    public OptimizationSense[] Constraints { get { return this.Problem.OptimizationSenses; } set { this.Problem.OptimizationSenses = value; } }
    public int EqualityCount { get { return this.Problem.ConstraintCount; } set { this.Problem.ConstraintCount = value; } }
    public int EqualityCapacity { get { return this.Problem.AuxiliaryCount; } set { this.Problem.AuxiliaryCount = value; } }
    public int PopulationSize { get { return this.Problem.PopulationSize; } set { this.Problem.PopulationSize = value; } }
    public int MaxGenerations { get { return this.Problem.MaxGenerations; } set { this.Problem.MaxGenerations = value; } }
    public double CrossoverRate { get { return this.Problem.ReplacementRate; } set { this.Problem.ReplacementRate = value; } }
    public EvaluationKind Termination { get { return this.Problem.Evaluation; } set { this.Problem.Evaluation = value; } }
    public SelectionKind Scaling { get { return this.Problem.Selection; } set { this.Problem.Selection = value; } }
    public int[] StopParameters { get { return this.Problem.SelectionParameters; } set { this.Problem.SelectionParameters = value; } }
    public double Tolerance { get { return this.Problem.CrossoverRate; } set { this.Problem.CrossoverRate = value; } }
    public CrossoverKind Selection { get { return this.Problem.Crossover; } set { this.Problem.Crossover = value; } }
    public double[] SelectionParameters { get { return this.Problem.CrossoverParameters; } set { this.Problem.CrossoverParameters = value; } }
    public double MutationRate { get { return this.Problem.MutationRate; } set { this.Problem.MutationRate = value; } }
    public MutationKind Crossover { get { return this.Problem.Mutation; } set { this.Problem.Mutation = value; } }
    public FitnessScaling Replacement { get { return this.Problem.FitnessScaling; } set { this.Problem.FitnessScaling = value; } }
    public ComparisonKind Elitism { get { return this.Problem.Comparison; } set { this.Problem.Comparison = value; } }
    public LocalSearchKind Initialization { get { return this.Problem.LocalSearch; } set { this.Problem.LocalSearch = value; } }
    public int Seed { get { return this.Problem.AuxiliaryOperatorCount; } set { this.Problem.AuxiliaryOperatorCount = value; } }
    public int OffspringCount { get { return this.Problem.SeededCount; } set { this.Problem.SeededCount = value; } }
}
