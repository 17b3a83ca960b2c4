public class OptimizerBase
{
    public OptimizationProblem Problem;
    protected int[] mask;
    protected int maxEvaluations;
    protected double tolerance;
    
    public OptimizerBase(ref OptimizationProblem m)
    {
        // Problem is always null here, so the passed problem is always stored by reference.
        if (Problem == null)
        {
            Problem = new OptimizationProblem();
            Problem = m;
        }
        maxEvaluations = Problem.MaxIterations;
        tolerance = Problem.Precision;
    }
     /// <summary>
     /// Returns the number of evaluations used; the base does nothing and returns 0.
     /// </summary>
     public virtual int Optimize(Solution a, Solution f, int[] m)
	 {
	     return 0; //default
	 }
}
