using System;

/// <summary>
/// Downhill simplex: it is deterministic algorithm.
/// </summary>
public sealed class SimplexOptimizer : OptimizerBase
{
    /// <summary>
    /// problemDim counts only unmasked variables once Optimize runs, and the simplex has problemDim
    /// + 1 vertices.
    /// </summary>
    private int problemDim;
    private int vertexCount;
    private int best;
    private int worst;
    private int nextWorst;
    private Solution[] vertices;
    private double[] storedVariables;

    public SimplexOptimizer(ref OptimizationProblem m) : base(ref m)
    {
        problemDim = Problem.VariableCount;
        vertexCount = problemDim + 1;
        storedVariables = new double[problemDim];
        vertices = new Solution[vertexCount];
        for (int i = 0; i < vertexCount; i++)
        {
            vertices[i] = new Solution(ref Problem);
        }
    }

    /// <summary>
    /// Sum the free variables over all vertices
    /// </summary>
    private void SumVertices()
    {
        int i, o;
        int j = 0;
        for (o = 0; o < Problem.VariableCount; o++)
        {
            if (mask[o] == 0)
            {
                double sum = 0d;
                for (i = 0; i < vertexCount; i++)
                {
                    sum += vertices[i].GetGene(o);
                }
                // Sums are packed by free-variable index j, not by variable index o, which
                // TryPoint relies on.
                storedVariables[j++] = sum;
            }
        }
    }

    /// <summary>
    /// Find the best, the worst and the second worst vertex
    /// </summary>
    private void OrderVertices()
    {
        best = 0;
        // Seeds worst and nextWorst from the first two vertices, so at least two vertices are
        // required.
        if (vertices[0].IsBetter(ref Problem, vertices[0], vertices[1]))
        {
            worst = 1;
            nextWorst = 0;
        }
        else
        {
            worst = 0;
            nextWorst = 1;
        }
        for (int i = 1; i < vertexCount; i++)
        {
            if (vertices[0].IsBetter(ref Problem, vertices[i], vertices[best]))
                best = i;
            // Vertex 1 is already worst or next-worst from the seeding above.
            if (i == 1)
                continue;
            if (!vertices[0].IsBetter(ref Problem, vertices[i], vertices[worst]))
            {
                nextWorst = worst;
                worst = i;
            }
            else if (!vertices[0].IsBetter(ref Problem, vertices[i], vertices[nextWorst]))
                nextWorst = i;
        }
    }

    /// <summary>
    /// Move the worst vertex through the centroid by the given factor
    /// (reflection -1, expansion 2, contraction 0.5)
    /// </summary>
    private double TryPoint(double alpha, Solution c)
    {
        int o, j;
        double s, r;
        double q = 1d;
        // Convergence speed
        s = (1d-alpha)/(1d*problemDim);
        r = s-alpha;
        j = 0;
        for (o=0; o<Problem.VariableCount; o++)
        {
            double val;
            if(mask[o]==0)
            {
                val = storedVariables[j++]*s-vertices[worst].GetGene(o)*r;
                // Variable kind 0 is rounded half up, then clamped into its range.
                if (Problem.VariableKinds[o]==VariableKind.Integer) val = Math.Floor(val+0.5);
                if (val>Problem.VariableRanges[o, 1]) val = Problem.VariableRanges[o, 1];
                else if (val<Problem.VariableRanges[o, 0]) val = Problem.VariableRanges[o, 0];
                c.SetGene(o, val);
            }
            else
            {
                // Masked variables keep the worst vertex's value unchanged.
                val = vertices[worst].GetGene(o);
                c.SetGene(o, val);
            }
        }
        c.Evaluate(ref Problem);
        // The returned factor tells Optimize the next move: 2 expands, 0.5 contracts, 0 shrinks
        // toward the best, and 1 keeps the trial as it stands.
        if (c.IsBetter(ref Problem, c, vertices[best])) // x1 is better than x0 : Expansion
            q = 2d;
        else if (c.IsBetter(ref Problem, vertices[nextWorst], c) && alpha != 0.5)  // x_t < x0 < x1: Contraction
            q = 0.5;
        else if (!c.IsBetter(ref Problem, c, vertices[worst]) && alpha == 0.5)
            q = 0d;
        // The trial replaces the worst vertex only when it improves on it. The vertex is a copy,
        // since c is reused for the next trial, and the sums follow the new vertex.
        if(c.IsBetter(ref Problem, c, vertices[worst]))
        {
            vertices[worst] = new Solution(ref Problem, c);
            SumVertices();
        }

        return q;
    }

    public override int Optimize(Solution a, Solution f, int[] m)
    {
        int o, j;
        int iteration = 0;
        mask = m;
        double q, val;
        Solution c = new Solution(ref Problem);
        problemDim = Problem.VariableCount;
        for (o=0; o<Problem.VariableCount; o++)
        {
            // Each variable with a positive mask value is frozen and removes one simplex
            // dimension.
            if (mask[o] > 0) problemDim--;
        }
        vertexCount = problemDim + 1;
        vertices[0] = new Solution(ref Problem, a);
        j = 1;
        for (o=0; o<Problem.VariableCount; o++)
        {
            // Each vertex is a copy of a, which the free variable o then moves.
            vertices[j] = new Solution(ref Problem, a);
            if (mask[o] == 0)
            {
                vertices[j].MutateGene(ref Problem, o);
                vertices[j++].Evaluate(ref Problem);
            }
        }
        iteration += problemDim;
        SumVertices();
        while (true)
        {
            OrderVertices();
            // Stops when the relative spread of objectives falls below Precision; the 1e-10 term
            // avoids division by zero when both values are 0.
            if (2d*Math.Abs(vertices[worst].GetObjective()-vertices[best].GetObjective())/(Math.Abs(vertices[worst].GetObjective())+Math.Abs(vertices[best].GetObjective())+1e-10) < Problem.Precision || iteration > maxEvaluations)
            {
                // The best vertex is copied into the caller's f.
                f.CopyFrom(ref Problem, vertices[best]);
                break;
            }
            iteration += 2;
            q = TryPoint(-1d, c);
            if (q == 2d)
                q = TryPoint(2d, c);
            else if (q == 0.5)
            {
                q = TryPoint(0.5, c);
                if (q == 0d)
                {
                    // Shrink step: every vertex except the best moves halfway toward the best,
                    // costing problemDim evaluations.
                    for (o=0; o<vertexCount; o++)
                    {
                        if (o != best)
                        {
                            for (j=0; j<Problem.VariableCount; j++)
                            {
                                val = 0.5*(vertices[o].GetGene(j)+vertices[best].GetGene(j));
                                if (Problem.VariableKinds[j]==VariableKind.Integer) val = Math.Floor(val+0.5);
                                if (val>Problem.VariableRanges[j, 1]) val = Problem.VariableRanges[j, 1];
                                else if (val<Problem.VariableRanges[j, 0]) val = Problem.VariableRanges[j, 0];
                                vertices[o].SetGene(j, val);
                            }
                            vertices[o].Evaluate(ref Problem);
                        }
                    }
                    iteration += problemDim;
                    SumVertices();
                }
            }
            else
                iteration--;
        }
        return iteration;
    }
}
