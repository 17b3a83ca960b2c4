/*
 * Builds a path over several axes from one IMotionSpline per axis, keeps their point count and
 * interpolation kind in step, and fits them over a shared chord-length parameter. The coordinates
 * live in each axis spline's Values array. Calculate reads them, writes the same knots and
 * smoothing distances to every axis, scales the start and end tangent vectors across axes and then
 * fits each axis in turn. EvaluateExtrema then reads the fitted segment or blend coefficients of
 * two or three axes and fills minCurvatures and maxCurvatures with the extremes of the length of
 * the second-derivative vector, per segment and for the whole path. The axis-count and point-count
 * setters rebuild or reallocate the shared arrays, so arrays fetched through the getters must be
 * fetched again after those calls.
 */
using System;
using System.Linq;
using SiMoPoly;

/// <summary>
/// Every array getter below returns the field itself, so callers, Calculate and EvaluateExtrema
/// share the same storage until a setter replaces it.
/// </summary>
internal sealed class PathSpline : IPathSpline
{
    /// <summary>
    /// One entry per axis. An entry of 1.0E+30 or more is left out of the tangent norm in Calculate
    /// and passed to its axis spline unscaled. Smaller entries are divided by that norm.
    /// </summary>
    private double[] startTangents;
    /// <summary>
    /// Same rule as startTangents, applied at the end of the path.
    /// </summary>
    private double[] endTangents;
    /// <summary>
    /// One spline per axis, in axis order. Each holds that axis's point values, so coordinate i of
    /// point j is axisSplines[i].Values()[j], and each receives the knots that Calculate derives.
    /// </summary>
    private IMotionSpline[] axisSplines;
    /// <summary>
    /// Length pointCount. Index 0 holds the whole-path value and index j holds the value for
    /// segment or point j. Only EvaluateExtrema writes it.
    /// </summary>
    private double[] minCurvatures;
    /// <summary>
    /// Same layout as minCurvatures, holding the largest values instead of the smallest.
    /// </summary>
    private double[] maxCurvatures;
    /// <summary>
    /// Length pointCount + 1, so indices 1 through pointCount can be used. Calculate copies each
    /// entry to every axis spline, and the Linear branch of EvaluateExtrema gives 0 to points whose
    /// entry is not positive.
    /// </summary>
    private double[] smoothingDistances;

    private int axisCount;
    /// <summary>
    /// A path of n points has n - 1 segments, which EvaluateExtrema addresses as 1 to n - 1.
    /// </summary>
    private int pointCount;
    /// <summary>
    /// Besides being pushed to every axis spline, it picks the branch in EvaluateExtrema and the
    /// end second derivative set in Calculate.
    /// </summary>
    private SplineTypes interpolationType;

    /// <summary>
    /// The defaults are two axes, two points, the cubic kind and unit tangents. Every axis spline
    /// gets the point count before the kind, the same order used in AxisCount and PointCount.
    /// </summary>
    public PathSpline()
        : base()
    {
        this.axisCount = 2;
        this.pointCount = 2;
        this.interpolationType = SplineTypes.Cubic;
        this.axisSplines = Spline1DFactory.CreateMany(this.axisCount);
        this.startTangents = new double[this.axisCount];
        this.endTangents = new double[this.axisCount];
        for (int i = 0; i < this.axisCount; i++)
        {
            // With the default two axes, tangents of 1.0 become 1/√2 ≈ 0.7071 per axis once
            // Calculate divides them by their norm √2.
            this.startTangents[i] = 1.0;
            this.endTangents[i] = 1.0;
            this.axisSplines[i].PointCount(this.pointCount);
            this.axisSplines[i].InterpolationType(this.interpolationType);
        }
        this.minCurvatures = new double[this.pointCount];
        this.maxCurvatures = new double[this.pointCount];
        this.smoothingDistances = new double[this.pointCount + 1];
    }

    public int AxisCount()
    {
        return this.axisCount;
    }

    /// <summary>
    /// This changes the axis count, using a minimum of 2, and rebuilds every axis spline. Tangents
    /// are reset to 1.0 and the point count and kind are applied again. Passing the current count
    /// does nothing. The bound arrays depend only on pointCount, so they are kept.
    /// </summary>
    public void AxisCount(int a)
    {

        // The raw argument is what gets compared. With the count at 2, a call of AxisCount(1) is
        // not skipped: it clamps to 2 and still rebuilds everything.
        if (this.axisCount == a)
            return;

        // The clamp runs after assignment, so AxisCount() never reports less than 2.
        this.axisCount = a;
        if (this.axisCount < 2)
            this.axisCount = 2;

        // New axis splines from the factory replace the old ones. The point values stored in the
        // old splines, and any array obtained earlier from AxisSplines(), no longer belong to this
        // path.
        this.axisSplines = Spline1DFactory.CreateMany(this.axisCount);
        this.startTangents = new double[this.axisCount];
        this.endTangents = new double[this.axisCount];

        for (int i = 0; i < this.axisCount; i++)
        {
            this.startTangents[i] = 1.0;
            this.endTangents[i] = 1.0;

            this.axisSplines[i].PointCount(this.pointCount);
            this.axisSplines[i].InterpolationType(this.interpolationType);
        }
    }

    public int PointCount()
    {
        return this.pointCount;
    }

    /// <summary>
    /// This changes the point count, using a minimum of 2, and pushes it to every axis spline before
    /// the kind is applied again. The curvature and smoothing arrays are reallocated, so references
    /// obtained earlier become stale.
    /// </summary>
    public void PointCount(int a)
    {
        // As in AxisCount, the raw argument is compared. PointCount(0) on a path of 2 points is
        // therefore not skipped: it clamps to 2 and reallocates the three arrays, clearing them to
        // zero.
        if (this.pointCount == a)
            return;

        this.pointCount = a;
        if (this.pointCount < 2)
            this.pointCount = 2;

        // Unlike in AxisCount, the axis splines themselves are kept and the tangent arrays keep
        // their values.
        for (int i = 0; i < this.axisCount; i++)
        {
            this.axisSplines[i].PointCount(this.pointCount);
            this.axisSplines[i].InterpolationType(this.interpolationType);
        }

        // Example: a = 5 gives curvature arrays of length 5 (index 0 for the path, 1 to 4 for the
        // segments) and a smoothing array of length 6, addressed 1 to 5.
        this.minCurvatures = new double[this.pointCount];
        this.maxCurvatures = new double[this.pointCount];
        this.smoothingDistances = new double[this.pointCount+1];
    }

