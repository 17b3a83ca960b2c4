namespace SiMoPoly
{
    /// <summary>
    /// The five spline types of the 1D splines and the multi-axis path; the library calls them
    /// AnalysisKind. The program's files spell the same five types differently (the spline-type
    /// combo lists them in this order), so every spelling is an alias of the type it stands for.
    /// No value is saved or cast, so the numbers only have to be distinct.
    /// </summary>
    public enum SplineTypes
    {
        /// <summary>
        /// Polygon through the points whose corners are blended by a polynomial over the
        /// smoothing distance of each point.
        /// </summary>
        WeightedQuintic = 1,
        C_POLY = WeightedQuintic,
        BSpline = WeightedQuintic,
        Linear = WeightedQuintic,
        LIN = WeightedQuintic,
        SplineTypes_Hermit = WeightedQuintic,
        CubicG2 = WeightedQuintic,
        OptimalHybrid3530 = WeightedQuintic,
        CSP_C2 = WeightedQuintic,

        /// <summary>
        /// Interpolating cubic spline (C2) with end slopes, or natural ends where a slope is unset.
        /// </summary>
        Cubic = 2,
        SIN_POLY = Cubic,
        ISpline = Cubic,
        UsrSpline = Cubic,
        PSPL = Cubic,
        SplineTypes_ParabolicRamp = Cubic,
        Hermite = Cubic,
        OptimalHybrid3550 = Cubic,
        SINGULARITY_COMPENSATION = Cubic,
        Hermite_a_Plus = Cubic,

        /// <summary>
        /// Interpolating quartic spline (C3): end slopes and the start's second derivative.
        /// </summary>
        Quartic = 3,
        TRI_POLY = Quartic,
        CSpline = Quartic,
        KSpline = Quartic,
        BLND = Quartic,
        Hermite_c1_Plus = Quartic,

        /// <summary>
        /// Interpolating quintic spline (C4): end slopes and second derivatives at both ends.
        /// </summary>
        Quintic = 4,
        SERVO_SOFT_POLY = Quintic,
        BezierSpline = Quintic,
        CLSpline = Quintic,
        SPL = Quintic,
        SplineTypes_Akima = Quintic,
        CubicC2 = Quintic,
        OptimalHybrid3510 = Quintic,
        CSP_QUINTIC = Quintic,
        Polygon = Quintic,

        /// <summary>
        /// Point to point: each interval is its own polynomial with the grade and the end
        /// velocity, acceleration and jerk set on it.
        /// </summary>
        None = 5,
        POINT_TO_POINT = None,
        Default = None,
    }
}
