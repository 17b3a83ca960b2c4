using System;

/// <summary>
/// Maps an integer selector and two strings to a resolved string.
/// </summary>
public interface IKeyResolver
{
    string Resolve(int a, string b, string c);
}

/// <summary>
/// Writer for counts, thresholds, value arrays, mode bytes and labels. Callers own it and must
/// dispose it.
/// </summary>
public interface IBinaryWriter : IDisposable
{
    int ActiveCount { get; set; }
    double Threshold { get; set; }
    double[] Values { get; set; }
    byte Mode { get; set; }
    byte Abort { get; set; }
    byte Push { get; set; }
    string Label { get; set; }
    int GroupSize { get; set; }
    double RatioLimit { get; set; }
    // The runners start a run and read its score under these names (BestOfRunner) and as
    // Optimize and Score (SolverPool, whose ISolver is this interface).
    double IsRunning();
    double __ne0c45f6d6f16af666d24adab();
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
/// The optimizer as the program and its target functions see it; the library files call it IDriver.
/// </summary>
public partial interface IParameterOptimization : IDisposable
{
    byte Status { get; set; }
    int ActiveCount { get; set; }
    int MinimumCount { get; set; }
    byte PrimaryFlag { get; set; }
    byte Select { get; set; }
    byte Reset { get; set; }
    string Name { get; set; }
    TargetFunctionCall Objective { get; set; }
    // The runners start a run under the name each class gives it.
    int Run();
    int Optimize();
}
}

namespace SiMoPO.GA
{
/// <summary>
/// The genetic algorithm; the library files call it IAdvancedDriver.
/// </summary>
public partial interface IGeneticAlgorithm : IParameterOptimization, IDisposable
{
    int PopulationSize { get; set; }
    int MaxIterations { get; set; }
    double CrossoverRate { get; set; }
    double MutationRate { get; set; }
    double GetGain();
    void SetGain(double a);
    /// <summary>
    /// Many outputs come back through ref bytes and an int, and parameters are reported through the
    /// given sink.
    /// </summary>
    int RunWithParameters(ref byte a, ref int b, double[] c, double[] d, double[] e, double[] f, byte[] g, byte[] h, double[] i, byte[] j, ref byte k, ref byte l, ref byte m, ValueFactory n, int o, int p, double q, double r, IParameterSink s);
    int RunAdaptive(ref byte a, ref int b, double[] c, double[] d, double[] e, double[] f, byte[] g, byte[] h, double[] i, byte[] j, ref byte k, ref byte l, ref byte m, ValueFactory n, int o, int p, double q, double r, IParameterSink s);
}
}

public partial interface IParameterSink
{
    int Index { get; set; }
    byte Flag { get; set; }
    double Time { get; set; }
    byte Status { get; set; }
    double Value { get; set; }
}

/// <summary>
/// Plain value record; copies are independent because it is a struct.
/// </summary>
internal struct SampleRecord
{
    public int Index;
    public byte Flag;
    public double Time;
    public byte Status;
    public double Value;
}

public delegate double ValueFactory();

namespace SiMoPO.HC
{
/// <summary>
/// The hill climbing; the library files call it IFullDriver.
/// </summary>
public partial interface IHillClimbing : IParameterOptimization, IDisposable
{
    int RestartCount { get; set; }
    SearchTypes Mode { get; set; }
    int Optimize(ref byte a, ref int b, double[] c, double[] d, double[] e, double[] f, byte[] g, byte[] h, double[] i, byte[] j, ref byte k, ref byte l, ref byte m, Sampler n, SearchTypes o, int p);
    string HardwareName { get; set; }
}
}

public delegate double Sampler();
namespace SiMoPO
{
/// <summary>
/// A target function computes a score from the optimizer passed to it; the library files call it
/// DriverAction.
/// </summary>
public delegate double TargetFunctionCall(IParameterOptimization p);
}
