namespace SiMoPoly
{
    /// <summary>
    /// A 1D spline: value over a knot parameter. Points, knots, smoothing distances and
    /// polynomials are 1-based (index 0 and n + 1 hold the extra end knots). A boundary value of
    /// 1e30 or more means unset.
    /// </summary>
    public interface ISpline1D
    {
        // Point count n.
        void PointCount(int a);
        int PointCount();

        void InterpolationType(SplineTypes a);
        SplineTypes InterpolationType();

        // Boundary values: first, second and third derivative at the start and the end.
        void StartDerivative(double a);
        void EndDerivative(double a);
        void StartSecondDerivative(double a);
        void EndSecondDerivative(double a);
        void StartThirdDerivative(double a);
        void EndThirdDerivative(double a);
        double StartDerivative();
        double StartSecondDerivative();
        double StartThirdDerivative();
        double EndDerivative();
        double EndSecondDerivative();
        double EndThirdDerivative();

        // End mode: true uses the spline's own boundary values (wrapping round when the first and
        // last smoothing distances are equal), false the extra knots 0 and n + 1.
        void UseOwnEnds(bool a);

        double[] Knots();
        double[] Values();
        double[] SmoothingDistance();
        // One blend polynomial per knot and one segment polynomial per interval.
        IPolynomialCurve[] Blends();
        IPolynomialCurve[] Segments();

        int Calculate();

        // Evaluation at x: the x evaluated, value, first, second and third derivative.
        void Evaluate(double a);
        double EvaluatedAt();
        double Value();
        double FirstDerivative();
        double SecondDerivative();
        double ThirdDerivative();

        // Second-derivative bounds per segment, index 0 the overall ones.
        bool EvaluateExtrema();
        int SegmentCount();
        double[] MinSecondDerivatives();
        double[] MaxSecondDerivatives();

        string v();
        string LicenseKey();
    }
}
