namespace SiMoPoly
{
    /// <summary>
    /// The five spline types of the 1D splines and the multi-axis path, in the order the
    /// spline-type combo lists them. No value is saved or cast, so the numbers only have to be
    /// distinct.
    /// </summary>
    public enum SplineTypes
    {
        /// <summary>
        /// Polygon through the points whose corners are blended by a polynomial over the
        /// smoothing distance of each point.
        /// </summary>
        Linear = 1,

        /// <summary>
        /// Interpolating cubic spline (C2) with end slopes, or natural ends where a slope is unset.
        /// </summary>
        Cubic = 2,

        /// <summary>
        /// Interpolating quartic spline (C3): end slopes and the start's second derivative.
        /// </summary>
        Quartic = 3,

        /// <summary>
        /// Interpolating quintic spline (C4): end slopes and second derivatives at both ends.
        /// </summary>
        Quintic = 4,

        /// <summary>
        /// Point to point: each interval is its own polynomial with the grade and the end
        /// velocity, acceleration and jerk set on it.
        /// </summary>
        PointToPoint = 5,
    }
}
