/*
 * Fits the Y and Z cam curves held in spline1D_Y and spline1D_Z with a parameter optimizer, and
 * separately searches for the shortest move time that still passes an external CAM evaluation.
 * optimizeCAM chooses one of three setups from the interpolation type of spline1D_Z. It loads
 * start values, bounds and step settings into IOptimization, runs it, and writes BestValues back
 * into the splines in the same order they were loaded. TargetFunctionCAM is the objective of the
 * third setup: it unpacks each candidate into both splines, scores them, and stores the sampled
 * curves of every improvement in the ring buffer m_pointPairs. The helpers at the end marshal
 * status, grid, button and graph updates onto the window's thread and discard any exception;
 * optimizeSERVOsoftCAM drives ButtonCAMEvaluate and WaitForResults through a bisection followed by
 * a fine step-down.
 */
using System;
using System.Windows.Forms;
using App.Text;
using SiMoPO;
using SiMoPO.HC;
using SiMoPoly;

namespace Path3D
{
    public partial class Path3DForm : Form
    {
        /// <summary>
        /// Runs one optimization chosen by spline1D_Z.InterpolationType(). Linear copies Z into Y
        /// and refines the knots and values of Y's interior points. Cubic or Quartic rebuilds Y as
        /// a linear curve through the sampled extrema of Z and refines values and smoothing
        /// distances. Any other type refines every value of both Y and Z with TargetFunctionCAM.
        /// Every branch falls through to the shared end, which sets the status to Stopped and
        /// restores the buttons and the result display.
        /// </summary>
        public void optimizeCAM()
        {
            // TargetFunctionCAM reads this status after each evaluation and requests a stop only
            // when it has been changed to Manual elsewhere, so Running lets the search continue.
            m_OptimizationStatus = OptimizationStatus.Running;
            if (spline1D_Z.InterpolationType() == SplineTypes.Linear)
            {
                // Point tables are 1-based here. The loop runs from 1 through PointCount(), so PointCount() is the
                // number of points and not an upper index bound.
                for (int i = 1; i <= spline1D_Y.PointCount(); i++)
                {
                    // The copy is bounded by spline1D_Y's point count, so Y must already have at
                    // least as many points as Z. Afterwards Y is a point-for-point copy of Z's
                    // first points before its interior is refined.
                    spline1D_Y.Knots()[i] = spline1D_Z.Knots()[i];
                    spline1D_Y.Values()[i] = spline1D_Z.Values()[i];
                }

                // Calculate() rebuilds Y from the copied points before its knots and values are
                // read below as start values.
                spline1D_Y.Calculate();
                IOptimization = HillClimbing;
                IOptimization.Maximize = 0;
                // Only interior points are tuned, two parameters each, so the first and last
                // points keep both position and value. With 6 points there are 4 interior points
                // and 8 parameters.
                IOptimization.ActiveCount = 2 * (spline1D_Y.PointCount() - 2);
                IOptimization.StopRequest = 0;
                HillClimbing.Mode = SearchTypes.Full;
                HillClimbing.RestartCount = 0;

                int paramIndex = 0;
                // Parameters are interleaved per interior point. Even slots hold the abscissa
                // Knots()[i] and odd slots hold the value Values()[i]. The read-back loop after Run()
                // must keep this same order.
                for (int i = 2; i < spline1D_Y.PointCount(); i++)
                {
                    // The knot's window is symmetric around its current position. A non-negative
                    // m_FixedRangePoint gives every point the same half-width, and a negative one
                    // switches to m_RangePoint[i], indexed by the same 1-based point number.
                    IOptimization.Values[paramIndex] = spline1D_Y.Knots()[i];
                    if (m_FixedRangePoint >= 0)
                    {
                        IOptimization.LowerBounds[paramIndex] = IOptimization.Values[paramIndex] - m_FixedRangePoint;
                        IOptimization.UpperBounds[paramIndex] = IOptimization.Values[paramIndex] + m_FixedRangePoint;
                    }
                    else
                    {
                        IOptimization.LowerBounds[paramIndex] = IOptimization.Values[paramIndex] - m_RangePoint[i];
                        IOptimization.UpperBounds[paramIndex] = IOptimization.Values[paramIndex] + m_RangePoint[i];
                    }
                    IOptimization.Steps[paramIndex] = 0.00000001d;
                    if (m_FixedRangePoint < 0)
                    {
                        // With a negative fixed range, its magnitude is cast to int and used as
                        // the per-parameter setting StepDivisions in place of the default 8.
                        HillClimbing.StepDivisions[paramIndex] = -(int)m_FixedRangePoint;
                    }
                    else
                    {
                        HillClimbing.StepDivisions[paramIndex] = 8;
                    }
                    HillClimbing.LogScaleFlags[paramIndex] = 1;
                    paramIndex++;

                    if (spline1D_Z.InterpolationType() == SplineTypes.Linear)
                    {
                        // The start value is pushed away from the current value by a third of the
                        // range: up when the point is at least as high as both neighbours (a peak
                        // or plateau), down otherwise. With value 10 and range 3 a peak starts at
                        // 11 and any other point at 9. The indexes i - 1 and i + 1 are always
                        // valid because i runs only over interior points.
                        if ((spline1D_Y.Values()[i] >= spline1D_Y.Values()[i - 1]) & (spline1D_Y.Values()[i] >= spline1D_Y.Values()[i + 1]))
                        {
                            if (m_FixedRangePoint >= 0)
                            {
                                IOptimization.Values[paramIndex] = spline1D_Y.Values()[i] + m_FixedRangePoint / 3;
                            }
                            else
                            {
                                IOptimization.Values[paramIndex] = spline1D_Y.Values()[i] + m_RangePoint[i] / 3;
                            }
                        }
                        else if (m_FixedRangePoint >= 0)
                        {
                            IOptimization.Values[paramIndex] = spline1D_Y.Values()[i] - m_FixedRangePoint / 3;
                        }
                        else
                        {
                            IOptimization.Values[paramIndex] = spline1D_Y.Values()[i] - m_RangePoint[i] / 3;
                        }
                    }
                    else
                    {
                        IOptimization.Values[paramIndex] = spline1D_Y.Values()[i];
                    }
                    // The bounds are centred on the shifted start, not on the original value. With
                    // value 10, range 3 and a peak the window is [8, 14], so the original value
                    // lies inside it but off centre.
                    if (m_FixedRangePoint >= 0)
                    {
                        IOptimization.LowerBounds[paramIndex] = IOptimization.Values[paramIndex] - m_FixedRangePoint;
                        IOptimization.UpperBounds[paramIndex] = IOptimization.Values[paramIndex] + m_FixedRangePoint;
                    }
                    else
                    {
                        IOptimization.LowerBounds[paramIndex] = IOptimization.Values[paramIndex] - m_RangePoint[i];
                        IOptimization.UpperBounds[paramIndex] = IOptimization.Values[paramIndex] + m_RangePoint[i];
                    }
                    IOptimization.Steps[paramIndex] = 0.00000001d;
                    if (m_FixedRangePoint < 0)
                    {
                        HillClimbing.StepDivisions[paramIndex] = -(int)m_FixedRangePoint;
                    }
                    else
                    {
                        HillClimbing.StepDivisions[paramIndex] = 8;
                    }
                    HillClimbing.LogScaleFlags[paramIndex] = 1;
                    paramIndex++;
                }

                // Resetting evaluationCount and bestCost just before Run() keeps the status text
                // built from them afterwards from carrying figures from an earlier run.
                IOptimization.Objective = TargetFunctionLSFit;


                evaluationCount = 0;
                bestCost = double.MaxValue;
                IOptimization.Run();

                // Results are read back in the same interleaved order used to load them: even
                // slots into Knots(), odd slots into Values().
                paramIndex = 0;
                for (int i = 2; i < spline1D_Y.PointCount(); i++)
                {
                    spline1D_Y.Knots()[i] = IOptimization.BestValues[paramIndex];
                    paramIndex++;
                    spline1D_Y.Values()[i] = IOptimization.BestValues[paramIndex];
                    paramIndex++;
                }

                // Calculate() rebuilds Y from the best parameters before the grid is filled from
                // it.
                spline1D_Y.Calculate();
                // StringEntry104 selects the grid layout that shows Y's knots in column 0, zero in
                // column 1, Y's values in column 2 and smoothing distances in column 6.
                FillBasePointsGrid(StringTable.StringEntry104());
                // This runs on the worker thread, so the controls are set on the window's thread.
                Invoke((MethodInvoker)delegate
                {
                    // Control.Invoke waits until the window's thread has run this block, so the
                    // status text is set before the shared calls at the end of the method run.
                    if (m_OptiCategory == OptimizationCategory.CAM)
                    {
                        ButtonAction2.Enabled = true;
                    }

                    ButtonStartStop.Enabled = true;
                    SetText(StringTable.StringEntry105() + bestCost.ToString() + StringTable.StringEntry095() + evaluationCount.ToString());
                    ButtonStartStop.Text = StringTable.StringEntry106();
                });
            }
            else if (spline1D_Z.InterpolationType() == SplineTypes.Cubic | spline1D_Z.InterpolationType() == SplineTypes.Quartic)
            {
                // The extremum tables are 1-based like the splines, so index 0 stays unused and 99
                // entries fit, including the end point appended after the scan.
                double[] extremumPositions = new double[100];
                double[] extremumValues = new double[100];
                bool[] isMaximum = new bool[100];
                double slope;
                double previousSlope = 0d;
                // span is the full abscissa span of spline1D_Z from its first point to its last.
                double span = spline1D_Z.Knots()[spline1D_Z.PointCount()] - spline1D_Z.Knots()[1];
                int j = 1;
                // Z is sampled at DIMPOINTS + 1 evenly spaced abscissas from its first knot to its
                // last, both included. If DIMPOINTS were 100 and span 50, the samples would lie
                // 0.5 apart.
                for (int i = 0; i <= GlobalMembersPath3DForm.DIMPOINTS; i++)
                {
                    spline1D_Z.Evaluate(i * span / GlobalMembersPath3DForm.DIMPOINTS + spline1D_Z.Knots()[1]);
                    slope = spline1D_Z.FirstDerivative();
                    // A change in the sign of FirstDerivative() between samples marks an extremum. Rising
                    // through zero stores isMaximum = false, and falling through zero stores isMaximum = true.
                    // previousSlope starts at 0, so the first sample with a nonzero FirstDerivative() is always recorded,
                    // which captures the start point.
                    if ((slope > 0d) & (previousSlope <= 0d))
                    {
                        isMaximum[j] = false;
                        // The sample's own position and value are stored, so an extremum is placed
                        // at the first sample after the sign change and not at the exact root of
                        // the derivative.
                        extremumPositions[j] = spline1D_Z.EvaluatedAt();
                        extremumValues[j] = spline1D_Z.Value();
                        j++;
                    }
                    else if ((slope < 0d) & (previousSlope >= 0d))
                    {
                        isMaximum[j] = true;
                        extremumPositions[j] = spline1D_Z.EvaluatedAt();
                        extremumValues[j] = spline1D_Z.Value();
                        j++;
                    }

                    previousSlope = slope;
                }

                // When the last recorded extremum is not already the last knot, Z's end point is
                // appended with its stored value, so Y always ends where Z ends. Its isMaximum
                // entry keeps the default false, and only interior points read that flag.
                if (extremumPositions[j - 1] != spline1D_Z.Knots()[spline1D_Z.PointCount()])
                {
                    extremumPositions[j] = spline1D_Z.Knots()[spline1D_Z.PointCount()];
                    extremumValues[j] = spline1D_Z.Values()[spline1D_Z.PointCount()];
                    j++;
                }

                // j is one past the last record, so j - 1 is the number of recorded points. Y is
                // resized to that count and made linear, and the corners between extrema are then
                // shaped by the per-point smoothing and blend grade.
                spline1D_Y.PointCount(j - 1);
                spline1D_Y.InterpolationType(SplineTypes.Linear);
                for (int i = 1; i <= spline1D_Y.PointCount(); i++)
                {
                    spline1D_Y.Knots()[i] = extremumPositions[i];
                    spline1D_Y.Values()[i] = extremumValues[i];
                    if ((i > 1) & (i < spline1D_Y.PointCount()))
                    {
                        // Every interior point copies SmoothingDistance() from point 1, so all of them start from
                        // the same value.
                        spline1D_Y.SmoothingDistance()[i] = spline1D_Y.SmoothingDistance()[1];
                    }

                    // The grade is always odd: list indexes 0, 1 and 2 give grades 1, 3 and 5.
                    spline1D_Y.Blends()[i].Grade((PolyGrades)(2 * comboBoxSmoothGrade.SelectedIndex + 1));
                }

                spline1D_Y.Calculate();
                IOptimization = HillClimbing;
                IOptimization.Maximize = 0;
                // Again two parameters per interior point. The first and last recorded points keep
                // both value and smoothing distance.
                IOptimization.ActiveCount = 2 * (spline1D_Y.PointCount() - 2);
                IOptimization.StopRequest = 0;
                HillClimbing.Mode = SearchTypes.Full;
                j = 0;
                // Parameters are again interleaved per interior point, but here they are the value
                // Values() and SmoothingDistance(). The abscissas stay fixed.
                for (int i = 2; i < spline1D_Y.PointCount(); i++)
                {
                    // isMaximum[i] lines up with Y's point i because positions, values and flags
                    // were all copied by the same index.
                    IOptimization.Values[j] = spline1D_Y.Values()[i];
                    double rangePoint;
                    if (m_FixedRangePoint >= 0)
                    {
                        rangePoint = m_FixedRangePoint;
                    }
                    else
                    {
                        rangePoint = m_RangePoint[i];
                    }

                    // The window is one-sided in the direction given by the extremum flag. When isMaximum
                    // is true the value may only rise, by up to rangePoint. When it is false it may
                    // only fall.
                    if (isMaximum[i])
                    {
                        IOptimization.LowerBounds[j] = IOptimization.Values[j];
                        IOptimization.UpperBounds[j] = IOptimization.Values[j] + rangePoint;
                    }
                    else
                    {
                        IOptimization.LowerBounds[j] = IOptimization.Values[j] - rangePoint;
                        IOptimization.UpperBounds[j] = IOptimization.Values[j];
                    }

                    // Values move in steps of 0.001 with 3 step divisions by default. A negative
                    // m_FixedRangePoint replaces the division count for both parameters, while the
                    // bounds then come from m_RangePoint[i].
                    IOptimization.Steps[j] = 0.001d;
                    if (m_FixedRangePoint < 0)
                    {
                        HillClimbing.StepDivisions[j] = -(int)m_FixedRangePoint;
                    }
                    else
                    {
                        HillClimbing.StepDivisions[j] = 3;
                    }

                    j++;
                    IOptimization.Values[j] = spline1D_Y.SmoothingDistance()[i];
                    // The window for SmoothingDistance() runs from half of N below it to four times N above it.
                    // With N = 2 the window is [1, 10]. A negative N reverses the bounds.
                    IOptimization.LowerBounds[j] = IOptimization.Values[j] - spline1D_Y.SmoothingDistance()[i] / 2;
                    IOptimization.UpperBounds[j] = IOptimization.Values[j] + spline1D_Y.SmoothingDistance()[i] * 4;
                    IOptimization.Steps[j] = 0.00000001d;
                    if (m_FixedRangePoint < 0)
                    {
                        HillClimbing.StepDivisions[j] = -(int)m_FixedRangePoint;
                    }
                    else
                    {
                        HillClimbing.StepDivisions[j] = 3;
                    }

                    j++;
                }

                // TargetFunctionPTP is the cost function here.
                IOptimization.Objective = TargetFunctionPTP;
                evaluationCount = 0;
                bestCost = double.MaxValue;
                // bestCost and evaluationCount are reset right before Run() for the same reason as
                // in the linear branch.
                IOptimization.Run();
                j = 0;
                for (int i = 2; i < spline1D_Y.PointCount(); i++)
                {
                    // The read-back follows the load order: value in the even slot, smoothing
                    // distance in the odd slot.
                    spline1D_Y.Values()[i] = IOptimization.BestValues[j];
                    j++;
                    spline1D_Y.SmoothingDistance()[i] = IOptimization.BestValues[j];
                    j++;
                }

                spline1D_Y.Calculate();
                FillBasePointsGrid(StringTable.StringEntry104());
                // The spline type list is switched only after the new points are written into the
                // grid, and like the buttons on the window's thread.
                Invoke((MethodInvoker)delegate
                {
                    // The spline type list is updated in the same Invoke block as the buttons,
                    // after FillBasePointsGrid has written the rebuilt points.
                    comboBoxSplineType.SelectedItem = StringTable.StringEntry107();
                    if (m_OptiCategory == OptimizationCategory.CAM)
                    {
                        ButtonAction2.Enabled = true;
                    }

                    ButtonStartStop.Enabled = true;
                    SetText(StringTable.StringEntry105() + bestCost.ToString() + StringTable.StringEntry095() + evaluationCount.ToString());
                    ButtonStartStop.Text = StringTable.StringEntry106();
                });
            }
            else
            {
                // Resetting m_DataBufferFillIndex makes TargetFunctionCAM write its first
                // improvement into slot 1 of m_pointPairs. bestCost must start at double.MaxValue
                // so that the first valid candidate counts as an improvement.
                m_DataBufferFillIndex = 0;
                evaluationCount = 0;
                bestCost = double.MaxValue;
                BestEnergy = double.MaxValue;
                // Either algorithm is driven through IOptimization. The settings specific to each
                // algorithm are set on the concrete object: population and rates for
                // GeneticAlgorithm, Mode and StepDivisions for HillClimbing.
                if (m_OptimizationType == OptimizationType.GeneticAlgorithms)
                {
                    IOptimization = GeneticAlgorithm;
                }
                else
                {
                    IOptimization = HillClimbing;
                }

                IOptimization.Maximize = 0;
                // Here one parameter per point covers every point of spline1D_Y. The loops below
                // also add one parameter per point of spline1D_Z, so a total of 2 * PointCount() parameters
                // assumes both splines have the same number of points.
                IOptimization.ActiveCount = spline1D_Y.PointCount() * 2;
                IOptimization.StopRequest = 0;
                if (m_OptimizationType == OptimizationType.GeneticAlgorithms)
                {
                    GeneticAlgorithm.PopulationSize = 200;
                    GeneticAlgorithm.MaxIterations = 50000;
                    GeneticAlgorithm.CrossoverRate = 0.8d;
                    GeneticAlgorithm.MutationRate = 0.2d;
                }
                else
                {
                    HillClimbing.Mode = SearchTypes.Full;
                }

                int paramIndex = 0;
                // With a non-negative fixed range, the first and last points of each spline get
                // equal lower and upper bounds and cannot move, while interior points get plus or
                // minus m_FixedRangePoint. With a negative fixed range every point, ends included,
                // gets plus or minus m_RangePoint[i].
                if (m_FixedRangePoint >= 0)
                {
                    for (int i = 1; i <= spline1D_Y.PointCount(); i++)
                    {
                        IOptimization.Values[paramIndex] = spline1D_Y.Values()[i];
                        if ((i > 1) & (i < spline1D_Y.PointCount()))
                        {
                            IOptimization.LowerBounds[paramIndex] = IOptimization.Values[paramIndex] - m_FixedRangePoint;
                            IOptimization.UpperBounds[paramIndex] = IOptimization.Values[paramIndex] + m_FixedRangePoint;
                        }
                        else
                        {
                            IOptimization.LowerBounds[paramIndex] = IOptimization.Values[paramIndex];
                            IOptimization.UpperBounds[paramIndex] = IOptimization.Values[paramIndex];
                        }

                        IOptimization.Steps[paramIndex] = 0.001d;
                        if (m_OptimizationType != OptimizationType.GeneticAlgorithms)
                        {
                            HillClimbing.StepDivisions[paramIndex] = 3;
                        }

                        paramIndex++;
                    }

                    // All Z parameters follow all Y parameters. TargetFunctionCAM and the
                    // read-back below unpack in exactly this order.
                    for (int i = 1; i <= spline1D_Z.PointCount(); i++)
                    {
                        IOptimization.Values[paramIndex] = spline1D_Z.Values()[i];
                        if ((i > 1) & (i < spline1D_Z.PointCount()))
                        {
                            IOptimization.LowerBounds[paramIndex] = IOptimization.Values[paramIndex] - m_FixedRangePoint;
                            IOptimization.UpperBounds[paramIndex] = IOptimization.Values[paramIndex] + m_FixedRangePoint;
                        }
                        else
                        {
                            IOptimization.LowerBounds[paramIndex] = IOptimization.Values[paramIndex];
                            IOptimization.UpperBounds[paramIndex] = IOptimization.Values[paramIndex];
                        }

                        IOptimization.Steps[paramIndex] = 0.001d;
                        if (m_OptimizationType != OptimizationType.GeneticAlgorithms)
                        {
                            HillClimbing.StepDivisions[paramIndex] = 3;
                        }

                        paramIndex++;
                    }
                }
                else
                {
                    for (int i = 1; i <= spline1D_Y.PointCount(); i++)
                    {
                        IOptimization.Values[paramIndex] = spline1D_Y.Values()[i];
                        IOptimization.LowerBounds[paramIndex] = IOptimization.Values[paramIndex] - m_RangePoint[i];
                        IOptimization.UpperBounds[paramIndex] = IOptimization.Values[paramIndex] + m_RangePoint[i];
                        IOptimization.Steps[paramIndex] = 0.001d;
                        if (m_OptimizationType != OptimizationType.GeneticAlgorithms)
                        {
                            HillClimbing.StepDivisions[paramIndex] = 3;
                        }

                        paramIndex++;
                    }

                    for (int i = 1; i <= spline1D_Z.PointCount(); i++)
                    {
                        IOptimization.Values[paramIndex] = spline1D_Z.Values()[i];
                        // m_RangePoint is indexed by point number for both splines, so point i of
                        // Y and point i of Z share one half-width.
                        IOptimization.LowerBounds[paramIndex] = IOptimization.Values[paramIndex] - m_RangePoint[i];
                        IOptimization.UpperBounds[paramIndex] = IOptimization.Values[paramIndex] + m_RangePoint[i];
                        IOptimization.Steps[paramIndex] = 0.001d;
                        if (m_OptimizationType != OptimizationType.GeneticAlgorithms)
                        {
                            HillClimbing.StepDivisions[paramIndex] = 3;
                        }

                        paramIndex++;
                    }
                }

                // TargetFunctionCAM both scores each candidate and, on improvement, fills the
                // m_pointPairs buffer shown by the graphs.
                IOptimization.Objective = TargetFunctionCAM;
                IOptimization.Run();
                paramIndex = 0;
                // BestValues is unpacked in the load order: every Y value first, then every Z
                // value.
                for (int i = 1; i <= spline1D_Y.PointCount(); i++)
                {
                    spline1D_Y.Values()[i] = IOptimization.BestValues[paramIndex];
                    paramIndex++;
                }

                for (int i = 1; i <= spline1D_Z.PointCount(); i++)
                {
                    spline1D_Z.Values()[i] = IOptimization.BestValues[paramIndex];
                    paramIndex++;
                }

                // Unlike the two branches above, these calls are made directly. SetText and
                // FillBasePointsGrid marshal themselves onto the window's thread. StringEntry108
                // selects the layout that shows Y and Z values side by side.
                SetText(StringTable.StringEntry105() + bestCost.ToString() + StringTable.StringEntry095() + evaluationCount.ToString());
                FillBasePointsGrid(StringTable.StringEntry108());
            }

            m_OptimizationStatus = OptimizationStatus.Stopped;
            // SetButtonsEnabled with StringEntry097 re-enables the action button of the current
            // category. ShowResult with StringEntry106 sets the start/stop text, then shows and
            // refreshes Graphs.
            SetButtonsEnabled(StringTable.StringEntry097());
            ShowResult(StringTable.StringEntry106());
        }

