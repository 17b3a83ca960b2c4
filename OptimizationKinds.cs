// The settings of an OptimizationProblem. The files name some values in more than one way (the
// 003 copy under its own names too); such names are aliases of one value. The field that holds each
// enum is named in its summary, where the field name differs from the use.

/// <summary>
/// ObjectiveMode: one objective, or several ranked by Pareto fronts.
/// </summary>
public enum ObjectiveKind
{
    Single = 0,
    SingleObjective = Single,
    ObjectiveBased = Single,
    None = Single,
    Evolutionary = Single,
    Multi = 1,
    Continuous = Multi
}

/// <summary>
/// VariableKinds: integer genes are rounded to whole numbers.
/// </summary>
public enum VariableKind
{
    Integer = 0,
    Real = 1,
    Active = Real,
    Continuous = Real,
    Fixed = 2
}

/// <summary>
/// OptimizationSenses; the default is to minimise.
/// </summary>
public enum Constraint
{
    Minimize = 0,
    Maximize = 1
}

/// <summary>
/// Initializer: the local search applied to candidates.
/// </summary>
public enum LocalSearchKind
{
    None = 0,
    Random = None,
    Simplex = 1
}

/// <summary>
/// Mutation: the selection operator. Default is a tournament of Indices[0] entrants; Crowding
/// draws its Indices[0] entrants at random, so the population size need not be a multiple of it.
/// </summary>
public enum ComparerKind
{
    Tournament = 0,
    Default = Tournament,
    Linear = Tournament,
    Systematic = 1,
    Truncation = 2,
    RandomTournament = 3,
    Crowding = RandomTournament,
    RouletteWheel = 4
}

/// <summary>
/// Selection: the crossover. Reflect is simulated binary crossover (DistributionIndices holds its
/// gene probability and distribution index); Clamp is uniform crossover (its one index is the swap
/// probability).
/// </summary>
public enum BoundsMode
{
    OnePoint = 0,
    TwoPoint = 1,
    Uniform = 2,
    Clamp = Uniform,
    SimulatedBinary = 3,
    Reflect = SimulatedBinary,
    Tournament = SimulatedBinary
}

/// <summary>
/// Encoding: the mutation. Permutation genes are block-partitioned item sizes (PD, Grouping).
/// </summary>
public enum EncodingKind
{
    Integer = 0,
    Real = 1,
    Binary = 2,
    Permutation = 3,
    PD = Permutation,
    Grouping = Permutation,
    Uniform = Permutation,
    Stochastic = 4
}

/// <summary>
/// Evaluation: Standard evaluates every candidate and allows fixing variables; Elitist keeps a
/// crossover child only when it beats its parent.
/// </summary>
public enum EvaluationKind
{
    Standard = 0,
    Sequential = Standard,
    MaxGenerations = Standard,
    Elitist = 1,
    Sharing = 2,
    Stochastic = 3
}

/// <summary>
/// Comparison: how constraint violations enter the ranking. 0 ranks by the objective alone, 1
/// subtracts the violation as a penalty, 2 prefers feasible solutions first.
/// </summary>
public enum BoundaryMode
{
    SoleObjective = 0,
    Plain = SoleObjective,
    MIN = SoleObjective,
    None = SoleObjective,
    Clamp = SoleObjective,
    ObjectiveBasedPolyphony = 1,
    Penalty = ObjectiveBasedPolyphony,
    MAX = ObjectiveBasedPolyphony,
    GeneralizedObjectiveBasedPolyphony = 2,
    Scaled = GeneralizedObjectiveBasedPolyphony,
    Constraint = GeneralizedObjectiveBasedPolyphony
}

/// <summary>
/// Replacement: the fitness scaling applied before fitness-based selection.
/// </summary>
public enum ReplacementOperator
{
    Generational = 0,
    Ranking = 1,
    SigmaScaling = 2
}

/// <summary>
/// AuxiliaryOperators, run every ArchiveSize generations with the matching Bias as threshold.
/// </summary>
public enum AuxiliaryOperator
{
    Migration = 0,
    Restart = 1
}
