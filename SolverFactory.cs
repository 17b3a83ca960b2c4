/// <summary>
/// Always returns at least one source. A count of 0 or below yields a single new curve, and each
/// element is a separate instance.
/// </summary>
public sealed class SolverFactory{public SolverFactory(){}public static IDataSource Create(){return new PolynomialCurve();}public static IDataSource[] CreateMany(int count){count=System.Math.Max(1,count);IDataSource[] result=new IDataSource[count];for(int i=0;i<result.Length;i++){result[i]=new PolynomialCurve();}return result;}}
