/*
 * Sets up single-objective evolutionary optimization, plus a separate FTP helper.
 * OptimizationProblem holds the shared configuration and random sampler, and turns a gene vector
 * into VariableValues before calling the objective function. Solution wraps a Genome with cached
 * objective, rank and constraint data; in single mode a new Solution evaluates itself, while
 * copies and gene setters only move data. Crossover operators clone both parents, recombine the
 * clones, then either re-evaluate them and keep improvements through PairByDistance or overwrite
 * the parents' genes. FtpClient builds a fresh FtpWebRequest per call but keeps request, response
 * and stream in shared fields.
 */
using System;
using System.Reflection;


/// <summary>
/// Shared configuration and scratch state for one optimization run; every Solution and operator
/// receives it by reference and reads its settings on each call.
/// </summary>
public sealed class OptimizationProblem
{
    public int VariableCount;

    public int ConstraintCount;

    public int DeclaredObjectiveCount;

    public int ObjectiveCount;

    public int AuxiliaryCount;

    public double Precision;

    public int MaxIterations;

    /// <summary>
    /// Output of DecodeVariables, one entry per variable; it must hold at least VariableCount
    /// entries, and entries of disabled variables keep whatever value they had before.
    /// </summary>
    public double[] VariableValues;

    /// <summary>
    /// LowerBounds and UpperBounds are used only when decoding genes; gene sampling and simulated
    /// binary crossover use VariableRanges instead.
    /// </summary>
    public double[] LowerBounds;

    public double[] UpperBounds;

    /// <summary>
    /// Per-variable step: a whole nonzero number turns on grid snapping in DecodeVariables, while
    /// zero or a fractional value gives a plain linear mapping.
    /// </summary>
    public double[] Steps;

    /// <summary>
    /// Only variables whose flag is above zero are decoded; the others are skipped.
    /// </summary>
    public byte[] EnabledFlags;

    /// <summary>
    /// Called with no arguments once decoding has finished, so it must read its inputs from state
    /// written beforehand, such as VariableValues.
    /// </summary>
    public ValueFactory ObjectiveFunction;

    public double BlockCapacity;

    public VariableKind[] VariableKinds;

    /// <summary>
    /// Row i holds the sampling range for gene i: column 0 is the low end and column 1 the high
    /// end.
    /// </summary>
    public double[,] VariableRanges;

    /// <summary>
    /// Only the first entry is read in the shown code; Maximize keeps objective signs and any other
    /// value flips them.
    /// </summary>
    public OptimizationSense[] OptimizationSenses;

    /// <summary>
    /// Single is the only mode in which Solution allocates Objectives and RankValues and evaluates
    /// on construction; in other modes those arrays stay null.
    /// </summary>
    public ObjectiveKind ObjectiveMode;

    public int PopulationSize;

    public int SeededCount;

    public int MaxGenerations;

    /// <summary>
    /// Chance gate checked once per Recombine call by the uniform and simulated binary operators;
    /// segment swapping does not consult it.
    /// </summary>
    public double CrossoverRate;

    public double MutationRate;

    public double LocalSearchKeepRate;

    public double LocalSearchRate;

    public LocalSearchKind LocalSearch;

    public SelectionKind Selection;

    public CrossoverKind Crossover;

    public MutationKind Mutation;

    /// <summary>
    /// Elitist makes crossover evaluate both children and keep them only where they beat a parent;
    /// any other value copies the children's genes over the parents unconditionally.
    /// </summary>
    public EvaluationKind Evaluation;

    /// <summary>
    /// Chooses the comparison that Solution.IsBetter dispatches to.
    /// </summary>
    public ComparisonKind Comparison;

    public FitnessScaling FitnessScaling;

    public double[] ScalingParameters;

    public int[] SelectionParameters;

    /// <summary>
    /// Only index 1 is read, as the simulated binary distribution index; a null array falls back to
    /// 10.
    /// </summary>
    public double[] CrossoverParameters;

    public double[] SharingParameters;

    public double[] MutationParameters;

    public int AuxiliaryInterval;

    public int AuxiliaryOperatorCount;

    public double[] AuxiliaryThresholds;

    public AuxiliaryOperator[] AuxiliaryOperators;

    public double ReplacementRate;

    /// <summary>
    /// One sampler per problem, so every operator that takes this problem draws from the same
    /// random sequence.
    /// </summary>
    public RandomSampler Random = new RandomSampler();

    public OptimizationProblem()
    {
    }

