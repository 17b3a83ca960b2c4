using System;

/// <summary>
/// Creates alternative individuals.
/// </summary>
public sealed class AltIndividualFactory {
    /// <summary>
    /// Create a new alternative individual.
    /// </summary>
    /// <returns>A new alternative individual.</returns>
    public static IIndexedStore CreateAltIndividual() {
        return new CurveBounds();
    }

    /// <summary>
    /// Create an array of alternative individuals.  At least one individual is always created.
    /// </summary>
    /// <param name="count">The number of individuals to return.</param>
    /// <returns>An array of new alternative individuals.</returns>
    public static IIndexedStore[] CreateAltIndividuals(int count) {
        // Zero or negative counts are raised to one, so callers always get a non-empty array.
        count = Math.Max(1, count);
        IIndexedStore[] rng = new IIndexedStore[count];
        // Each slot gets its own new instance, so changes to one element never affect another.
        for (int i = 0; i < rng.Length; i++) { rng[i] = new CurveBounds(); }
        return rng;
    }
}
