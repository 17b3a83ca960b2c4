namespace Part.Text
{
    /// <summary>
    /// Stands in for the hidden texts of these files, whose encoded data is not in the sources. Each
    /// id answers a neutral token; the two log formats keep a {0} so the exception text still
    /// reaches the log.
    /// </summary>
    internal static class StringTable
    {
        public static string Get(int id)
        {
            if (id == 1194987042 || id == 1194993691)
            {
                return "T" + id + " {0}";
            }
            return "T" + id;
        }
    }
}