    /// <summary>
    /// Zeroes the first ObjectiveCount objectives, maps each enabled gene into VariableValues,
    /// clamps it to its bounds, and in single mode stores the objective function's result in
    /// objectives[0].
    /// </summary>
    internal void DecodeVariables(double[] genes, double[] objectives, double[] constraints, double violation, 
        int violationCount)
    {
        // Objectives are cleared first so that any slot the objective function does not write
        // reads as 0 rather than a stale value.
        int index = 0;
        while (index < ObjectiveCount)
        {
            objectives[index] = 0;
            index++;
        }
        index = 0;
        while (index < VariableCount)
        {
            if (EnabledFlags[index] > 0)
            {
                // A step whose value is a whole number other than zero selects grid snapping. Any
                // other step maps the gene linearly across the range.
                if (Steps[index] != 0 && (int) Steps[index] == Steps[index])
                {
                    // The range splits into (upper-lower)/step+1 cells and the gene picks one. For
                    // example lower 0, upper 10, step 2 gives 6 cells; gene 0.5 gives (int)3.0 = 3
                    // and so value 6, while gene 1.0 gives 12, which the clamp below pulls back to
                    // 10.
                    VariableValues[index] = ((int) (((UpperBounds[index] - LowerBounds[index]) / Steps[index] + 1) * genes[index])) * Steps[index] + LowerBounds[index];
                }
                else
                {
                    // Gene 0.25 on the range 0 to 10 gives 2.5.
                    VariableValues[index] = (UpperBounds[index] - LowerBounds[index]) * genes[index] + LowerBounds[index];
                }
                // Clamping is needed because the grid formula can go one step past the upper bound
                // when a gene reaches 1, and any gene outside 0 to 1 would leave the range in
                // either branch.
                if (VariableValues[index] > UpperBounds[index])
                {
                    VariableValues[index] = UpperBounds[index];
                }
                if (VariableValues[index] < LowerBounds[index])
                {
                    VariableValues[index] = LowerBounds[index];
                }
            }

            index++;
        }

        if (ObjectiveMode == ObjectiveKind.Single)
        {
            objectives[0] = ObjectiveFunction.Invoke();
        }
    }
}


/// <summary>
/// Holds one candidate: its genome plus cached objective, rank value, constraint values and
/// violation totals. These caches change only through Evaluate, SetState, the setters or copying,
/// never when genes are edited.
/// </summary>
[DefaultMember("Item")]
public class Solution
{
    protected Genome Genome;

    /// <summary>
    /// Objective with its sign adjusted so that a larger rank is better under both senses; for
    /// example, minimizing an objective of 3.2 stores -3.2.
    /// </summary>
    protected double[] RankValues;

    protected double[] Objectives;

    /// <summary>
    /// Total violation; IsPreferredByIndex treats 1e-10 or less as feasible.
    /// </summary>
    protected double ConstraintViolation;

    /// <summary>
    /// Set by SetState, which counts constraints of 1e-5 or more; evaluation leaves it unchanged.
    /// </summary>
    protected int ViolationCount;

    /// <summary>
    /// Null when the problem has no auxiliary entries, so GetConstraint and SetConstraint then
    /// throw.
    /// </summary>
    protected double[] Constraints;

    /// <summary>
    /// Constraints are allocated before Evaluate, because Evaluate passes the array to
    /// DecodeVariables; in single mode, building a Solution therefore runs the objective function
    /// once.
    /// </summary>
    public Solution(ref OptimizationProblem problem)
    {
        Genome = new Genome(ref problem);
        if (problem.AuxiliaryCount == 0)
        {
            Constraints = null;
        }
        else
        {
            Constraints = new double[problem.AuxiliaryCount];
        }
        ViolationCount = 0;
        ConstraintViolation = 0;
        if (problem.ObjectiveMode == ObjectiveKind.Single)
        {
            RankValues = new double[1];
            RankValues[0] = 0;
            Objectives = new double[1];
            Objectives[0] = 0;
            Evaluate(ref problem);
        }
    }

    /// <summary>
    /// Genes are set before evaluation so that the objective reflects them; genes needs at least
    /// VariableCount entries.
    /// </summary>
    public Solution(ref OptimizationProblem problem, double[] genes)
    {
        Genome = new Genome(ref problem);
        SetGenes(ref problem, genes);
        if (problem.AuxiliaryCount == 0)
        {
            Constraints = null;
        }
        else
        {
            Constraints = new double[problem.AuxiliaryCount];
        }
        ViolationCount = 0;
        ConstraintViolation = 0;
        if (problem.ObjectiveMode == ObjectiveKind.Single)
        {
            RankValues = new double[1];
            RankValues[0] = 0;
            Objectives = new double[1];
            Objectives[0] = 0;
            Evaluate(ref problem);
        }
    }

    /// <summary>
    /// Copies cached objective, rank and constraint data without re-evaluating, so a clone reports
    /// its parent's objective until Evaluate is called. Copying single-mode data needs
    /// source.RankValues to exist; with no auxiliary entries the violation fields stay at 0.
    /// </summary>
    public Solution(ref OptimizationProblem problem, Solution source)
    {
        Genome = new Genome(ref problem);
        Genome.CopyFrom(ref problem, source.Genome);
        if (problem.ObjectiveMode == ObjectiveKind.Single)
        {
            RankValues = new double[1];
            RankValues[0] = source.RankValues[0];
            Objectives = new double[1];
            Objectives[0] = source.Objectives[0];
        }
        if (problem.AuxiliaryCount > 0)
        {
            ViolationCount = source.ViolationCount;
            Constraints = new double[problem.AuxiliaryCount];
            for (int index = 0; index < problem.AuxiliaryCount; index++)
            {
                Constraints[index] = source.Constraints[index];
            }
            ConstraintViolation = source.ConstraintViolation;
        }
        else
        {
            Constraints = null;
        }
    }

    /// <summary>
    /// Chooses the Genome mutation from problem.Mutation; the Permutation branch ignores indices,
    /// and any other value throws. The cached objective is not refreshed here.
    /// </summary>
    public void Mutate(ref OptimizationProblem problem, int[] indices)
    {
        switch (problem.Mutation)
        {
            case MutationKind.Integer:
                Genome.MutateOneGene(ref problem, indices);
                return;

            case MutationKind.Real:
                Genome.PerturbGenes(ref problem, indices);
                return;
            
            case MutationKind.Binary:
                Genome.PolynomialMutateGenes(ref problem, indices);
                return;

            case MutationKind.Permutation:
                Genome.SwapBlockGenes(ref problem);
                return;
            
            default:
                throw new System.Exception("Unknown variable type");
        }
    }

