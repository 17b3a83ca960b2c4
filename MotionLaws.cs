/// <summary>
/// The nine normalised motion laws of the 1D spline (Spline1D.EvaluateMotion). Each runs from 0 to
/// 1 on [0, 1] with a constant-velocity middle between an acceleration ramp of StartRamp and a
/// braking ramp of StopRamp (fractions of [0, 1]); at 0.5 each law is the standard law named here.
/// </summary>
public enum MotionLaws
{
    /// <summary>Cycloid (sine acceleration).</summary>
    MotionLaw1 = 1,
    /// <summary>Modified trapezoid (sine, constant, sine acceleration).</summary>
    MotionLaw2 = 2,
    /// <summary>Quadratic parabola (constant acceleration; trapezoidal velocity below 0.5).</summary>
    MotionLaw3 = 3,
    /// <summary>Cubic parabola (linearly rising acceleration).</summary>
    MotionLaw4 = 4,
    /// <summary>Polynomial 4-5-6-7.</summary>
    MotionLaw5 = 5,
    /// <summary>Polynomial 5-6-7-8-9.</summary>
    MotionLaw6 = 6,
    /// <summary>Trapezoidal acceleration (S-curve with constant jerk for a quarter of each ramp).</summary>
    MotionLaw7 = 7,
    /// <summary>Sine-squared acceleration (continuous jerk).</summary>
    MotionLaw8 = 8,
    /// <summary>Polynomial 6-7-8-9-10-11.</summary>
    MotionLaw9 = 9,
}
