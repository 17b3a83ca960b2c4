/// <summary>
/// Holds a private static registration flag, name and key, starting as false and empty.
/// </summary>
public sealed class ActivationSettings
{
    public ActivationSettings()
    {
    }

    private static bool registered = false;

    private static string registeredName = string.Empty;

    private static string registrationKey = string.Empty;
}
