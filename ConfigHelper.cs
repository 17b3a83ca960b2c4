internal sealed class ConfigHelper
{
    public ConfigHelper()
    {
    }

    /// <summary>
    /// Stands in for the key check, whose logic is not in the sources: every key is refused with
    /// the empty answer, so nothing is registered.
    /// </summary>
    public static string Validate(int module, string key, ref string state)
    {
        return string.Empty;
    }
}
