using System;

/// <summary>
/// The gene values of a single candidate solution, optionally divided into blocks.
/// </summary>
[System.Reflection.DefaultMember("Item")]
public sealed class Genome {
    /// <summary>
    /// Gene values.
    /// </summary>
    private double[] genes;

    /// <summary>
    /// Number of blocks.
    /// </summary>
    private int blockCount;

    /// <summary>
    /// Remaining distance in each block.
    /// </summary>
    private double[] blockRemaining;

    /// <summary>
    /// Scaled local density of each block.
    /// </summary>
    private double[] blockDensity;

    /// <summary>
    /// Subscript of the last gene in each block.
    /// </summary>
    private int[] blockEnd;

    /// <summary>
    /// Initializes a new genome with random values within the range of each variable.
    /// </summary>
    /// <param name="problem">The optimization problem.</param>
    public Genome(ref OptimizationProblem problem) {
        genes = new double[problem.VariableCount];

        // Block arrays exist only for the PD encoding; block methods on other genomes hit null
        // arrays. Sizing by VariableCount covers the worst case of one gene per block.
        if (problem.Mutation == MutationKind.Permutation) {
            blockCount = problem.VariableCount;
            blockRemaining = new double[problem.VariableCount];
            blockDensity = new double[problem.VariableCount];
            blockEnd = new int[problem.VariableCount];
        }

        for (int i = 0; i < problem.VariableCount; i++) {
            genes[i] = problem.Random.NextRange(problem.VariableRanges[i, 0], problem.VariableRanges[i, 1]);
            if (problem.VariableKinds[i] == VariableKind.Integer) {
                // Rounds half up, negative values too.
                genes[i] = Math.Floor(genes[i] + 0.5);
            }
        }
    }

    /// <summary>
    /// Initializes a new genome with the gene values of another genome.
    /// </summary>
    /// <param name="problem">The optimization problem.</param>
    /// <param name="x">The genome to copy.</param>
    public Genome(ref OptimizationProblem problem, Genome x) {
        // Block data is copied with the genes, so the copy can be partitioned and copied into.
        genes = new double[problem.VariableCount];
        for (int i = 0; i < problem.VariableCount; i++) { genes[i] = x.GetGene(i); }
        if (problem.Mutation == MutationKind.Permutation) {
            blockCount = x.blockCount;
            blockRemaining = (double[])x.blockRemaining.Clone();
            blockDensity = (double[])x.blockDensity.Clone();
            blockEnd = (int[])x.blockEnd.Clone();
        }
    }

    /// <summary>
    /// Assign a value to a given gene.
    /// </summary>
    /// <param name="index">The index of the gene to which a value is assigned.</param>
    /// <param name="value">The new value to assign to the gene.</param>
    public void SetGene(int index, double value) {
        genes[index] = value;
    }

    /// <summary>
    /// Return the value of a given gene.
    /// </summary>
    /// <param name="index">The index of the gene.</param>
    /// <returns>The value of the gene.</returns>
    public double GetGene(int index) {
        return genes[index];
    }

    /// <summary>
    /// Has no effect.
    /// </summary>
    /// <param name="index">The index of the block.</param>
    /// <param name="value">The value.</param>
    public void SetBlockRemaining(int index, double value) {
    }

    /// <summary>
    /// Return the number of blocks.
    /// </summary>
    /// <returns>The number of blocks.</returns>
    public int GetBlockCount() {
        return blockCount;
    }

    /// <summary>
    /// Return the remaining distance for a given block.
    /// </summary>
    /// <param name="index">The index of the block.</param>
    /// <returns>The remaining distance of the block.</returns>
    public double GetBlockRemaining(int index) {
        return blockRemaining[index];
    }

    /// <summary>
    /// Return the subscript of the last gene in a block.
    /// </summary>
    /// <param name="index">The index of the block.</param>
    /// <returns>The subscript of the last gene in the block.</returns>
    public int GetBlockEnd(int index) {
        return blockEnd[index];
    }

    /// <summary>
    /// Replace the value of one randomly chosen gene with a random value in its range.
    /// </summary>
    /// <param name="problem">The optimization problem.</param>
    /// <param name="flags">A flag for each dimension of the decision space.</param>
    public void MutateOneGene(ref OptimizationProblem problem, int[] flags) {
        // The argument order matches the bounds-based call, so the index is expected to fall in 0
        // to VariableCount - 1.
        int i = problem.Random.NextInt(0, problem.VariableCount);

        // && binds tighter than ||, so a gene is eligible when the mode is Continuous, or when the
        // mode is None and its flag is zero.
        if (problem.ObjectiveMode == ObjectiveKind.Single && flags[i] == 0 || problem.ObjectiveMode == ObjectiveKind.Multi) {
            if (problem.Random.NextBernoulli(problem.MutationRate)) {
                genes[i] = problem.Random.NextRange(problem.VariableRanges[i, 0], problem.VariableRanges[i, 1]);
                if (problem.VariableKinds[i] == VariableKind.Integer) {
                    genes[i] = Math.Floor(genes[i] + 0.5);
                }
            }
        }
    }

