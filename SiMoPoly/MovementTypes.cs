namespace SiMoPoly
{
    /// <summary>
    /// Move type of the normalised move (combo index + 1). The move-type combo lists the captions
    /// of the smoothing-grade combo (with its entries 5 and 6 swapped), so each move type runs
    /// the ramps of that grade; see Spline1D.MoveType(MovementTypes).
    /// </summary>
    public enum MovementTypes
    {
        LinearGrade = 1,
        CubicGrade = 2,
        QuinticGrade = 3,
        SepticGrade = 4,
        NonicGrade = 5,
        /// <summary>Cycloid ramps; the move type that needs no licence.</summary>
        Cycloid = 6,
        UndecicGrade = 7,
        ModifiedTrapezoid = 8,
        /// <summary>
        /// Constant-acceleration ramps whose length follows from the velocity and acceleration
        /// limits given to the move (VelocityLimit and AccelerationLimit).
        /// </summary>
        BoundedAcceleration = 9,
        CubicParabola = 10,
        Polynomial4567 = 11,
        Polynomial56789 = 12,
        TrapezoidalAcceleration = 13,
        SineSquaredAcceleration = 14,
        Polynomial67891011 = 15,
    }
}
