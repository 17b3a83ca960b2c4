using System;
using SiMoPoly;

/// <summary>
/// The 1D spline of the SiMoPoly library, which Spline1DFactory creates. It holds Values() over
/// Knots() (1-based, with extra end knots 0 and n + 1), builds one of the five SplineTypes from
/// PolynomialCurve pieces and evaluates them with their first three derivatives. The same class is
/// the normalised motion law behind PolynomialCurve's MotionLaw grades and the program's
/// normalised move (NormMove).
/// </summary>
internal sealed class Spline1D : IMotionSpline
{
    // A boundary value or extra knot at or above this is unset, as everywhere in the library.
    private const double Unset = 1.0E+30;

    private int count;
    private SplineTypes kind = SplineTypes.Cubic;
    private double[] knots;
    private double[] values;
    private double[] smoothing;
    // One blend per knot (0..n+1) and one segment per interval (1..n-1); segment 0 only carries
    // the shared curve key.
    private IPolynomialCurve[] blends;
    private IPolynomialCurve[] segments;
    // Boundary derivatives at the start and the end, indexed by their order 1..3.
    private readonly double[] start = { 0.0, Unset, Unset, Unset };
    private readonly double[] end = { 0.0, Unset, Unset, Unset };
    private bool ownEnds;

    // The built curve as pieces in order of x. Piece p starts at pieceFrom[p]; its polynomial is
    // evaluated at x - pieceOrigin[p] and pieceOffset[p] is added. Its bounds go to the segments
    // pieceFirst[p]..pieceLast[p].
    private int pieceCount;
    private double[] pieceFrom;
    private double[] pieceOrigin;
    private double[] pieceOffset;
    private IPolynomialCurve[] piecePoly;
    private int[] pieceFirst;
    private int[] pieceLast;

    private double x;
    private double value;
    private double slope;
    private double curvature;
    private double jerk;
    private double[] lower;
    private double[] upper;

    // Motion law: start and stop ramps as fractions of [0, 1].
    private MotionLaws law = MotionLaws.MotionLaw1;
    private double startPhase = 0.5;
    private double stopPhase = 0.5;

    // Normalised move: built lazily into two ramp polynomials around a constant velocity.
    private MovementTypes move;
    private double velocityLimit;
    private double accelerationLimit;
    private IPolynomialCurve[] moveRamps;
    private double moveVelocity;
    private double moveStart;
    private double moveStop;

    // The grade whose caption the move-type combo shares with the smoothing-grade combo.
    private static readonly PolyGrades[] moveGrades =
    {
        PolyGrades.Linear, PolyGrades.Cubic, PolyGrades.Quintic, PolyGrades.Septic, PolyGrades.Nonic,
        PolyGrades.MotionLaw1, PolyGrades.Undecic, PolyGrades.MotionLaw2, PolyGrades.MotionLaw3,
        PolyGrades.MotionLaw4, PolyGrades.MotionLaw5, PolyGrades.MotionLaw6, PolyGrades.MotionLaw7,
        PolyGrades.MotionLaw8, PolyGrades.MotionLaw9,
    };

    // Velocity ramps of the polynomial laws by law number, coefficients of t^0, t^1, ...:
    // quadratic parabola (3), cubic parabola (4), polynomials 4-5-6-7 (5), 5-6-7-8-9 (6) and
    // 6-7-8-9-10-11 (9).
    private static readonly double[][] polynomialRamps =
    {
        null, null, null, new[] { 0.0, 1.0 }, new[] { 0.0, 0.0, 1.0 }, RampPower(3), RampPower(4), null, null, RampPower(5),
    };

    /// <summary>
    /// Two points, so that the curve key (segment 0) exists before the caller sets a count.
    /// </summary>
    public Spline1D()
    {
        this.PointCount(2);
    }

    /// <summary>
    /// Sets the point count. The arrays keep what they held (the program reads SmoothingDistance()[1] after a new
    /// count) and the polynomials keep their grades and end values; new blends start quintic. The
    /// extra knots 0 and n + 1 are unset on every call, so only a caller that places them again
    /// uses them.
    /// </summary>
    public void PointCount(int a)
    {
        if (this.knots == null || a != this.count)
        {
            this.count = a;
            Array.Resize(ref this.knots, a + 2);
            Array.Resize(ref this.values, a + 2);
            Array.Resize(ref this.smoothing, a + 2);
            this.blends = Polynomials(this.blends, a + 2, PolyGrades.Quintic);
            this.segments = Polynomials(this.segments, Math.Max(a, 1), PolyGrades.Cubic);
            this.lower = new double[Math.Max(a, 1)];
            this.upper = new double[Math.Max(a, 1)];
            this.pieceCount = 0;
        }
        this.knots[0] = Unset;
        this.knots[a + 1] = Unset;
    }

