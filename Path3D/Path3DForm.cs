/*
 * Edits and optimizes a 3D path built from one-dimensional splines per axis, on a Windows Forms
 * form. An edited point goes into the x, y and z splines and the grid, and RecalculateSplines then
 * samples the y and z splines into m_pointPairs as positions plus time-scaled accelerations.
 * optimizeSpline packs base-point positions and orientations into the optimizer's flat Values,
 * bounds and step arrays, and in path mode also smoothing distances, lead offsets and ramps, with
 * start tangents for the three listed interpolation types. It runs a genetic algorithm or hill
 * climbing once or twice and unpacks BestValues in the same order. It then rebuilds the axis and
 * rotation splines and, for PTP, fills the joint splines by inverse kinematics.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using App.Text;

namespace Path3D
{
    public partial class Path3DForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Takes a 1-based base-point index, a new parameter value (xValue) and a new value for the
        /// active spline (yValue). It updates the splines and the matching grid cells, then
        /// rebuilds the sampled data. selectedIndex must be at least 1, because the grid row used
        /// is selectedIndex - 1.
        /// </summary>
        public void updateDataOnPointChanged(int selectedIndex, double xValue, double yValue)
        {
            // The new parameter value is written to the x spline in both Knots() and Values(), but only to
            // Knots() of the y and z splines. The grid row is index-1 because spline points start at
            // 1.
            this.spline1D_X.Knots()[selectedIndex] = xValue;
            this.spline1D_X.Values()[selectedIndex] = xValue;
            this.spline1D_Y.Knots()[selectedIndex] = xValue;
            this.spline1D_Z.Knots()[selectedIndex] = xValue;
            this.dataGridViewBasePoints[0, selectedIndex - 1].Value = xValue;

           
            // The value column is chosen by which spline is active in spline1D. If it is y, column
            // 1 changes; if z, column 2. If spline1D is neither, only the parameter column and the
            // knots change.
            if (this.spline1D == this.spline1D_Y)
            {
                this.spline1D_Y.Values()[selectedIndex] = yValue;
                this.dataGridViewBasePoints[1, selectedIndex - 1].Value = yValue;
            }
            else if (this.spline1D == this.spline1D_Z)
            {
                this.spline1D_Z.Values()[selectedIndex] = yValue;
                this.dataGridViewBasePoints[2, selectedIndex - 1].Value = yValue;
            }
            // Every edit triggers a full recalculation, so m_pointPairs always reflects the latest
            // knot and value arrays.
            this.RecalculateSplines();
        }

        /// <summary>
        /// Recalculates the x, y and z splines and samples them at DIMPOINTS + 1 positions into
        /// slot 0 of m_pointPairs. At each sample it stores the position and the y and z second
        /// time derivatives; fields marked as unused are written as 0. It ends by setting the
        /// status to Manual, which marks the current data as hand-edited rather than optimized.
        /// </summary>
        private void RecalculateSplines()
        {

                this.spline1D_X.Calculate();
                this.spline1D_Y.Calculate();
                this.spline1D_Z.Calculate();

                // Knot arrays are 1-based, so the parameter range runs from Knots()[1] to
                // Knots()[PointCount()]. For example, knots 1, 2, 3, 4, 5 give a length of 5 - 1 =
                // 4.
                m_ParameterLength = spline1D_Y.Knots()[spline1D_Y.PointCount()] - spline1D_Y.Knots()[1]; // length of parameter space

                double parameter;
                double moveTime = m_MoveTime;
                double scale = 0;

                // The loop bound is inclusive, so NormalizedPositions, Velocities and
                // AccelerationProfile need DIMPOINTS + 1 entries each, and so does the second
                // dimension of m_pointPairs.
                for (int i = 0; i <= GlobalMembersPath3DForm.DIMPOINTS; i++)
                {

#region Positions left-arm
                    // Maps a normalized position in [0, 1] onto the spline parameter. With a
                    // length of 4 and a first knot of 1, a normalized 0.5 gives 0.5 * 4 + 1 = 3.
                    parameter = NormalizedPositions[i] * m_ParameterLength + spline1D_Y.Knots()[1];
                    spline1D_Y.Evaluate(parameter);
                    // z is evaluated at the parameter where y was actually evaluated, so both
                    // values belong to the same point of the path.
                    spline1D_Z.Evaluate(spline1D_Y.EvaluatedAt());
                    
                    m_pointPairs[0, i, 0] = Convert.ToSingle(spline1D_Y.EvaluatedAt());  // y
                    m_pointPairs[0, i, 1] = 0f;               // z without offset
                    m_pointPairs[0, i, 2] = Convert.ToSingle(spline1D_Y.Value());  //  y'
                    m_pointPairs[0, i, 3] = Convert.ToSingle(spline1D_Z.Value());  // z'
                    m_pointPairs[0, i, 4] = 0f;               // a = 0 degrees
                    m_pointPairs[0, i, 5] = 0f;               // d = 0 millimeter
                    m_pointPairs[0, i, 6] = 0f;               // name of tool : not used until now
                    m_pointPairs[0, i, 7] = 0f;               // basepoint : not used until now
                    #endregion

                    #region Velocities left-arm               
                    // Chain rule for a path re-timed over moveTime. The second derivative in time
                    // equals s'' * (ds/dt)^2 + s' * d²s/dt², with ds/dt = Velocities[i] * length /
                    // moveTime. For example, a velocity of 1, a length of 4 and a moveTime of 2
                    // give a scale of 2, squared to 4, which multiplies the second derivative.
                    scale = Velocities[i] * m_ParameterLength / moveTime;
                    scale *= scale;

                    m_pointPairs[0, i, 8] = Convert.ToSingle(spline1D_Y.SecondDerivative() * scale);
                    // The second term scales the first derivative by the parameter acceleration,
                    // AccelerationProfile[i] * length / moveTime². The same two terms are then
                    // repeated for z at index 9.
                    scale = AccelerationProfile[i] * m_ParameterLength / (moveTime * moveTime);
                    m_pointPairs[0, i, 8] += Convert.ToSingle(spline1D_Y.FirstDerivative() * scale);
                    scale = Velocities[i] * m_ParameterLength / moveTime;
                    scale *= scale;
                    m_pointPairs[0, i, 9] = Convert.ToSingle(spline1D_Z.SecondDerivative() * scale);
                    scale = AccelerationProfile[i] * m_ParameterLength / (moveTime * moveTime);
                    m_pointPairs[0, i, 9] += Convert.ToSingle(spline1D_Z.FirstDerivative() * scale);              // z' and z''

                    m_pointPairs[0, i, 10] = 0f;              // y''
                    m_pointPairs[0, i, 11] = 0f;              // z'''
                    m_pointPairs[0, i, 12] = 0f;              // Optimization Parameter 
                    m_pointPairs[0, i, 13] = 0f;              // not used until now
                    #endregion
                }
                // Status is set only after all samples have been written.
                m_OptimizationStatus = OptimizationStatus.Manual;


        }




        /// <summary>
        /// Runs one optimization of the spline path. It resets the counters and best-cost fields
        /// and decodes the negative range codes. It chooses the optimizer, sizes the parameter
        /// vector, and fills its values, bounds, steps and hill-climbing settings in a fixed order.
        /// After one or two runs it reads BestValues back in that same order and rebuilds the
        /// splines, and for PTP it also rebuilds the joint splines. Finally it updates the text,
        /// grid, buttons and status.
        /// </summary>
        public void optimizeSpline()
        {
            // Running is set before any work. Stopped is set only at the very end, after results
            // have been written back.
            m_OptimizationStatus = OptimizationStatus.Running;

            this.m_DataBufferFillIndex = 0;
            evaluationCount = 0;

            // Both best values start at Double.MaxValue, so the first evaluated cost is always
            // lower and becomes the best.
            bestCost = Double.MaxValue;
            BestEnergy = Double.MaxValue;

            RunSecondPass = false;
            FirstPassActive = false;

#region fixed range for points changed to dynamic ranges

            // -5 and -6 are mode codes, not ranges. Both turn on a first pass, and -6 also asks
            // for a second pass. Both are replaced by -4, so the ranges below see -4 and, in path
            // mode, stepDivisions becomes -4.
            if (m_FixedRangePoint == -5) // dynamic range for positions
            {
                m_FixedRangePoint = -4; // Restore m_FixedRangePoint for not changing the values of the teach panel
                FirstPassActive = true;
            }
            else if (m_FixedRangePoint == -6)// dynamic range for positions and speed
            {
                m_FixedRangePoint = -4; // Restore m_FixedRangePoint for not changing the values of the teach panel
                FirstPassActive = true;
                RunSecondPass = true;
            }
            #endregion

            #region Hill Climbing / Genetic Algortithm Settings
            // GeneticAlgorithm and HillClimbing are both used through the common IOptimization
            // reference. Everything below that sets Values, bounds or Steps applies to whichever
            // one is selected.
            if (this.m_OptimizationType == OptimizationType.GeneticAlgorithms)
                IOptimization = GeneticAlgorithm;
            else
                IOptimization = HillClimbing;

            // set parameters etc.
            IOptimization.Maximize = 0;


            // Number of parameters
            // allocate memory - only position and orientation and maybe ptp or path parameters
            IOptimization.ActiveCount = 2 * spline.PointCount() * spline.AxisCount();
            // The parameter count must match exactly what the fill loops below write. For 5 points
            // and 3 axes, the base is 2 * 5 * 3 = 30. Path mode with one smoothing distance and
            // one lead offset per point adds 2 * 5 per-point entries, plus 2 ramps and 3
            // start-tangent entries, for 45. With both flags off it adds 12 per point, and with
            // one flag on it adds 7. Without path mode only the 3 tangent entries are added.
            if (spline.InterpolationType() == SiMoPoly.SplineTypes.Quintic ||
                spline.InterpolationType() == SiMoPoly.SplineTypes.Linear ||
                spline.InterpolationType() == SiMoPoly.SplineTypes.Cubic)
            {
                // Per point, a flag set to one contributes 1 entry and a flag off contributes 6
                // entries (one per joint). That gives 1 + 1 = 2, 6 + 6 = 12, or 1 + 6 = 7.
                if (m_Path == true)
                {
                    if ((m_PTP_OneLeadOffset) && (m_PTP_OneSmoothingDistance))
                        IOptimization.ActiveCount = IOptimization.ActiveCount + 3 + 2 * spline.PointCount() + 2;
                    else if ((!m_PTP_OneLeadOffset) && (!m_PTP_OneSmoothingDistance))
                        IOptimization.ActiveCount = IOptimization.ActiveCount + 3 + 12 * spline.PointCount() + 2;
                    else
                        IOptimization.ActiveCount = IOptimization.ActiveCount + 3 + 7 * spline.PointCount() + 2;
                }
                else
                    IOptimization.ActiveCount = IOptimization.ActiveCount + 3;
            }


            
            // No stop request
            IOptimization.StopRequest = 0;

            // SearchTypes S_Maximum = 0, S_Minimum = 1
            if (this.m_OptimizationType == OptimizationType.GeneticAlgorithms)
            {
                // Number of Individuals
                GeneticAlgorithm.PopulationSize = 40;
                GeneticAlgorithm.MaxIterations = 1000; // Number of Generations
                GeneticAlgorithm.SetRandomShare(0d); // Share of random starts
                GeneticAlgorithm.CrossoverRate = 0.9;// Crossover rate
                GeneticAlgorithm.MutationRate = 0.9;// Mutation rate
                GeneticAlgorithm.Parameters.AuxiliaryInterval = 1; // Generations between auxiliary operators
                GeneticAlgorithm.Parameters.MigrationThreshold = 0.001; // Migration threshold

            }
            else
                HillClimbing.Mode = SiMoPO.HC.SearchTypes.S_Minimum;


            // check changing position
            // Step levels and step divisions of the hill climbing
            int stepLevels;
            int stepDivisions = 0;
            int pathStepDivisions = 0;


            // Energy and PTP runs use the energy target function and 6 step levels. Otherwise the
            // trajectory target is used.
            if (this.m_Energy == true || this.m_PTP == true)
            {
                // 6 step levels - Energy or PTP
                IOptimization.Objective = new SiMoPO.TargetFunctionCall(this.TargetFunctionEnergy);
                stepLevels = 6;
                if (this.m_Path == true)
                {
                    // A code between -10 and 0 (exclusive) is passed to hill climbing as the step
                    // division for position, orientation and tangent entries. Path-parameter
                    // entries get -2 instead. When the code is outside that range, both stay 0.
                    if ((m_FixedRangePoint < 0) && (m_FixedRangePoint > -10)) // only if search for better path allowed
                    {
                        stepDivisions = (int)m_FixedRangePoint;
                        pathStepDivisions = -2;
                    }
                }
            }
            else
            {
                // 3 step levels - trajectory
                IOptimization.Objective = new SiMoPO.TargetFunctionCall(this.TargetFunction);

                // Cubic trajectories get 0 step levels and the other types get 3.
                if (this.spline.InterpolationType() == SiMoPoly.SplineTypes.Cubic)
                    stepLevels = 0;
                else
                    stepLevels = 3;
            }





            // create variable pointer
            int paramIndex = 0;
            // The buffer is sized from the parameter count set above, so it must be allocated
            // after every change of IOptimization.ActiveCount.
            this.SavedValues = new double[this.IOptimization.ActiveCount];
            // fill pointer array with last values
            for (int i = 1; i <= spline.PointCount(); i++) // base points
            {
                // A non-negative m_FixedRangePoint is a single symmetric range for every axis. A
                // negative value switches to per-point ranges taken from m_RangePoint.
                if (m_FixedRangePoint >= 0)
                {
                    for (int j = 0; j < spline.AxisCount(); j++)
                    {
                        // value
                        this.IOptimization.Values[paramIndex] = this.spline.AxisSplines()[j].Values()[i];
                        // Only base points 3 through PointCount - 2 may move, and all others get
                        // equal lower and upper bounds. With 6 points, points 3 and 4 vary while
                        // points 1, 2, 5 and 6 stay fixed.
                        if (i > 2 && i < spline.PointCount() - 1)
                        {
                            this.IOptimization.LowerBounds[paramIndex] = this.IOptimization.Values[paramIndex] - m_FixedRangePoint;
                            this.IOptimization.UpperBounds[paramIndex] = this.IOptimization.Values[paramIndex] + m_FixedRangePoint;
                        }
                        else
                        {
                            this.IOptimization.LowerBounds[paramIndex] = this.IOptimization.Values[paramIndex];
                            this.IOptimization.UpperBounds[paramIndex] = this.IOptimization.Values[paramIndex];
                        }
                        // Steps is set for both optimizers, but StepLevels and StepDivisions exist
                        // only on the hill-climbing object, so they are set only when it is used.
                        IOptimization.Steps[paramIndex] = 0.001;

                        // check type
                        if (this.m_OptimizationType != OptimizationType.GeneticAlgorithms)
                        {
                            this.HillClimbing.StepLevels[paramIndex] = stepLevels; // type
                            this.HillClimbing.StepDivisions[paramIndex] = stepDivisions; // stepsize/fixed position/range
                        }
                        paramIndex++;
                    }
                }
                else
                {
                    for (int j = 0; j < spline.AxisCount(); j++)
                    {
                        // value
                        this.IOptimization.Values[paramIndex] = this.spline.AxisSplines()[j].Values()[i];
                        // In this branch every base point, including the first and last, gets a
                        // range of plus or minus m_RangePoint[i] on each axis.
                        this.IOptimization.LowerBounds[paramIndex] = this.IOptimization.Values[paramIndex] - m_RangePoint[i];
                        this.IOptimization.UpperBounds[paramIndex] = this.IOptimization.Values[paramIndex] + m_RangePoint[i];
                        IOptimization.Steps[paramIndex] = 0.001;

                        // check type
                        if (this.m_OptimizationType != OptimizationType.GeneticAlgorithms)
                        {
                            this.HillClimbing.StepLevels[paramIndex] = stepLevels; // type
                            this.HillClimbing.StepDivisions[paramIndex] = stepDivisions; // stepsize/fixed position/range
                        }
                        paramIndex++;
                    }
                }

                // One orientation entry is added per axis, taken from the rotation splines in the
                // order X, Y, Z. So this block writes AxisCount entries per point right after that
                // point's position entries.
                if (m_FixedRangeOrientation >= 0) // rotation matrix
                {


                    for (int j = 0; j < spline.AxisCount(); j++)
                    {
                        // value
                        if (j == 0)
                            this.IOptimization.Values[paramIndex] = this.spline1D_ROT_X.Values()[i];
                        else if (j == 1)
                            this.IOptimization.Values[paramIndex] = this.spline1D_ROT_Y.Values()[i];
                        else if (j == 2)
                            this.IOptimization.Values[paramIndex] = this.spline1D_ROT_Z.Values()[i];

                        if (i > 2 && i < spline.PointCount() - 1) // base points 3 and #-2 are not changable
                        {
                            // The Z rotation may move whenever the point is interior. The X and Y
                            // rotations may move only when Robot_OffsetPivot is nonzero; otherwise
                            // they are fixed at their current value.
                            if (Robot_OffsetPivot != 0 || j == 2)// dont change [n-2]<-[n-1]->[n] of rot_x until you have a foot
                            {
                                this.IOptimization.LowerBounds[paramIndex] = this.IOptimization.Values[paramIndex] - m_FixedRangeOrientation;
                                this.IOptimization.UpperBounds[paramIndex] = this.IOptimization.Values[paramIndex] + m_FixedRangeOrientation;
                            }
                            else
                            {
                                this.IOptimization.LowerBounds[paramIndex] = this.IOptimization.Values[paramIndex];
                                this.IOptimization.UpperBounds[paramIndex] = this.IOptimization.Values[paramIndex];
                            }
                        }
                        else
                        {
                            this.IOptimization.LowerBounds[paramIndex] = this.IOptimization.Values[paramIndex];
                            this.IOptimization.UpperBounds[paramIndex] = this.IOptimization.Values[paramIndex];
                        }
                        IOptimization.Steps[paramIndex] = 0.001;

                        if (this.m_OptimizationType != OptimizationType.GeneticAlgorithms)
                        {
                            this.HillClimbing.StepLevels[paramIndex] = stepLevels; // type
                            this.HillClimbing.StepDivisions[paramIndex] = stepDivisions; // stepsize/fixed position/range
                        }

                        paramIndex++;
                    }
                }

                else
                {
                    for (int j = 0; j < spline.AxisCount(); j++)
                    {
                        if (j == 0)
                            this.IOptimization.Values[paramIndex] = this.spline1D_ROT_X.Values()[i];
                        else if (j == 1)
                            this.IOptimization.Values[paramIndex] = this.spline1D_ROT_Y.Values()[i];
                        else if (j == 2)
                            this.IOptimization.Values[paramIndex] = this.spline1D_ROT_Z.Values()[i];
                        // The same pivot rule applies with per-point ranges, but there is no
                        // interior-point restriction here.
                        if (Robot_OffsetPivot != 0 || j == 2)// dont change [n-2]<-[n-1]->[n] of rot_x until you have a foot
                        {
                            this.IOptimization.LowerBounds[paramIndex] = this.IOptimization.Values[paramIndex] - m_RangeOrientation[i];
                            this.IOptimization.UpperBounds[paramIndex] = this.IOptimization.Values[paramIndex] + m_RangeOrientation[i];
                        }
                        else
                        {
                            this.IOptimization.LowerBounds[paramIndex] = this.IOptimization.Values[paramIndex];
                            this.IOptimization.UpperBounds[paramIndex] = this.IOptimization.Values[paramIndex];
                        }
                        IOptimization.Steps[paramIndex] = 0.001;

                        // type
                        if (this.m_OptimizationType != OptimizationType.GeneticAlgorithms)
                        {
                            this.HillClimbing.StepLevels[paramIndex] = stepLevels; // type
                            this.HillClimbing.StepDivisions[paramIndex] = stepDivisions; // stepsize/fixed position/range
                        }

                        paramIndex++;
                    }
                }
            }
            // ramps and other
            if (spline.InterpolationType() == SiMoPoly.SplineTypes.Quintic ||
            spline.InterpolationType() == SiMoPoly.SplineTypes.Linear ||
            spline.InterpolationType() == SiMoPoly.SplineTypes.Cubic)
            {
                // Path mode appends, for each base point, its smoothing distances and then its
                // lead offsets, followed by the start ramp and the stop ramp.
                if (m_Path == true)

                {
                    for (int i = 1; i <= spline.PointCount(); i++)
                    {

                        for (int j = 0; j < 6; j++)
                        {
                            // Parameters: 0 Translation vector x, 1 Translation vector y, 2 Translation vector z, 3 Orientationvector x, 4 Orientationvector y, 5 Orientationvector z
                            this.IOptimization.Values[paramIndex] = m_PTP_SmoothingDistance[i, j];
                            // The lower bound is the current value, so smoothing can only grow.
                            // The upper bound is either the same value (range code -2) or six
                            // times it; for example, 0.5 allows up to 3.0. A current value of 0
                            // fixes the entry at 0 in both cases.
                            this.IOptimization.LowerBounds[paramIndex] = m_PTP_SmoothingDistance[i, j];
                            if (m_FixedRangeOrientation == -2)
                            {
                                this.IOptimization.UpperBounds[paramIndex] = m_PTP_SmoothingDistance[i, j];
                            }

                            else
                            {
                                this.IOptimization.UpperBounds[paramIndex] = 6 * m_PTP_SmoothingDistance[i, j];
                            }
                            // A parallel robot uses a step ten times finer (0.001) than a serial
                            // one (0.01). The lead-offset ranges below are scaled the same way.
                            if (b_IsParallelRobot)
                                IOptimization.Steps[paramIndex] = 0.001;
                            else
                                IOptimization.Steps[paramIndex] = 0.01;

                            // check type
                            if (this.m_OptimizationType != OptimizationType.GeneticAlgorithms)
                            {
                                this.HillClimbing.StepDivisions[paramIndex] = pathStepDivisions; // stepsize/fixed position/range
                                this.HillClimbing.StepLevels[paramIndex] = stepLevels;
                            }

                            paramIndex++;
                            // With one smoothing distance, only joint 0's value is added for each
                            // point, matching the count of 1 used in the sizing above.
                            if (this.m_PTP_OneSmoothingDistance)
                                break;

                        }
                        for (int j = 0; j < 6; j++) // 6 Joints
                        {
                            this.IOptimization.Values[paramIndex] = m_PTP_LeadOffset[i, j];

                            // Lead offsets are fixed for the first two and last two points.
                            // Interior points may move by ±0.5 when there is one shared offset, or
                            // by ±0.25 for each joint's own offset. A parallel robot uses a tenth
                            // of those ranges.
                            if (i > 2 && i < spline.PointCount() - 1) // not for first 2 and last 2 base points
                            {
                                if (this.m_PTP_OneLeadOffset)
                                {
                                    if (b_IsParallelRobot)
                                    {
                                        this.IOptimization.LowerBounds[paramIndex] = m_PTP_LeadOffset[i, j] - 0.05;
                                        this.IOptimization.UpperBounds[paramIndex] = m_PTP_LeadOffset[i, j] + 0.05;
                                    }
                                    else
                                    {
                                        this.IOptimization.LowerBounds[paramIndex] = m_PTP_LeadOffset[i, j] - 0.5;
                                        this.IOptimization.UpperBounds[paramIndex] = m_PTP_LeadOffset[i, j] + 0.5;
                                    }
                                }
                                else
                                {
                                    if (b_IsParallelRobot)
                                    {
                                        this.IOptimization.LowerBounds[paramIndex] = m_PTP_LeadOffset[i, j] - 0.025;
                                        this.IOptimization.UpperBounds[paramIndex] = m_PTP_LeadOffset[i, j] + 0.025;
                                    }
                                    else
                                    {
                                        this.IOptimization.LowerBounds[paramIndex] = m_PTP_LeadOffset[i, j] - 0.25;
                                        this.IOptimization.UpperBounds[paramIndex] = m_PTP_LeadOffset[i, j] + 0.25;
                                    }
                                    
                                }
                            }
                            else
                            {
                                this.IOptimization.LowerBounds[paramIndex] = m_PTP_LeadOffset[i, j];
                                this.IOptimization.UpperBounds[paramIndex] = m_PTP_LeadOffset[i, j];
                            }
                            if (b_IsParallelRobot)
                                IOptimization.Steps[paramIndex] = 0.001;
                            else
                                IOptimization.Steps[paramIndex] = 0.01;

                            // check type
                            if (this.m_OptimizationType != OptimizationType.GeneticAlgorithms)
                            {
                                this.HillClimbing.StepDivisions[paramIndex] = pathStepDivisions; // stepsize/fixed position/range
                                this.HillClimbing.StepLevels[paramIndex] = stepLevels;

                            }
                            paramIndex++;
                            if (this.m_PTP_OneLeadOffset)
                                break;
                        }

                    }

                    // Ramps may move by ±0.12 and are clamped to [0.08, 0.50]. A ramp of 0.15 gets
                    // [0.08, 0.27]; a ramp of 0.45 gets [0.33, 0.50].
                    IOptimization.Values[paramIndex] = m_StartRamp;
                    IOptimization.LowerBounds[paramIndex] = Math.Max(0.08, m_StartRamp - 0.12);
                    IOptimization.UpperBounds[paramIndex] = Math.Min(m_StartRamp + 0.12, 0.50);
                    IOptimization.Steps[paramIndex] = 0.01;

                    if (this.m_OptimizationType != OptimizationType.GeneticAlgorithms)
                    {
                        this.HillClimbing.StepDivisions[paramIndex] = pathStepDivisions; // stepsize/fixed position/range
                        this.HillClimbing.StepLevels[paramIndex] = stepLevels;
                    }

                    paramIndex++;
                    IOptimization.Values[paramIndex] = m_StopRamp;
                    IOptimization.LowerBounds[paramIndex] = Math.Max(0.08, m_StopRamp - 0.12);
                    IOptimization.UpperBounds[paramIndex] = Math.Min(m_StopRamp + 0.12, 0.50);
                    IOptimization.Steps[paramIndex] = 0.01;

                    if (this.m_OptimizationType != OptimizationType.GeneticAlgorithms)
                    {
                        this.HillClimbing.StepDivisions[paramIndex] = pathStepDivisions; // stepsize/fixed position/range
                        this.HillClimbing.StepLevels[paramIndex] = stepLevels;
                    }


                    paramIndex++;


                    // The dynamic move is rebuilt from the current ramps before the run starts. It
                    // is rebuilt again after the optimized ramps are read back.
                    this.createDynamicMove(true);
                }
                // fill pointer array with last values
                for (int j = 0; j < spline.AxisCount(); j++)
                {
                    // value
                    this.IOptimization.Values[paramIndex] = spline.StartTangent()[j];
                    // Each start tangent gets EndTangent()[j] as its half-width.
                    this.IOptimization.LowerBounds[paramIndex] = this.IOptimization.Values[paramIndex] - spline.EndTangent()[j];
                    this.IOptimization.UpperBounds[paramIndex] = this.IOptimization.Values[paramIndex] + spline.EndTangent()[j];
                    IOptimization.Steps[paramIndex] = 0.001;
                    // check type
                    if (this.m_OptimizationType != OptimizationType.GeneticAlgorithms)
                    {
                        this.HillClimbing.StepLevels[paramIndex] = stepLevels; // type
                        this.HillClimbing.StepDivisions[paramIndex] = stepDivisions; // stepsize/fixed position/range
                    }
                    paramIndex++;

                }
            }


	        #endregion

            // With a first pass, the optimizer runs once on a freshly allocated SavedValues
            // buffer. In energy mode, that buffer is then copied into both BestValues and Values.
            // If a second pass was requested, the best-cost fields are reset and the optimizer
            // runs again with FirstPassActive cleared.
            if (this.FirstPassActive)
            {
                SavedValues = new double[this.IOptimization.ActiveCount];
                IOptimization.Run();

                if (this.m_Energy && this.FirstPassActive)
                {
                    int index = 0;

                    for (; index < IOptimization.ActiveCount; index++)
                    {
                        IOptimization.BestValues[index] = SavedValues[index];

                        IOptimization.Values[index] = IOptimization.BestValues[index];

                    }
                }


                if (this.RunSecondPass)
                {
                    this.FirstPassActive = false;
                    // Resetting both best values lets the second pass record its own best results
                    // rather than compare against the first pass's.
                    this.bestCost = Double.MaxValue;
                    this.BestEnergy = Double.MaxValue;
                    IOptimization.Run();
                }
            }
            else
            {
                // Without a first pass there is exactly one run.
                IOptimization.Run();
            }

            // ergebnisse auslesen, darstellen , arrays füllen
            paramIndex = 0;

            // The readback must follow the fill order exactly. For each point it reads that
            // point's positions and then its orientations, followed by the path block, the ramps
            // and the tangents. Any change to one side must be mirrored on the other, or values
            // land in the wrong fields.
            for (int i = 1; i <= spline.PointCount(); i++)      // base points
            {
                for (int j = 0; j < this.spline.AxisCount(); j++)   // x, y, z
                {
                    this.spline.AxisSplines()[j].Values()[i] = IOptimization.BestValues[paramIndex];
                    paramIndex++;
                }
                // j and paramIndex advance together in the loop header, so all AxisCount
                // orientation entries are consumed even when j is 3 or more and nothing is stored.
                for (int j = 0; j < this.spline.AxisCount(); j++, paramIndex++)
                {
                    if (j == 0)
                    {
                        spline1D_ROT_X.Values()[i] = IOptimization.BestValues[paramIndex];
                    }
                    else if (j == 1)
                    {
                        spline1D_ROT_Y.Values()[i] = IOptimization.BestValues[paramIndex];
                    }
                    else if (j == 2)
                    {
                        spline1D_ROT_Z.Values()[i] = IOptimization.BestValues[paramIndex];
                    }
                }
            }
            // einlesen der parameter für ptp und path
            if (this.spline.InterpolationType() == SiMoPoly.SplineTypes.Quintic ||
                this.spline.InterpolationType() == SiMoPoly.SplineTypes.Linear ||
                this.spline.InterpolationType() == SiMoPoly.SplineTypes.Cubic)
            {
                if (m_Path == true)
                {

                    for (int i = 1; i <= spline.PointCount(); i++)      // base points
                    {
                        // The path's own smoothing distance for each point is the first smoothing
                        // entry read for that point.
                        spline.SmoothingDistance()[i] = IOptimization.BestValues[paramIndex];
                        for (int j = 0; j < 6; j++)        // Each 6 Joints
                        {
                            m_PTP_SmoothingDistance[i, j] = IOptimization.BestValues[paramIndex];
                            paramIndex++;
                            // With one smoothing distance, column 0 is copied to every column of
                            // every point after each read. The early break keeps the consumed
                            // count at 1 per point.
                            if (this.m_PTP_OneSmoothingDistance)
                            {
                                for (int k1 = 1; k1 <= spline.PointCount(); k1++)
                                {
                                    for (int k2 = 0; k2 < 6; k2++)
                                    {
                                        m_PTP_SmoothingDistance[k1, k2] = m_PTP_SmoothingDistance[k1, 0];
                                    }
                                }
                                break;
                            }

                            else if (m_PTP == true && spline.PointCount() >= 4) // smoothing distance of start and stop position are irrelevant
                            {
                                // In PTP with at least 4 points, points 2 and PointCount - 1 get
                                // every joint's smoothing replaced by joint 0's value as soon as
                                // it is read, so those two points use a single value.
                                if (i == 2 && j > 0)
                                {
                                    m_PTP_SmoothingDistance[i, j] = m_PTP_SmoothingDistance[i, 0];
                                }
                                else if (i == spline.PointCount() - 1 && j > 0)
                                {
                                    m_PTP_SmoothingDistance[i, j] = m_PTP_SmoothingDistance[i, 0];
                                }

                            }
                        }

                        for (int j = 0; j < 6; j++) // 6 Joints
                        {

                            // Parameters: 0 Translation vector x, 1 Translation vector y, 2 Translation vector z, 3 Orientationvector x, 4 Orientationvector y, 5 Orientationvector z
                            m_PTP_LeadOffset[i, j] = IOptimization.BestValues[paramIndex];
                            paramIndex++;

                            // With one shared lead offset, only one entry is consumed per point,
                            // and column 0 is spread to all six columns.
                            if (this.m_PTP_OneLeadOffset)
                            {
                                for (int k1 = 1; k1 <= spline.PointCount(); k1++)
                                {
                                    for (int k2 = 0; k2 < 6; k2++)
                                    {
                                        m_PTP_LeadOffset[k1, k2] = m_PTP_LeadOffset[k1, 0];
                                    }
                                }
                                break;
                            }
                        }
                    }

                    // The ramps are read in the same order they were added, start first and then
                    // stop.
                    m_StartRamp = IOptimization.BestValues[paramIndex]; // get ramp and set it here, because global and not in optimization
                    paramIndex++;
                    m_StopRamp = IOptimization.BestValues[paramIndex];
                    paramIndex++;
                    // The dynamic move is rebuilt because the ramps may have changed during the
                    // run.
                    this.createDynamicMove(true);
                }
                // get values
                for (int j = 0; j < spline.AxisCount(); j++)
                {
                    // The last AxisCount entries are the start tangents.
                    spline.StartTangent()[j] = IOptimization.BestValues[paramIndex];
                    paramIndex++;
                }

                // adapt values
                for (int i = 1; i <= spline.PointCount(); i++) // base points
                {
                    for (int j = 0; j < spline.AxisCount(); j++)
                    {
                        // Each base-point value is then shifted by its axis's optimized start
                        // tangent, which happens before the spline is recalculated.
                        spline.AxisSplines()[j].Values()[i] -= spline.StartTangent()[j];
                    }
                }

            }
            // The combined spline is recalculated first, so its x-axis knots are current before
            // the rotation splines copy them.
            spline.Calculate();

            for (int i = 1; i <= spline.PointCount(); i++)
            {

                // All three rotation splines share the x-axis knots. Lead-offset columns 0 to 2
                // then shift the position axes' knots, and columns 3 to 5 shift the X, Y and Z
                // rotation knots.
                spline1D_ROT_X.Knots()[i] = spline.AxisSplines()[0].Knots()[i];
                spline1D_ROT_Y.Knots()[i] = spline1D_ROT_X.Knots()[i];
                spline1D_ROT_Z.Knots()[i] = spline1D_ROT_X.Knots()[i];

                for (int j = 0; j < 3; j++)
                {
                    spline.AxisSplines()[j].Knots()[i] = spline.AxisSplines()[j].Knots()[i] + m_PTP_LeadOffset[i, j];
                    spline.AxisSplines()[j].SmoothingDistance()[i] = m_PTP_SmoothingDistance[i, j];
                }
                spline1D_ROT_X.Knots()[i] += m_PTP_LeadOffset[i, 3];
                spline1D_ROT_Y.Knots()[i] += m_PTP_LeadOffset[i, 4];
                spline1D_ROT_Z.Knots()[i] += m_PTP_LeadOffset[i, 5];
                // Linear paths, and PTP runs with cubic joint splines, take the orientation
                // smoothing from columns 3 to 5. In all other cases the three rotation splines
                // share one distance.
                if (spline.InterpolationType() == SiMoPoly.SplineTypes.Linear
                    || m_PTP && spline_q[0].InterpolationType() == SiMoPoly.SplineTypes.Cubic)
                {
                    spline1D_ROT_X.SmoothingDistance()[i] = m_PTP_SmoothingDistance[i, 3];
                    spline1D_ROT_Y.SmoothingDistance()[i] = m_PTP_SmoothingDistance[i, 4];
                    spline1D_ROT_Z.SmoothingDistance()[i] = m_PTP_SmoothingDistance[i, 5];
                }
                else
                {
                    // The endpoints copy the path smoothing as is, while interior points use at
                    // least 1.0. For example, 0.4 becomes 1.0 and 1.5 stays 1.5.
                    if (i == 1 || i == spline.PointCount())
                        spline1D_ROT_X.SmoothingDistance()[i] = spline.SmoothingDistance()[i];
                    else
                        spline1D_ROT_X.SmoothingDistance()[i] = Math.Max(spline.SmoothingDistance()[i], 1.0);
                    // spline distance for orientation
                    spline1D_ROT_Y.SmoothingDistance()[i] = spline1D_ROT_X.SmoothingDistance()[i];
                    spline1D_ROT_Z.SmoothingDistance()[i] = spline1D_ROT_X.SmoothingDistance()[i];
                }
            }

            // The axis and rotation splines are recalculated after their knots and smoothing
            // distances have all been set. Only the first three axis splines are recalculated
            // here.
            for (int i = 0; i < 3; i++)
            {
                spline.AxisSplines()[i].Calculate();
            }
            spline1D_ROT_X.Calculate();
            spline1D_ROT_Y.Calculate();
            spline1D_ROT_Z.Calculate();

            // For PTP, the joint-space splines spline_q are rebuilt from the optimized poses.
            if (m_PTP == true)
            {
                if (this.m_PTP_OneSmoothingDistance)
                {
                    for (int k1 = 1; k1 <= spline.PointCount(); k1++)
                    {
                        // k2 starts at 1 because column 0 is the source of the copy.
                        for (int k2 = 1; k2 < 6; k2++)
                        {
                            m_PTP_SmoothingDistance[k1, k2] = m_PTP_SmoothingDistance[k1, 0];
                        }
                    }
                }
                if (this.m_PTP_OneLeadOffset)
                {
                    for (int k1 = 1; k1 <= spline.PointCount(); k1++)
                    {
                        for (int k2 = 1; k2 < 6; k2++)
                        {
                            m_PTP_LeadOffset[k1, k2] = m_PTP_LeadOffset[k1, 0];
                        }
                    }
                }


                // pose holds x, y, z and the three rotation values, and joints holds six joint
                // values.
                MathNet.Numerics.LinearAlgebra.Double.DenseVector pose = new MathNet.Numerics.LinearAlgebra.Double.DenseVector(6);
                MathNet.Numerics.LinearAlgebra.Double.DenseVector joints = new MathNet.Numerics.LinearAlgebra.Double.DenseVector(6);

                // Only q1 is seeded before the loop. Each solution is then fed back through
                // robot.q to seed the next point.
                joints[1] = Math.PI / 2; // start value of q1 for the inverse kinematics
                for (int i = 1; i <= spline.PointCount(); i++)
                {
                    paramIndex = i;
                    // With 4 or more points, the first and last points are skipped and each point
                    // i goes to joint-spline index i - 1. With 6 points, points 2 to 5 fill
                    // indices 1 to 4. With fewer points, every point uses its own index.
                    if (spline.PointCount() >= 4) // not to calculate start and end position for PTP with ranges
                    {
                        if (i == 1)
                        {
                            continue;
                        }
                        if (i == spline.PointCount()) // there is no interest in the last optimized point
                        {
                            break;
                        }
                        paramIndex = i - 1;
                    }
                    for (int j = 0; j < 6; j++)
                    {
                        // The x-axis knot already includes column 0's lead offset. Subtracting it
                        // and adding column j gives each joint the base knot shifted by its own
                        // offset.
                        spline_q[j].Knots()[paramIndex] = spline.AxisSplines()[0].Knots()[i] - m_PTP_LeadOffset[i, 0] + m_PTP_LeadOffset[i, j];
                        spline_q[j].SmoothingDistance()[paramIndex] = m_PTP_SmoothingDistance[i, j];
                    }


                    pose[0] = spline.AxisSplines()[0].Values()[i];
                    pose[1] = spline.AxisSplines()[1].Values()[i];
                    pose[2] = spline.AxisSplines()[2].Values()[i];
                    pose[3] = spline1D_ROT_X.Values()[i];
                    pose[4] = spline1D_ROT_Y.Values()[i];
                    pose[5] = spline1D_ROT_Z.Values()[i];
                    // Seeding with the previous solution keeps consecutive inverse-kinematics
                    // results on the same branch of solutions.
                    robot.q = joints;
                    joints = robot.inv_kine(pose);

                    for (int j = 0; j < 6; j++)
                    {
                        spline_q[j].Values()[paramIndex] = joints[j];
                    }

                }
                // Range code -2 also replaces the joint smoothing distances with values derived
                // from the change of slope at each point.
                if (this.m_FixedRangeOrientation == -2)
                {
                    double time = this.m_MoveTime;
                    m_ParameterLength = spline.AxisSplines()[0].Knots()[spline.PointCount()] - spline.AxisSplines()[0].Knots()[1]; // length of parameter space

                    for (int i = 1; i <= spline.PointCount(); i++)
                    {
                        paramIndex = i;
                        if (spline.PointCount() >= 4) // not to calculate start and end position for PTP with ranges
                        {
                            if (i == 1)
                            {
                                continue;
                            }
                            if (i == spline.PointCount()) // there is no interest in the last optimized point
                            {
                                break;
                            }
                            paramIndex = i - 1;
                        }

                        // Only joint indices 3 to PointCount - 3 are changed, because the slope
                        // formula reads the neighbours at paramIndex - 1 and paramIndex + 1. With
                        // 6 points only index 3 qualifies.
                        if (paramIndex > 2 && paramIndex < spline.PointCount()-2)
                        {
                            for (int j = 0; j < 6; j++)
                            {
                                // With code -2, the numerator is 0.2, divided by (length / time)
                                // squared. For a length of 10 and a time of 5 that gives 0.2 / 4 =
                                // 0.05. A slope change from 1.0 to 0.5 then gives |0.5| / 0.05 / 2
                                // = 5.
                                double curvatureScale = -0.10 * m_FixedRangeOrientation / (m_ParameterLength / time * (m_ParameterLength / time));

                                spline_q[j].SmoothingDistance()[(paramIndex)] = Math.Abs(((spline_q[j].Values()[paramIndex + 1] - spline_q[j].Values()[paramIndex]) / (spline_q[j].Knots()[paramIndex + 1] - spline_q[j].Knots()[paramIndex]) -
                                                                       (spline_q[j].Values()[(paramIndex)] - spline_q[j].Values()[(paramIndex) - 1]) / (spline_q[j].Knots()[(paramIndex)] - spline_q[j].Knots()[(paramIndex) - 1])) / curvatureScale) / 2;
                                // Smoothing is never allowed below 0.1, even at a point where the
                                // slope does not change.
                                spline_q[j].SmoothingDistance()[(paramIndex)] = Math.Max(spline_q[j].SmoothingDistance()[(paramIndex)], 0.1);
                            }
                        }
                    }
                }
                // Each joint spline is recalculated once its knots, values and smoothing are
                // final.
                for (int j = 0; j < 6; j++)
                {
                    spline_q[j].Calculate();
                }

            }

            double shownValue = 0;
            // BestEnergy is shown only for an energy run whose first pass is still flagged, that
            // is code -5 with no second pass. Otherwise bestCost is shown.
            if (this.m_Energy == true && FirstPassActive)
                shownValue = BestEnergy;
            else
                shownValue = bestCost;

            // The message text is chosen by mode, energy first, then PTP, then trajectory, and
            // always includes the evaluation count.
            if (m_Energy)
                SetText(StringTable.StringEntry091() + shownValue.ToString() + StringTable.StringEntry092() + evaluationCount.ToString());
            else if (m_PTP)
                SetText(StringTable.StringEntry093() + bestCost.ToString() + StringTable.StringEntry092() + evaluationCount.ToString());
            else
                SetText(StringTable.StringEntry094() + bestCost.ToString() + StringTable.StringEntry095() + evaluationCount.ToString());

            // The grid is refreshed from the optimized splines before the status changes to
            // Stopped and the buttons are re-enabled.
            this.FillBasePointsGrid(StringTable.StringEntry096());
            this.m_OptimizationStatus=OptimizationStatus.Stopped;
            SetButtonsEnabled(StringTable.StringEntry097());
            ShowResult(StringTable.StringEntry098());
        }
    }
}
