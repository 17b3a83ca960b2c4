using System;

/// <summary>
/// Creates individuals.
/// </summary>
public sealed class IndividualFactory {
    /// <summary>
    /// Create a new individual.
    /// </summary>
    /// <returns>A new individual.</returns>
    public static IIntegrator CreateIndividual() {
        return new Individual();
    }

    /// <summary>
    /// Create an array of individuals.  At least one individual is always created.
    /// </summary>
    /// <param name="count">The number of individuals to return.</param>
    /// <returns>An array of new individuals.</returns>
    public static IIntegrator[] CreateIndividuals(int count) {
        // Zero or negative counts are raised to one, so callers always get a non-empty array.
        count = Math.Max(1, count);
        IIntegrator[] rng = new IIntegrator[count];
        // Each slot holds a distinct new instance; none are shared.
        for (int i = 0; i < rng.Length; i++) { rng[i] = new Individual(); }
        return rng;
    }
}
