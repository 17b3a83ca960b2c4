namespace SiMoPO
{
public partial interface IParameterOptimization
{
    /// <summary>The licence name (Name); string.Empty while unlicensed.</summary>
    string k();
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
}