    public int PointCount()
    {
        return this.count;
    }

    public void InterpolationType(SplineTypes a)
    {
        this.kind = a;
    }

    public SplineTypes InterpolationType()
    {
        return this.kind;
    }

    public void StartDerivative(double a)
    {
        this.start[1] = a;
    }

    public void EndDerivative(double a)
    {
        this.end[1] = a;
    }

    public void StartSecondDerivative(double a)
    {
        this.start[2] = a;
    }

    public void EndSecondDerivative(double a)
    {
        this.end[2] = a;
    }

    /// <summary>Sets the third derivative at the start.</summary>
    public void StartThirdDerivative(double a)
    {
        this.start[3] = a;
    }

    /// <summary>Sets the third derivative at the end.</summary>
    public void EndThirdDerivative(double a)
    {
        this.end[3] = a;
    }

    /// <summary>Start slope.</summary>
    public double StartDerivative()
    {
        return this.start[1];
    }

    /// <summary>Second derivative at the start.</summary>
    public double StartSecondDerivative()
    {
        return this.start[2];
    }

    /// <summary>Third derivative at the start.</summary>
    public double StartThirdDerivative()
    {
        return this.start[3];
    }

    /// <summary>End slope.</summary>
    public double EndDerivative()
    {
        return this.end[1];
    }

    /// <summary>Second derivative at the end.</summary>
    public double EndSecondDerivative()
    {
        return this.end[2];
    }

    /// <summary>Third derivative at the end.</summary>
    public double EndThirdDerivative()
    {
        return this.end[3];
    }

    /// <summary>
    /// End mode of the polygon type. true: the end blends use the spline's own boundary values, or
    /// wrap round (last segment into the first) when the first and last smoothing distances are
    /// equal and nonzero. false: an end blend runs from or to an extra knot 0 / n + 1 when the
    /// caller has placed one, with the start values set on Blends()[1] and the end values on Blends()[n].
    /// </summary>
    public void UseOwnEnds(bool a)
    {
        this.ownEnds = a;
    }

    public double[] Knots()
    {
        return this.knots;
    }

    public double[] Values()
    {
        return this.values;
    }

    public double[] SmoothingDistance()
    {
        return this.smoothing;
    }

    public IPolynomialCurve[] Blends()
    {
        return this.blends;
    }

    public IPolynomialCurve[] Segments()
    {
        return this.segments;
    }

    /// <summary>
    /// Builds the curve of the current type. Returns 0, or -1 for fewer than two points, -2 for
    /// knots that do not increase, -3 for a singular spline system and -4 when a polynomial cannot
    /// be built (for instance an unknown grade).
    /// </summary>
    public int Calculate()
    {
        int n = this.count;
        this.pieceCount = 0;
        if (n < 2)
            return -1;
        for (int k = 1; k < n; k++)
        {
            if (!(this.knots[k + 1] > this.knots[k]))
                return -2;
        }
        if (this.pieceFrom == null || this.pieceFrom.Length < 2 * n)
        {
            this.pieceFrom = new double[2 * n];
            this.pieceOrigin = new double[2 * n];
            this.pieceOffset = new double[2 * n];
            this.piecePoly = new IPolynomialCurve[2 * n];
            this.pieceFirst = new int[2 * n];
            this.pieceLast = new int[2 * n];
        }

        switch (this.kind)
        {
            case SplineTypes.Linear:
                return this.Polygon();
            case SplineTypes.Cubic:
                return this.Interpolating(3);
            case SplineTypes.Quartic:
                return this.Interpolating(4);
            case SplineTypes.Quintic:
                return this.Interpolating(5);
            default:
                return this.PointToPoint();
        }
    }

