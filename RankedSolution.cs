/*
 * Extends Solution with a front rank and a crowding distance, and keeps per-objective rank values
 * and objective values in arrays sized by ObjectiveCount. One constructor builds fresh arrays and
 * evaluates; the copy constructors copy both arrays and both scalars from another ranked solution.
 * The CopyFrom methods overwrite the existing arrays in place. CompareObjectives gives a dominance
 * result over rank values, and IsPreferredTo orders by rank and then by crowding distance.
 */
using System;

public sealed class RankedSolution : Solution
{
    /// <summary>
    /// Front index; IsPreferredTo prefers the lower value.
    /// </summary>
    protected int Rank;
    /// <summary>
    /// Breaks ties within one rank; IsPreferredTo prefers the larger value.
    /// </summary>
    protected double CrowdingDistance;
    
    /// <summary>
    /// Default constructor: For NSGA-II version
    /// </summary>
    public RankedSolution(ref OptimizationProblem p) : base(ref p)
    {
        RankValues = new double[p.ObjectiveCount];
	    Objectives = new double[p.ObjectiveCount];
	    Rank=0;
	    CrowdingDistance=0d;
	    // Unlike the copy constructors, this one calls Evaluate on the new solution.
	    Evaluate( ref p);
    }
    /// <summary>
    /// Copy constructor
    /// </summary>
    public RankedSolution(ref OptimizationProblem p, Solution f) : base(ref  p, f)
    {
        int i;
        // The cast throws InvalidCastException when f is a plain Solution.
        RankedSolution g = (RankedSolution)f;
        RankValues = new double[p.ObjectiveCount];
	    Objectives = new double[p.ObjectiveCount];
	    // The arrays are newly allocated and filled element by element, so the copy shares no
	    // array with g.
	    for(i=0; i<p.ObjectiveCount; i++)
	    {
		    RankValues[i] = g.RankValues[i];
            Objectives[i] = g.Objectives[i];
        }
	    Rank = g.Rank;
	    CrowdingDistance = g.CrowdingDistance;
    }
    /// <summary>
    /// Copy constructor
    /// </summary>
    public RankedSolution(ref OptimizationProblem p, RankedSolution f) : base(ref p, (Solution)f)
    {
        // The compiler picks this overload when the argument's static type is RankedSolution, so
        // no cast is needed.
        RankValues = new double[p.ObjectiveCount];
        Objectives = new double[p.ObjectiveCount];
        for(int i=0; i<p.ObjectiveCount; i++)
        {
            RankValues[i] = f.RankValues[i];
            Objectives[i] = f.Objectives[i];
        }
	    Rank = f.Rank;
	    CrowdingDistance = f.CrowdingDistance;
    }

    /// <summary>
    /// Judge two solutions for NSGA-II, MOEA/D-II sorting. 
    /// </summary>
    public int CompareObjectives(ref OptimizationProblem p, RankedSolution a, RankedSolution b)
    {
        // A is set when a has the larger rank value on some objective, and B when b does. The
        // result is 1 if only A is set, -1 if only B is set, and 0 if both or neither are set. For
        // example, a=(3,1) against b=(2,1) gives 1, and a=(3,1) against b=(2,2) gives 0.
        int A=0, B=0;
        switch(p.Comparison)
        {
        // SoleObjective and Penalty run the same loop over rank values.
        case ComparisonKind.SoleObjective:
            for(int i=0; i<p.ObjectiveCount; i++)
            {
                if(a.RankValues[i]>b.RankValues[i]) A=1;
                else if(a.RankValues[i]<b.RankValues[i]) B=1;
            }
        break;
        case ComparisonKind.Penalty:
            for(int i=0; i<p.ObjectiveCount; i++)
            {
                if(a.RankValues[i]>b.RankValues[i]) A=1;
                else if(a.RankValues[i]<b.RankValues[i]) B=1;
            }
        break;
        // Objectives decide when both violations are at most 1e-10, or when the two violations
        // differ by at most 1e-10. Otherwise only the smaller violation counts: violations of 0.2
        // and 0.5 set A alone and return 1.
        case ComparisonKind.Constraint:
            if(a.ConstraintViolation <= 1e-10 && b.ConstraintViolation <= 1e-10)
            {
                for(int i=0; i<p.ObjectiveCount; i++)
                {
                    if(a.RankValues[i]>b.RankValues[i]) A=1;
                    else if(a.RankValues[i]<b.RankValues[i]) B=1;
                }
            }
            else if(a.ConstraintViolation <= 1e-10 && b.ConstraintViolation <= 1e-10 || Math.Abs(a.ConstraintViolation-b.ConstraintViolation)<=1e-10)
            {
                for(int i=0; i<p.ObjectiveCount; i++)
                {
                    if(a.RankValues[i]>b.RankValues[i]) A=1;
                    else if(a.RankValues[i]<b.RankValues[i]) B=1;
                }
            }
            else if(a.ConstraintViolation<b.ConstraintViolation) A = 1;
            else if(b.ConstraintViolation<a.ConstraintViolation) B = 1;
            break;
        // Any other ComparisonKind throws.
        default: throw new Exception("Wrong Optimaization type");
        }
        if(A==1 && B==1) return 0;
        else if(A==1 && B==0) return 1;
        else if(A==0 && B==1) return -1;
        return 0;
    }

    /// <summary>
    /// Judge two solutions for NSGAII, MOEAD-II algorithm
    /// </summary>
    public bool IsPreferredTo(RankedSolution f, RankedSolution m)
    {
        // Ranks 1 and 2 give true. Equal ranks with distances 0.8 and 0.3 give true. Equal ranks
        // with equal distances give false.
        if (f.Rank < m.Rank ||
            (f.Rank == m.Rank && f.CrowdingDistance > m.CrowdingDistance))
            return true;
        else
            return false;
    }

    public void SetRankValue(int m, double v)
    {
        RankValues[m] = v;
    }
    public void SetObjective(int m, double v)
    {
        Objectives[m] = v;
    }
    public double GetRankValue(int m)
    {
        return RankValues[m];
    }
    public double GetObjective(int m)
    {
        return Objectives[m];
    }
    public double GetWeight(int m)
    {
        return Constraints[m];
    }
    public int GetRank()
    {
        return Rank;
    }
    public double GetCrowdingDistance()
    {
        return CrowdingDistance;
    }
    public void SetRank(int v)
    {
        Rank = v;
    }
    public void SetCrowdingDistance(double v)
    {
        CrowdingDistance = v;
    }
    /// <summary>
    /// Copies into the existing arrays, so both must already hold ObjectiveCount entries. Only the
    /// ranked data is copied, and no other Solution state. Returns this.
    /// </summary>
    public RankedSolution CopyFrom2(ref OptimizationProblem p, Solution f)
    {
        int i;
        RankedSolution g = (RankedSolution)f;
        for(i=0; i<p.ObjectiveCount; i++)
        {
            RankValues[i] = g.RankValues[i];
            Objectives[i] = g.Objectives[i];
        }
	    Rank = g.Rank;
	    CrowdingDistance = g.CrowdingDistance;
        return this;
    }
    /// <summary>
    /// Same copy as CopyFrom2, but the typed argument needs no cast.
    /// </summary>
    public RankedSolution CopyFrom(ref OptimizationProblem p, RankedSolution f)
    {
        for(int i=0; i<p.ObjectiveCount; i++)
        {
            RankValues[i] = f.RankValues[i];
            Objectives[i] = f.Objectives[i];
        }
	    Rank = f.Rank;
	    CrowdingDistance = f.CrowdingDistance;
        return this;
    }    
}