    /// <summary>
    /// Shift values by a random step and keep them within their range.
    /// </summary>
    /// <param name="problem">The optimization problem.</param>
    /// <param name="flags">A flag for each dimension of the decision space.</param>
    public void PerturbGenes(ref OptimizationProblem problem, int[] flags) {
        for (int i = 0; i < problem.VariableCount; i++) {
            if (problem.ObjectiveMode == ObjectiveKind.Single && flags[i] == 0 || problem.ObjectiveMode == ObjectiveKind.Multi) {
                if (problem.Random.NextBernoulli(problem.MutationRate)) {
                    // The step is scaled per gene by MutationParameters[i], so MutationParameters needs one entry per
                    // variable here, unlike the polynomial methods.
                    genes[i] += problem.MutationParameters[i] * problem.Random.NextRange(-1.0, 1.0);
                    // Rounding happens before clamping, so an integer gene still ends up inside
                    // its bounds.
                    if (problem.VariableKinds[i] == VariableKind.Integer) {
                        genes[i] = Math.Floor(genes[i] + 0.5);
                    }
                    if (genes[i] > problem.VariableRanges[i, 1]) {
                        genes[i] = problem.VariableRanges[i, 1];
                    }
                    if (genes[i] < problem.VariableRanges[i, 0]) {
                        genes[i] = problem.VariableRanges[i, 0];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mutate values using a polynomial distribution within their range.
    /// </summary>
    /// <param name="problem">The optimization problem.</param>
    /// <param name="flags">A flag for each dimension of the decision space.</param>
    public void PolynomialMutateGenes(ref OptimizationProblem problem, int[] flags) {
        int i;
        double u, v, r1, r2, delta, x;
        int mu;

        // With no cache the distribution index defaults to 20; otherwise MutationParameters[0] is truncated to
        // an int.
        if (problem.MutationParameters == null) { mu = 20; }
        else { mu = (int)problem.MutationParameters[0]; }

        for (i = 0; i < problem.VariableCount; i++) {
            if (problem.ObjectiveMode == ObjectiveKind.Single && flags[i] == 0 || problem.ObjectiveMode == ObjectiveKind.Multi) {
                if (problem.Random.NextBernoulli(problem.MutationRate)) {
                    /*
						u and v are the lower and upper bounds of the variable.
						*/
                    u = problem.VariableRanges[i, 0];
                    v = problem.VariableRanges[i, 1];

                    // A gene at or below its lower bound is redrawn uniformly instead of mutated.
                    if (genes[i] > u) {
                        /*
							Compute delta (using u or v, whichever is closest) to calculate
							a new x value.  First solve for r1 or r2 and than from there,
							compute delta.
							*/
                        if (genes[i] - u < v - genes[i]) {
                            // If u equals v this divides by zero; the gene is only reached when it
                            // lies above u.
                            r1 = (genes[i] - u) / (v - u);
                            r2 = problem.Random.NextUniform();
                            // r2 at or below 0.5 gives a negative delta and moves the gene down;
                            // above 0.5 it moves up. A larger mu keeps delta closer to zero.
                            if (r2 <= 0.5) {
                                x = 2.0 * r2 + (1.0 - 2.0 * r2) * Math.Pow(1.0 - r1, mu + 1.0);
                                delta = Math.Pow(x, 1.0 / (mu + 1.0)) - 1.0;
                            } else {
                                x = 2.0 * (1.0 - r2) + 2.0 * (r2 - 0.5) * Math.Pow(1.0 - r1, mu + 1.0);
                                delta = 1.0 - Math.Pow(x, 1.0 / (mu + 1.0));
                            }
                        } else {
                            r1 = (v - genes[i]) / (v - u);
                            r2 = problem.Random.NextUniform();
                            if (r2 <= 0.5) {
                                x = 2.0 * r2 + (1.0 - 2.0 * r2) * Math.Pow(1.0 - r1, mu + 1.0);
                                delta = Math.Pow(x, 1.0 / (mu + 1.0)) - 1.0;
                            } else {
                                x = 2.0 * (1.0 - r2) + 2.0 * (r2 - 0.5) * Math.Pow(1.0 - r1, mu + 1.0);
                                delta = 1.0 - Math.Pow(x, 1.0 / (mu + 1.0));
                            }
                        }
                        genes[i] = genes[i] + delta * (v - u);
                    } else {
                        genes[i] = problem.Random.NextRange(u, v);
                    }
                    if (problem.VariableKinds[i] == VariableKind.Integer) {
                        genes[i] = Math.Floor(genes[i] + 0.5);
                    }
                    // The clamps catch overshoot from delta and from integer rounding.
                    if (genes[i] > problem.VariableRanges[i, 1]) {
                        genes[i] = problem.VariableRanges[i, 1];
                    }
                    if (genes[i] < problem.VariableRanges[i, 0]) {
                        genes[i] = problem.VariableRanges[i, 0];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mutate a single gene using a polynomial distribution taking into account its range.
    /// </summary>
    /// <param name="problem">The optimization problem.</param>
    /// <param name="f">The index of the gene.</param>
    public void PolynomialMutateGene(ref OptimizationProblem problem, int f) {
        double u, v, r1, r2, delta, x;

        // Unlike PolynomialMutateGenes there is no default here, so MutationParameters must be set before
        // calling.
        int mu = (int)problem.MutationParameters[0];
        u = problem.VariableRanges[f, 0];
        v = problem.VariableRanges[f, 1];

        if (genes[f] > u) {
            /*
				Compute delta (using u or v, whichever is closest) to calculate
				a new x value.  First solve for r1 or r2 and than from there,
				compute delta.
				*/
            if (genes[f] - u < v - genes[f]) {
                r1 = (genes[f] - u) / (v - u);
                r2 = problem.Random.NextUniform();
                if (r2 <= 0.5) {
                    x = 2.0 * r2 + (1.0 - 2.0 * r2) * Math.Pow(1.0 - r1, mu + 1.0);
                    delta = Math.Pow(x, 1.0 / (mu + 1.0)) - 1.0;
                } else {
                    x = 2.0 * (1.0 - r2) + 2.0 * (r2 - 0.5) * Math.Pow(1.0 - r1, mu + 1.0);
                    delta = 1.0 - Math.Pow(x, 1.0 / (mu + 1.0));
                }
            } else {
                r1 = (v - genes[f]) / (v - u);
                r2 = problem.Random.NextUniform();
                if (r2 <= 0.5) {
                    x = 2.0 * r2 + (1.0 - 2.0 * r2) * Math.Pow(1.0 - r1, mu + 1.0);
                    delta = Math.Pow(x, 1.0 / (mu + 1.0)) - 1.0;
                } else {
                    x = 2.0 * (1.0 - r2) + 2.0 * (r2 - 0.5) * Math.Pow(1.0 - r1, mu + 1.0);
                    delta = 1.0 - Math.Pow(x, 1.0 / (mu + 1.0));
                }
            }
            genes[f] = genes[f] + delta * (v - u);
        } else {
            genes[f] = problem.Random.NextRange(u, v);
        }

        if (problem.VariableKinds[f] == VariableKind.Integer) {
            genes[f] = Math.Floor(genes[f] + 0.5);
        }

        // An out-of-range result is redrawn uniformly rather than clamped to the nearest bound.
        if (genes[f] > v || genes[f] < u) { genes[f] = problem.Random.NextRange(u, v); }
    }

    /// <summary>
    /// Swap a random gene with genes from blocks chosen by density probability.
    /// </summary>
    /// <param name="problem">The optimization problem.</param>
    public void SwapBlockGenes(ref OptimizationProblem problem) {
        int i, j, k, l, x, y;
        double temp, temp2, h = 0.0;

        // The draw is truncated, so i lies in 0 to VariableCount - 1 as long as the upper bound is
        // exclusive.
        i = (int)problem.Random.NextRange(0.0, (double)problem.VariableCount); // Random subscript from swap dimension.

        temp = problem.Random.NextRange(0.0, 1.0);     // Random probability to choose first block.
        temp2 = problem.Random.NextRange(0.0, 1.0);    // Random probability to choose second block.
        // blockCount works as a "not chosen" marker for j and k.
        j = blockCount;
        k = blockCount;

        // Densities are normalised to sum to one, so the running sum h finds the block whose
        // cumulative weight first reaches each random draw. Blocks with zero density are never
        // chosen.
        for (l = 0; l < blockCount; l++) {
            if (blockDensity[l] != 0.0) {
                h += blockDensity[l];
                if (j == blockCount && h >= temp) {
                    j = l;
                    // The loop stops as soon as both blocks are chosen; j and k may be the same
                    // block.
                    if (k < blockCount) { break; }
                }
                if (k == blockCount && h >= temp2) {
                    k = l;
                    if (j < blockCount) { break; }
                }
            }
        }

        // If the draw exceeds the total weight, for example when every density is zero, no swap
        // takes place.
        if (j < blockCount) {
            if (j != 0) {
                // The gene subscript runs from the first gene of block j through its last gene,
                // blockEnd[j].
                x = (int)problem.Random.NextRange(blockEnd[j - 1] + 1, blockEnd[j] + 1.0);
            } else {
                x = (int)problem.Random.NextRange(0.0, blockEnd[0] + 1.0);
            }
            temp = genes[i];
            genes[i] = genes[x];
            genes[x] = temp;
        }

        if (k < blockCount) {
            if (k != 0) {
                y = (int)problem.Random.NextRange(blockEnd[k - 1] + 1, blockEnd[k] + 1.0);
            } else {
                y = (int)problem.Random.NextRange(0.0, blockEnd[0] + 1.0);
            }
            // The second swap uses genes[i] as already changed by the first swap, so three genes
            // can rotate.
            temp = genes[i];
            genes[i] = genes[y];
            genes[y] = temp;
        }
    }

    /// <summary>
    /// Divide the genes into blocks, compute local density in each block, and return global average.
    /// </summary>
    /// <param name="problem">The optimization problem.</param>
    /// <returns>A density factor.</returns>
    public double PartitionIntoBlocks(ref OptimizationProblem problem) {
        double d = 0.0;
        double delta = 0.0;
        double m;
        int j, i = 0;

        for (j = 0; j < problem.VariableCount; j++) {
            delta = d;
            d += genes[j];
            // Genes are summed in order until the total passes BlockCapacity. The gene that
            // overflows is handed to the next block, which is why j is stepped back before
            // blockEnd is recorded.
            if (d > problem.BlockCapacity) {
                // After j-- the loop's j++ starts the next block at the gene that overflowed. A
                // single gene larger than BlockCapacity has no block to go back to: it forms one
                // by itself, over-full by its excess.
                if (delta != 0.0) {
                    j--;
                } else {
                    delta = d;
                }
                blockEnd[i] = j;
                // blockRemaining is the unused capacity. With BlockCapacity = 10 and genes 4, 5,
                // 3, the first block holds 4 and 5, ends at index 1 and has 10 - 9 = 1 remaining.
                blockRemaining[i] = problem.BlockCapacity - delta;
                i++;
                d = 0.0;
            }
        }

        // Any leftover partial sum forms a final block that ends at the last gene.
        if (d != 0.0) {
            blockEnd[i] = problem.VariableCount - 1;
            blockRemaining[i] = problem.BlockCapacity - d;   // Remaining distance in last block.
            i++;
        }

        blockCount = i;
        m = 0.0;
        d = 0.0;

        for (i = 0; i < blockCount; i++) {
            if (blockRemaining[i] > 0.0) {
                // Blocks with no remaining capacity add nothing to m and get zero density, so they
                // cannot be chosen for a swap.
                m += Math.Sqrt(blockRemaining[i] / problem.BlockCapacity) + 1.0 / blockCount;
                // Less remaining capacity gives a higher density: 1 remaining gives 1, and 4
                // remaining gives 0.5, before normalisation.
                blockDensity[i] = Math.Sqrt(1.0 / blockRemaining[i]);
                d += blockDensity[i];
            } else {
                blockDensity[i] = 0.0;
            }
        }

        // Divides by blockCount + 1 rather than blockCount, so an empty partition returns 0
        // instead of dividing by zero.
        m /= blockCount + 1.0;

        if (d != 0.0) {
            for (i = 0; i < blockCount; i++) {
                blockDensity[i] /= d;
            }
        }

        return m;
    }

    public Genome CopyFrom(ref OptimizationProblem problem, Genome f) {
        int i;

        for (i = 0; i < problem.VariableCount; i++) { genes[i] = f.genes[i]; }

        // Block data is copied only for the PD encoding; this genome must have its block arrays
        // allocated, as both constructors do for it.
        if (problem.Mutation == MutationKind.Permutation) {
            blockCount = f.blockCount;
            for (i = 0; i < blockCount; i++) {
                blockRemaining[i] = f.blockRemaining[i];
                blockDensity[i] = f.blockDensity[i];
                blockEnd[i] = f.blockEnd[i];
            }
        }

        // Returns this so calls can be chained.
        return this;
    }
}
