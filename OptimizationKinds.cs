// The settings of an OptimizationProblem; the field that holds each enum leads its summary.

/// <summary>
/// ObjectiveMode: one objective, or several ranked by Pareto fronts.
/// </summary>
public enum ObjectiveKind
{
    Single = 0,
    Multi = 1
}

/// <summary>
/// VariableKinds: integer genes are rounded to whole numbers.
/// </summary>
public enum VariableKind
{
    Integer = 0,
    Real = 1,
    Fixed = 2
}

/// <summary>
/// OptimizationSenses; the default is to minimise.
/// </summary>
public enum OptimizationSense
{
    Minimize = 0,
    Maximize = 1
}

/// <summary>
/// LocalSearch: the local search applied to candidates.
/// </summary>
public enum LocalSearchKind
{
    None = 0,
    Simplex = 1
}

/// <summary>
/// Selection: the selection operator. Tournament takes SelectionParameters[0] entrants;
/// RandomTournament draws its SelectionParameters[0] entrants at random, so the population size
/// need not be a multiple of it.
/// </summary>
public enum SelectionKind
{
    Tournament = 0,
    Systematic = 1,
    Truncation = 2,
    RandomTournament = 3,
    RouletteWheel = 4
}

/// <summary>
/// Crossover: the crossover. SimulatedBinary's CrossoverParameters are its gene probability and
/// distribution index; Uniform's one parameter is the swap probability.
/// </summary>
public enum CrossoverKind
{
    OnePoint = 0,
    TwoPoint = 1,
    Uniform = 2,
    SimulatedBinary = 3
}

/// <summary>
/// Mutation: the mutation. Permutation genes are block-partitioned item sizes.
/// </summary>
public enum MutationKind
{
    Integer = 0,
    Real = 1,
    Binary = 2,
    Permutation = 3,
    Stochastic = 4
}

/// <summary>
/// Evaluation: Standard evaluates every candidate and allows fixing variables; Elitist keeps a
/// crossover child only when it beats its parent.
/// </summary>
public enum EvaluationKind
{
    Standard = 0,
    Elitist = 1,
    Sharing = 2,
    Stochastic = 3
}

/// <summary>
/// Comparison: how constraint violations enter the ranking. 0 ranks by the objective alone, 1
/// subtracts the violation as a penalty, 2 prefers feasible solutions first.
/// </summary>
public enum ComparisonKind
{
    SoleObjective = 0,
    Penalty = 1,
    Constraint = 2
}

/// <summary>
/// FitnessScaling: the fitness scaling applied before fitness-based selection.
/// </summary>
public enum FitnessScaling
{
    Generational = 0,
    Ranking = 1,
    SigmaScaling = 2
}

/// <summary>
/// AuxiliaryOperators, run every AuxiliaryInterval generations with the matching
/// AuxiliaryThresholds entry as threshold.
/// </summary>
public enum AuxiliaryOperator
{
    Migration = 0,
    Restart = 1
}
