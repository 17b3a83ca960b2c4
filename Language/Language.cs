namespace Language
{
    /// <summary>
    /// Stands in for the robot library's hidden error texts, whose encoded data is not in the
    /// sources. Each entry answers a neutral token, its own name.
    /// </summary>
    internal static class l
    {
        // dTdqi: joint index outside [1, dof].
        public static string e() { return "l.e"; }
        // jacobian, jacobian_dot: reference frame outside [0, dof].
        public static string F() { return "l.F"; }
    }
}