    public SplineTypes InterpolationType()
    {
        return this.interpolationType;
    }

    /// <summary>
    /// This applies the kind to every axis spline even when it is unchanged, so it also serves to
    /// refresh them.
    /// </summary>
    public void InterpolationType(SplineTypes a)
    {
        this.interpolationType = a;

        // Only the kind is sent. Point counts, knots and tangents already set on the axis splines
        // are left as they are.
        for (int i = 0; i < this.axisCount; i++)
            this.axisSplines[i].InterpolationType(this.interpolationType);
    }

    /// <summary>
    /// This returns the live array, so a caller's writes change the tangents that Calculate uses.
    /// </summary>
    public double[] StartTangent()
    {
        return this.startTangents;
    }

    /// <summary>
    /// Live array like StartTangent, so writes to it take effect in the next Calculate.
    /// </summary>
    public double[] EndTangent()
    {
        return this.endTangents;
    }

    /// <summary>
    /// Returns the live array. Its splines hold the coordinates that Calculate reads, and this
    /// class has no other way to set point values.
    /// </summary>
    public IMotionSpline[] AxisSplines()
    {
        return this.axisSplines;
    }

    /// <summary>
    /// EvaluateExtrema fills this array and PointCount replaces it, so fetch it again after
    /// changing the count.
    /// </summary>
    public double[] MinCurvatures()
    {
        return this.minCurvatures;
    }

    /// <summary>
    /// Same ownership as MinCurvatures.
    /// </summary>
    public double[] MaxCurvatures()
    {
        return this.maxCurvatures;
    }

    /// <summary>
    /// Calculate and the Linear branch of EvaluateExtrema read entries 1 to pointCount. This class
    /// never reads entry 0.
    /// </summary>
    public double[] SmoothingDistance()
    {
        return this.smoothingDistances;
    }

    /// <summary>
    /// The name is stored on segment 0 of the first axis spline, while EvaluateExtrema reads
    /// segment data from index 1 upward.
    /// </summary>
    public String Label()
    {
        return this.axisSplines[0].Segments()[0].Name();
    }

    /// <summary>
    /// Only the name on that segment is loaded. Tangents, counts, arrays and point values are
    /// unchanged.
    /// </summary>
    public void Reset(String label)
    {
        this.axisSplines[0].Segments()[0].LoadName(label);
    }

    /// <summary>
    /// This sets up every axis spline before fitting. It returns 0 on success or the first
    /// negative axis spline status.
    /// </summary>
    public int Calculate()
    {
        int i, j, status;
        double startNorm, endNorm;

        startNorm = 0.0;
        endNorm = 0.0;
        // First pass: every axis gets knot 1 = 0 and smoothing distance 1. The squares of each
        // axis's start and end tangents are added to the norms unless the tangent is 1.0E+30 or
        // more.
        for (i = 0; i < this.axisCount; i++)
        {
            this.axisSplines[i].Knots()[1] = 0.0;
            this.axisSplines[i].SmoothingDistance()[1] = this.smoothingDistances[1];
            if (this.startTangents[i] < 1.0E+30)
                startNorm += this.startTangents[i]*this.startTangents[i];

            if (this.endTangents[i] < 1.0E+30)
                endNorm += this.endTangents[i]*this.endTangents[i];
        }
        // Example: start tangents (3, 4) give startNorm 5. With (3, 1.0E+30), only the 3 counts
        // and startNorm is 3.
        startNorm = Math.Sqrt(startNorm);
        endNorm = Math.Sqrt(endNorm);

        // Chord-length parameter: knot j is knot j - 1 plus the straight distance between points j
        // - 1 and j, measured over all axes, and every axis receives the same knot. Example:
        // points (0,0), (3,4), (3,10) give knots 0, 5 and 11.
        for (j = 2; j <= this.pointCount; j++)
        {
            double delta;
            double chord = 0.0;
            for (i = 0; i < this.axisCount; i++)
            {
                // Values are read at j - 1 and j for j up to pointCount, so each axis spline holds
                // its points at indices 1 to pointCount.
                delta = (this.axisSplines[i].Values()[j] - this.axisSplines[i].Values()[j-1]);
                chord += delta*delta;
            }
            // Two equal consecutive points give a chord of 0, so knot j equals knot j - 1 and that
            // segment has zero length.
            chord = Math.Sqrt(chord);

            for (i = 0; i < this.axisCount; i++)
            {
                // Knots add up from knot 1 = 0, so the last knot equals the total length of the
                // polygon through all points.
                this.axisSplines[i].Knots()[j] = this.axisSplines[i].Knots()[j-1] + chord;
                // Smoothing distances are indexed 1 to pointCount, which is why their array has one
                // extra slot.
                this.axisSplines[i].SmoothingDistance()[j] = this.smoothingDistances[j];
            }
        }

        // Second pass: each tangent is divided by its norm, so the start and end directions become
        // unit vectors across axes. With (3, 4) the axes get 0.6 and 0.8. With (3, 1.0E+30) they
        // get 1.0 and 1.0E+30. A zero norm, as with (0, 0), passes the raw values on.
        for (i = 0; i < this.axisCount; i++)
        {
            if (this.startTangents[i]  < 1.0E30 && startNorm > 0.0)
                this.axisSplines[i].StartDerivative(this.startTangents[i]/startNorm);
            else
                this.axisSplines[i].StartDerivative(this.startTangents[i]);
            // The start second derivative is 0 for every kind. Only the end value depends on the
            // kind.
            this.axisSplines[i].StartSecondDerivative(0.0);

            if (this.endTangents[i]  < 1.0E30 && endNorm > 0.0)
                this.axisSplines[i].EndDerivative(this.endTangents[i]/endNorm);
            else
                this.axisSplines[i].EndDerivative(this.endTangents[i]);

            // In the quartic mode the axis spline receives the 1.0E+30 value that marks unset;
            // every other mode receives 0.
            if (this.interpolationType == SplineTypes.Quartic)
                this.axisSplines[i].EndSecondDerivative(1.0E+30);
            else
                this.axisSplines[i].EndSecondDerivative(0.0);

            // Axis splines are configured one axis at a time, and the first negative status is
            // returned immediately. Axes after the failing one are left without their tangents.
            status = this.axisSplines[i].Calculate();
            // Any status of 0 or more counts as success, and the loop moves on to the next axis.
            if (status < 0)
                return status;
        }

        return 0;
    }