    /// <summary>
    /// Straight lines between the points, each knot's corner replaced by its blend over
    /// [B - N, B + N], from the incoming line's slope to the outgoing one's. The end knots follow
    /// the end mode (see UseOwnEnds); without extra knots or wrapping, the start blend runs over
    /// [B1, B1 + N1] from the start slope, second and third derivative (unset: the line's slope
    /// and zero), and the end blend mirrors it.
    /// </summary>
    private int Polygon()
    {
        int n = this.count;
        double[] slopes = new double[n];
        for (int k = 1; k < n; k++)
            slopes[k] = (this.values[k + 1] - this.values[k]) / (this.knots[k + 1] - this.knots[k]);
        bool extraStart = !this.ownEnds && this.knots[0] < Unset;
        bool extraEnd = !this.ownEnds && this.knots[n + 1] < Unset;
        bool wrap = this.ownEnds && this.smoothing[1] != 0.0 && this.smoothing[1] == this.smoothing[n];

        for (int k = 1; k <= n; k++)
        {
            double width = this.smoothing[k];
            IPolynomialCurve blend = this.blends[k];
            double x0, y0, x1, y1;
            if (k > 1 || wrap)
            {
                double incoming = slopes[k > 1 ? k - 1 : n - 1];
                x0 = this.knots[k] - width;
                y0 = this.values[k] - incoming * width;
                Ends(blend, true, incoming, 0.0, 0.0);
            }
            else if (extraStart)
            {
                x0 = this.knots[0];
                y0 = this.values[0];
            }
            else
            {
                x0 = this.knots[1];
                y0 = this.values[1];
                Ends(blend, true, Given(this.start[1], slopes[1]), Given(this.start[2], 0.0), Given(this.start[3], 0.0));
            }
            if (k < n || wrap)
            {
                double outgoing = slopes[k < n ? k : 1];
                x1 = this.knots[k] + width;
                y1 = this.values[k] + outgoing * width;
                Ends(blend, false, outgoing, 0.0, 0.0);
            }
            else if (extraEnd)
            {
                x1 = this.knots[n + 1];
                y1 = this.values[n + 1];
            }
            else
            {
                x1 = this.knots[n];
                y1 = this.values[n];
                Ends(blend, false, Given(this.end[1], slopes[n - 1]), Given(this.end[2], 0.0), Given(this.end[3], 0.0));
            }

            double lineFrom = this.knots[k];
            if (x1 > x0)
            {
                if (!Shape(blend, x1 - x0, y1 - y0))
                    return -4;
                this.AddPiece(x0, x0, y0, blend, Math.Max(1, k - 1), Math.Min(n - 1, k));
                lineFrom = x1;
            }
            if (k < n && lineFrom < this.knots[k + 1])
            {
                IPolynomialCurve line = this.segments[k];
                line.Grade(PolyGrades.Linear);
                Shape(line, this.knots[k + 1] - this.knots[k], this.values[k + 1] - this.values[k]);
                this.AddPiece(lineFrom, this.knots[k], this.values[k], line, k, k);
            }
        }
        return 0;
    }

    /// <summary>
    /// The interpolating spline of the given degree with continuous derivatives up to degree - 1.
    /// Its coefficients are solved at once and written into the segments, which then read their
    /// grade and end values off them (PathSpline uses both).
    /// </summary>
    private int Interpolating(int degree)
    {
        int n = this.count;
        int width = degree + 1;
        int size = width * (n - 1);
        double[,] matrix = new double[size, size];
        double[] rhs = new double[size];
        int[] order = new int[degree - 1];
        bool[] atStart = new bool[degree - 1];
        double[] target = new double[degree - 1];
        this.EndConditions(degree, order, atStart, target);

        int row = 0;
        for (int j = 0; j < degree - 1; j++)
        {
            if (atStart[j])
            {
                Derivative(matrix, row, 0, degree, order[j], 0.0, 1.0);
                rhs[row++] = target[j];
            }
        }
        for (int k = 1; k < n; k++)
        {
            int column = (k - 1) * width;
            double h = this.knots[k + 1] - this.knots[k];
            Derivative(matrix, row, column, degree, 0, 0.0, 1.0);
            rhs[row++] = this.values[k];
            Derivative(matrix, row, column, degree, 0, h, 1.0);
            rhs[row++] = this.values[k + 1];
            for (int r = 1; k < n - 1 && r < degree; r++)
            {
                Derivative(matrix, row, column, degree, r, h, 1.0);
                Derivative(matrix, row, column + width, degree, r, 0.0, -1.0);
                rhs[row++] = 0.0;
            }
        }
        for (int j = 0; j < degree - 1; j++)
        {
            if (!atStart[j])
            {
                Derivative(matrix, row, (n - 2) * width, degree, order[j], this.knots[n] - this.knots[n - 1], 1.0);
                rhs[row++] = target[j];
            }
        }
        if (!SolveBanded(matrix, rhs, size))
            return -3;

        for (int k = 1; k < n; k++)
        {
            IPolynomialCurve segment = this.segments[k];
            double h = this.knots[k + 1] - this.knots[k];
            double[] coefficients = segment.Coefficients();
            // Slot 0 stays 0: the piece offset carries the point value.
            for (int i = 0; i < coefficients.Length; i++)
                coefficients[i] = (i >= 1 && i <= degree) ? rhs[(k - 1) * width + i] : 0.0;
            segment.Span(h);
            segment.AutoUpdate(false);
            // A polynomial grade first, so that Ratio never evaluates an earlier motion law; the
            // state read at the segment end then sets the real grade and the end values.
            segment.Grade(degree == 3 ? PolyGrades.Cubic : PolyGrades.Quintic);
            segment.Position(h);
            segment.ComputeStateAtPoint();
            this.AddPiece(this.knots[k], this.knots[k], this.values[k], segment, k, k);
        }
        return 0;
    }

