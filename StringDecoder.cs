/// <summary>
/// Stands in for the library's hidden texts, whose encoded data is not in the sources. Each id
/// answers a neutral token; the two log formats keep a {0} so the exception text still reaches the
/// log.
/// </summary>
internal static class StringDecoder
{
    public static string LookupString(int id)
    {
        if (id == -468483583 || id == -468474824)
        {
            return "S" + id + " {0}";
        }
        return "S" + id;
    }
}
