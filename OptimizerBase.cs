/// <summary>
/// Base class for optimizers: the constructor stores the problem and copies its iteration limit and
/// precision, and Optimize returns zero unless overridden.
/// </summary>
public class OptimizerBase
{
    public OptimizationProblem Problem;
    protected int[] mask;
    protected int maxEvaluations;
    protected double tolerance;
    
    public OptimizerBase(ref OptimizationProblem m)
    {
        Problem = m;
        maxEvaluations = Problem.MaxIterations;
        tolerance = Problem.Precision;
    }
     public virtual int Optimize(Solution a, Solution f, int[] m)
	 {
	     return 0; //default
	 }
}