    /// <summary>
    /// This fills minCurvatures and maxCurvatures, with index 0 holding the whole-path minimum and
    /// maximum and index j holding segment j. Series counts other than 2 or 3 give all zeros. It
    /// returns false when the label is empty or the kind is not handled.
    /// </summary>
    public bool EvaluateExtrema()
    {
        if (this.Label() == String.Empty) return false;

        // Each branch that needs a polynomial creates one object and reuses it for every segment,
        // overwriting its coefficients before each use.
        IPolynomialCurve polynomial;

        // Every branch measures the length of the second-derivative vector across axes. If one
        // axis on a segment is c0 + c1·t + … + c5·t⁵, its second derivative is 2c2 + 6c3·t +
        // 12c4·t² + 20c5·t³. The polynomials built below are that expression squared and summed
        // over axes, and the stored values are square roots of its extremes.
        switch (this.interpolationType)
        {
            // Linear paths are measured through their blends at interior points: each point k from
            // 2 to pointCount - 1 with a positive smoothing distance, using the span of axis 0's
            // blend.
            case SplineTypes.Linear:
                polynomial = PolynomialCurveFactory.Create();

                if (this.axisCount == 2)
                {
                    // Index 1 is the start point, which has no blend, so it stays 0 in this
                    // branch. With only 2 points the loop below does not run, and all four entries
                    // stay 0.
                    this.minCurvatures[0]	= 0.0;
                    this.minCurvatures[1]	= 0.0;
                    this.maxCurvatures[0]	= 0.0;
                    this.maxCurvatures[1]	= 0.0;

                    // k stops at pointCount - 1 because index pointCount does not exist in these
                    // arrays, so the last point gets no entry.
                    for (int k = 2; k < this.pointCount; k++)
                    {
                        // A point without smoothing has no curved blend, so it gets 0. From k = 3
                        // on, such a point also pulls the whole-path minimum in index 0 down to 0.
                        if (this.smoothingDistances[k] > 0.0)
                        {
                            // Coefficients and span are loaded from the blend first so the
                            // polynomial takes its range. Entries 0 to 7 are then overwritten with
                            // the squared second-derivative polynomial.
                            polynomial.Coefficients(this.axisSplines[0].Blends()[k].Coefficients());
                            polynomial.Span(this.axisSplines[0].Blends()[k].Span());
                            // Example for one axis with c2 = 1, c3 = 1 and the rest 0: x'' = 2 +
                            // 6t, whose square 4 + 24t + 36t² matches entries 0, 1 and 2 here. At
                            // t = 1 both give 64.
                            polynomial.Coefficients()[0] = 4.0*Math.Pow(this.axisSplines[0].Blends()[k].Coefficients()[2], 2.0) + 4.0*Math.Pow(this.axisSplines[1].Blends()[k].Coefficients()[2], 2.0);
                            polynomial.Coefficients()[1] = 24.0 * this.axisSplines[0].Blends()[k].Coefficients()[2] * this.axisSplines[0].Blends()[k].Coefficients()[3] + 24.0 * this.axisSplines[1].Blends()[k].Coefficients()[2] * this.axisSplines[1].Blends()[k].Coefficients()[3];
                            polynomial.Coefficients()[2] = 48.0 * this.axisSplines[0].Blends()[k].Coefficients()[2] * this.axisSplines[0].Blends()[k].Coefficients()[4] + 36.0 * Math.Pow(this.axisSplines[0].Blends()[k].Coefficients()[3], 2.0) + 48.0 * this.axisSplines[1].Blends()[k].Coefficients()[2] * this.axisSplines[1].Blends()[k].Coefficients()[4] + 36.0 * Math.Pow(this.axisSplines[1].Blends()[k].Coefficients()[3], 2.0);
                            polynomial.Coefficients()[3] = 80.0 * this.axisSplines[0].Blends()[k].Coefficients()[2] * this.axisSplines[0].Blends()[k].Coefficients()[5] + 144.0 * this.axisSplines[0].Blends()[k].Coefficients()[3] * this.axisSplines[0].Blends()[k].Coefficients()[4] + 80.0 * this.axisSplines[1].Blends()[k].Coefficients()[2] * this.axisSplines[1].Blends()[k].Coefficients()[5] + 144.0 * this.axisSplines[1].Blends()[k].Coefficients()[3] * this.axisSplines[1].Blends()[k].Coefficients()[4];
                            polynomial.Coefficients()[4] = 240.0 * this.axisSplines[0].Blends()[k].Coefficients()[3] * this.axisSplines[0].Blends()[k].Coefficients()[5] + 144.0 * Math.Pow(this.axisSplines[0].Blends()[k].Coefficients()[4], 2.0) + 240.0 * this.axisSplines[1].Blends()[k].Coefficients()[3] * this.axisSplines[1].Blends()[k].Coefficients()[5] + 144.0 * Math.Pow(this.axisSplines[1].Blends()[k].Coefficients()[4], 2.0);
                            polynomial.Coefficients()[5] = 480.0 * this.axisSplines[0].Blends()[k].Coefficients()[4] * this.axisSplines[0].Blends()[k].Coefficients()[5] + 480.0 * this.axisSplines[1].Blends()[k].Coefficients()[4] * this.axisSplines[1].Blends()[k].Coefficients()[5];
                            polynomial.Coefficients()[6] = 400.0 * Math.Pow(this.axisSplines[1].Blends()[k].Coefficients()[5], 2.0) + 400.0 * Math.Pow(this.axisSplines[0].Blends()[k].Coefficients()[5], 2.0);
                            // A quintic's second derivative is cubic, so its square reaches only
                            // degree 6 and entry 7 is cleared.
                            polynomial.Coefficients()[7] = 0.0;

                            // 'Rechenstack'
                            polynomial.ComputeStateAtPoint();

                            // 'Nullstellen bestimmen
                            polynomial.AutoUpdate(false);

                            // 'Test-Differenz: Extremstelle ermitteln
                            polynomial.ComputeValueRange();

                            // MinimumValue and MaximumValue refer to the squared length. Values
                            // below 0 are clamped to 0 before the root. Example: a range of 9 to
                            // 25 stores 3 and 5.
                            this.minCurvatures[k] = Math.Sqrt(Math.Max(0.0, polynomial.MinimumValue()));
                            this.maxCurvatures[k] = Math.Sqrt(Math.Max(0.0, polynomial.MaximumValue()));
                        }
                        else
                        {
                            this.minCurvatures[k] = 0.0;
                            this.maxCurvatures[k] = 0.0;
                        }

                        // Point 2 is the first one visited, so it seeds the whole-path entries.
                        // Later points can only lower the minimum or raise the maximum.
                        if (k == 2)
                        {
                            this.minCurvatures[0] = this.minCurvatures[2];
                            this.minCurvatures[1] = 0.0;
                            this.maxCurvatures[0] = this.maxCurvatures[2];
                            this.maxCurvatures[1] = 0.0;
                        }
                        else
                        {
                            // Later points fold into index 0 by keeping the smaller minimum and
                            // the larger maximum.
                            double d3 = this.minCurvatures[k];
                            if (d3 < this.minCurvatures[0])
                                this.minCurvatures[0] = d3;

                            d3 = this.maxCurvatures[k];
                            if (d3 > this.maxCurvatures[0])
                                this.maxCurvatures[0] = d3;
                        }
                    }
                }
                else if (this.axisCount == 3)
                {
                    // Same steps as the two-axis case, with the terms of axis 2 added to each
                    // coefficient.
                    this.minCurvatures[0]	= 0.0;
                    this.minCurvatures[1]	= 0.0;
                    this.maxCurvatures[0]	= 0.0;
                    this.maxCurvatures[1]	= 0.0;

                    for (int i = 2; i < this.pointCount; i++)
                    {
                        if (this.smoothingDistances[i] > 0.0)
                        {
                            polynomial.Coefficients(this.axisSplines[0].Blends()[i].Coefficients());
                            polynomial.Span(this.axisSplines[0].Blends()[i].Span());
                            polynomial.Coefficients()[0] = 4.0*Math.Pow(this.axisSplines[0].Blends()[i].Coefficients()[2], 2.0) + 4.0*Math.Pow(this.axisSplines[1].Blends()[i].Coefficients()[2], 2.0) + 4.0*Math.Pow(this.axisSplines[2].Blends()[i].Coefficients()[2], 2.0);
                            polynomial.Coefficients()[1] = 24.0 * this.axisSplines[0].Blends()[i].Coefficients()[2] * this.axisSplines[0].Blends()[i].Coefficients()[3] + 24.0 * this.axisSplines[1].Blends()[i].Coefficients()[2] * this.axisSplines[1].Blends()[i].Coefficients()[3] + 24.0 * this.axisSplines[2].Blends()[i].Coefficients()[2] * this.axisSplines[2].Blends()[i].Coefficients()[3];
                            polynomial.Coefficients()[2] = 48.0 * this.axisSplines[0].Blends()[i].Coefficients()[2] * this.axisSplines[0].Blends()[i].Coefficients()[4] + 36.0 * Math.Pow(this.axisSplines[0].Blends()[i].Coefficients()[3], 2.0) + 48.0 * this.axisSplines[1].Blends()[i].Coefficients()[2] * this.axisSplines[1].Blends()[i].Coefficients()[4] + 36.0 * Math.Pow(this.axisSplines[1].Blends()[i].Coefficients()[3], 2.0) + 48.0 * this.axisSplines[2].Blends()[i].Coefficients()[2] * this.axisSplines[2].Blends()[i].Coefficients()[4] + 36.0 * Math.Pow(this.axisSplines[2].Blends()[i].Coefficients()[3], 2.0);
                            polynomial.Coefficients()[3] = 80.0 * this.axisSplines[0].Blends()[i].Coefficients()[2] * this.axisSplines[0].Blends()[i].Coefficients()[5] + 144.0 * this.axisSplines[0].Blends()[i].Coefficients()[3] * this.axisSplines[0].Blends()[i].Coefficients()[4] + 80.0 * this.axisSplines[1].Blends()[i].Coefficients()[2] * this.axisSplines[1].Blends()[i].Coefficients()[5] + 144.0 * this.axisSplines[1].Blends()[i].Coefficients()[3] * this.axisSplines[1].Blends()[i].Coefficients()[4] + 80.0 * this.axisSplines[2].Blends()[i].Coefficients()[2] * this.axisSplines[2].Blends()[i].Coefficients()[5] + 144.0 * this.axisSplines[2].Blends()[i].Coefficients()[3] * this.axisSplines[2].Blends()[i].Coefficients()[4];
                            polynomial.Coefficients()[4] = 240.0 * this.axisSplines[0].Blends()[i].Coefficients()[3] * this.axisSplines[0].Blends()[i].Coefficients()[5] + 144.0 * Math.Pow(this.axisSplines[0].Blends()[i].Coefficients()[4], 2.0) + 240.0 * this.axisSplines[1].Blends()[i].Coefficients()[3] * this.axisSplines[1].Blends()[i].Coefficients()[5] + 144.0 * Math.Pow(this.axisSplines[1].Blends()[i].Coefficients()[4], 2.0) + 240.0 * this.axisSplines[2].Blends()[i].Coefficients()[3] * this.axisSplines[2].Blends()[i].Coefficients()[5] + 144.0 * Math.Pow(this.axisSplines[2].Blends()[i].Coefficients()[4], 2.0);
                            polynomial.Coefficients()[5] = 480.0 * this.axisSplines[0].Blends()[i].Coefficients()[4] * this.axisSplines[0].Blends()[i].Coefficients()[5] + 480.0 * this.axisSplines[1].Blends()[i].Coefficients()[4] * this.axisSplines[1].Blends()[i].Coefficients()[5] + 480.0 * this.axisSplines[2].Blends()[i].Coefficients()[4] * this.axisSplines[2].Blends()[i].Coefficients()[5];
                            polynomial.Coefficients()[6] = 400.0 * Math.Pow(this.axisSplines[1].Blends()[i].Coefficients()[5], 2.0) + 400.0 * Math.Pow(this.axisSplines[0].Blends()[i].Coefficients()[5], 2.0) + 400.0 * Math.Pow(this.axisSplines[2].Blends()[i].Coefficients()[5], 2.0);
                            polynomial.Coefficients()[7] = 0.0;

                            // 'Rechenstack'
                            polynomial.ComputeStateAtPoint();

                            // 'Nullstellen bestimmen
                            polynomial.AutoUpdate(false);

                            // 'Test-Differenz: Extremstelle ermitteln
                            polynomial.ComputeValueRange();

                            this.minCurvatures[i] = Math.Sqrt(Math.Max(0.0, polynomial.MinimumValue()));
                            this.maxCurvatures[i] = Math.Sqrt(Math.Max(0.0, polynomial.MaximumValue()));
                        }
                        else
                        {
                            this.minCurvatures[i] = 0.0;
                            this.maxCurvatures[i] = 0.0;
                        }

                        if (i == 2)
                        {
                            this.minCurvatures[0] = this.minCurvatures[2];
                            this.minCurvatures[1] = 0.0;
                            this.maxCurvatures[0] = this.maxCurvatures[2];
                            this.maxCurvatures[1] = 0.0;
                        }
                        else
                        {
                            double d3 = this.minCurvatures[i];
                            if (d3 < this.minCurvatures[0])
                                this.minCurvatures[0] = d3;

                            d3 = this.maxCurvatures[i];
                            if (d3 > this.maxCurvatures[0])
                                this.maxCurvatures[0] = d3;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < this.pointCount; i++)
                    {
                        this.minCurvatures[i] = 0.0;
                        this.maxCurvatures[i] = 0.0;
                    }
                }

                break;

            // Cubic segments need no polynomial object. The squared second derivative is only
            // quadratic in t, so its extremes lie at the two ends or at the vertex tested below.
            case SplineTypes.Cubic:
                if (this.axisCount == 2) // '2 Datensätze
                {
                    for (int j = 1; j < this.pointCount; j++)
                    {
                        // The start-of-segment value seeds both the minimum and the maximum of
                        // segment j. Segment 1 also seeds the whole-path entries before any
                        // comparison, so index 0 then takes part in the peak and end checks of
                        // segment 1.
                        this.minCurvatures[j] = Math.Sqrt(Math.Pow(this.axisSplines[0].Segments()[j].StartAcceleration(), 2.0) + Math.Pow(this.axisSplines[1].Segments()[j].StartAcceleration(), 2.0));
                        this.maxCurvatures[j] = this.minCurvatures[j];
                        if (j == 1)
                        {
                            this.minCurvatures[0] = this.minCurvatures[1];
                            this.maxCurvatures[0] = this.maxCurvatures[1];
                        }

                        double[] c0 = this.axisSplines[0].Segments()[j].Coefficients();
                        double[] c1 = this.axisSplines[1].Segments()[j].Coefficients();

                        // For a cubic, squaring 2c2 + 6c3·t and summing over axes gives B =
                        // 24Σc2c3 and C = 36Σc3², which are these two values.
                        double linear = 24.0 * c0[2] * c0[3] + 24.0 * c1[2] * c1[3];
                        double quadratic = 36.0 * Math.Pow(c0[3], 2.0) + 36.0 * Math.Pow(c1[3], 2.0);
                        // The vertex of q(t) = A + B·t + C·t² lies at t = -B/(2C). It is only
                        // considered when it lies inside the segment, after 0 and before the
                        // segment length returned by Scalar(). If C is zero the division gives an
                        // infinity or NaN instead of throwing, and the comparisons then decide
                        // whether the vertex is skipped.
                        if (-0.5 * linear / quadratic > 0.0 && -0.5 * linear / quadratic < this.axisSplines[0].Segments()[j].Span())
                        {
                            // The value at the vertex is A - B²/(4C), with A = 4Σc2². Example:
                            // A=4, B=-8, C=4 gives 4 - 64/16 = 0. A negative result comes only
                            // from rounding where the curvature vanishes, so it counts as 0.
                            double peak = -1.0 / quadratic * Math.Pow(linear, 2.0) / 4.0 + 4.0 * Math.Pow(c0[2], 2.0) + 4.0 * Math.Pow(c1[2], 2.0);
                            peak = Math.Max(0.0, peak);
                            peak = Math.Sqrt(peak);
                            if (peak < this.minCurvatures[j])
                                this.minCurvatures[j] = peak;
                            if (peak > this.maxCurvatures[j])
                                this.maxCurvatures[j] = peak;
                            if (peak < this.minCurvatures[0])
                                this.minCurvatures[0] = peak;
                            if (peak > this.maxCurvatures[0])
                                this.maxCurvatures[0] = peak;
                        }

                        // The end-of-segment value completes the check for segment j. Like the
                        // peak, it also updates the whole-path entries directly.
                        double edge = Math.Sqrt(Math.Pow(this.axisSplines[0].Segments()[j].EndAcceleration(), 2.0) + Math.Pow(this.axisSplines[1].Segments()[j].EndAcceleration(), 2.0));
                        if (edge < this.minCurvatures[j])
                            this.minCurvatures[j] = edge;
                        if (edge > this.maxCurvatures[j])
                            this.maxCurvatures[j] = edge;
                        if (edge < this.minCurvatures[0])
                            this.minCurvatures[0] = edge;
                        if (edge > this.maxCurvatures[0])
                            this.maxCurvatures[0] = edge;
                    }
                }
                else if (this.axisCount == 3) // '3 Datensätze
                {
                    // Same steps as the two-axis case with axis 2 added to every sum, including
                    // the vertex test against axis 0's span.
                    for (int j = 1; j < this.pointCount; j++)
                    {
                        this.minCurvatures[j] = Math.Sqrt(Math.Pow(this.axisSplines[0].Segments()[j].StartAcceleration(), 2.0) + Math.Pow(this.axisSplines[1].Segments()[j].StartAcceleration(), 2.0) + Math.Pow(this.axisSplines[2].Segments()[j].StartAcceleration(), 2.0));
                        this.maxCurvatures[j] = this.minCurvatures[j];
                        if (j == 1)
                        {
                            this.minCurvatures[0] = this.minCurvatures[1];
                            this.maxCurvatures[0] = this.maxCurvatures[1];
                        }

                        double[] c0 = this.axisSplines[0].Segments()[j].Coefficients();
                        double[] c1 = this.axisSplines[1].Segments()[j].Coefficients();
                        double[] c2 = this.axisSplines[2].Segments()[j].Coefficients();

                        double linear = 24.0 * c0[2] * c0[3] + 24.0 * c1[2] * c1[3] + 24.0 * c2[2] * c2[3];
                        double quadratic = 36.0 * Math.Pow(c0[3], 2.0) + 36.0 * Math.Pow(c1[3], 2.0) + 36.0 * Math.Pow(c2[3], 2.0);
                        if (-0.5 * linear / quadratic > 0.0 && -0.5 * linear / quadratic < this.axisSplines[0].Segments()[j].Span())
                        {
                            double peak = -1.0 / quadratic * Math.Pow(linear, 2.0) / 4.0 + 4.0 * Math.Pow(c0[2], 2.0) + 4.0 * Math.Pow(c1[2], 2.0) + 4.0 * Math.Pow(c2[2], 2.0);
                            peak = Math.Max(0.0, peak);
                            peak = Math.Sqrt(peak);
                            if (peak < this.minCurvatures[j])
                                this.minCurvatures[j] = peak;
                            if (peak > this.maxCurvatures[j])
                                this.maxCurvatures[j] = peak;
                            if (peak < this.minCurvatures[0])
                                this.minCurvatures[0] = peak;
                            if (peak > this.maxCurvatures[0])
                                this.maxCurvatures[0] = peak;
                        }

                        double edge = Math.Sqrt(Math.Pow(this.axisSplines[0].Segments()[j].EndAcceleration(), 2.0) + Math.Pow(this.axisSplines[1].Segments()[j].EndAcceleration(), 2.0) + Math.Pow(this.axisSplines[2].Segments()[j].EndAcceleration(), 2.0));
                        if (edge < this.minCurvatures[j])
                            this.minCurvatures[j] = edge;
                        if (edge > this.maxCurvatures[j])
                            this.maxCurvatures[j] = edge;
                        if (edge < this.minCurvatures[0])
                            this.minCurvatures[0] = edge;
                        if (edge > this.maxCurvatures[0])
                            this.maxCurvatures[0] = edge;
                    }
                }
                else
                {
                    for (int i = 0; i < this.pointCount; i++)
                    {
                        this.minCurvatures[i] = 0.0;
                        this.maxCurvatures[i] = 0.0;
                    }
                }
                break;

            // Quartic segments use the polynomial object because the squared second derivative
            // reaches degree 4.
            case SplineTypes.Quartic:
                polynomial = PolynomialCurveFactory.Create();

                if (this.axisCount == 2) // '2 Datensätze
                {
                    for (int j = 1; j < this.pointCount; j++)
                    {
                        double d3;

                        // This writes 0 into entry 5 of each segment's own coefficient array
                        // inside the axis splines, so the segments still hold that zero after this
                        // method returns.
                        this.axisSplines[0].Segments()[j].Coefficients()[5] = 0.0;
                        this.axisSplines[1].Segments()[j].Coefficients()[5] = 0.0;

                        // 'Rechenstack'
                        polynomial.Coefficients(this.axisSplines[0].Segments()[j].Coefficients());
                        polynomial.Span(this.axisSplines[0].Segments()[j].Span());

                        // Entries 0 to 4 are (2c2 + 6c3·t + 12c4·t²) squared and summed over axes.
                        // Unlike the quintic formulas, no c5 terms appear, and entries 5 to 7 are
                        // cleared.
                        polynomial.Coefficients()[0] = 4.0 * Math.Pow(this.axisSplines[0].Segments()[j].Coefficients()[2], 2.0) + 4.0 * Math.Pow(this.axisSplines[1].Segments()[j].Coefficients()[2], 2.0);
                        polynomial.Coefficients()[1] = 24.0 * this.axisSplines[0].Segments()[j].Coefficients()[2] * this.axisSplines[0].Segments()[j].Coefficients()[3] + 24.0 * this.axisSplines[1].Segments()[j].Coefficients()[2] * this.axisSplines[1].Segments()[j].Coefficients()[3];
                        polynomial.Coefficients()[2] = 48.0 * this.axisSplines[0].Segments()[j].Coefficients()[2] * this.axisSplines[0].Segments()[j].Coefficients()[4] + 36.0 * Math.Pow(this.axisSplines[0].Segments()[j].Coefficients()[3], 2.0) + 48.0 * this.axisSplines[1].Segments()[j].Coefficients()[2] * this.axisSplines[1].Segments()[j].Coefficients()[4] + 36.0 * Math.Pow(this.axisSplines[1].Segments()[j].Coefficients()[3], 2.0);
                        polynomial.Coefficients()[3] = 144.0 * this.axisSplines[0].Segments()[j].Coefficients()[3] * this.axisSplines[0].Segments()[j].Coefficients()[4] + 144.0 * this.axisSplines[1].Segments()[j].Coefficients()[3] * this.axisSplines[1].Segments()[j].Coefficients()[4];
                        polynomial.Coefficients()[4] = 144.0 * Math.Pow(this.axisSplines[0].Segments()[j].Coefficients()[4], 2.0) + 144.0 * Math.Pow(this.axisSplines[1].Segments()[j].Coefficients()[4], 2.0);
                        polynomial.Coefficients()[5] = 0.0;
                        polynomial.Coefficients()[6] = 0.0;
                        polynomial.Coefficients()[7] = 0.0;

                        // 'Rechenstack'
                        polynomial.ComputeStateAtPoint();

                        // 'Nullstellen bestimmen
                        polynomial.AutoUpdate(false);

                        // 'Test-Differenz: Extremstelle ermitteln
                        polynomial.ComputeValueRange();

                        this.minCurvatures[j] = Math.Sqrt(Math.Max(0.0, polynomial.MinimumValue()));
                        this.maxCurvatures[j] = Math.Sqrt(Math.Max(0.0, polynomial.MaximumValue()));

                        if (j == 1)
                        {
                            this.minCurvatures[0] = this.minCurvatures[1];
                            this.maxCurvatures[0] = this.maxCurvatures[1];
                        }
                        else
                        {
                            // d3 recomputes the value just stored at index j, so the whole-path
                            // entry is compared against the segment's own result.
                            d3 = Math.Sqrt(Math.Max(0.0, polynomial.MinimumValue()));
                            if (d3 < this.minCurvatures[0])
                                this.minCurvatures[0] = d3;

                            d3 = Math.Sqrt(Math.Max(0.0, polynomial.MaximumValue()));
                            if (d3 > this.maxCurvatures[0])
                                this.maxCurvatures[0] = d3;
                        }
                    }
                }
                else if (this.axisCount == 3) // '3 Datensätze
                {
                    // Three-axis version of the same quartic steps, including the writes of 0 into
                    // entry 5 of every axis's segment.
                    for (int j = 1; j < this.pointCount; j++)
                    {
                        double d3;

                        this.axisSplines[0].Segments()[j].Coefficients()[5] = 0.0;
                        this.axisSplines[1].Segments()[j].Coefficients()[5] = 0.0;
                        this.axisSplines[2].Segments()[j].Coefficients()[5] = 0.0;

                        // 'Rechenstack'
                        polynomial.Coefficients(this.axisSplines[0].Segments()[j].Coefficients());
                        polynomial.Span(this.axisSplines[0].Segments()[j].Span());

                        polynomial.Coefficients()[0] = 4.0 * Math.Pow(this.axisSplines[0].Segments()[j].Coefficients()[2], 2.0) + 4.0 * Math.Pow(this.axisSplines[1].Segments()[j].Coefficients()[2], 2.0) + 4.0 * Math.Pow(this.axisSplines[2].Segments()[j].Coefficients()[2], 2.0);
                        polynomial.Coefficients()[1] = 24.0 * this.axisSplines[0].Segments()[j].Coefficients()[2] * this.axisSplines[0].Segments()[j].Coefficients()[3] + 24.0 * this.axisSplines[1].Segments()[j].Coefficients()[2] * this.axisSplines[1].Segments()[j].Coefficients()[3] + 24.0 * this.axisSplines[2].Segments()[j].Coefficients()[2] * this.axisSplines[2].Segments()[j].Coefficients()[3];
                        polynomial.Coefficients()[2] = 48.0 * this.axisSplines[0].Segments()[j].Coefficients()[2] * this.axisSplines[0].Segments()[j].Coefficients()[4] + 36.0 * Math.Pow(this.axisSplines[0].Segments()[j].Coefficients()[3], 2.0) + 48.0 * this.axisSplines[1].Segments()[j].Coefficients()[2] * this.axisSplines[1].Segments()[j].Coefficients()[4] + 36.0 * Math.Pow(this.axisSplines[1].Segments()[j].Coefficients()[3], 2.0) + 48.0 * this.axisSplines[2].Segments()[j].Coefficients()[2] * this.axisSplines[2].Segments()[j].Coefficients()[4] + 36.0 * Math.Pow(this.axisSplines[2].Segments()[j].Coefficients()[3], 2.0);
                        polynomial.Coefficients()[3] = 144.0 * this.axisSplines[0].Segments()[j].Coefficients()[3] * this.axisSplines[0].Segments()[j].Coefficients()[4] + 144.0 * this.axisSplines[1].Segments()[j].Coefficients()[3] * this.axisSplines[1].Segments()[j].Coefficients()[4] + 144.0 * this.axisSplines[2].Segments()[j].Coefficients()[3] * this.axisSplines[2].Segments()[j].Coefficients()[4];
                        polynomial.Coefficients()[4] = 144.0 * Math.Pow(this.axisSplines[0].Segments()[j].Coefficients()[4], 2.0) + 144.0 * Math.Pow(this.axisSplines[1].Segments()[j].Coefficients()[4], 2.0) + 144.0 * Math.Pow(this.axisSplines[2].Segments()[j].Coefficients()[4], 2.0);
                        polynomial.Coefficients()[5] = 0.0;
                        polynomial.Coefficients()[6] = 0.0;
                        polynomial.Coefficients()[7] = 0.0;

                        // 'Rechenstack'
                        polynomial.ComputeStateAtPoint();

                        // 'Nullstellen bestimmen
                        polynomial.AutoUpdate(false);

                        // 'Test-Differenz: Extremstelle ermitteln
                        polynomial.ComputeValueRange();

                        this.minCurvatures[j] = Math.Sqrt(Math.Max(0.0, polynomial.MinimumValue()));
                        this.maxCurvatures[j] = Math.Sqrt(Math.Max(0.0, polynomial.MaximumValue()));

                        if (j == 1)
                        {
                            this.minCurvatures[0] = this.minCurvatures[1];
                            this.maxCurvatures[0] = this.maxCurvatures[1];
                        }
                        else
                        {
                            d3 = Math.Sqrt(Math.Max(0.0, polynomial.MinimumValue()));
                            if (d3 < this.minCurvatures[0])
                                this.minCurvatures[0] = d3;

                            d3 = Math.Sqrt(Math.Max(0.0, polynomial.MaximumValue()));
                            if (d3 > this.maxCurvatures[0])
                                this.maxCurvatures[0] = d3;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < this.pointCount; i++)
                    {
                        this.minCurvatures[i] = 0.0;
                        this.maxCurvatures[i] = 0.0;
                    }
                }
                break;

            // Quintic segments use the full degree-6 expression: the same formulas as the Linear
            // blends, but taken from segment j of each axis.
            case SplineTypes.Quintic:
                polynomial = PolynomialCurveFactory.Create();

                if (this.axisCount == 2) // '2 Datensätze
                {
                    for (int j = 1; j < this.pointCount; j++)
                    {
                        // c0 and c1 are the coefficient arrays of axes 0 and 1 for segment j. c0
                        // is also handed to the polynomial before its entries are overwritten.
                        double[] c0 = this.axisSplines[0].Segments()[j].Coefficients();
                        double[] c1 = this.axisSplines[1].Segments()[j].Coefficients();

                        polynomial.Coefficients(c0);
                        polynomial.Span(this.axisSplines[0].Segments()[j].Span());
                        polynomial.Coefficients()[0] = 4.0 * Math.Pow(c0[2], 2.0) + 4.0 * Math.Pow(c1[2], 2.0);
                        polynomial.Coefficients()[1] = 24.0 * c0[2] * c0[3] + 24.0 * c1[2] * c1[3];
                        polynomial.Coefficients()[2] = 48.0 * c0[2] * c0[4] + 36.0 * Math.Pow(c0[3], 2.0) + 48.0 * c1[2] * c1[4] + 36.0 * Math.Pow(c1[3], 2.0);
                        polynomial.Coefficients()[3] = 80.0 * c0[2] * c0[5] + 144.0 * c0[3] * c0[4] + 80.0 * c1[2] * c1[5] + 144.0 * c1[3] * c1[4];
                        polynomial.Coefficients()[4] = 240.0 * c0[3] * c0[5] + 144.0 * Math.Pow(c0[4], 2.0) + 240.0 * c1[3] * c1[5] + 144.0 * Math.Pow(c1[4], 2.0);
                        polynomial.Coefficients()[5] = 480.0 * c0[4] * c0[5] + 480.0 * c1[4] * c1[5];
                        polynomial.Coefficients()[6] = 400.0 * Math.Pow(c1[5], 2.0) + 400.0 * Math.Pow(c0[5], 2.0);
                        polynomial.Coefficients()[7] = 0.0;

                        // 'Rechenstack'
                        polynomial.ComputeStateAtPoint();

                        // 'Nullstellen bestimmen
                        polynomial.AutoUpdate(false);

                        // 'Test-Differenz: Extremstelle ermitteln
                        polynomial.ComputeValueRange();

                        // Example: if the squared length on the segment ranges from 0 to 16, index
                        // j gets 0 and 4.
                        this.minCurvatures[j] = Math.Sqrt(Math.Max(0.0, polynomial.MinimumValue()));
                        this.maxCurvatures[j] = Math.Sqrt(Math.Max(0.0, polynomial.MaximumValue()));

                        if (j == 1)
                        {
                            this.minCurvatures[0] = this.minCurvatures[1];
                            this.maxCurvatures[0] = this.maxCurvatures[1];
                        }
                        else
                        {
                            double d3 = Math.Sqrt(Math.Max(0.0, polynomial.MinimumValue()));
                            if (d3 < this.minCurvatures[0])
                                this.minCurvatures[0] = d3;

                            d3 = Math.Sqrt(Math.Max(0.0, polynomial.MaximumValue()));
                            if (d3 > this.maxCurvatures[0])
                                this.maxCurvatures[0] = d3;
                        }
                    }
                }
                else if (this.axisCount == 3) // '3 Datensätze
                {
                    // Three-axis version, with axis 2's terms added to every coefficient.
                    for (int j = 1; j < this.pointCount; j++)
                    {
                        double[] c0 = this.axisSplines[0].Segments()[j].Coefficients();
                        double[] c1 = this.axisSplines[1].Segments()[j].Coefficients();
                        double[] c2 = this.axisSplines[2].Segments()[j].Coefficients();

                        polynomial.Coefficients(c0);
                        polynomial.Span(this.axisSplines[0].Segments()[j].Span());
                        polynomial.Coefficients()[0] = 4.0 * Math.Pow(c0[2], 2.0) + 4.0 * Math.Pow(c1[2], 2.0) + 4.0 * Math.Pow(c2[2], 2.0);
                        polynomial.Coefficients()[1] = 24.0 * c0[2] * c0[3] + 24.0 * c1[2] * c1[3] + 24.0 * c2[2] * c2[3];
                        polynomial.Coefficients()[2] = 48.0 * c0[2] * c0[4] + 36.0 * Math.Pow(c0[3], 2.0) + 48.0 * c1[2] * c1[4] + 36.0 * Math.Pow(c1[3], 2.0) + 48.0 * c2[2] * c2[4] + 36.0 * Math.Pow(c2[3], 2.0);
                        polynomial.Coefficients()[3] = 80.0 * c0[2] * c0[5] + 144.0 * c0[3] * c0[4] + 80.0 * c1[2] * c1[5] + 144.0 * c1[3] * c1[4] + 80.0 * c2[2] * c2[5] + 144.0 * c2[3] * c2[4];
                        polynomial.Coefficients()[4] = 240.0 * c0[3] * c0[5] + 144.0 * Math.Pow(c0[4], 2.0) + 240.0 * c1[3] * c1[5] + 144.0 * Math.Pow(c1[4], 2.0) + 240.0 * c2[3] * c2[5] + 144.0 * Math.Pow(c2[4], 2.0);
                        polynomial.Coefficients()[5] = 480.0 * c0[4] * c0[5] + 480.0 * c1[4] * c1[5] + 480.0 * c2[4] * c2[5];
                        polynomial.Coefficients()[6] = 400.0 * Math.Pow(c1[5], 2.0) + 400.0 * Math.Pow(c0[5], 2.0) + 400.0 * Math.Pow(c2[5], 2.0);
                        polynomial.Coefficients()[7] = 0.0;

                        // 'Rechenstack'
                        polynomial.ComputeStateAtPoint();

                        // 'Nullstellen bestimmen
                        polynomial.AutoUpdate(false);

                        // 'Test-Differenz: Extremstelle ermitteln
                        polynomial.ComputeValueRange();

                        this.minCurvatures[j] = Math.Sqrt(Math.Max(0.0, polynomial.MinimumValue()));
                        this.maxCurvatures[j] = Math.Sqrt(Math.Max(0.0, polynomial.MaximumValue()));

                        if (j == 1)
                        {
                            this.minCurvatures[0] = this.minCurvatures[1];
                            this.maxCurvatures[0] = this.maxCurvatures[1];
                        }
                        else
                        {
                            double d3 = Math.Sqrt(Math.Max(0.0, polynomial.MinimumValue()));
                            if (d3 < this.minCurvatures[0])
                                this.minCurvatures[0] = d3;

                            d3 = Math.Sqrt(Math.Max(0.0, polynomial.MaximumValue()));
                            if (d3 > this.maxCurvatures[0])
                                this.maxCurvatures[0] = d3;
                        }
                    }
                }
                else
                {
                    for (int k = 0; k < this.pointCount; k++)
                    {
                        this.minCurvatures[k] = 0.0;
                        this.maxCurvatures[k] = 0.0;
                    }
                }

                break;

            // No curvature is computed for point-to-point paths. Every entry is zeroed and the
            // method still returns true.
            case SplineTypes.PointToPoint: //  'none

                for (int k = 0; k < this.pointCount; k++)
                {
                    this.minCurvatures[k] = 0.0;
                    this.maxCurvatures[k] = 0.0;
                }

                break;


            // Any other kind leaves both arrays as they were.
            default:
                return false;
        }

        return true;
    }
}