    public void MutateGene(ref OptimizationProblem problem, int index)
    {
        Genome.PolynomialMutateGene(ref problem, index);
    }

    public double GetGene(int index)
    {
        return Genome.GetGene(index);
    }

    public double[] GetConstraints()
    {
        return Constraints;
    }

    public double GetConstraint(int index)
    {
        return Constraints[index];
    }

    public void SetConstraint(int index, double value)
    {
        Constraints[index] = value;
    }

    public double GetViolation()
    {
        return ConstraintViolation;
    }

    public int GetViolationCount()
    {
        return ViolationCount;
    }

    public void SetViolation(double value)
    {
        ConstraintViolation = value;
    }

    public void SetViolationCount(int value)
    {
        ViolationCount = value;
    }

    public double GetObjective()
    {
        return Objectives[0];
    }

    public double GetRankValue()
    {
        return RankValues[0];
    }

    public void SetObjective(ref OptimizationProblem problem, double value)
    {
        if (problem.ObjectiveMode == ObjectiveKind.Single)
        {
            Objectives[0] = value;
            return;
        }
        else
        {
            throw new System.Exception("This is a multi-goal approach -> this should be used only in the single-objective case");
        }
    }

    public void SetRankValue(ref OptimizationProblem problem, double value)
    {
        if (problem.ObjectiveMode == ObjectiveKind.Single)
        {
            RankValues[0] = value;
            return;
        }
        else
        {
            throw new System.Exception("This is a multi-goal approach -> this should be used only in the single-objective case");
        }
    }

    public void SetGene(int index, double value)
    {
        Genome.SetGene(index, value);
    }


    /// <summary>
    /// Draws a value from the gene's VariableRanges row and stores it directly as the gene, without
    /// re-evaluating; call Evaluate afterwards for the objective to match.
    /// </summary>
    public void RandomizeGene(ref OptimizationProblem problem, int index)
    {
        double value = problem.Random.NextRange(problem.VariableRanges[index, 0], problem.VariableRanges[index, 1]);
        if (problem.VariableKinds[index] == VariableKind.Integer)
        {
            // Rounds half up, negative values too.
            value = Math.Floor(value + 0.5);
        }
        Genome.SetGene(index, value);
    }

    public int GetBlockCount()
    {
        return Genome.GetBlockCount();
    }

    public double GetBlockRemaining(int index)
    {
        return Genome.GetBlockRemaining(index);
    }

    public int GetBlockEnd(int index)
    {
        return Genome.GetBlockEnd(index);
    }

    /// <summary>
    /// Recomputes the objective, then the rank value. Permutation mutation takes the objective from
    /// PartitionIntoBlocks; any other kind copies the genes into a fresh array and decodes them
    /// through the problem. Both paths need Objectives allocated.
    /// </summary>
    public void Evaluate(ref OptimizationProblem problem)
    {
        if (problem.Mutation == MutationKind.Permutation)
        {
            Objectives[0] = Genome.PartitionIntoBlocks(ref problem);
        }
        else
        {
            double[] genes = new double[problem.VariableCount];
            for (int index = 0; index < problem.VariableCount; index++)
            {
                genes[index] = Genome.GetGene(index);
            }
            // ConstraintViolation and ViolationCount are passed by value, so the callee cannot
            // change these fields through them; only the Constraints array is shared by reference.
            problem.DecodeVariables(genes, Objectives, Constraints, ConstraintViolation, ViolationCount);
        }
        // The rank is derived after the objective is known, so it always follows the latest
        // evaluation.
        if (problem.ObjectiveMode == ObjectiveKind.Single)
        {
            if (problem.OptimizationSenses[0] == OptimizationSense.Maximize)
            {
                SetRankValue(ref problem, Objectives[0]);
            }
            else
            {
                SetRankValue(ref problem, -Objectives[0]);
            }
        }
    }

    /// <summary>
    /// Writes genes only; the cached objective and rank keep their old values until Evaluate runs.
    /// </summary>
    public void SetGenes(ref OptimizationProblem problem, double[] genes)
    {
        for (int index = 0; index < problem.VariableCount; index++)
        {
            Genome.SetGene(index, genes[index]);
        }
    }

    /// <summary>
    /// Restores a stored state without evaluating. In single mode Objectives has one slot, so
    /// ObjectiveCount must not exceed it. Constraint values of 1e-5 or more are counted: {0,
    /// 0.00002, -1} gives a count of 1.
    /// </summary>
    public void SetState(ref OptimizationProblem problem, double[] genes, double[] objectives, double[] constraints, 
        double violation)
    {
        int index = 0;
        while (index < problem.VariableCount)
        {
            Genome.SetGene(index, genes[index]);
            index++;
        }

        index = 0;
        while (index < problem.ObjectiveCount)
        {
            Objectives[index] = objectives[index];
            index++;
        }

        if (problem.AuxiliaryCount > 0)
        {
            ViolationCount = 0;
            index = 0;
            while (index < problem.AuxiliaryCount)
            {
                Constraints[index] = constraints[index];
                if (Constraints[index] >= 0.00001)
                {
                    ViolationCount++;
                }
                index++;
            }

            ConstraintViolation = violation;
        }
    }

