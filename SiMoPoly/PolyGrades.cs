namespace SiMoPoly
{
    /// <summary>
    /// Grade of a segment or blend polynomial; the library calls it CurveOrder. A polynomial
    /// grade's value is its degree (the smoothing-grade combo gives 2 * index + 1, and
    /// PolynomialCurve.ComputeValueRange relies on it); the nine motion laws follow, so that every
    /// entry of the 15-entry combo is a grade.
    /// </summary>
    public enum PolyGrades
    {
        Linear = 1,
        Cubic = 3,
        Quintic = 5,
        PolyGrade_5 = Quintic,
        Septic = 7,
        PQ7 = Septic,
        Four = Septic,
        Nonic = 9,
        PQ9 = Nonic,
        Five = Nonic,
        Undecic = 11,
        PQ11 = Undecic,
        Six = Undecic,
        MotionLaw1 = 13,
        MotionLaw2 = 15,
        MotionLaw3 = 17,
        MotionLaw4 = 19,
        MotionLaw5 = 21,
        MotionLaw6 = 23,
        MotionLaw7 = 25,
        MotionLaw8 = 27,
        MotionLaw9 = 29,
    }
}
