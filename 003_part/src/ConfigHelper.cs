internal sealed class ConfigHelper
{
    public ConfigHelper()
    {
    }
}
