using System;
using System.Linq;
using AnalysisKind = SiMoPoly.SplineTypes;

internal sealed class CurveBounds : IIndexedStore
{
    private double[] startValues;
    private double[] endValues;
    private IIntegrator[] integrators;
    private double[] lowerBounds;
    private double[] upperBounds;
    private double[] weights;

    private int seriesCount;
    private int pointCount;
    private AnalysisKind kind;

    /// <summary>
    /// The defaults are two axes, two points, the cubic kind and unit tangents. Every integrator
    /// gets the point count before the kind, the same order used in Reset and SelectIndex.
    /// </summary>
    public CurveBounds()
        : base()
    {
        this.seriesCount = 2;
        this.pointCount = 2;
        this.kind = AnalysisKind.Cubic;
        this.integrators = IndividualFactory.CreateIndividuals(this.seriesCount);
        this.startValues = new double[this.seriesCount];
        this.endValues = new double[this.seriesCount];
        for (int i = 0; i < this.seriesCount; i++)
        {
            this.startValues[i] = (double)1.0;
            this.endValues[i] = (double)1.0;
            this.integrators[i].PointCount(this.pointCount);
            this.integrators[i].InterpolationType(this.kind);
        }
        this.lowerBounds = new double[this.pointCount];
        this.upperBounds = new double[this.pointCount];
        this.weights = new double[this.pointCount + 1];
    }

    public int SeriesCount()
    {
        return this.seriesCount;
    }

    /// <summary>
    /// This changes the axis count, using a minimum of 2, and rebuilds every integrator. Tangents
    /// are reset to 1.0 and the point count and kind are applied again. Passing the current count
    /// does nothing. The bound arrays depend only on pointCount, so they are kept.
    /// </summary>
    public void Reset(int a)
    {

        if (this.seriesCount == a)
            return;

        this.seriesCount = a;
        if (this.seriesCount < 2)
            this.seriesCount = 2;

        this.integrators = IndividualFactory.CreateIndividuals(this.seriesCount);
        this.startValues = new double[this.seriesCount];
        this.endValues = new double[this.seriesCount];

        for (int i = 0; i < this.seriesCount; i++)
        {
            this.startValues[i] = (double) 1.0;
            this.endValues[i] = (double) 1.0;

            this.integrators[i].PointCount(this.pointCount);
            this.integrators[i].InterpolationType(this.kind);
        }
    }

    public int PointCount()
    {
        return this.pointCount;
    }

    /// <summary>
    /// This changes the point count, using a minimum of 2, and pushes it to every integrator before
    /// the kind is applied again. The bound and weight arrays are reallocated, so references
    /// obtained earlier become stale.
    /// </summary>
    public void SelectIndex(int a)
    {
        if (this.pointCount == a)
            return;

        this.pointCount = a;
        if (this.pointCount < 2)
            this.pointCount = 2;

        for (int i = 0; i < this.seriesCount; i++)
        {
            this.integrators[i].PointCount(this.pointCount);
            this.integrators[i].InterpolationType(this.kind);
        }

        this.lowerBounds = new double[this.pointCount];
        this.upperBounds = new double[this.pointCount];
        this.weights = new double[this.pointCount+1];
    }

    public AnalysisKind Kind()
    {
        return this.kind;
    }

    /// <summary>
    /// This applies the kind to every integrator even when it is unchanged, so it also serves to
    /// refresh them.
    /// </summary>
    public void Reset(AnalysisKind a)
    {
        this.kind = a;

        for (int i = 0; i < this.seriesCount; i++)
            this.integrators[i].InterpolationType(this.kind);
    }

    /// <summary>
    /// This returns the live array, so a caller's writes change the tangents that Prepare uses.
    /// </summary>
    public double[] StartValues()
    {
        return this.startValues;
    }

    public double[] EndValues()
    {
        return this.endValues;
    }

    public IIntegrator[] Integrators()
    {
        return this.integrators;
    }

    public double[] LowerBounds()
    {
        return this.lowerBounds;
    }

    /// <summary>
    /// This returns the per-segment maxima array, whose index 0 holds the overall maximum.
    /// </summary>
    public double[] Samples()
    {
        return this.upperBounds;
    }

    public double[] Weights()
    {
        return this.weights;
    }

    public String Label()
    {
        return this.integrators[0].Segments()[0].Name();
    }

    public void Reset(String label)
    {
        this.integrators[0].Segments()[0].LoadName(label);
    }

