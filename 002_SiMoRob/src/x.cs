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
    void ActiveCount(int a);
    void Threshold(double a);
    void Values(double[] a);
    void Mode(byte a);
    void EscribirVarInt(byte a);
    void Push(byte a);
    void Label(string a);
    void EscribirVarInt(int a);
    void EscribirVarInt(double a);
}

public interface IJacobianSolver
{
    /// <summary>
    /// Overloads share one name and are told apart only by signature, so an argument change can
    /// silently select another overload.
    /// </summary>
    int Solve(int a, ref double[,] b, int c, ref double[,] d);
    int Solve(int a, ref double[,] b, int c, int d, int e, int f, ref double[] g);
    string Solve();
    void Solve(string a);
}

public interface IDriver : IDisposable
{
    void Status(byte a);
    void ActiveCount(int a);
    void MinimumCount(int a);
    void PrimaryFlag(byte a);
    void Select(byte a);
    void Reset(byte a);
    void Name(string a);
    void Objective(DriverAction a);
}

public interface IAdvancedDriver : IDriver, IDisposable
{
    void PopulationSize(int a);
    void MaxIterations(int a);
    void CrossoverRate(double a);
    void MutationRate(double a);
    double GetGain();
    void SetGain(double a);
    /// <summary>
    /// Many outputs come back through ref bytes and an int, and parameters are reported through the
    /// given sink.
    /// </summary>
    int RunWithParameters(ref byte a, ref int b, double[] c, double[] d, double[] e, double[] f, byte[] g, byte[] h, double[] i, byte[] j, ref byte k, ref byte l, ref byte m, ValueFactory n, int o, int p, double q, double r, IParameterSink s);
    int RunAdaptive(ref byte a, ref int b, double[] c, double[] d, double[] e, double[] f, byte[] g, byte[] h, double[] i, byte[] j, ref byte k, ref byte l, ref byte m, ValueFactory n, int o, int p, double q, double r, IParameterSink s);
}

public interface IParameterSink
{
    void Set(int a);
    void Set(byte a);
    void Set(double a);
    void Adjust(byte a);
    void Adjust(double a);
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

public interface IFullDriver : IDriver, IDisposable
{
    void Configure(int a);
    void Configure(SearchMode a);
    int Configure(ref byte a, ref int b, double[] c, double[] d, double[] e, double[] f, byte[] g, byte[] h, double[] i, byte[] j, ref byte k, ref byte l, ref byte m, Sampler n, SearchMode o, int p);
    void Configure(string a);
}

public delegate double Sampler();
/// <summary>
/// DriverAction computes a score from the driver passed to it.
/// </summary>
public delegate double DriverAction(IDriver p);
