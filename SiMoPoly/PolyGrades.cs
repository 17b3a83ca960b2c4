namespace SiMoPoly
{
    /// <summary>
    /// Grade of a segment or blend polynomial. A polynomial
    /// grade's value is its degree (the smoothing-grade combo gives 2 * index + 1, and
    /// PolynomialCurve.ComputeValueRange relies on it); the nine motion laws follow, so that every
    /// entry of the 15-entry combo is a grade.
    /// </summary>
    public enum PolyGrades
    {
        Linear = 1,
        Cubic = 3,
        Quintic = 5,
        Septic = 7,
        Nonic = 9,
        Undecic = 11,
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
