/* this class drives a single search run */
public sealed class SearchContext
{
    /// <summary>
    /// Picks the sampler by objective mode: single-objective problems get an empty Population, and
    /// any other mode gets a RankedPopulation with dominance ranks and crowding distances assigned
    /// from 0. The session is built last because it needs both the problem and the finished
    /// sampler.
    /// </summary>
    public SearchContext(ref OptimizationProblem problem)
    {
        this.problem = problem;
        this.generation = 0;
        this.populationSize = this.problem.PopulationSize;
        this.evaluationCount = 0;
        if (this.problem.ObjectiveMode == ObjectiveKind.Single)
        {
            this.sampler = new Population();
        }
        else
        {
            this.sampler = new RankedPopulation();
            ((RankedPopulation)this.sampler).AssignDominanceRanks(0);
            ((RankedPopulation)this.sampler).AssignCrowdingDistances(0);
        }
        this.session = new SearchSession(this.problem, this.sampler);
    }

    /// <summary>
    /// Differs from the first constructor only in seeding: a single-objective sampler is built from
    /// items, while the multi-objective branch ignores items.
    /// </summary>
    public SearchContext(ref OptimizationProblem problem, double[] items)
    {
        this.problem = problem;
        this.generation = 0;
        this.populationSize = this.problem.PopulationSize;
        this.evaluationCount = 0;
        if (this.problem.ObjectiveMode == ObjectiveKind.Single)
        {
            this.sampler = new Population(ref problem, items);
        }
        else
        {
            this.sampler = new RankedPopulation();
            ((RankedPopulation)this.sampler).AssignDominanceRanks(0);
            ((RankedPopulation)this.sampler).AssignCrowdingDistances(0);
        }
        this.session = new SearchSession(this.problem, this.sampler);
    }

    /* the steps of the search are those of SearchSession, run on this context's sampler */
    private SearchSession session;

    /// <summary>
    /// The three public steps forward to the session, so their results come from the session's
    /// handling of this context's sampler.
    /// </summary>
    public Solution CopyBestSolution()
    {
        return this.session.CopyBestSolution();
    }

    public bool NextGeneration()
    {
        return this.session.NextGeneration();
    }

    public bool NextParetoGeneration()
    {
        return this.session.NextParetoGeneration();
    }

    /// <summary>
    /// These start at 0, and populationSize is copied from the problem at construction, so later
    /// changes to problem.PopulationSize do not reach this copy.
    /// </summary>
    private int generation, populationSize, evaluationCount;
    private Population sampler;
    private OptimizationProblem problem;
    private int bestIndex, worstIndex, parentIndex, childIndex, mutationIndex, restartIndex;
}