        /// <summary>
        /// Searches for the shortest feasible move time by bisection in [startMoveTime/2, startMoveTime]. It then steps
        /// down in 0.01 steps from the result and finishes by backing off one step.
        /// </summary>
        public void optimizeSERVOsoftCAM()
        {
            m_OptimizationStatus = OptimizationStatus.Running;
            int trialCount = 0;
            // comment, maxForce and runTime are overwritten by each WaitForResults call through
            // ref and describe the evaluation just finished.
            string comment = StringTable.StringEntry044();
            double maxForce = 0, runTime = 0;

            // The candidate under test is always the value in cell [0, 0] of dataGridViewRamps.
            // Each pass reads that cell back to decide which bound moves, and then writes the next
            // candidate into it.
            double startMoveTime = Convert.ToDouble(dataGridViewRamps[0, 0].Value);

            // Both limits are 100 minus the cell value times 100. A cell value of 0.2 gives a
            // limit of 80. A trial fails when maxForce exceeds the first limit or runTime exceeds
            // the second.
            double upperRampIndicator = 100 - Convert.ToDouble(dataGridViewRamps[1, 0].Value) * 100;
            double lowerRampIndicator = 100 - Convert.ToDouble(dataGridViewRamps[2, 0].Value) * 100;

            double lower = startMoveTime / 2.0;
            double upper = startMoveTime;

            // Bisection continues until the interval is 0.01 wide or less. Starting from startMoveTime = 2,
            // the interval [1, 2] takes 7 halvings.
            while ((upper - lower) > 0.01)
            {
                // When StopRequest is 1 the run stops. The algorithm is reset and the UI is restored
                // before returning.
                if (IOptimization.StopRequest == 1)
                {
                    IOptimization.StopRequest = 0;
                    SetButtonsEnabled(StringTable.StringEntry097());
                    ShowResult(StringTable.StringEntry106());
                    SetText(StringTable.StringEntry109());
                    return;
                }
                // The first pass tests startMoveTime itself. If it fails, lower becomes equal to
                // upper and the loop ends at once. Otherwise a failing candidate raises lower and
                // a passing one lowers upper, and the midpoint written at the end of the last pass
                // is never tested.
                ButtonCAMEvaluate();
                // Any nonzero result from WaitForResults ends the search at once, with the same
                // reset and UI restore as a stop request.
                if (WaitForResults(2, ref comment, ref maxForce, ref runTime) == 0)
                {
                    trialCount++;
                    if (maxForce > upperRampIndicator || runTime > lowerRampIndicator || string.Compare(comment, StringTable.StringEntry110()) == 0)
                    {
                        lower = Convert.ToDouble(dataGridViewRamps[0, 0].Value);
                    }
                    else
                    {
                        upper = Convert.ToDouble(dataGridViewRamps[0, 0].Value);
                    }

                    dataGridViewRamps[0, 0].Value = (upper + lower) / 2d;
                    // The comment is replaced only for display, after the feasibility test has
                    // already used it.
                    if (comment == StringTable.StringEntry111())
                    {
                        comment = StringTable.StringEntry112();
                    }

                    SetText(trialCount.ToString() + StringTable.StringEntry113() + comment + StringTable.StringEntry114() + maxForce.ToString(StringTable.StringEntry115()) + StringTable.StringEntry116() + runTime.ToString(StringTable.StringEntry115()) + StringTable.StringEntry117());
                }
                else
                {
                    IOptimization.StopRequest = 0;
                    SetButtonsEnabled(StringTable.StringEntry097());
                    ShowResult(StringTable.StringEntry106());
                    SetText(StringTable.StringEntry109());
                    return;
                }
            }

            // upper now holds the smallest candidate that passed, or startMoveTime if no later
            // candidate passed. It is passed through TruncateToDecimals with 2 decimals and
            // evaluated again as the start of the 0.01 step-down.
            upper = TruncateToDecimals(upper, 2);
            dataGridViewRamps[0, 0].Value = upper;
            ButtonCAMEvaluate();
            // Each pass checks the evaluation started just before it. A passing result lowers
            // upper by 0.01 and starts the next evaluation; a failing one breaks with upper still
            // on the failed value.
            while (WaitForResults(2, ref comment, ref maxForce, ref runTime) == 0)
            {
                if (IOptimization.StopRequest == 1)
                {
                    IOptimization.StopRequest = 0;
                    SetButtonsEnabled(StringTable.StringEntry097());
                    ShowResult(StringTable.StringEntry106());
                    SetText(StringTable.StringEntry109());
                    return;
                }
                trialCount++;
                // Here the substitution happens before the feasibility test below, so that test
                // sees the substituted comment.
                if (comment == StringTable.StringEntry111())
                {
                    comment = StringTable.StringEntry112();
                }

                SetText(trialCount.ToString() + StringTable.StringEntry118() + comment + StringTable.StringEntry119() + maxForce.ToString(StringTable.StringEntry115()) + StringTable.StringEntry120() + runTime.ToString(StringTable.StringEntry115()) + StringTable.StringEntry121());
                if (maxForce > upperRampIndicator | runTime > lowerRampIndicator | string.Compare(comment, StringTable.StringEntry110()) == 0)
                {
                    break;
                }

                upper -= 0.01d;
                dataGridViewRamps[0, 0].Value = upper;
                ButtonCAMEvaluate();
            }

            // Backs off one step to the last passing value. If 1.23 and 1.22 pass and 1.21 fails,
            // the loop breaks at 1.21 and the final value is 1.22. The loop also exits when
            // WaitForResults returns nonzero, and the same step back is applied then.
            upper += 0.01d;
            dataGridViewRamps[0, 0].Value = upper;
            ButtonCAMEvaluate();
            if (WaitForResults(2, ref comment, ref maxForce, ref runTime) == 0)
            {
                if (comment == StringTable.StringEntry111())
                {
                    comment = StringTable.StringEntry112();
                }

                SetText(trialCount.ToString() + StringTable.StringEntry113() + comment + StringTable.StringEntry114() + maxForce.ToString(StringTable.StringEntry115()) + StringTable.StringEntry116() + runTime.ToString(StringTable.StringEntry115()) + StringTable.StringEntry117());
            }
            else
            {
                SetText(StringTable.StringEntry109());
            }

            // StopRequest is cleared so that the next run does not start with a pending stop.
            IOptimization.StopRequest = 0;
            SetButtonsEnabled(StringTable.StringEntry097());
            ShowResult(StringTable.StringEntry106());
        }