    /// <summary>
    /// This sets up every axis integrator before fitting. It returns 0 on success or the first
    /// negative integrator status.
    /// </summary>
    public int Prepare()
    {
        int i, j, status;
        double r2, r1;

        r2 = (double) 0.0;
        r1 = (double) 0.0;
        // Values at or above 1.0E+30 mark a tangent component as unset. Such components are kept
        // out of the norm and are later passed on unchanged.
        for (i = 0; i < this.seriesCount; i++)
        {
            // The first knot is fixed at zero so that the chord-length sum starts from the origin.
            this.integrators[i].Knots()[1] = (double)0.0;
            this.integrators[i].SmoothingDistance()[1] = this.weights[1];
            if (this.startValues[i] < (double)1.0E+30)
                r2 += this.startValues[i]*this.startValues[i];

            if (this.endValues[i] < (double)1.0E+30)
                r1 += this.endValues[i]*this.endValues[i];
        }
        r2 = Math.Sqrt(r2);
        r1 = Math.Sqrt(r1);

        // Knots are spaced by chord length, so each knot equals the previous one plus the
        // Euclidean distance between neighbouring points over all axes. Example: points (0,0) and
        // (3,4) give a step of 5. The loop reads index j-1, so point indices start at 1.
        for (j = 2; j <= this.pointCount; j++)
        {
            double d1;
            double d2 = (double) 0.0;
            for (i = 0; i < this.seriesCount; i++)
            {
                d1 = (this.integrators[i].Values()[j] - this.integrators[i].Values()[j-1]);
                d2 += d1*d1;
            }
            d2 = Math.Sqrt(d2);

            for (i = 0; i < this.seriesCount; i++)
            {
                this.integrators[i].Knots()[j] = this.integrators[i].Knots()[j-1] + d2;
                // Weights are indexed 1 to pointCount, which is why the weights array has one
                // extra slot.
                this.integrators[i].SmoothingDistance()[j] = this.weights[j];
            }
        }

        // Tangents are divided by their vector norm so that only the direction is passed on.
        // Example: a start tangent of (3,4) becomes (0.6,0.8). A zero norm skips the division,
        // which avoids dividing by zero.
        for (i = 0; i < this.seriesCount; i++)
        {
            if (this.startValues[i]  < (double) 1.0E30 && r2 > (double) 0.0)
                this.integrators[i].StartDerivative(this.startValues[i]/r2);
            else
                this.integrators[i].StartDerivative(this.startValues[i]);
            this.integrators[i].StartSecondDerivative((double) 0.0);

            if (this.endValues[i]  < (double) 1.0E30 && r1 > (double) 0.0)
                this.integrators[i].EndDerivative(this.endValues[i]/r1);
            else
                this.integrators[i].EndDerivative(this.endValues[i]);

            // In the quartic mode the integrator receives the 1.0E+30 value that marks unset;
            // every other mode receives 0.
            if (this.kind == AnalysisKind.Quartic)
                this.integrators[i].EndSecondDerivative((double)1.0E+30);
            else
                this.integrators[i].EndSecondDerivative((double)0.0);

            // Integrators are configured one axis at a time, and the first negative status is
            // returned immediately. Axes after the failing one are left without their tangents.
            status = this.integrators[i].Calculate();
            if (status < 0)
                return status;
        }

        return 0;
    }

