// The short member names the program (Path3DForm) calls on its optimizers. Each one is a forwarder
// to the member the library holds under a longer name; the classes implement them in their files.
namespace SiMoPO
{
public partial interface IParameterOptimization
{
    /// <summary>Sense: 0 minimises, any other value maximises (Status).</summary>
    void A(byte a);
    /// <summary>Number of parameters in use (ActiveCount).</summary>
    void A(int a);
    int A();
    /// <summary>The target function (Objective).</summary>
    void A(TargetFunctionCall a);
    /// <summary>Stop request: 1 ends a run at its next check, 0 clears it (Select).</summary>
    void B(byte a);
    byte J();
    /// <summary>Values: the start point in, the candidate during a call, the best point after a run.</summary>
    double[] b();
    double[] C();
    double[] c();
    double[] D();
    /// <summary>The best point of the last run.</summary>
    double[] H();
    int Start();
    /// <summary>The licence name (Name); string.Empty while unlicensed.</summary>
    string k();
}
}

namespace SiMoPO.GA
{
public partial interface IGeneticAlgorithm
{
    /// <summary>Number of individuals (PopulationSize).</summary>
    void b(int a);
    /// <summary>Number of generations (MaxIterations).</summary>
    void C(int a);
    /// <summary>Share of the population drawn at random instead of from the start point (SetGain).</summary>
    void A(double a);
    /// <summary>Crossover rate (CrossoverRate).</summary>
    void a(double a);
    /// <summary>Mutation rate, the chance that a gene is moved (MutationRate).</summary>
    void B(double a);
    /// <summary>The auxiliary-operator settings (Parameters).</summary>
    IParameterSink Q();
    // WorkerPool's names for setting the index and for the run.
    void SetIndex(int a);
    int Simulate();
}
}

namespace SiMoPO.HC
{
/// <summary>
/// Search type of the hill climbing. The program chooses S_Minimum, RestartN or Full, which all run
/// the coordinate walk; Newton and Adaptive pick the library's other two walks.
/// </summary>
public enum SearchTypes
{
    S_Maximum = 0,
    S_Minimum = 1,
    RestartN = 2,
    Full = 3,
    Newton = 4,
    Adaptive = 5
}

public partial interface IHillClimbing
{
    void A(SearchTypes a);
    void B(int a);
    /// <summary>Per parameter: divisions of the range that give the coarsest step (StepDivisions).</summary>
    int[] e();
    /// <summary>Per parameter: number of step levels when e() is not positive (StepLevels).</summary>
    int[] F();
    byte[] I();
}
}

public partial interface IParameterSink
{
    // The program's names for the Index, Flag and Time setters: a(1) sets Index, a((byte)1) sets
    // Flag (Migration on), a(0.001) sets Time (Migration's threshold).
    void a(int a);
    void a(byte a);
    void a(double a);
}
