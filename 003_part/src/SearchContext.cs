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
        if (this.config.Mode == SearchMode.Evolutionary)
        {
            this.sampler = new ClassicSampler();
        }
        else
        {
            this.sampler = new ExtendedSampler();
            ((ExtendedSampler)this.sampler).SetGeneration(0);
            ((ExtendedSampler)this.sampler).SetStall(0);
        }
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
        if (this.config.Mode == SearchMode.Evolutionary)
        {
            this.sampler = new ClassicSampler(ref config, items);
        }
        else
        {
            this.sampler = new ExtendedSampler();
            ((ExtendedSampler)this.sampler).SetGeneration(0);
            ((ExtendedSampler)this.sampler).SetStall(0);
        }
    }

    private int generation, populationSize, evaluationCount;
    private ClassicSampler sampler;
    private SearchConfig config;
    private int bestIndex, worstIndex, parentIndex, childIndex, mutationIndex, restartIndex;
}
