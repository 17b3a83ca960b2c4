using System;

/// <summary>
/// Creates 1D splines.
/// </summary>
public sealed class Spline1DFactory {
    /// <summary>
    /// Create a new 1D spline.
    /// </summary>
    /// <returns>A new 1D spline.</returns>
    public static IMotionSpline Create() {
        return new Spline1D();
    }

    /// <summary>
    /// Create an array of 1D splines.  At least one spline is always created.
    /// </summary>
    /// <param name="count">The number of splines to return.</param>
    /// <returns>An array of new 1D splines.</returns>
    public static IMotionSpline[] CreateMany(int count) {
        // Zero or negative counts are raised to one, so callers always get a non-empty array.
        count = Math.Max(1, count);
        IMotionSpline[] splines = new IMotionSpline[count];
        // Each slot holds a distinct new instance; none are shared.
        for (int i = 0; i < splines.Length; i++) { splines[i] = new Spline1D(); }
        return splines;
    }
}