    /// <summary>
    /// The spline of the given degree leaves degree - 1 conditions to its ends. They are taken in
    /// turn from the start and the end, lowest derivative first, from the boundary values that are
    /// set; any still missing make the highest free derivatives zero (natural ends).
    /// </summary>
    private void EndConditions(int degree, int[] order, bool[] atStart, double[] target)
    {
        int taken = 0;
        int[] next = { 1, 1 };
        for (int turn = 0; turn < 6 && taken < degree - 1; turn++)
        {
            int side = turn % 2;
            double[] given = side == 0 ? this.start : this.end;
            while (next[side] < degree && next[side] <= 3 && given[next[side]] >= Unset)
                next[side]++;
            if (next[side] < degree && next[side] <= 3)
            {
                order[taken] = next[side];
                atStart[taken] = side == 0;
                target[taken++] = given[next[side]++];
            }
        }
        for (int r = degree - 1; r >= 1; r--)
        {
            for (int side = 0; side < 2 && taken < degree - 1; side++)
            {
                bool used = false;
                for (int j = 0; j < taken; j++)
                    used |= order[j] == r && atStart[j] == (side == 0);
                if (!used)
                {
                    order[taken] = r;
                    atStart[taken] = side == 0;
                    target[taken++] = 0.0;
                }
            }
        }
    }

    /// <summary>
    /// Each interval is its own polynomial with the grade and end values the caller set on it;
    /// only its span and rise come from the points.
    /// </summary>
    private int PointToPoint()
    {
        for (int k = 1; k < this.count; k++)
        {
            if (!Shape(this.segments[k], this.knots[k + 1] - this.knots[k], this.values[k + 1] - this.values[k]))
                return -4;
            this.AddPiece(this.knots[k], this.knots[k], this.values[k], this.segments[k], k, k);
        }
        return 0;
    }

    private void AddPiece(double from, double origin, double offset, IPolynomialCurve polynomial, int first, int last)
    {
        this.pieceFrom[this.pieceCount] = from;
        this.pieceOrigin[this.pieceCount] = origin;
        this.pieceOffset[this.pieceCount] = offset;
        this.piecePoly[this.pieceCount] = polynomial;
        this.pieceFirst[this.pieceCount] = first;
        this.pieceLast[this.pieceCount] = last;
        this.pieceCount++;
    }

    /// <summary>
    /// Evaluates the piece that holds x: the last one starting at or before x, the first one
    /// before the curve's start.
    /// </summary>
    public void Evaluate(double a)
    {
        this.x = a;
        if (this.pieceCount == 0)
            return;
        int low = 0;
        int high = this.pieceCount - 1;
        while (low < high)
        {
            int middle = (low + high + 1) / 2;
            if (this.pieceFrom[middle] <= a)
                low = middle;
            else
                high = middle - 1;
        }
        IPolynomialCurve piece = this.piecePoly[low];
        piece.Position(a - this.pieceOrigin[low]);
        this.value = this.pieceOffset[low] + piece.Value();
        this.slope = piece.Velocity();
        this.curvature = piece.Acceleration();
        this.jerk = piece.Jerk();
    }

    /// <summary>The x of the last evaluation.</summary>
    public double EvaluatedAt()
    {
        return this.x;
    }

    public double Value()
    {
        return this.value;
    }

    public double FirstDerivative()
    {
        return this.slope;
    }

    public double SecondDerivative()
    {
        return this.curvature;
    }

    /// <summary>Third derivative at the last evaluation.</summary>
    public double ThirdDerivative()
    {
        return this.jerk;
    }