    /// <summary>
    /// Index 0 compares sense-adjusted objectives and index 1 compares cached rank values; other
    /// indices throw. Feasibility comes first: a feasible first beats an infeasible second. If both
    /// are feasible, or their violations differ by at most 1e-10, the larger value wins. Otherwise
    /// the smaller violation wins, for example 0.3 over 0.5 whatever the objectives.
    /// </summary>
    public bool IsPreferredByIndex(ref OptimizationProblem problem, Solution first, Solution second, int index)
    {
        double firstValue = 0;
        double secondValue = 0;
        if (index == 0)
        {
            if (problem.OptimizationSenses[0] == OptimizationSense.Maximize)
            {
                firstValue = first.Objectives[0];
                secondValue = second.Objectives[0];
            }
            else
            {
                firstValue = -first.Objectives[0];
                secondValue = -second.Objectives[0];
            }
        }
        else if (index == 1)
        {
            firstValue = first.RankValues[0];
            secondValue = second.RankValues[0];
        }
        else
        {
            throw new System.Exception("Wrong value for Bofph");
        }
        if (first.ConstraintViolation <= 0.0000000001 && second.ConstraintViolation > 0.0000000001)
        {
            return true;
        }
        else if (first.ConstraintViolation <= 0.0000000001 && second.ConstraintViolation <= 0.0000000001 || System.Math.Abs(first.ConstraintViolation - second.ConstraintViolation) <= 0.0000000001)
        {
            if (firstValue > secondValue)
            {
                return true;
            }
        }
        else if (first.ConstraintViolation < second.ConstraintViolation)
        {
            return true;
        }
        // Reached on ties and whenever second is feasible while first is not, so equal candidates
        // never count as preferred.
        return false;
    }

