namespace SiMoPoly
{
    /// <summary>
    /// A 1D spline as the program calls it: value over a knot parameter. Points, knots, smoothing
    /// distances and polynomials are 1-based (index 0 and n + 1 hold the extra end knots). Two
    /// name sets: the short names of most program files and the descriptive names of
    /// Path3DForm_Events.cs. A boundary value of 1e30 or more means unset.
    /// </summary>
    public interface ISpline1D
    {
        // Point count n.
        void A(int a);
        int A();
        void CountX(int a);
        int CountX();

        void A(SplineTypes a);
        SplineTypes a();
        void InterpolationType(SplineTypes a);
        SplineTypes InterpolationType();

        // Boundary values: setters A/a slope, B/b second and C/c third derivative at start/end;
        // getters C/c slope, D/d second and E/e third derivative at start/end.
        void A(double a);
        void a(double a);
        void B(double a);
        void b(double a);
        void C(double a);
        void c(double a);
        void StartDerivative(double a);
        void EndDerivative(double a);
        void StartSecondDerivative(double a);
        void EndSecondDerivative(double a);
        double C();
        double D();
        double E();
        double c();
        double d();
        double e();

        // End mode: true uses the spline's own boundary values (wrapping round when the first and
        // last smoothing distances are equal), false the extra knots 0 and n + 1.
        void A(bool a);

        double[] B();
        double[] b();
        double[] N();
        IDataSource[] n();
        IDataSource[] F();
        IDataSource[] f();
        double[] Base();
        double[] Values();
        double[] SmoothingDistance();
        IDataSource[] polynomial();

        int Calculate();

        // Evaluation at x: the x evaluated, value, first, second and third derivative.
        void D(double a);
        double g();
        double H();
        double h();
        double I();
        double i();
        void Evaluate(double a);
        double Value();
        double FirstDerivative();
        double SecondDerivative();

        // Second-derivative bounds per segment, index 0 the overall ones.
        bool EvaluateExtrema();
        int G();
        double[] L();
        double[] K();
        double[] l();
        double[] k();

        string v();
        string LicenseKey();
    }
}