    /// <summary>
    /// Fills MinSecondDerivatives() and MaxSecondDerivatives() with the least and greatest second derivative of each segment 1..n-1
    /// (a polygon's blend counts for the segments on both its sides) and index 0 with the overall
    /// ones. Returns false before a successful Calculate.
    /// </summary>
    public bool EvaluateExtrema()
    {
        if (this.pieceCount == 0)
            return false;
        bool[] seen = new bool[this.count];
        for (int p = 0; p < this.pieceCount; p++)
        {
            double least, greatest;
            CurvatureRange(this.piecePoly[p], out least, out greatest);
            for (int k = this.pieceFirst[p]; k <= this.pieceLast[p]; k++)
            {
                this.lower[k] = seen[k] ? Math.Min(this.lower[k], least) : least;
                this.upper[k] = seen[k] ? Math.Max(this.upper[k], greatest) : greatest;
                seen[k] = true;
            }
        }
        this.lower[0] = this.lower[1];
        this.upper[0] = this.upper[1];
        for (int k = 2; k < this.count; k++)
        {
            this.lower[0] = Math.Min(this.lower[0], this.lower[k]);
            this.upper[0] = Math.Max(this.upper[0], this.upper[k]);
        }
        return true;
    }

    /// <summary>Number of segments with bounds.</summary>
    public int SegmentCount()
    {
        return this.count - 1;
    }

    /// <summary>Least second derivative per segment, index 0 overall.</summary>
    public double[] MinSecondDerivatives()
    {
        return this.lower;
    }

    /// <summary>Greatest second derivative per segment, index 0 overall.</summary>
    public double[] MaxSecondDerivatives()
    {
        return this.upper;
    }

    /// <summary>
    /// The library's curve key, shared by all polynomials. It is only set through
    /// PolynomialCurve.LoadName's key check, so it stays empty while unlicensed.
    /// </summary>
    public string LicenseKey()
    {
        return this.segments[0].Name();
    }

    // Motion law.

    public void MotionLaw(MotionLaws a)
    {
        this.law = a;
        this.move = 0;
    }

    public void StartRamp(double a)
    {
        this.startPhase = a;
        this.moveRamps = null;
    }

    public double StartRamp()
    {
        return this.startPhase;
    }

    public void StopRamp(double a)
    {
        this.stopPhase = a;
        this.moveRamps = null;
    }

    /// <summary>
    /// The constant velocity between the ramps of the motion law or the move.
    /// </summary>
    public double ConstantVelocity()
    {
        if (this.move != 0)
        {
            this.BuildMove();
            return this.moveVelocity;
        }
        double total, r, r1, r2;
        Ramp(this.law, 1.0, out total, out r, out r1, out r2);
        return 1.0 / (1.0 - (1.0 - total) * (this.startPhase + this.stopPhase));
    }

    /// <summary>
    /// Value, first, second and third derivative of the normalised law (or move) at x in [0, 1]
    /// into state[0..3]. The law accelerates over [0, Phase] along its velocity ramp, runs at a
    /// constant velocity and brakes along the mirrored ramp over [1 - Acceleration, 1]; the
    /// constant velocity makes it end at 1. With both ramps 0.5 it is the standard law, and
    /// PolynomialCurve's phase formula holds for every ramp.
    /// </summary>
    public void EvaluateMotion(double x, ref double[] state)
    {
        if (this.move != 0)
        {
            this.Move(x, state);
            return;
        }
        double p1 = this.startPhase;
        double p2 = this.stopPhase;
        double velocity = this.ConstantVelocity();
        double total, r, r1, r2;
        if (x < p1)
        {
            Ramp(this.law, x / p1, out total, out r, out r1, out r2);
            state[0] = velocity * p1 * total;
            state[1] = velocity * r;
            state[2] = velocity * r1 / p1;
            state[3] = velocity * r2 / (p1 * p1);
        }
        else if (x <= 1.0 - p2)
        {
            Ramp(this.law, 1.0, out total, out r, out r1, out r2);
            state[0] = velocity * (p1 * total + x - p1);
            state[1] = velocity;
            state[2] = 0.0;
            state[3] = 0.0;
        }
        else
        {
            Ramp(this.law, (1.0 - x) / p2, out total, out r, out r1, out r2);
            state[0] = 1.0 - velocity * p2 * total;
            state[1] = velocity * r;
            state[2] = -velocity * r1 / p2;
            state[3] = velocity * r2 / (p2 * p2);
        }
    }

