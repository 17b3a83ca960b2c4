using SiMoPoly;

/// <summary>
/// The 1D spline under the library's names, as CurveBounds (one per axis) and PolynomialCurve
/// (its motion law) call it, plus the normalised move that the program keeps as NormMove.
/// </summary>
public interface IIntegrator : ISpline1D
{
    void Step(int a);
    void Step(SplineTypes a);
    void Step(double a);
    void Rate(double a);
    void Advance(double a);
    void Mass(double a);
    int Status();
    double[] StepValues();
    double[] AdvanceValues();
    double[] GravityValues();
    IDataSource[] StepSegments();
    IDataSource[] AdvanceSegments();

    // Motion law: Phase and Acceleration are the start and stop ramp fractions.
    void Step(SolverMethod a);
    double Velocity();
    void Phase(double a);
    double Temperature();
    void Acceleration(double a);
    void Integrate(double x, ref double[] state);
    int Integrate(int n, ref double[] x, ref int[] order, ref double[] target, ref double[] coef);

    // Normalised move: move type and the velocity and acceleration limits of the bounded move.
    void Step(MovementTypes a);
    void e(double a);
    void F(double a);
}
