/// <summary>
/// Stands in for the library's key check, whose logic is not in the sources. It refuses every key:
/// the empty answer leaves each module locked, and no key, file or setting unlocks one.
/// </summary>
internal sealed partial class StringResolver
{
    public static string dy(int module, string key, ref string state)
    {
        return string.Empty;
    }
}