    /// <summary>
    /// The velocity ramp of each law over t in [0, 1], rising from 0 to 1: its integral, itself
    /// and its first two derivatives. Every ramp's integral to 1 is at most 1/2, so a law's peak
    /// velocity is at least 2 and PolynomialCurve's blends (which need exactly 2) reach it with a
    /// phase of at most 0.5.
    /// </summary>
    private static void Ramp(MotionLaws law, double t, out double total, out double r, out double r1, out double r2)
    {
        double[] polynomial = polynomialRamps[(int)law];
        if (polynomial != null)
        {
            PolynomialRamp(polynomial, t, out total, out r, out r1, out r2);
            return;
        }
        switch (law)
        {
            case MotionLaws.MotionLaw2:
                // Modified trapezoid.
                Pulse(true, t, out total, out r, out r1, out r2);
                break;
            case MotionLaws.MotionLaw7:
                // Trapezoidal acceleration.
                Pulse(false, t, out total, out r, out r1, out r2);
                break;
            case MotionLaws.MotionLaw8:
                // Sine-squared acceleration.
                total = t * t / 2.0 + (Math.Cos(2.0 * Math.PI * t) - 1.0) / (4.0 * Math.PI * Math.PI);
                r = t - Math.Sin(2.0 * Math.PI * t) / (2.0 * Math.PI);
                r1 = 1.0 - Math.Cos(2.0 * Math.PI * t);
                r2 = 2.0 * Math.PI * Math.Sin(2.0 * Math.PI * t);
                break;
            default:
                // Cycloid (MotionLaw1).
                total = t / 2.0 - Math.Sin(Math.PI * t) / (2.0 * Math.PI);
                r = (1.0 - Math.Cos(Math.PI * t)) / 2.0;
                r1 = Math.PI / 2.0 * Math.Sin(Math.PI * t);
                r2 = Math.PI * Math.PI / 2.0 * Math.Cos(Math.PI * t);
                break;
        }
    }

    /// <summary>
    /// Ramps whose acceleration rises over the first quarter, stays constant to the middle and
    /// mirrors after it: a quarter sine (modified trapezoid) or a straight rise (trapezoidal
    /// acceleration). The second half follows from r(t) = 1 - r(1 - t).
    /// </summary>
    private static void Pulse(bool sine, double t, out double total, out double r, out double r1, out double r2)
    {
        bool mirrored = t > 0.5;
        double u = mirrored ? 1.0 - t : t;
        double w = 2.0 * Math.PI;
        // The constant acceleration k is what makes the ramp end at 1.
        double k = sine ? w / (Math.PI + 2.0) : 4.0 / 3.0;
        if (u > 0.25)
        {
            // Constant part, from the rise's ramp and integral at 1/4.
            double v = u - 0.25;
            double rampAtQuarter = sine ? k / w : k / 8.0;
            total = (sine ? k * (0.25 - 1.0 / w) / w : k / 96.0) + rampAtQuarter * v + k * v * v / 2.0;
            r = rampAtQuarter + k * v;
            r1 = k;
            r2 = 0.0;
        }
        else if (sine)
        {
            total = k * (u - Math.Sin(w * u) / w) / w;
            r = k * (1.0 - Math.Cos(w * u)) / w;
            r1 = k * Math.Sin(w * u);
            r2 = k * w * Math.Cos(w * u);
        }
        else
        {
            total = 2.0 * k * u * u * u / 3.0;
            r = 2.0 * k * u * u;
            r1 = 4.0 * k * u;
            r2 = 4.0 * k;
        }
        if (mirrored)
        {
            total = t - 0.5 + total;
            r = 1.0 - r;
            r2 = -r2;
        }
    }

    private static void PolynomialRamp(double[] coefficients, double t, out double total, out double r, out double r1, out double r2)
    {
        total = r = r1 = r2 = 0.0;
        for (int i = coefficients.Length - 1; i >= 0; i--)
        {
            total = total * t + coefficients[i] / (i + 1);
            r = r * t + coefficients[i];
            r1 = i >= 1 ? r1 * t + i * coefficients[i] : r1;
            r2 = i >= 2 ? r2 * t + i * (i - 1) * coefficients[i] : r2;
        }
        total *= t;
    }

    /// <summary>
    /// (2t - t^2)^m, the first half of the polynomial rest-in-rest law of degree 2m + 1
    /// (velocity t^m (1 - t)^m) stretched to a ramp.
    /// </summary>
    private static double[] RampPower(int m)
    {
        double[] result = { 1.0 };
        for (int j = 0; j < m; j++)
        {
            double[] product = new double[result.Length + 2];
            for (int i = 0; i < result.Length; i++)
            {
                product[i + 1] += 2.0 * result[i];
                product[i + 2] -= result[i];
            }
            result = product;
        }
        return result;
    }

