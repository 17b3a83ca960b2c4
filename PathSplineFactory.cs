using System;

/// <summary>
/// Creates path splines.
/// </summary>
public sealed class PathSplineFactory {
    /// <summary>
    /// Create a new path spline.
    /// </summary>
    /// <returns>A new path spline.</returns>
    public static IPathSpline Create() {
        return new PathSpline();
    }

    /// <summary>
    /// Create an array of path splines.  At least one spline is always created.
    /// </summary>
    /// <param name="count">The number of splines to return.</param>
    /// <returns>An array of new path splines.</returns>
    public static IPathSpline[] CreateMany(int count) {
        // Zero or negative counts are raised to one, so callers always get a non-empty array.
        count = Math.Max(1, count);
        IPathSpline[] splines = new IPathSpline[count];
        // Each slot gets its own new instance, so changes to one element never affect another.
        for (int i = 0; i < splines.Length; i++) { splines[i] = new PathSpline(); }
        return splines;
    }
}
