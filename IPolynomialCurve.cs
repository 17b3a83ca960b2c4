using SiMoPoly;

/// <summary>
/// One segment or blend polynomial (PolynomialCurve): its grade, end conditions, coefficients
/// and the state at a position.
/// </summary>
public interface IPolynomialCurve
{
    void Grade(PolyGrades a);
    PolyGrades Grade();
    void ConstrainPeak(bool a);
    void StartVelocity(double a);
    void EndVelocity(double a);
    void StartAcceleration(double a);
    void EndAcceleration(double a);
    void StartJerk(double a);
    void EndJerk(double a);

    double[] Coefficients();
    void Coefficients(double[] a);
    bool ComputeStateAtPoint();
    void AutoUpdate(bool a);
    bool ComputeValueRange();
    double MinimumValue();
    double MaximumValue();
    double StartAcceleration();
    double EndAcceleration();
    double Span();
    void Span(double a);
    string Name();
    /// <summary>
    /// SetLicenseKey passes the curve license key through LoadName on a spline's first segment, so
    /// this carries a key and not only a label.
    /// </summary>
    void LoadName(string a);

    void Rise(double a);
    bool BuildCoefficients();
    bool ComputeDerivativeRanges();
    double MinAcceleration();
    double MaxAcceleration();
    void Position(double a);
    double Value();
    double Velocity();
    double Acceleration();
    double Jerk();
}
