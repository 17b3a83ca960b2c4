using System;

/// <summary>
/// Maps an integer selector and two strings to a resolved string.
/// </summary>
public interface IKeyResolver
{
    string Resolve(int a, string b, string c);
}

/// <summary>
/// Groups the first ActiveCount item sizes of Values into bins of BinCapacity; Optimize runs the
/// packing and Score is its result. Callers own it and must dispose it.
/// </summary>
public interface IBinPacker : IDisposable
{
    int ActiveCount { get; set; }
    double BinCapacity { get; set; }
    double[] Values { get; set; }
    byte FinishRequest { get; set; }
    byte StopRequest { get; set; }
    byte PauseRequest { get; set; }
    string Label { get; set; }
    int GroupSize { get; set; }
    double RatioLimit { get; set; }
    double Optimize();
    double Score { get; }
}

/// <summary>
/// Gauss-Jordan inversion and the simplex method; Solve() and Solve(string) read and set the
/// solver's label.
/// </summary>
public interface ILinearSolver
{
    int Invert(int a, ref double[,] b, int c, ref double[,] d);
    int Simplex(int a, ref double[,] b, int c, int d, int e, int f, ref double[] g);
    string Solve();
    void Solve(string a);
}

namespace SiMoPO
{
/// <summary>
/// The optimizer as the program and its target functions see it.
/// </summary>
public partial interface IParameterOptimization : IDisposable
{
    byte Maximize { get; set; }
    int ActiveCount { get; set; }
    int WorkerIndex { get; set; }
    byte RejectStart { get; set; }
    byte StopRequest { get; set; }
    byte PauseRequest { get; set; }
    string Name { get; set; }
    TargetFunctionCall Objective { get; set; }
    /// <summary>The start point in, the candidate during a call, the best point after a run.</summary>
    double[] Values { get; }
    double[] LowerBounds { get; }
    double[] UpperBounds { get; }
    double[] Steps { get; }
    /// <summary>The best point of the last run.</summary>
    double[] BestValues { get; }
    int Run();
}
}

namespace SiMoPO.GA
{
/// <summary>
/// The genetic algorithm.
/// </summary>
public interface IGeneticAlgorithm : IParameterOptimization, IDisposable
{
    int PopulationSize { get; set; }
    int MaxIterations { get; set; }
    double CrossoverRate { get; set; }
    double MutationRate { get; set; }
    /// <summary>The auxiliary-operator settings.</summary>
    IParameterSink Parameters { get; }
    double GetRandomShare();
    void SetRandomShare(double a);
    /// <summary>
    /// Many outputs come back through ref bytes and an int, and parameters are reported through the
    /// given sink.
    /// </summary>
    int RunWithParameters(ref byte a, ref int b, double[] c, double[] d, double[] e, double[] f, byte[] g, byte[] h, double[] i, byte[] j, ref byte k, ref byte l, ref byte m, ValueFactory n, int o, int p, double q, double r, IParameterSink s);
    int RunAdaptive(ref byte a, ref int b, double[] c, double[] d, double[] e, double[] f, byte[] g, byte[] h, double[] i, byte[] j, ref byte k, ref byte l, ref byte m, ValueFactory n, int o, int p, double q, double r, IParameterSink s);
}
}

/// <summary>
/// The auxiliary operators of the genetic algorithm: the generations between their runs, and
/// Migration and Restart, each switched on by a nonzero byte, with their thresholds.
/// </summary>
public interface IParameterSink
{
    int AuxiliaryInterval { get; set; }
    byte Migration { get; set; }
    double MigrationThreshold { get; set; }
    byte Restart { get; set; }
    double RestartThreshold { get; set; }
}

/// <summary>
/// Plain value record; copies are independent because it is a struct.
/// </summary>
internal struct SampleRecord
{
    public int AuxiliaryInterval;
    public byte Migration;
    public double MigrationThreshold;
    public byte Restart;
    public double RestartThreshold;
}

public delegate double ValueFactory();

namespace SiMoPO.HC
{
/// <summary>
/// The hill climbing.
/// </summary>
public interface IHillClimbing : IParameterOptimization, IDisposable
{
    int RestartCount { get; set; }
    SearchTypes Mode { get; set; }
    /// <summary>Per parameter: divisions of the range that give the coarsest step.</summary>
    int[] StepDivisions { get; }
    /// <summary>Per parameter: number of step levels when StepDivisions is not positive.</summary>
    int[] StepLevels { get; }
    byte[] LogScaleFlags { get; }
    int Optimize(ref byte a, ref int b, double[] c, double[] d, double[] e, double[] f, byte[] g, byte[] h, double[] i, byte[] j, ref byte k, ref byte l, ref byte m, Sampler n, SearchTypes o, int p);
    string HardwareName { get; set; }
}
}

public delegate double Sampler();
namespace SiMoPO
{
/// <summary>
/// A target function computes a score from the optimizer passed to it.
/// </summary>
public delegate double TargetFunctionCall(IParameterOptimization p);
}
