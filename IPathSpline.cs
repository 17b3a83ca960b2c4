using SiMoPoly;

/// <summary>
/// The multi-axis path (PathSpline). Points are 1-based; AxisSplines() holds one 1D spline per
/// axis.
/// </summary>
public interface IPathSpline
{
    void AxisCount(int a);
    int AxisCount();
    int PointCount();
    void PointCount(int a);
    void InterpolationType(SplineTypes a);
    SplineTypes InterpolationType();
    double[] StartTangent();
    double[] EndTangent();
    IMotionSpline[] AxisSplines();
    double[] SmoothingDistance();

    int Calculate();

    // Least and greatest length of the second-derivative vector per segment, index 0 the overall
    // ones.
    bool EvaluateExtrema();
    double[] MinCurvatures();
    double[] MaxCurvatures();
}
