using SiMoPoly;

/// <summary>
/// The 1D spline as PathSpline (one per axis) and PolynomialCurve (its motion law) use it, plus
/// the normalised move that the program keeps as NormMove.
/// </summary>
public interface IMotionSpline : ISpline1D
{
    // Motion law: the start and stop ramps are fractions of [0, 1].
    void MotionLaw(MotionLaws a);
    double ConstantVelocity();
    void StartRamp(double a);
    double StartRamp();
    void StopRamp(double a);
    void EvaluateMotion(double x, ref double[] state);
    int FitPolynomial(int n, ref double[] x, ref int[] order, ref double[] target, ref double[] coef);

    // Normalised move: move type and the velocity and acceleration limits of the bounded move.
    void MoveType(MovementTypes a);
    void VelocityLimit(double a);
    void AccelerationLimit(double a);
}
