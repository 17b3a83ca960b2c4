using SiMoPoly;

/// <summary>
/// One segment or blend polynomial (PolynomialCurve) under the names its callers use: the
/// program's short and Path3DForm_Events.cs names, CurveBounds' names and the library's own.
/// </summary>
public interface IDataSource
{
    void A(PolyGrades a);
    PolyGrades A();
    void A(bool a);
    void B(double a);
    void b(double a);
    void C(double a);
    void c(double a);
    void D(double a);
    void d(double a);
    void InterpolationType(PolyGrades a);
    PolyGrades InterpolationType();
    void Enforce_Slope(bool a);
    void StartVelocity(double a);
    void EndVelocity(double a);
    void StartAcceleration(double a);
    void EndAcceleration(double a);
    void StartJerk(double a);
    void EndJerk(double a);

    double[] Vector();
    void LoadVector(double[] a);
    bool BuildStack();
    void ScaleFlag(bool a);
    bool FindExtremum();
    double MinimumValue();
    double MaximumValue();
    double Bias();
    double Limit();
    double Scalar();
    void LoadScalar(double a);
    string Name();
    void LoadName(string a);

    void ScaleFactor(double a);
    bool BuildCoefficients();
    bool ComputeDerivativeRanges();
    double Depth();
    double Area();
    void Ratio(double a);
    double ElapsedTime();
    double TotalValue();
    double PeakValue();
    double MeanValue();
}