    /// <summary>
    /// This fills lowerBounds and upperBounds, with index 0 holding the whole-path minimum and
    /// maximum and index j holding segment j. Series counts other than 2 or 3 give all zeros. It
    /// returns false when the label is empty or the kind is not handled.
    /// </summary>
    public bool ComputeBounds()
    {
        // The label comes from the first segment of the first axis, and an empty label means
        // nothing is set up to evaluate.
        if (this.Label() == String.Empty) return false;

        IDataSource polynomial;

        switch (this.kind)
        {
            case AnalysisKind.WeightedQuintic:
                polynomial = SolverFactory.Create();

                if (this.seriesCount == 2)
                {
                    this.lowerBounds[0]	= (double) 0.0;
                    this.lowerBounds[1]	= (double) 0.0;
                    this.upperBounds[0]	= (double) 0.0;
                    this.upperBounds[1]	= (double) 0.0;

                    // In this mode only segments from index 2 up to pointCount-1 are evaluated. A
                    // segment whose weight is zero or negative reports 0 for both bounds, and that
                    // 0 still takes part in the overall minimum.
                    for (int k = 2; k < this.pointCount; k++)
                    {
                        if (this.weights[k] > (double) 0.0)
                        {
                            polynomial.LoadVector(this.integrators[0].Blends()[k].Vector());
                            polynomial.LoadScalar(this.integrators[0].Blends()[k].Scalar());
                            // Each segment is evaluated as the sum over axes of (2c2 + 6c3·t +
                            // 12c4·t² + 20c5·t³)², which is the squared second derivative.
                            // Squaring it gives the coefficients 4c2², 24c2c3, 48c2c4+36c3²,
                            // 80c2c5+144c3c4, 240c3c5+144c4², 480c4c5 and 400c5² for powers 0 to
                            // 6. Changing one factor without changing its partner term breaks the
                            // expansion.
                            polynomial.Vector()[0] = (double)4.0*Math.Pow(this.integrators[0].Blends()[k].Vector()[2], (double)2.0) + (double)4.0*Math.Pow(this.integrators[1].Blends()[k].Vector()[2], (double)2.0);
                            polynomial.Vector()[1] = (double)24.0 * this.integrators[0].Blends()[k].Vector()[2] * this.integrators[0].Blends()[k].Vector()[3] + (double)24.0 * this.integrators[1].Blends()[k].Vector()[2] * this.integrators[1].Blends()[k].Vector()[3];
                            polynomial.Vector()[2] = (double)48.0 * this.integrators[0].Blends()[k].Vector()[2] * this.integrators[0].Blends()[k].Vector()[4] + (double)36.0 * Math.Pow(this.integrators[0].Blends()[k].Vector()[3], (double)2.0) + (double)48.0 * this.integrators[1].Blends()[k].Vector()[2] * this.integrators[1].Blends()[k].Vector()[4] + (double)36.0 * Math.Pow(this.integrators[1].Blends()[k].Vector()[3], (double)2.0);
                            polynomial.Vector()[3] = (double)80.0 * this.integrators[0].Blends()[k].Vector()[2] * this.integrators[0].Blends()[k].Vector()[5] + (double)144.0 * this.integrators[0].Blends()[k].Vector()[3] * this.integrators[0].Blends()[k].Vector()[4] + (double)80.0 * this.integrators[1].Blends()[k].Vector()[2] * this.integrators[1].Blends()[k].Vector()[5] + (double)144.0 * this.integrators[1].Blends()[k].Vector()[3] * this.integrators[1].Blends()[k].Vector()[4];
                            polynomial.Vector()[4] = (double)240.0 * this.integrators[0].Blends()[k].Vector()[3] * this.integrators[0].Blends()[k].Vector()[5] + (double)144.0 * Math.Pow(this.integrators[0].Blends()[k].Vector()[4], (double)2.0) + (double)240.0 * this.integrators[1].Blends()[k].Vector()[3] * this.integrators[1].Blends()[k].Vector()[5] + (double)144.0 * Math.Pow(this.integrators[1].Blends()[k].Vector()[4], (double)2.0);
                            polynomial.Vector()[5] = (double)480.0 * this.integrators[0].Blends()[k].Vector()[4] * this.integrators[0].Blends()[k].Vector()[5] + (double)480.0 * this.integrators[1].Blends()[k].Vector()[4] * this.integrators[1].Blends()[k].Vector()[5];
                            polynomial.Vector()[6] = (double) 400.0 * Math.Pow(this.integrators[1].Blends()[k].Vector()[5], (double) 2.0) + (double) 400.0 * Math.Pow(this.integrators[0].Blends()[k].Vector()[5], (double) 2.0);
                            polynomial.Vector()[7] = (double) 0.0;

                            // 'Rechenstack'
                            polynomial.BuildStack();

                            // 'Nullstellen bestimmen
                            polynomial.ScaleFlag(false);

                            // 'Test-Differenz: Extremstelle ermitteln
                            polynomial.FindExtremum();

                            // The solver works on the squared magnitude, so clamping at zero keeps
                            // rounding noise below zero from giving NaN under the square root.
                            // Example: a minimum of -1e-15 becomes 0, and a maximum of 9 becomes
                            // 3.
                            this.lowerBounds[k] = Math.Sqrt(Math.Max((double) 0.0, polynomial.MinimumValue()));
                            this.upperBounds[k] = Math.Sqrt(Math.Max((double) 0.0, polynomial.MaximumValue()));
                        }
                        else
                        {
                            this.lowerBounds[k] = (double) 0.0;
                            this.upperBounds[k] = (double) 0.0;
                        }

                        // Index 0 holds the overall minimum and maximum, and the first evaluated
                        // segment seeds it. Index 1 is then set to zero because no segment 1 is
                        // evaluated in this mode.
                        if (k == 2)
                        {
                            this.lowerBounds[0] = this.lowerBounds[2];
                            this.lowerBounds[1] = (double) 0.0;
                            this.upperBounds[0] = this.upperBounds[2];
                            this.upperBounds[1] = (double) 0.0;
                        }
                        else
                        {
                            double d3 = this.lowerBounds[k];
                            if (d3 < this.lowerBounds[0])
                                this.lowerBounds[0] = d3;

                            d3 = this.upperBounds[k];
                            if (d3 > this.upperBounds[0])
                                this.upperBounds[0] = d3;
                        }
                    }
                }
                else if (this.seriesCount == 3)
                {
                    this.lowerBounds[0]	= (double) 0.0;
                    this.lowerBounds[1]	= (double) 0.0;
                    this.upperBounds[0]	= (double) 0.0;
                    this.upperBounds[1]	= (double) 0.0;

                    for (int i = 2; i < this.pointCount; i++)
                    {
                        if (this.weights[i] > (double) 0.0)
                        {
                            polynomial.LoadVector(this.integrators[0].Blends()[i].Vector());
                            polynomial.LoadScalar(this.integrators[0].Blends()[i].Scalar());
                            polynomial.Vector()[0] = (double)4.0*Math.Pow(this.integrators[0].Blends()[i].Vector()[2], (double)2.0) + (double)4.0*Math.Pow(this.integrators[1].Blends()[i].Vector()[2], (double)2.0) + (double)4.0*Math.Pow(this.integrators[2].Blends()[i].Vector()[2], (double)2.0);
                            polynomial.Vector()[1] = (double)24.0 * this.integrators[0].Blends()[i].Vector()[2] * this.integrators[0].Blends()[i].Vector()[3] + (double)24.0 * this.integrators[1].Blends()[i].Vector()[2] * this.integrators[1].Blends()[i].Vector()[3] + (double)24.0 * this.integrators[2].Blends()[i].Vector()[2] * this.integrators[2].Blends()[i].Vector()[3];
                            polynomial.Vector()[2] = (double)48.0 * this.integrators[0].Blends()[i].Vector()[2] * this.integrators[0].Blends()[i].Vector()[4] + (double)36.0 * Math.Pow(this.integrators[0].Blends()[i].Vector()[3], (double)2.0) + (double)48.0 * this.integrators[1].Blends()[i].Vector()[2] * this.integrators[1].Blends()[i].Vector()[4] + (double)36.0 * Math.Pow(this.integrators[1].Blends()[i].Vector()[3], (double)2.0) + (double)48.0 * this.integrators[2].Blends()[i].Vector()[2] * this.integrators[2].Blends()[i].Vector()[4] + (double)36.0 * Math.Pow(this.integrators[2].Blends()[i].Vector()[3], (double)2.0);
                            polynomial.Vector()[3] = (double)80.0 * this.integrators[0].Blends()[i].Vector()[2] * this.integrators[0].Blends()[i].Vector()[5] + (double)144.0 * this.integrators[0].Blends()[i].Vector()[3] * this.integrators[0].Blends()[i].Vector()[4] + (double)80.0 * this.integrators[1].Blends()[i].Vector()[2] * this.integrators[1].Blends()[i].Vector()[5] + (double)144.0 * this.integrators[1].Blends()[i].Vector()[3] * this.integrators[1].Blends()[i].Vector()[4] + (double)80.0 * this.integrators[2].Blends()[i].Vector()[2] * this.integrators[2].Blends()[i].Vector()[5] + (double)144.0 * this.integrators[2].Blends()[i].Vector()[3] * this.integrators[2].Blends()[i].Vector()[4];
                            polynomial.Vector()[4] = (double)240.0 * this.integrators[0].Blends()[i].Vector()[3] * this.integrators[0].Blends()[i].Vector()[5] + (double)144.0 * Math.Pow(this.integrators[0].Blends()[i].Vector()[4], (double)2.0) + (double)240.0 * this.integrators[1].Blends()[i].Vector()[3] * this.integrators[1].Blends()[i].Vector()[5] + (double)144.0 * Math.Pow(this.integrators[1].Blends()[i].Vector()[4], (double)2.0) + (double)240.0 * this.integrators[2].Blends()[i].Vector()[3] * this.integrators[2].Blends()[i].Vector()[5] + (double)144.0 * Math.Pow(this.integrators[2].Blends()[i].Vector()[4], (double)2.0);
                            polynomial.Vector()[5] = (double)480.0 * this.integrators[0].Blends()[i].Vector()[4] * this.integrators[0].Blends()[i].Vector()[5] + (double)480.0 * this.integrators[1].Blends()[i].Vector()[4] * this.integrators[1].Blends()[i].Vector()[5] + (double)480.0 * this.integrators[2].Blends()[i].Vector()[4] * this.integrators[2].Blends()[i].Vector()[5];
                            polynomial.Vector()[6] = (double) 400.0 * Math.Pow(this.integrators[1].Blends()[i].Vector()[5], (double) 2.0) + (double) 400.0 * Math.Pow(this.integrators[0].Blends()[i].Vector()[5], (double) 2.0) + (double) 400.0 * Math.Pow(this.integrators[2].Blends()[i].Vector()[5], (double) 2.0);
                            polynomial.Vector()[7] = (double) 0.0;

                            // 'Rechenstack'
                            polynomial.BuildStack();

                            // 'Nullstellen bestimmen
                            polynomial.ScaleFlag(false);

                            // 'Test-Differenz: Extremstelle ermitteln
                            polynomial.FindExtremum();

                            this.lowerBounds[i] = Math.Sqrt(Math.Max((double) 0.0, polynomial.MinimumValue()));
                            this.upperBounds[i] = Math.Sqrt(Math.Max((double) 0.0, polynomial.MaximumValue()));
                        }
                        else
                        {
                            this.lowerBounds[i] = (double) 0.0;
                            this.upperBounds[i] = (double) 0.0;
                        }

                        if (i == 2)
                        {
                            this.lowerBounds[0] = this.lowerBounds[2];
                            this.lowerBounds[1] = (double) 0.0;
                            this.upperBounds[0] = this.upperBounds[2];
                            this.upperBounds[1] = (double) 0.0;
                        }
                        else
                        {
                            double d3 = this.lowerBounds[i];
                            if (d3 < this.lowerBounds[0])
                                this.lowerBounds[0] = d3;

                            d3 = this.upperBounds[i];
                            if (d3 > this.upperBounds[0])
                                this.upperBounds[0] = d3;
                        }
                    }
                }
                else
                {
                    // Only two- and three-axis paths are supported, so any other count reports
                    // zero curvature everywhere.
                    for (int i = 0; i < this.pointCount; i++)
                    {
                        this.lowerBounds[i] = (double) 0.0;
                        this.upperBounds[i] = (double) 0.0;
                    }
                }

                break;

            case AnalysisKind.Cubic:
                if (this.seriesCount == 2) // '2 Datensätze
                {
                    for (int j = 1; j < this.pointCount; j++)
                    {
                        // In cubic mode the second derivative is linear in t, so its squared
                        // magnitude is a quadratic. The extremes of that quadratic can only lie at
                        // the two ends of the segment or at the vertex. Here the magnitude at the
                        // segment start seeds both bounds.
                        this.lowerBounds[j] = Math.Sqrt(Math.Pow(this.integrators[0].Segments()[j].Bias(), (double)2.0) + Math.Pow(this.integrators[1].Segments()[j].Bias(), (double)2.0));
                        this.upperBounds[j] = this.lowerBounds[j];
                        if (j == 1)
                        {
                            this.lowerBounds[0] = this.lowerBounds[1];
                            this.upperBounds[0] = this.upperBounds[1];
                        }

                        double[] c0 = this.integrators[0].Segments()[j].Vector();
                        double[] c1 = this.integrators[1].Segments()[j].Vector();

                        double linear = (double)24.0 * c0[2] * c0[3] + (double)24.0 * c1[2] * c1[3];
                        double quadratic = (double)36.0 * Math.Pow(c0[3], (double)2.0) + (double)36.0 * Math.Pow(c1[3], (double)2.0);
                        // The vertex of q(t) = A + B·t + C·t² lies at t = -B/(2C). It is only
                        // considered when it lies inside the segment, after 0 and before the
                        // segment length returned by Scalar(). If C is zero the division gives an
                        // infinity or NaN instead of throwing, and the comparisons then decide
                        // whether the vertex is skipped.
                        if ((double)-0.5 * linear / quadratic > (double)0.0 && (double)-0.5 * linear / quadratic < this.integrators[0].Segments()[j].Scalar())
                        {
                            // The value at the vertex is A - B²/(4C), with A = 4Σc2². Example:
                            // A=4, B=-8, C=4 gives 4 - 64/16 = 0. A negative result comes only
                            // from rounding where the curvature vanishes, so it counts as 0.
                            double peak = (double)-1.0 / quadratic * Math.Pow(linear, (double)2.0) / (double)4.0 + (double)4.0 * Math.Pow(c0[2], (double)2.0) + (double)4.0 * Math.Pow(c1[2], (double)2.0);
                            peak = Math.Max((double)0.0, peak);
                            peak = Math.Sqrt(peak);
                            if (peak < this.lowerBounds[j])
                                this.lowerBounds[j] = peak;
                            if (peak > this.upperBounds[j])
                                this.upperBounds[j] = peak;
                            if (peak < this.lowerBounds[0])
                                this.lowerBounds[0] = peak;
                            if (peak > this.upperBounds[0])
                                this.upperBounds[0] = peak;
                        }

                        // The magnitude at the segment end completes the three candidates for the
                        // extremes of this segment.
                        double edge = Math.Sqrt(Math.Pow(this.integrators[0].Segments()[j].Limit(), (double)2.0) + Math.Pow(this.integrators[1].Segments()[j].Limit(), (double)2.0));
                        if (edge < this.lowerBounds[j])
                            this.lowerBounds[j] = edge;
                        if (edge > this.upperBounds[j])
                            this.upperBounds[j] = edge;
                        if (edge < this.lowerBounds[0])
                            this.lowerBounds[0] = edge;
                        if (edge > this.upperBounds[0])
                            this.upperBounds[0] = edge;
                    }
                }
                else if (this.seriesCount == 3) // '3 Datensätze
                {
                    for (int j = 1; j < this.pointCount; j++)
                    {
                        this.lowerBounds[j] = Math.Sqrt(Math.Pow(this.integrators[0].Segments()[j].Bias(), (double)2.0) + Math.Pow(this.integrators[1].Segments()[j].Bias(), (double)2.0) + Math.Pow(this.integrators[2].Segments()[j].Bias(), (double)2.0));
                        this.upperBounds[j] = this.lowerBounds[j];
                        if (j == 1)
                        {
                            this.lowerBounds[0] = this.lowerBounds[1];
                            this.upperBounds[0] = this.upperBounds[1];
                        }

                        double[] c0 = this.integrators[0].Segments()[j].Vector();
                        double[] c1 = this.integrators[1].Segments()[j].Vector();
                        double[] c2 = this.integrators[2].Segments()[j].Vector();

                        double linear = (double)24.0 * c0[2] * c0[3] + (double)24.0 * c1[2] * c1[3] + (double)24.0 * c2[2] * c2[3];
                        double quadratic = (double)36.0 * Math.Pow(c0[3], (double)2.0) + (double)36.0 * Math.Pow(c1[3], (double)2.0) + (double)36.0 * Math.Pow(c2[3], (double)2.0);
                        if ((double)-0.5 * linear / quadratic > (double)0.0 && (double)-0.5 * linear / quadratic < this.integrators[0].Segments()[j].Scalar())
                        {
                            double peak = (double)-1.0 / quadratic * Math.Pow(linear, (double)2.0) / (double)4.0 + (double)4.0 * Math.Pow(c0[2], (double)2.0) + (double)4.0 * Math.Pow(c1[2], (double)2.0) + (double)4.0 * Math.Pow(c2[2], (double)2.0);
                            peak = Math.Max((double)0.0, peak);
                            peak = Math.Sqrt(peak);
                            if (peak < this.lowerBounds[j])
                                this.lowerBounds[j] = peak;
                            if (peak > this.upperBounds[j])
                                this.upperBounds[j] = peak;
                            if (peak < this.lowerBounds[0])
                                this.lowerBounds[0] = peak;
                            if (peak > this.upperBounds[0])
                                this.upperBounds[0] = peak;
                        }

                        double edge = Math.Sqrt(Math.Pow(this.integrators[0].Segments()[j].Limit(), (double)2.0) + Math.Pow(this.integrators[1].Segments()[j].Limit(), (double)2.0) + Math.Pow(this.integrators[2].Segments()[j].Limit(), (double)2.0));
                        if (edge < this.lowerBounds[j])
                            this.lowerBounds[j] = edge;
                        if (edge > this.upperBounds[j])
                            this.upperBounds[j] = edge;
                        if (edge < this.lowerBounds[0])
                            this.lowerBounds[0] = edge;
                        if (edge > this.upperBounds[0])
                            this.upperBounds[0] = edge;
                    }
                }
                else
                {
                    for (int i = 0; i < this.pointCount; i++)
                    {
                        this.lowerBounds[i] = (double) 0.0;
                        this.upperBounds[i] = (double) 0.0;
                    }
                }
                break;

            case AnalysisKind.Quartic:
                polynomial = SolverFactory.Create();

                if (this.seriesCount == 2) // '2 Datensätze
                {
                    for (int j = 1; j < this.pointCount; j++)
                    {
                        double d3;

                        // The quartic mode zeroes the fifth-order coefficient of every axis in
                        // place, so the segment data itself is changed and not only the expansion.
                        // With c5 set to zero, the terms at power 5 and 6 vanish and the expansion
                        // stops at power 4.
                        this.integrators[0].Segments()[j].Vector()[5] = (double)0.0;
                        this.integrators[1].Segments()[j].Vector()[5] = (double) 0.0;

                        // 'Rechenstack'
                        polynomial.LoadVector(this.integrators[0].Segments()[j].Vector());
                        polynomial.LoadScalar(this.integrators[0].Segments()[j].Scalar());

                        polynomial.Vector()[0] = 4.0 * Math.Pow(this.integrators[0].Segments()[j].Vector()[2], 2.0) + 4.0 * Math.Pow(this.integrators[1].Segments()[j].Vector()[2], 2.0);
                        polynomial.Vector()[1] = 24.0 * this.integrators[0].Segments()[j].Vector()[2] * this.integrators[0].Segments()[j].Vector()[3] + 24.0 * this.integrators[1].Segments()[j].Vector()[2] * this.integrators[1].Segments()[j].Vector()[3];
                        polynomial.Vector()[2] = 48.0 * this.integrators[0].Segments()[j].Vector()[2] * this.integrators[0].Segments()[j].Vector()[4] + 36.0 * Math.Pow(this.integrators[0].Segments()[j].Vector()[3], 2.0) + 48.0 * this.integrators[1].Segments()[j].Vector()[2] * this.integrators[1].Segments()[j].Vector()[4] + 36.0 * Math.Pow(this.integrators[1].Segments()[j].Vector()[3], 2.0);
                        // Compared with the quintic expansion, the 80c2c5 and 240c3c5 terms are
                        // left out because c5 is zero.
                        polynomial.Vector()[3] = 144.0 * this.integrators[0].Segments()[j].Vector()[3] * this.integrators[0].Segments()[j].Vector()[4] + 144.0 * this.integrators[1].Segments()[j].Vector()[3] * this.integrators[1].Segments()[j].Vector()[4];
                        polynomial.Vector()[4] = 144.0 * Math.Pow(this.integrators[0].Segments()[j].Vector()[4], 2.0) + 144.0 * Math.Pow(this.integrators[1].Segments()[j].Vector()[4], 2.0);
                        polynomial.Vector()[5] = (double)0.0;
                        polynomial.Vector()[6] = (double)0.0;
                        polynomial.Vector()[7] = (double)0.0;

                        // 'Rechenstack'
                        polynomial.BuildStack();

                        // 'Nullstellen bestimmen
                        polynomial.ScaleFlag(false);

                        // 'Test-Differenz: Extremstelle ermitteln
                        polynomial.FindExtremum();

                        this.lowerBounds[j] = Math.Sqrt(Math.Max((double) 0.0, polynomial.MinimumValue()));
                        this.upperBounds[j] = Math.Sqrt(Math.Max((double) 0.0, polynomial.MaximumValue()));

                        if (j == 1)
                        {
                            this.lowerBounds[0] = this.lowerBounds[1];
                            this.upperBounds[0] = this.upperBounds[1];
                        }
                        else
                        {
                            // This recomputes the same values just stored at index j and uses them
                            // to update the overall extremes.
                            d3 = Math.Sqrt(Math.Max((double) 0.0, polynomial.MinimumValue()));
                            if (d3 < this.lowerBounds[0])
                                this.lowerBounds[0] = d3;

                            d3 = Math.Sqrt(Math.Max((double) 0.0, polynomial.MaximumValue()));
                            if (d3 > this.upperBounds[0])
                                this.upperBounds[0] = d3;
                        }
                    }
                }
                else if (this.seriesCount == 3) // '3 Datensätze
                {
                    for (int j = 1; j < this.pointCount; j++)
                    {
                        double d3;

                        this.integrators[0].Segments()[j].Vector()[5] = (double)0.0;
                        this.integrators[1].Segments()[j].Vector()[5] = (double)0.0;
                        this.integrators[2].Segments()[j].Vector()[5] = (double)0.0;

                        // 'Rechenstack'
                        polynomial.LoadVector(this.integrators[0].Segments()[j].Vector());
                        polynomial.LoadScalar(this.integrators[0].Segments()[j].Scalar());

                        polynomial.Vector()[0] = 4.0 * Math.Pow(this.integrators[0].Segments()[j].Vector()[2], 2.0) + 4.0 * Math.Pow(this.integrators[1].Segments()[j].Vector()[2], 2.0) + 4.0 * Math.Pow(this.integrators[2].Segments()[j].Vector()[2], 2.0);
                        polynomial.Vector()[1] = 24.0 * this.integrators[0].Segments()[j].Vector()[2] * this.integrators[0].Segments()[j].Vector()[3] + 24.0 * this.integrators[1].Segments()[j].Vector()[2] * this.integrators[1].Segments()[j].Vector()[3] + 24.0 * this.integrators[2].Segments()[j].Vector()[2] * this.integrators[2].Segments()[j].Vector()[3];
                        polynomial.Vector()[2] = 48.0 * this.integrators[0].Segments()[j].Vector()[2] * this.integrators[0].Segments()[j].Vector()[4] + 36.0 * Math.Pow(this.integrators[0].Segments()[j].Vector()[3], 2.0) + 48.0 * this.integrators[1].Segments()[j].Vector()[2] * this.integrators[1].Segments()[j].Vector()[4] + 36.0 * Math.Pow(this.integrators[1].Segments()[j].Vector()[3], 2.0) + 48.0 * this.integrators[2].Segments()[j].Vector()[2] * this.integrators[2].Segments()[j].Vector()[4] + 36.0 * Math.Pow(this.integrators[2].Segments()[j].Vector()[3], 2.0);
                        polynomial.Vector()[3] = 144.0 * this.integrators[0].Segments()[j].Vector()[3] * this.integrators[0].Segments()[j].Vector()[4] + 144.0 * this.integrators[1].Segments()[j].Vector()[3] * this.integrators[1].Segments()[j].Vector()[4] + 144.0 * this.integrators[2].Segments()[j].Vector()[3] * this.integrators[2].Segments()[j].Vector()[4];
                        polynomial.Vector()[4] = 144.0 * Math.Pow(this.integrators[0].Segments()[j].Vector()[4], 2.0) + 144.0 * Math.Pow(this.integrators[1].Segments()[j].Vector()[4], 2.0) + 144.0 * Math.Pow(this.integrators[2].Segments()[j].Vector()[4], 2.0);
                        polynomial.Vector()[5] = (double)0.0;
                        polynomial.Vector()[6] = (double)0.0;
                        polynomial.Vector()[7] = (double)0.0;

                        // 'Rechenstack'
                        polynomial.BuildStack();

                        // 'Nullstellen bestimmen
                        polynomial.ScaleFlag(false);

                        // 'Test-Differenz: Extremstelle ermitteln
                        polynomial.FindExtremum();

                        this.lowerBounds[j] = Math.Sqrt(Math.Max((double) 0.0, polynomial.MinimumValue()));
                        this.upperBounds[j] = Math.Sqrt(Math.Max((double) 0.0, polynomial.MaximumValue()));

                        if (j == 1)
                        {
                            this.lowerBounds[0] = this.lowerBounds[1];
                            this.upperBounds[0] = this.upperBounds[1];
                        }
                        else
                        {
                            d3 = Math.Sqrt(Math.Max((double) 0.0, polynomial.MinimumValue()));
                            if (d3 < this.lowerBounds[0])
                                this.lowerBounds[0] = d3;

                            d3 = Math.Sqrt(Math.Max((double) 0.0, polynomial.MaximumValue()));
                            if (d3 > this.upperBounds[0])
                                this.upperBounds[0] = d3;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < this.pointCount; i++)
                    {
                        this.lowerBounds[i] = (double) 0.0;
                        this.upperBounds[i] = (double) 0.0;
                    }
                }
                break;

            case AnalysisKind.Quintic:
                polynomial = SolverFactory.Create();

                if (this.seriesCount == 2) // '2 Datensätze
                {
                    for (int j = 1; j < this.pointCount; j++)
                    {
                        double[] c0 = this.integrators[0].Segments()[j].Vector();
                        double[] c1 = this.integrators[1].Segments()[j].Vector();

                        polynomial.LoadVector(c0);
                        polynomial.LoadScalar(this.integrators[0].Segments()[j].Scalar());
                        polynomial.Vector()[0] = (double)4.0 * Math.Pow(c0[2], (double)2.0) + (double)4.0 * Math.Pow(c1[2], (double)2.0);
                        polynomial.Vector()[1] = (double)24.0 * c0[2] * c0[3] + (double)24.0 * c1[2] * c1[3];
                        polynomial.Vector()[2] = (double)48.0 * c0[2] * c0[4] + (double)36.0 * Math.Pow(c0[3], (double)2.0) + (double)48.0 * c1[2] * c1[4] + (double)36.0 * Math.Pow(c1[3], (double)2.0);
                        polynomial.Vector()[3] = (double)80.0 * c0[2] * c0[5] + (double)144.0 * c0[3] * c0[4] + (double)80.0 * c1[2] * c1[5] + (double)144.0 * c1[3] * c1[4];
                        polynomial.Vector()[4] = (double)240.0 * c0[3] * c0[5] + (double)144.0 * Math.Pow(c0[4], (double)2.0) + (double)240.0 * c1[3] * c1[5] + (double)144.0 * Math.Pow(c1[4], (double)2.0);
                        polynomial.Vector()[5] = (double)480.0 * c0[4] * c0[5] + (double)480.0 * c1[4] * c1[5];
                        polynomial.Vector()[6] = (double)400.0 * Math.Pow(c1[5], (double)2.0) + (double)400.0 * Math.Pow(c0[5], (double)2.0);
                        polynomial.Vector()[7] = (double)0.0;

                        // 'Rechenstack'
                        polynomial.BuildStack();

                        // 'Nullstellen bestimmen
                        polynomial.ScaleFlag(false);

                        // 'Test-Differenz: Extremstelle ermitteln
                        polynomial.FindExtremum();

                        this.lowerBounds[j] = Math.Sqrt(Math.Max((double) 0.0, polynomial.MinimumValue()));
                        this.upperBounds[j] = Math.Sqrt(Math.Max((double) 0.0, polynomial.MaximumValue()));

                        if (j == 1)
                        {
                            this.lowerBounds[0] = this.lowerBounds[1];
                            this.upperBounds[0] = this.upperBounds[1];
                        }
                        else
                        {
                            double d3 = Math.Sqrt(Math.Max((double) 0.0, polynomial.MinimumValue()));
                            if (d3 < this.lowerBounds[0])
                                this.lowerBounds[0] = d3;

                            d3 = Math.Sqrt(Math.Max((double) 0.0, polynomial.MaximumValue()));
                            if (d3 > this.upperBounds[0])
                                this.upperBounds[0] = d3;
                        }
                    }
                }
                else if (this.seriesCount == 3) // '3 Datensätze
                {
                    for (int j = 1; j < this.pointCount; j++)
                    {
                        double[] c0 = this.integrators[0].Segments()[j].Vector();
                        double[] c1 = this.integrators[1].Segments()[j].Vector();
                        double[] c2 = this.integrators[2].Segments()[j].Vector();

                        polynomial.LoadVector(c0);
                        polynomial.LoadScalar(this.integrators[0].Segments()[j].Scalar());
                        polynomial.Vector()[0] = (double)4.0 * Math.Pow(c0[2], (double)2.0) + (double)4.0 * Math.Pow(c1[2], (double)2.0) + (double)4.0 * Math.Pow(c2[2], (double)2.0);
                        polynomial.Vector()[1] = (double)24.0 * c0[2] * c0[3] + (double)24.0 * c1[2] * c1[3] + (double)24.0 * c2[2] * c2[3];
                        polynomial.Vector()[2] = (double)48.0 * c0[2] * c0[4] + (double)36.0 * Math.Pow(c0[3], (double)2.0) + (double)48.0 * c1[2] * c1[4] + (double)36.0 * Math.Pow(c1[3], (double)2.0) + (double)48.0 * c2[2] * c2[4] + (double)36.0 * Math.Pow(c2[3], (double)2.0);
                        polynomial.Vector()[3] = (double)80.0 * c0[2] * c0[5] + (double)144.0 * c0[3] * c0[4] + (double)80.0 * c1[2] * c1[5] + (double)144.0 * c1[3] * c1[4] + (double)80.0 * c2[2] * c2[5] + (double)144.0 * c2[3] * c2[4];
                        polynomial.Vector()[4] = (double)240.0 * c0[3] * c0[5] + (double)144.0 * Math.Pow(c0[4], (double)2.0) + (double)240.0 * c1[3] * c1[5] + (double)144.0 * Math.Pow(c1[4], (double)2.0) + (double)240.0 * c2[3] * c2[5] + (double)144.0 * Math.Pow(c2[4], (double)2.0);
                        polynomial.Vector()[5] = (double)480.0 * c0[4] * c0[5] + (double)480.0 * c1[4] * c1[5] + (double)480.0 * c2[4] * c2[5];
                        polynomial.Vector()[6] = (double)400.0 * Math.Pow(c1[5], (double)2.0) + (double)400.0 * Math.Pow(c0[5], (double)2.0) + (double)400.0 * Math.Pow(c2[5], (double)2.0);
                        polynomial.Vector()[7] = (double)0.0;

                        // 'Rechenstack'
                        polynomial.BuildStack();

                        // 'Nullstellen bestimmen
                        polynomial.ScaleFlag(false);

                        // 'Test-Differenz: Extremstelle ermitteln
                        polynomial.FindExtremum();

                        this.lowerBounds[j] = Math.Sqrt(Math.Max((double) 0.0, polynomial.MinimumValue()));
                        this.upperBounds[j] = Math.Sqrt(Math.Max((double) 0.0, polynomial.MaximumValue()));

                        if (j == 1)
                        {
                            this.lowerBounds[0] = this.lowerBounds[1];
                            this.upperBounds[0] = this.upperBounds[1];
                        }
                        else
                        {
                            double d3 = Math.Sqrt(Math.Max((double) 0.0, polynomial.MinimumValue()));
                            if (d3 < this.lowerBounds[0])
                                this.lowerBounds[0] = d3;

                            d3 = Math.Sqrt(Math.Max((double) 0.0, polynomial.MaximumValue()));
                            if (d3 > this.upperBounds[0])
                                this.upperBounds[0] = d3;
                        }
                    }
                }
                else
                {
                    for (int k = 0; k < this.pointCount; k++)
                    {
                        this.lowerBounds[k] = (double)0.0;
                        this.upperBounds[k] = (double)0.0;
                    }
                }

                break;

            case AnalysisKind.None: //  'none

                for (int k = 0; k < this.pointCount; k++)
                {
                    this.lowerBounds[k] = (double)0.0;
                    this.upperBounds[k] = (double)0.0;
                }

                break;


            default:
                return false;
        }

        return true;
    }

    // The program's short names and the names of Path3DForm_Events.cs for the members above.
    public int a() { return this.PointCount(); }
    public void a(int a) { this.SelectIndex(a); }
    public int A() { return this.SeriesCount(); }
    public void A(AnalysisKind a) { this.Reset(a); }
    public AnalysisKind B() { return this.Kind(); }
    public double[] b() { return this.StartValues(); }
    public double[] C() { return this.EndValues(); }
    public IIntegrator[] c() { return this.Integrators(); }
    public double[] D() { return this.LowerBounds(); }
    public double[] d() { return this.Samples(); }
    public double[] E() { return this.Weights(); }
    public int Calculate() { return this.Prepare(); }
    public bool EvaluateExtrema() { return this.ComputeBounds(); }
    public int CountX() { return this.PointCount(); }
    public void CountX(int a) { this.SelectIndex(a); }
    public int CountPoly() { return this.SeriesCount(); }
    public void InterpolationType(AnalysisKind a) { this.Reset(a); }
    public AnalysisKind InterpolationType() { return this.Kind(); }
    public double[] StartTangent() { return this.StartValues(); }
    public double[] EndTangent() { return this.EndValues(); }
    public IIntegrator[] polyX() { return this.Integrators(); }
    public double[] BestTriggerCost() { return this.LowerBounds(); }
    public double[] TriggerCost() { return this.Samples(); }
    public double[] SmoothingDistance() { return this.Weights(); }
}