    /// <summary>
    /// Hermite-Birkhoff fit: the polynomial of degree n whose derivative order[r] at x[r] is
    /// target[r] for the conditions r = 1..n+1 (slot 0 unused), solved by LinearSolverFactory's
    /// Gauss-Jordan solver. coef[0..n] receives the coefficients and the slots above n are zeroed;
    /// a singular system returns the solver's negative status and leaves coef as it was.
    /// </summary>
    public int FitPolynomial(int n, ref double[] x, ref int[] order, ref double[] target, ref double[] coef)
    {
        double[,] matrix = new double[n + 2, n + 2];
        double[,] rhs = new double[n + 2, 2];
        for (int row = 1; row <= n + 1; row++)
        {
            Derivative(matrix, row, 1, n, order[row], x[row], 1.0);
            rhs[row, 1] = target[row];
        }
        int status = LinearSolverFactory.Create().Invert(n + 1, ref matrix, 1, ref rhs);
        if (status != 0)
            return status;
        for (int k = 0; k < coef.Length; k++)
            coef[k] = k <= n ? rhs[k + 1, 1] : 0.0;
        return 0;
    }

    // Normalised move.

    public void MoveType(MovementTypes a)
    {
        this.move = a;
        this.moveRamps = null;
    }

    /// <summary>Velocity limit of the bounded-acceleration move (normalised).</summary>
    public void VelocityLimit(double a)
    {
        this.velocityLimit = a;
        this.moveRamps = null;
    }

    /// <summary>Acceleration limit of the bounded-acceleration move (normalised).</summary>
    public void AccelerationLimit(double a)
    {
        this.accelerationLimit = a;
        this.moveRamps = null;
    }

    /// <summary>
    /// The move accelerates over the start ramp (Phase) with a polynomial of the move type's
    /// grade, runs at a constant velocity and brakes over the stop ramp (Acceleration). A ramp
    /// covers the mean of its end velocities, which fixes the constant velocity. The bounded move
    /// takes its ramps from its limits instead: the time-optimal move under velocity limit e and
    /// acceleration limit F over a distance of 1 accelerates for e / F of its time 1 / e + e / F,
    /// and never for more than half of it.
    /// </summary>
    private void BuildMove()
    {
        if (this.moveRamps != null)
            return;
        this.moveStart = this.startPhase;
        this.moveStop = this.stopPhase;
        if (this.move == MovementTypes.BoundedAcceleration && this.velocityLimit > 0.0 && this.accelerationLimit > 0.0)
        {
            double square = this.velocityLimit * this.velocityLimit;
            this.moveStart = this.moveStop = Math.Min(0.5, square / (this.accelerationLimit + square));
        }
        this.moveVelocity = 1.0 / (1.0 - (this.moveStart + this.moveStop) / 2.0);
        PolyGrades grade = moveGrades[(int)this.move - 1];
        this.moveRamps = new IPolynomialCurve[] { PolynomialCurveFactory.Create(), PolynomialCurveFactory.Create() };
        this.moveRamps[0].Grade(grade);
        Ends(this.moveRamps[0], true, 0.0, 0.0, 0.0);
        Ends(this.moveRamps[0], false, this.moveVelocity, 0.0, 0.0);
        Shape(this.moveRamps[0], this.moveStart, this.moveVelocity * this.moveStart / 2.0);
        this.moveRamps[1].Grade(grade);
        Ends(this.moveRamps[1], true, this.moveVelocity, 0.0, 0.0);
        Ends(this.moveRamps[1], false, 0.0, 0.0, 0.0);
        Shape(this.moveRamps[1], this.moveStop, this.moveVelocity * this.moveStop / 2.0);
    }

    private void Move(double x, double[] state)
    {
        this.BuildMove();
        double velocity = this.moveVelocity;
        if (x >= this.moveStart && x <= 1.0 - this.moveStop)
        {
            state[0] = velocity * (x - this.moveStart / 2.0);
            state[1] = velocity;
            state[2] = 0.0;
            state[3] = 0.0;
            return;
        }
        bool starting = x < this.moveStart;
        IPolynomialCurve ramp = this.moveRamps[starting ? 0 : 1];
        ramp.Position(starting ? x : x - 1.0 + this.moveStop);
        state[0] = (starting ? 0.0 : 1.0 - velocity * this.moveStop / 2.0) + ramp.Value();
        state[1] = ramp.Velocity();
        state[2] = ramp.Acceleration();
        state[3] = ramp.Jerk();
    }

    // Helpers.

    private static IPolynomialCurve[] Polynomials(IPolynomialCurve[] old, int size, PolyGrades grade)
    {
        Array.Resize(ref old, size);
        for (int i = 0; i < size; i++)
        {
            if (old[i] == null)
            {
                old[i] = PolynomialCurveFactory.Create();
                old[i].Grade(grade);
            }
        }
        return old;
    }

