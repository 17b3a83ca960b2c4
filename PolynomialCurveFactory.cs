/// <summary>
/// Always returns at least one source. A count of 0 or below yields a single new curve, and each
/// element is a separate instance.
/// </summary>
public sealed class PolynomialCurveFactory{public PolynomialCurveFactory(){}public static IPolynomialCurve Create(){return new PolynomialCurve();}public static IPolynomialCurve[] CreateMany(int count){count=System.Math.Max(1,count);IPolynomialCurve[] curves=new IPolynomialCurve[count];for(int i=0;i<curves.Length;i++){curves[i]=new PolynomialCurve();}return curves;}}