    /// <summary>
    /// Folds violation into the objective as a penalty, subtracted when maximizing and added when
    /// minimizing. For example, when maximizing, objective 10 with violation 3 scores 7 and loses
    /// to objective 8 with violation 0. Ties return false.
    /// </summary>
    public bool IsBetterPenalized(ref OptimizationProblem problem, Solution first, Solution second)
    {
        if (problem.OptimizationSenses[0] == OptimizationSense.Maximize)
        {
            if (first.Objectives[0] - first.ConstraintViolation > second.Objectives[0] - second.ConstraintViolation)
            {
                return true;
            }
        }
        else
        {
            if (first.Objectives[0] + first.ConstraintViolation < second.Objectives[0] + second.ConstraintViolation)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Compares the first objective only and ignores constraints; equal objectives return false.
    /// </summary>
    public bool IsBetterObjective(ref OptimizationProblem problem, Solution first, Solution second)
    {
        if (problem.OptimizationSenses[0] == OptimizationSense.Maximize)
        {
            if (first.Objectives[0] > second.Objectives[0])
            {
                return true;
            }
        }
        else if (first.Objectives[0] < second.Objectives[0])
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses only its two arguments, not the instance it is called on, and dispatches on
    /// problem.Comparison; the Constraint kind uses the objective form of IsPreferredByIndex.
    /// </summary>
    public bool IsBetter(ref OptimizationProblem problem, Solution first, Solution second)
    {
        bool result = false;
        switch (problem.Comparison)
        {
            case ComparisonKind.SoleObjective:
                result = IsBetterObjective(ref problem, first, second);
                break;

            case ComparisonKind.Penalty:
                result = IsBetterPenalized(ref problem, first, second);
                break;

            case ComparisonKind.Constraint:
                result = IsPreferredByIndex(ref problem, first, second, 0);
                break;

            default:
                throw new System.Exception("Wrong replacement strategy");
        }
        return result;
    }


    public void SetGenePlain(int index, double value)
    {
    }

    /// <summary>
    /// Overwrites this instance's existing arrays rather than allocating new ones, so it must have
    /// been built with the same problem shape as source; returns this so calls can be chained.
    /// </summary>
    public Solution CopyFrom(ref OptimizationProblem problem, Solution source)
    {
        Genome.CopyFrom(ref problem, source.Genome);
        if (problem.ObjectiveMode == ObjectiveKind.Single)
        {
            RankValues[0] = source.RankValues[0];
            Objectives[0] = source.Objectives[0];
        }
        if (problem.AuxiliaryCount > 0)
        {
            ViolationCount = source.ViolationCount;
            for (int index = 0; index < problem.AuxiliaryCount; index++)
            {
                Constraints[index] = source.Constraints[index];
            }
            ConstraintViolation = source.ConstraintViolation;
        }
        return this;
    }
}


/// <summary>
/// Base for operators that recombine two parents in place; callers see the result only through the
/// parents' genes.
/// </summary>
public abstract class CrossoverOperator
{
    public abstract void Recombine(ref OptimizationProblem problem, Solution first, Solution second);

    protected CrossoverOperator()
    {
    }

    /// <summary>
    /// Sums squared gene distances for both pairings and keeps the one with the smaller total,
    /// taking the straight pairing on ties. Each child then replaces its paired parent's genes only
    /// if IsBetter prefers it. For example, distances 1 and 1 against 4 and 4 keep child 1 with
    /// parent 1. Only genes are copied, so each parent keeps its old cached objective.
    /// </summary>
    protected void PairByDistance(ref OptimizationProblem problem, Solution first, Solution second, Solution firstChild, Solution secondChild)
    {
        double[] distances = new double[4];
        int index = 0;
        while (index < problem.VariableCount)
        {
            distances[0] = distances[0] + (first.GetGene(index) - firstChild.GetGene(index)) * (first.GetGene(index) - firstChild.GetGene(index));
            distances[1] = distances[1] + (first.GetGene(index) - secondChild.GetGene(index)) * (first.GetGene(index) - secondChild.GetGene(index));
            distances[2] = distances[2] + (second.GetGene(index) - firstChild.GetGene(index)) * (second.GetGene(index) - firstChild.GetGene(index));
            distances[3] = distances[3] + (second.GetGene(index) - secondChild.GetGene(index)) * (second.GetGene(index) - secondChild.GetGene(index));
            index++;
        }

        if (distances[0] + distances[3] <= distances[1] + distances[2])
        {
            if (first.IsBetter(ref problem, firstChild, first))
            {
                index = 0;
                while (index < problem.VariableCount)
                {
                    first.SetGene(index, firstChild.GetGene(index));
                    index++;
                }
            }
            if (first.IsBetter(ref problem, secondChild, second))
            {
                index = 0;
                while (index < problem.VariableCount)
                {
                    second.SetGene(index, secondChild.GetGene(index));
                    index++;
                }
            }
        }
        else
        {
            if (first.IsBetter(ref problem, secondChild, first))
            {
                index = 0;
                while (index < problem.VariableCount)
                {
                    first.SetGene(index, secondChild.GetGene(index));
                    index++;
                }
            }
            if (first.IsBetter(ref problem, firstChild, second))
            {
                index = 0;
                while (index < problem.VariableCount)
                {
                    second.SetGene(index, firstChild.GetGene(index));
                    index++;
                }
            }
        }
    }
}


/// <summary>
/// One-point or two-point segment exchange, chosen by pointCount; any other count throws once the
/// children have been cloned.
/// </summary>
public sealed class SegmentSwapCrossover : CrossoverOperator
{
    private int pointCount;

    public SegmentSwapCrossover(int pointCount)
    {
        this.pointCount = pointCount;
    }

    public override void Recombine(ref OptimizationProblem problem, Solution first, Solution second)
    {
        int index, start, end;
        double swap;
        Solution firstChild = new Solution(ref problem, first);
        Solution secondChild = new Solution(ref problem, second);
        switch (pointCount)
        {
            case 1:
                // Genes 0 through start inclusive are swapped; for example, start 2 swaps genes 0,
                // 1 and 2.
                start = problem.Random.NextInt(0, problem.VariableCount - 1);
                index = 0;
                while (index <= start)
                {
                    swap = firstChild.GetGene(index);
                    firstChild.SetGene(index, secondChild.GetGene(index));
                    secondChild.SetGene(index, swap);
                    index++;
                }
                break;

            case 2:
                // Redraws end until it differs from start, then orders the pair and swaps the
                // half-open span from start up to end. For example, 3 and 1 become 1 and 3, which
                // swaps genes 1 and 2.
                start = problem.Random.NextInt(0, problem.VariableCount - 1);
                do
                {
                    end = problem.Random.NextInt(0, problem.VariableCount - 1);
                }
                while (start == end);
                if (start > end)
                {
                    int temp = start;
                    start = end;
                    end = temp;
                }
                index = start;
                while (index < end)
                {
                    swap = firstChild.GetGene(index);
                    firstChild.SetGene(index, secondChild.GetGene(index));
                    secondChild.SetGene(index, swap);
                    index++;
                }
                break;
            
            default:
                throw new System.Exception("Incorrect value for Texonp");
        }
        // No CrossoverRate gate exists here, so every call changes the parents or at least
        // compares them with the children.
        if (problem.Evaluation == EvaluationKind.Elitist)
        {
            firstChild.Evaluate(ref problem);
            secondChild.Evaluate(ref problem);
            PairByDistance(ref problem, first, second, firstChild, secondChild);
            return;
        }
        else
        {
            index = 0;
            while (index < problem.VariableCount)
            {
                first.SetGene(index, firstChild.GetGene(index));
                second.SetGene(index, secondChild.GetGene(index));
                index++;
            }
            return;
        }
    }
}


/// <summary>
/// Exchanges each gene independently between two cloned parents; swapProbability defaults to 0.5.
/// </summary>
public sealed class UniformCrossover : CrossoverOperator
{
    private double swapProbability;

    public UniformCrossover()
    {
        swapProbability = 0.5;
    }

    public UniformCrossover(double swapProbability)
    {
        this.swapProbability = swapProbability;
    }

    public override void Recombine(ref OptimizationProblem problem, Solution first, Solution second)
    {
        int index;
        double swap;
        Solution firstChild = new Solution(ref problem, first);
        Solution secondChild = new Solution(ref problem, second);
        // When the gate fails, the clones are discarded and both parents stay unchanged.
        if (problem.Random.NextBernoulli(problem.CrossoverRate))
        {
            index = 0;
            while (index < problem.VariableCount)
            {
                if (problem.Random.NextBernoulli(swapProbability))
                {
                    swap = firstChild.GetGene(index);
                    firstChild.SetGene(index, secondChild.GetGene(index));
                    secondChild.SetGene(index, swap);
                }
                index++;
            }

            if (problem.Evaluation == EvaluationKind.Elitist)
            {
                firstChild.Evaluate(ref problem);
                secondChild.Evaluate(ref problem);
                PairByDistance(ref problem, first, second, firstChild, secondChild);
                return;
            }
            else
            {
                index = 0;
                while (index < problem.VariableCount)
                {
                    first.SetGene(index, firstChild.GetGene(index));
                    second.SetGene(index, secondChild.GetGene(index));
                    index++;
                }
                return;
            }
        }
    }
}


/// <summary>
/// Blends each selected gene pair around their midpoint using a spread that depends on the
/// distribution index and how close the pair sits to its range ends; variableProbability defaults
/// to 0.5.
/// </summary>
public sealed class SimulatedBinaryCrossover : CrossoverOperator
{
    private double variableProbability;

    public SimulatedBinaryCrossover()
    {
        variableProbability = 0.5;
    }

    public SimulatedBinaryCrossover(double variableProbability)
    {
        this.variableProbability = variableProbability;
    }

    public override void Recombine(ref OptimizationProblem problem, Solution first, Solution second)
    {
        int index;
        double smaller, larger, spread, betaQ, lowerBound, upperBound, alpha, childValue, distributionIndex;
        Solution firstChild = new Solution(ref problem, first);
        Solution secondChild = new Solution(ref problem, second);
        // Without configured indices the distribution index defaults to 10. Otherwise the second
        // entry of CrossoverParameters is used.
        if (problem.CrossoverParameters == null)
        {
            distributionIndex = 10;
        }
        else
        {
            distributionIndex = problem.CrossoverParameters[1];
        }
        if (problem.Random.NextBernoulli(problem.CrossoverRate))
        {
            index = 0;
            while (index < problem.VariableCount)
            {
                // Pairs that differ by less than 1e-10 are skipped: they would give identical
                // children, and two genes both on the low bound would make the spread 0/0.
                if (problem.Random.NextBernoulli(variableProbability) && System.Math.Abs(firstChild.GetGene(index) - secondChild.GetGene(index)) >= 0.0000000001)
                {
                    lowerBound = problem.VariableRanges[index, 0];
                    upperBound = problem.VariableRanges[index, 1];
                    if (secondChild.GetGene(index) > firstChild.GetGene(index))
                    {
                        smaller = firstChild.GetGene(index);
                        larger = secondChild.GetGene(index);
                    }
                    else
                    {
                        smaller = secondChild.GetGene(index);
                        larger = firstChild.GetGene(index);
                    }
                    // The spread is measured against whichever bound is nearer to the pair. For
                    // example, genes 2 and 4 in the range 0 to 10 have 2 units of room below and 6
                    // above, so spread = 2/(4+2-0) = 1/3.
                    if (smaller - lowerBound > upperBound - larger)
                    {
                        spread = (larger - smaller) / (2 * upperBound - larger - smaller);
                    }
                    else
                    {
                        spread = (larger - smaller) / (larger + smaller - 2 * lowerBound);
                    }
                    // With index 10, (1/3)^11 is about 5.6e-6, so alpha is close to 2u; u = 0.25
                    // gives alpha about 0.5 and betaQ = 0.5^(1/11), about 0.939.
                    alpha = problem.Random.NextUniform() * (2 - System.Math.Pow(spread, (distributionIndex + 1)));
                    if (alpha <= 1)
                    {
                        betaQ = System.Math.Pow(alpha, 1 / (distributionIndex + 1));
                    }
                    else
                    {
                        betaQ = System.Math.Pow(1 / (2 - alpha), 1 / (distributionIndex + 1));
                    }
                    // Children are placed symmetrically about the midpoint. In the example, the
                    // midpoint 3 and half-gap 0.939 give 2.061 and 3.939. A betaQ above 1, which
                    // arises when alpha exceeds 1, pushes the children outside the parents.
                    childValue = 0.5 * (smaller + larger - betaQ * (larger - smaller));
                    if (problem.VariableKinds[index] == VariableKind.Integer)
                    {
                        // The cast truncates toward zero, so negative values round differently
                        // from Math.Floor: -2.7 becomes -2.
                        childValue = (int) (childValue + 0.5);
                    }
                    firstChild.SetGene(index, childValue);
                    childValue = 0.5 * (smaller + larger + betaQ * (larger - smaller));
                    if (problem.VariableKinds[index] == VariableKind.Integer)
                    {
                        childValue = (int) (childValue + 0.5);
                    }
                    secondChild.SetGene(index, childValue);
                }
                index++;
            }

            if (problem.Evaluation == EvaluationKind.Elitist)
            {
                firstChild.Evaluate(ref problem);
                secondChild.Evaluate(ref problem);
                PairByDistance(ref problem, first, second, firstChild, secondChild);
                return;
            }
            else
            {
                index = 0;
                while (index < problem.VariableCount)
                {
                    first.SetGene(index, firstChild.GetGene(index));
                    second.SetGene(index, secondChild.GetGene(index));
                    index++;
                }
                return;
            }
        }
    }
}


/// <summary>
/// Thin wrapper over FtpWebRequest. Each call targets host + "/" + remotePath with binary, passive,
/// keep-alive settings, and overwrites the shared request, response and stream fields, so calls on
/// one instance are meant to run one at a time.
/// </summary>
internal sealed class FtpClient
{
    private string host;

    private string userName;

    private string password;

    private System.Net.FtpWebRequest request;

    private System.Net.FtpWebResponse response;

    private System.IO.Stream stream;

    private int bufferSize = 2048;

    public FtpClient(string host, string userName, string password)
    {
        this.host = host;
        this.userName = userName;
        this.password = password;
    }

    /// <summary>
    /// Copies the remote file to localPath, overwriting any existing file. Errors setting up the
    /// request are shown in a message box, while errors during the copy are written to the console
    /// and leave a partial file behind.
    /// </summary>
    public void DownloadFile(string remotePath, string localPath)
    {
        try
        {
            // Creazione richiesta FTP
            request = (System.Net.FtpWebRequest) System.Net.WebRequest.Create(host + "/" + remotePath);
            request.Credentials = new System.Net.NetworkCredential(userName, password);
            request.UseBinary = true;
            request.UsePassive = true;
            request.KeepAlive = true;
            request.Method = System.Net.WebRequestMethods.Ftp.DownloadFile;

            // Preparazione per ricezione dati
            response = (System.Net.FtpWebResponse) request.GetResponse();
            stream = response.GetResponseStream();

            // Buffer di 2 KB
            System.IO.FileStream fileStream = new System.IO.FileStream(localPath, System.IO.FileMode.Create);
            byte[] buffer = new Byte[bufferSize];
            // Reading stops when Read returns 0, which marks the end of the response stream.
            int bytesRead = stream.Read(buffer, 0, bufferSize);

            // Scrivi i dati letti su file
            try
            {
                while (bytesRead > 0)
                {
                    fileStream.Write(buffer, 0, bytesRead);
                    bytesRead = stream.Read(buffer, 0, bufferSize);
                }
            }
            catch (System.Exception readError)
            {
                System.Console.WriteLine(readError.ToString());
            }

            // Chiudi gli stream
            fileStream.Close();
            stream.Close();
            response.Close();
            request = null;
        }
        catch (System.Exception error)
        {
            System.Windows.Forms.MessageBox.Show(error.ToString());
        }
    }

    /// <summary>
    /// Probes by starting a download. Any WebException, including access or connection failures, is
    /// reported as false; other exceptions propagate.
    /// </summary>
    public bool FileExists(string remotePath)
    {
        // Creazione richiesta FTP
        request = (System.Net.FtpWebRequest) System.Net.WebRequest.Create(host + "/" + remotePath);
        request.Credentials = new System.Net.NetworkCredential(userName, password);
        request.UseBinary = true;
        request.UsePassive = true;
        request.KeepAlive = true;
        try
        {
            request.Method = System.Net.WebRequestMethods.Ftp.DownloadFile;
            response = (System.Net.FtpWebResponse) request.GetResponse();
        }
        catch (System.Net.WebException error)
        {
            System.Net.FtpStatusCode? statusCode = ((System.Net.FtpWebResponse) error.Response)?.StatusCode;
            return false;
        }
        response.Close();
        request = null;
        return true;
    }

    /// <summary>
    /// Streams localPath to the server in 2 KB chunks. The file must already exist, and errors
    /// opening the request or the local file propagate to the caller; no FTP response is read after
    /// the data is sent.
    /// </summary>
    public void UploadFile(string remotePath, string localPath)
    {
        request = (System.Net.FtpWebRequest) System.Net.WebRequest.Create(host + "/" + remotePath);
        request.Credentials = new System.Net.NetworkCredential(userName, password);
        request.UseBinary = true;
        request.UsePassive = true;
        request.KeepAlive = true;
        request.Method = System.Net.WebRequestMethods.Ftp.UploadFile;

        // Preparazione per invio dati
        stream = request.GetRequestStream();

        // Buffer di 2 KB
        System.IO.FileStream fileStream = new System.IO.FileStream(localPath, System.IO.FileMode.Open);
        byte[] buffer = new Byte[bufferSize];
        int bytesRead = fileStream.Read(buffer, 0, bufferSize);

        // Scrivi i dati dal file
        try
        {
            while (bytesRead != 0)
            {
                stream.Write(buffer, 0, bytesRead);
                bytesRead = fileStream.Read(buffer, 0, bufferSize);
            }
        }
        catch (System.Exception error)
        {
            System.Windows.Forms.MessageBox.Show(error.Message);
        }

        // Chiudi gli stream
        fileStream.Close();
        stream.Close();
        request = null;
    }

    /// <summary>
    /// Failures of delete, rename and directory removal are only written to the console, so callers
    /// get no signal of success.
    /// </summary>
    public void DeleteFile(string remotePath)
    {
        try
        {
            request = (System.Net.FtpWebRequest) System.Net.WebRequest.Create(host + "/" + remotePath);
            request.Credentials = new System.Net.NetworkCredential(userName, password);
            request.UseBinary = true;
            request.UsePassive = true;
            request.KeepAlive = true;
            request.Method = System.Net.WebRequestMethods.Ftp.DeleteFile;
            response = (System.Net.FtpWebResponse) request.GetResponse();
            response.Close();
            request = null;
        }
        catch (System.Exception error)
        {
            System.Console.WriteLine(error.ToString());
        }
    }

    public void RenameFile(string remotePath, string newName)
    {
        try
        {
            request = (System.Net.FtpWebRequest) System.Net.WebRequest.Create(host + "/" + remotePath);
            request.Credentials = new System.Net.NetworkCredential(userName, password);
            request.UseBinary = true;
            request.UsePassive = true;
            request.KeepAlive = true;
            request.Method = System.Net.WebRequestMethods.Ftp.Rename;
            // The new name is passed to the server exactly as given.
            request.RenameTo = newName;
            response = (System.Net.FtpWebResponse) request.GetResponse();
            response.Close();
            request = null;
        }
        catch (System.Exception error)
        {
            System.Console.WriteLine(error.ToString());
        }
    }

    public void RemoveDirectory(string remotePath)
    {
        try
        {
            request = (System.Net.FtpWebRequest) System.Net.WebRequest.Create(host + "/" + remotePath);
            request.Credentials = new System.Net.NetworkCredential(userName, password);
            request.UseBinary = true;
            request.UsePassive = true;
            request.KeepAlive = true;
            request.Method = System.Net.WebRequestMethods.Ftp.RemoveDirectory;
            response = (System.Net.FtpWebResponse) request.GetResponse();
            response.Close();
            request = null;
        }
        catch (System.Exception error)
        {
            System.Console.WriteLine(error.ToString());
        }
    }

    /// <summary>
    /// Returns the whole remote file as text, or null if reading fails after the connection opened;
    /// errors while connecting propagate.
    /// </summary>
    public string ReadFileText(string remotePath)
    {
        request = (System.Net.FtpWebRequest) System.Net.WebRequest.Create(host + "/" + remotePath);
        request.Credentials = new System.Net.NetworkCredential(userName, password);
        request.UseBinary = true;
        request.UsePassive = true;
        request.KeepAlive = true;
        request.Method = System.Net.WebRequestMethods.Ftp.DownloadFile;
        response = (System.Net.FtpWebResponse) request.GetResponse();
        stream = response.GetResponseStream();

        // Leggi tutti i dati dal file remoto
        System.IO.StreamReader reader = new System.IO.StreamReader(stream);
        string text = null;
        try
        {
            text = reader.ReadToEnd();
        }
        catch (System.Exception error)
        {
            System.Windows.Forms.MessageBox.Show(error.Message);
        }
        reader.Close();

        // Chiudi gli stream
        stream.Close();
        response.Close();
        request = null;
        return text;
    }

    /// <summary>
    /// The Peek check means an empty remote file yields null rather than an empty string; otherwise
    /// the first ReadToEnd consumes everything and the loop ends.
    /// </summary>
    public string ReadFileTextWhileAvailable(string remotePath)
    {
        request = (System.Net.FtpWebRequest) System.Net.WebRequest.Create(host + "/" + remotePath);
        request.Credentials = new System.Net.NetworkCredential(userName, password);
        request.UseBinary = true;
        request.UsePassive = true;
        request.KeepAlive = true;
        request.Method = System.Net.WebRequestMethods.Ftp.DownloadFile;
        response = (System.Net.FtpWebResponse) request.GetResponse();
        stream = response.GetResponseStream();
        System.IO.StreamReader reader = new System.IO.StreamReader(stream);
        string text = null;
        try
        {
            while (reader.Peek() != -1)
            {
                text = reader.ReadToEnd();
            }
        }
        catch (System.Exception error)
        {
            System.Windows.Forms.MessageBox.Show(error.Message);
        }
        reader.Close();
        stream.Close();
        response.Close();
        request = null;
        return text;
    }

    /// <summary>
    /// Joins the listing lines with '|' and then splits, so a trailing empty entry appears: lines
    /// "a" and "b" give {"a", "b", ""}. An empty listing leaves the string null, the split throws,
    /// and the method falls through to a single empty entry. Names containing '|' are split apart.
    /// </summary>
    public string[] ListDirectory(string remotePath)
    {
        try
        {
            request = (System.Net.FtpWebRequest) System.Net.WebRequest.Create(host + "/" + remotePath);
            request.Credentials = new System.Net.NetworkCredential(userName, password);
            request.UseBinary = true;
            request.UsePassive = true;
            request.KeepAlive = true;
            request.Method = System.Net.WebRequestMethods.Ftp.ListDirectory;
            response = (System.Net.FtpWebResponse) request.GetResponse();
            stream = response.GetResponseStream();
            System.IO.StreamReader reader = new System.IO.StreamReader(stream);
            string listing = null;
            try
            {
                while (reader.Peek() != -1)
                {
                    listing = listing + reader.ReadLine() + "|";
                }
            }
            catch (System.Exception readError)
            {
                System.Console.WriteLine(readError.ToString());
            }
            reader.Close();
            stream.Close();
            response.Close();
            request = null;
            try
            {
                return listing.Split("|".ToCharArray());
            }
            catch (System.Exception splitError)
            {
                System.Console.WriteLine(splitError.ToString());
            }
        }
        catch (System.Exception error)
        {
            System.Console.WriteLine(error.ToString());
        }
        return new string[] {String.Empty};
    }

    /// <summary>
    /// Works the same way as ListDirectory but requests the detailed listing, so each entry is a
    /// whole server-formatted line.
    /// </summary>
    public string[] ListDirectoryDetails(string remotePath)
    {
        try
        {
            request = (System.Net.FtpWebRequest) System.Net.WebRequest.Create(host + "/" + remotePath);
            request.Credentials = new System.Net.NetworkCredential(userName, password);
            request.UseBinary = true;
            request.UsePassive = true;
            request.KeepAlive = true;
            request.Method = System.Net.WebRequestMethods.Ftp.ListDirectoryDetails;
            response = (System.Net.FtpWebResponse) request.GetResponse();
            stream = response.GetResponseStream();
            System.IO.StreamReader reader = new System.IO.StreamReader(stream);
            string listing = null;
            try
            {
                while (reader.Peek() != -1)
                {
                    listing = listing + reader.ReadLine() + "|";
                }
            }
            catch (System.Exception readError)
            {
                System.Console.WriteLine(readError.ToString());
            }
            reader.Close();
            stream.Close();
            response.Close();
            request = null;
            try
            {
                return listing.Split("|".ToCharArray());
            }
            catch (System.Exception splitError)
            {
                System.Console.WriteLine(splitError.ToString());
            }
        }
        catch (System.Exception error)
        {
            System.Console.WriteLine(error.ToString());
        }
        return new string[] {String.Empty};
    }
}