        /// <summary>
        /// Objective of the third optimizeCAM setup, where lower is better because Maximize is 0.
        /// It writes optimizer.Values into Y's values and then Z's values, rebuilds both splines,
        /// and scores them. A candidate for which either Calculate() returns nonzero costs
        /// double.MaxValue. It also counts evaluations, records improvements in m_pointPairs and
        /// raises StopRequest when the status is Manual.
        /// </summary>
        public double TargetFunctionCAM(IParameterOptimization optimizer)
        {
            int paramIndex = 0;
            double cost;
            for (int i = 1; i <= spline1D_Y.PointCount(); i++)
            {
                spline1D_Y.Values()[i] = optimizer.Values[paramIndex];
                paramIndex++;
            }

            for (int i = 1; i <= spline1D_Z.PointCount(); i++)
            {
                spline1D_Z.Values()[i] = optimizer.Values[paramIndex];
                paramIndex++;
            }

            // The non-short-circuit & calls both Calculate() methods even when the first fails, so
            // both splines are always rebuilt from the candidate.
            if (spline1D_Y.Calculate() == 0 & spline1D_Z.Calculate() == 0)
            {
                spline1D_Y.EvaluateExtrema();
                spline1D_Z.EvaluateExtrema();
                cost = 0d;
                // Each segment adds the square of its second-derivative spread, max minus min.
                // Spreads of 3 and 4 give 9 + 16 = 25 and a root of 5, to which both [0] entries
                // are then added.
                for (int i = 1; i <= spline1D_Y.SegmentCount(); i++)
                {
                    cost += Math.Pow(spline1D_Y.MaxSecondDerivatives()[i] - spline1D_Y.MinSecondDerivatives()[i], 2);
                }

                for (int i = 1; i <= spline1D_Z.SegmentCount(); i++)
                {
                    cost += Math.Pow(spline1D_Z.MaxSecondDerivatives()[i] - spline1D_Z.MinSecondDerivatives()[i], 2);
                }

                // The cost is the Euclidean distance between MaxSecondDerivatives() and MinSecondDerivatives() over all extrema of both
                // splines, plus both MaxSecondDerivatives()[0] terms.
                cost = Math.Sqrt(cost) + spline1D_Y.MaxSecondDerivatives()[0] + spline1D_Z.MaxSecondDerivatives()[0];
            }
            else
            {
                cost = double.MaxValue;
            }

            // Only a strict improvement is recorded. A failed candidate costs double.MaxValue,
            // which never beats the initial bestCost of double.MaxValue, so it is never stored.
            if (cost < bestCost)
            {
                bestCost = cost;
                m_ParameterLength = spline1D_Y.Knots()[spline1D_Y.PointCount()] - spline1D_Y.Knots()[1];

                int bufferIndex;
                // m_pointPairs is used as a ring over slots 1 to DIMCURVES - 1, and slot 0 is
                // never written here. With DIMCURVES = 10, fill index 8 gives slot 9, and 9 wraps
                // to slot 1.
                if (m_DataBufferFillIndex >= GlobalMembersPath3DForm.DIMCURVES - 1)
                {
                    bufferIndex = 1;
                }
                else
                {
                    bufferIndex = m_DataBufferFillIndex + 1;
                }
                double moveTime = m_MoveTime;
                double scale;
                for (int ix = 0; ix <= GlobalMembersPath3DForm.DIMPOINTS; ix++)
                {
                    // NormalizedPositions[ix] is scaled onto Y's knot span. Z is then evaluated at
                    // the abscissa where Y was just evaluated, so columns 2 and 3 hold both curves
                    // at the same position.
                    spline1D_Y.Evaluate(NormalizedPositions[ix] * m_ParameterLength + spline1D_Y.Knots()[1]);
                    spline1D_Z.Evaluate(spline1D_Y.EvaluatedAt());
                    m_pointPairs[bufferIndex, ix, 0] = Convert.ToSingle(spline1D_Y.EvaluatedAt());
                    m_pointPairs[bufferIndex, ix, 1] = 0f;
                    m_pointPairs[bufferIndex, ix, 2] = Convert.ToSingle(spline1D_Y.Value());
                    m_pointPairs[bufferIndex, ix, 3] = Convert.ToSingle(spline1D_Z.Value());
                    m_pointPairs[bufferIndex, ix, 4] = 0f;
                    m_pointPairs[bufferIndex, ix, 5] = 0f;
                    m_pointPairs[bufferIndex, ix, 6] = 0f;
                    m_pointPairs[bufferIndex, ix, 7] = 0f;
                    // The chain rule gives the second time derivative. SecondDerivative() is multiplied by
                    // (v*L/T)^2, then FirstDerivative() is multiplied by a*L/T^2. With v = 1, L = 100 and T =
                    // 0.5, the first factor is 200^2 = 40000.
                    scale = Velocities[ix] * m_ParameterLength / moveTime;
                    scale *= scale;
                    m_pointPairs[bufferIndex, ix, 8] = Convert.ToSingle(spline1D_Y.SecondDerivative() * scale);
                    scale = AccelerationProfile[ix] * m_ParameterLength / (moveTime * moveTime);
                    m_pointPairs[bufferIndex, ix, 8] += Convert.ToSingle(spline1D_Y.FirstDerivative() * scale);
                    scale = Velocities[ix] * m_ParameterLength / moveTime;
                    scale *= scale;
                    m_pointPairs[bufferIndex, ix, 9] = Convert.ToSingle(spline1D_Z.SecondDerivative() * scale);
                    scale = AccelerationProfile[ix] * m_ParameterLength / (moveTime * moveTime);
                    m_pointPairs[bufferIndex, ix, 9] += Convert.ToSingle(spline1D_Z.FirstDerivative() * scale);
                    m_pointPairs[bufferIndex, ix, 10] = 0f;
                    m_pointPairs[bufferIndex, ix, 11] = 0f;
                    m_pointPairs[bufferIndex, ix, 12] = 0f;
                    m_pointPairs[bufferIndex, ix, 13] = 0f;
                }

                // The fill index moves only after the whole slot has been written.
                m_DataBufferFillIndex = bufferIndex;
            }

            evaluationCount++;
            // Every 50th evaluation updates the status with the best cost, the count and the cost
            // of the current candidate.
            if (evaluationCount % 50 == 0)
            {
                SetText(StringTable.StringEntry105() + bestCost.ToString() + StringTable.StringEntry095() + evaluationCount.ToString() + StringTable.StringEntry102() + cost.ToString());
            }

            // The Manual status tells the running algorithm to stop, through StopRequest = 1, after this
            // evaluation.
            if (m_OptimizationStatus == OptimizationStatus.Manual)
            {
                optimizer.StopRequest = 1;
            }

            return cost;
        }

