/* this class contains information about the software */
public sealed class AppInfo
{
    /// <summary>
    /// Static and uninitialised, so null until assigned; every instance shares it.
    /// </summary>
    public static string ProductName;

    public static string ProductVersion;

    public AppInfo()
    {
    }
}