    private static void Ends(IPolynomialCurve polynomial, bool atStart, double velocity, double acceleration, double jerk)
    {
        if (atStart)
        {
            polynomial.StartVelocity(velocity);
            polynomial.StartAcceleration(acceleration);
            polynomial.StartJerk(jerk);
        }
        else
        {
            polynomial.EndVelocity(velocity);
            polynomial.EndAcceleration(acceleration);
            polynomial.EndJerk(jerk);
        }
    }

    /// <summary>
    /// Sets span and rise of a polynomial whose grade and end values are set, and builds it once:
    /// evaluations then read its coefficients instead of rebuilding on every call.
    /// </summary>
    private static bool Shape(IPolynomialCurve polynomial, double span, double rise)
    {
        polynomial.Span(span);
        polynomial.Rise(rise);
        polynomial.AutoUpdate(false);
        return polynomial.BuildCoefficients();
    }

    private static double Given(double boundary, double otherwise)
    {
        return boundary < Unset ? boundary : otherwise;
    }

    /// <summary>
    /// Least and greatest second derivative of a piece over its span. The motion laws have no
    /// coefficients to take roots of, so they are sampled.
    /// </summary>
    private static void CurvatureRange(IPolynomialCurve polynomial, out double least, out double greatest)
    {
        if (polynomial.Grade() > PolyGrades.Undecic)
        {
            least = double.MaxValue;
            greatest = double.MinValue;
            for (int i = 0; i <= 64; i++)
            {
                polynomial.Position(polynomial.Span() * i / 64.0);
                least = Math.Min(least, polynomial.Acceleration());
                greatest = Math.Max(greatest, polynomial.Acceleration());
            }
            return;
        }
        polynomial.ComputeDerivativeRanges();
        least = polynomial.MinAcceleration();
        greatest = polynomial.MaxAcceleration();
    }

    private static double Falling(int k, int order)
    {
        double product = 1.0;
        for (int i = 0; i < order; i++)
            product *= k - i;
        return product;
    }

    /// <summary>
    /// Adds scale times derivative `order` at t of the segment whose coefficients start at column
    /// to a row of the spline system.
    /// </summary>
    private static void Derivative(double[,] matrix, int row, int column, int degree, int order, double t, double scale)
    {
        for (int i = order; i <= degree; i++)
            matrix[row, column + i] += scale * Falling(i, order) * Math.Pow(t, i - order);
    }

    /// <summary>
    /// Gaussian elimination with partial pivoting kept inside the band of the matrix, so a
    /// spline's system costs time linear in its point count. Row swaps widen the upper band by the
    /// lower one. The solution replaces rhs; false on a zero pivot.
    /// </summary>
    private static bool SolveBanded(double[,] matrix, double[] rhs, int size)
    {
        int below = 0;
        int above = 0;
        for (int i = 0; i < size; i++)
        {
            for (int j = 0; j < size; j++)
            {
                if (matrix[i, j] != 0.0)
                {
                    below = Math.Max(below, i - j);
                    above = Math.Max(above, j - i);
                }
            }
        }
        above += below;
        for (int column = 0; column < size; column++)
        {
            int last = Math.Min(size - 1, column + below);
            int right = Math.Min(size - 1, column + above);
            int pivot = column;
            for (int i = column + 1; i <= last; i++)
            {
                if (Math.Abs(matrix[i, column]) > Math.Abs(matrix[pivot, column]))
                    pivot = i;
            }
            if (matrix[pivot, column] == 0.0)
                return false;
            for (int j = column; j <= right && pivot != column; j++)
            {
                double swap = matrix[column, j];
                matrix[column, j] = matrix[pivot, j];
                matrix[pivot, j] = swap;
            }
            double swapRhs = rhs[column];
            rhs[column] = rhs[pivot];
            rhs[pivot] = swapRhs;
            for (int i = column + 1; i <= last; i++)
            {
                double factor = matrix[i, column] / matrix[column, column];
                for (int j = column; j <= right; j++)
                    matrix[i, j] -= factor * matrix[column, j];
                rhs[i] -= factor * rhs[column];
            }
        }
        for (int i = size - 1; i >= 0; i--)
        {
            double sum = rhs[i];
            for (int j = i + 1; j <= Math.Min(size - 1, i + above); j++)
                sum -= matrix[i, j] * rhs[j];
            rhs[i] = sum / matrix[i, i];
        }
        return true;
    }

    public string v() { return this.LicenseKey(); }
}