        /// <summary>
        /// Sets the status label from any thread. Off the window's thread it re-invokes itself
        /// through Invoke, and the second call then takes the else path. Any exception is
        /// discarded.
        /// </summary>
        public void SetText(string text)
        {
            try
            {
                if (statusStrip.InvokeRequired)
                {
                    Invoke(new SetTextDelegate(SetText), text);
                }
                else
                {
                    statusLabel.Text = text;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads statusLabel.Text without marshalling. If the read throws, StringEntry044 is
        /// returned instead.
        /// </summary>
        public string GetText()
        {
            try
            {
                return statusLabel.Text;
            }
            catch
            {
                return StringTable.StringEntry044();
            }
        }

        /// <summary>
        /// text is a key compared with StringEntry096, StringEntry108 and StringEntry104 to select
        /// one of three layouts; any other text writes nothing. It marshals itself like SetText.
        /// Exceptions are discarded, so a failure partway leaves the grid partly filled.
        /// </summary>
        private void FillBasePointsGrid(string text)
        {
            try
            {
                if (dataGridViewBasePoints.InvokeRequired)
                {
                    Invoke(new SetTextDelegate(FillBasePointsGrid), text);
                }
                else if (text == StringTable.StringEntry096())
                {
                    // For these types the tangents are added into every point's Values() on each axis before
                    // the grid is filled. Each call with StringEntry096 adds them again.
                    if (spline.InterpolationType() == SplineTypes.Quintic | spline.InterpolationType() == SplineTypes.Linear | spline.InterpolationType() == SplineTypes.Cubic)
                    {
                        for (int i = 1; i <= spline.PointCount(); i++)
                        {
                            // Column 6 takes the smoothing distance, columns 9 to 14 the lead
                            // offsets for j = 0 to 5, and columns 15 to 19 the PTP smoothing
                            // distances for j = 1 to 5.
                            dataGridViewBasePoints[6, i - 1].Value = Convert.ToString(spline.SmoothingDistance()[i]);
                            for (int j = 1; j < 6; j++)
                            {
                                dataGridViewBasePoints[(14 + j), i - 1].Value = Convert.ToString(m_PTP_SmoothingDistance[i, j]);
                            }

                            for (int j = 0; j < 6; j++)
                            {
                                dataGridViewBasePoints[(9 + j), i - 1].Value = Convert.ToString(m_PTP_LeadOffset[i, j]);
                            }
                        }

                        // Ramp cells 1 and 2 are the ones optimizeSERVOsoftCAM later reads to
                        // build its force and run-time limits.
                        dataGridViewRamps[1, 0].Value = m_StartRamp;
                        dataGridViewRamps[2, 0].Value = m_StopRamp;
                        for (int i = 0; i < spline.AxisCount(); i++)
                        {
                            dataGridViewTangents[i, 0].Value = Convert.ToString(spline.StartTangent()[i]);
                        }

                        for (int i = 1; i <= spline.PointCount(); i++)
                        {
                            for (int j = 0; j < spline.AxisCount(); j++)
                            {
                                spline.AxisSplines()[j].Values()[i] += spline.StartTangent()[j];
                            }
                        }
                    }

                    // Axis values go to columns 0 to AxisCount - 1, after the tangent addition
                    // above for the three listed types. Columns 3 to 5 are then filled from the
                    // three rotation splines.
                    for (int i = 1; i <= spline.PointCount(); i++)
                    {
                        for (int j = 0; j < spline.AxisCount(); j++)
                        {
                            dataGridViewBasePoints[j, i - 1].Value = Convert.ToString(spline.AxisSplines()[j].Values()[i]);
                        }
                    }

                    for (int i = 1; i <= spline.PointCount(); i++)
                    {
                        dataGridViewBasePoints[3, i - 1].Value = Convert.ToString(spline1D_ROT_X.Values()[i]);
                        dataGridViewBasePoints[4, i - 1].Value = Convert.ToString(spline1D_ROT_Y.Values()[i]);
                        dataGridViewBasePoints[5, i - 1].Value = Convert.ToString(spline1D_ROT_Z.Values()[i]);
                    }
                }
                else if (text == StringTable.StringEntry108())
                {
                    for (int i = 1; i <= spline1D_Y.PointCount(); i++)
                    {
                        dataGridViewBasePoints[0, i - 1].Value = Convert.ToString(spline1D_Y.Knots()[i]);
                        dataGridViewBasePoints[1, i - 1].Value = Convert.ToString(spline1D_Y.Values()[i]);
                        dataGridViewBasePoints[2, i - 1].Value = Convert.ToString(spline1D_Z.Values()[i]);
                        dataGridViewBasePoints[6, i - 1].Value = Convert.ToString(spline1D_Y.SmoothingDistance()[i]);
                    }
                }
                else if (text == StringTable.StringEntry104())
                {
                    // This layout zeroes column 1 and puts Y's values in column 2, the column that
                    // the StringEntry108 layout uses for Z.
                    for (int i = 1; i <= spline1D_Y.PointCount(); i++)
                    {
                        dataGridViewBasePoints[0, i - 1].Value = Convert.ToString(spline1D_Y.Knots()[i]);
                        dataGridViewBasePoints[1, i - 1].Value = Convert.ToString(0d);
                        dataGridViewBasePoints[2, i - 1].Value = Convert.ToString(spline1D_Y.Values()[i]);
                        dataGridViewBasePoints[6, i - 1].Value = Convert.ToString(spline1D_Y.SmoothingDistance()[i]);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets ButtonStartStop's text on the window's thread. Only the StringEntry106 key also
        /// shows Graphs, refreshes its charts and makes both Graphs and this form topmost.
        /// </summary>
        private void ShowResult(string text)
        {
            try
            {
                if (ButtonStartStop.InvokeRequired)
                {
                    Invoke(new SetTextDelegate(ShowResult), text);
                }
                else
                {
                    ButtonStartStop.Text = text;
                    if (text == StringTable.StringEntry106())
                    {
                        Graphs.Show();
                        Graphs.updateCharts(false);
                        Graphs.TopMost = true;
                        TopMost = true;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// StringEntry097 enables, and any other text disables, the action button of the current
        /// category: ButtonAction2 for CAM, ButtonAction1 for Robotic. For any other category
        /// nothing changes.
        /// </summary>
        private void SetButtonsEnabled(string text)
        {
            try
            {
                if (ButtonAction1.InvokeRequired)
                {
                    Invoke(new SetTextDelegate(SetButtonsEnabled), text);
                }
                else if (text == StringTable.StringEntry097())
                {
                    if (m_OptiCategory == OptimizationCategory.CAM)
                    {
                        ButtonAction2.Enabled = true;
                    }

                    if (m_OptiCategory == OptimizationCategory.Robotic)
                    {
                        ButtonAction1.Enabled = true;
                    }
                }
                else
                {
                    if (m_OptiCategory == OptimizationCategory.CAM)
                    {
                        ButtonAction2.Enabled = false;
                    }

                    if (m_OptiCategory == OptimizationCategory.Robotic)
                    {
                        ButtonAction1.Enabled = false;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Marshals onto the window's thread like the other helpers. Only the StringEntry097 key
        /// refreshes the charts, and any other text is ignored.
        /// </summary>
        private void RefreshGraphs(string text)
        {
            try
            {
                if (Graphs.InvokeRequired)
                {
                    Invoke(new SetTextDelegate(RefreshGraphs), text);
                }
                else if (text == StringTable.StringEntry097())
                {
                    Graphs.updateCharts(false);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// components is disposed only when disposing is true and it is not null. IOptimization and
        /// Graphs are disposed on every call, whatever disposing is, before the base form is
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing & components is object)
            {
                components.Dispose();
            }

            IOptimization.Dispose();
            Graphs.Dispose();
            base.Dispose(disposing);
        }
    }
}
