using SiMoPoly;

/// <summary>
/// The multi-axis path (CurveBounds) as the program calls it, under its short names and the names
/// of Path3DForm_Events.cs. Points are 1-based; c() holds one 1D spline per axis.
/// </summary>
public interface IIndexedStore
{
    void Reset(int a);

    int a();
    void a(int a);
    int A();
    void A(SplineTypes a);
    SplineTypes B();
    double[] b();
    double[] C();
    IIntegrator[] c();
    double[] D();
    double[] d();
    double[] E();
    int Calculate();
    bool EvaluateExtrema();

    int CountX();
    void CountX(int a);
    int CountPoly();
    void InterpolationType(SplineTypes a);
    SplineTypes InterpolationType();
    double[] StartTangent();
    double[] EndTangent();
    IIntegrator[] polyX();
    double[] BestTriggerCost();
    double[] TriggerCost();
    double[] SmoothingDistance();
}
