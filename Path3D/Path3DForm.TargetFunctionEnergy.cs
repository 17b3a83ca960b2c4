/*
 * Scores one candidate parameter vector for an optimizer by rebuilding a robot path from it and
 * measuring that path. The values in optimizer.Values are read in a fixed order into via points,
 * rotations, smoothing distances, lead offsets, ramps and start offsets of the form's shared
 * splines. The Cartesian and rotation splines are then recalculated; in m_PTP mode joint splines
 * are also built, knot by knot, through inverse kinematics. The cost is a kinematic measure (joint
 * travel plus peak values) in the first pass, and otherwise an energy integral from joint power or
 * from Cartesian acceleration times velocity. A better cost saves the parameters and writes a
 * sampled trace into a ring of m_pointPairs slots, and the status text and graphs are refreshed
 * from counters kept across calls.
 */
using System;
using System.Windows.Forms;
using MathNet.Numerics.LinearAlgebra.Double;
using SiMoPO;
using SiMoPoly;
using App.Text;

namespace Path3D
{
    public partial class Path3DForm : System.Windows.Forms.Form
    {

        /// <summary>
        /// Returns the cost of the candidate, lower being better, or
        /// GlobalMembersPath3DForm.MAXDOUBLE when a spline fails to calculate or a joint knot does
        /// not rise. Besides the result it writes the form's splines, the m_PTP_ arrays,
        /// m_StartRamp, m_StopRamp, m_ParameterLength and robot.q. On an improvement it also writes
        /// bestCost, SavedValues and one slot of m_pointPairs, so after each call the form holds
        /// the shapes of the candidate evaluated last.
        /// </summary>
        public double TargetFunctionEnergy(IParameterOptimization optimizer)
        {
            // Running read position in optimizer.Values; every block below advances it,
            // so blocks must be read in this exact order.
            int i = 0;
            // Set when createDynamicMove has already recomputed the splines. It then
            // short-circuits the spline.Calculate() call in the later check, so the splines are
            // not calculated twice.
            bool recalculated;
            double cost;
            // Via points are numbered from 1; index 0 of these arrays is not filled from the
            // vector. Each point takes spline.AxisCount() values, then spline.AxisCount() more for the rotation
            // splines.
            for ( int point = 1; point <= spline.PointCount(); point++ )
            {
                // Cartesian part of one via point. Example with AxisCount() = 3 and PointCount() =
                // 4: each point uses 6 values (3 positions, 3 rotations), so indices 0 to 23 are
                // used before any later block is read.
                for ( int axis = 0; axis < spline.AxisCount(); axis++ )
                {
                    // Every via value is overwritten here on every call, so nothing from the
                    // previous candidate is left in Values().
                    spline.AxisSplines()[axis].Values()[point] = optimizer.Values[i];
                    i = i + 1;
                }
                // i advances in the for header, so it moves on for every axis. Only axes 0 to 2
                // have a rotation spline; for a higher axis index the value is used up but stored
                // nowhere.
                for ( int axis = 0; axis < spline.AxisCount(); i = i + 1, axis++ )
                {
                    switch ( axis )
                    {
                        case 0:
                            spline1D_ROT_X.Values()[point] = optimizer.Values[i];
                            break;
                        case 1:
                            spline1D_ROT_Y.Values()[point] = optimizer.Values[i];
                            break;
                        case 2:
                            spline1D_ROT_Z.Values()[point] = optimizer.Values[i];
                            break;
                    }
                }
            }

            recalculated = false;
            // The remaining blocks are read only for these three interpolation types. For any
            // other type the vector holds just the via points, and the smoothing, ramp and
            // start-offset values stay as they were.
            if ( spline.InterpolationType() == SplineTypes.Quintic || spline.InterpolationType() == SplineTypes.Linear || spline.InterpolationType() == SplineTypes.Cubic )
            {

                // In path mode each via point adds smoothing distances and lead offsets: 6 + 6
                // values per point, or 1 for a block whose m_PTP_One... flag is set. With both
                // flags set and 4 points, the block is 4 × 2 + 2 = 10 values, the trailing 2 being
                // the ramps.
                if ( m_Path )
                {
                    for ( int point = 1; point <= spline.PointCount(); point++ )
                    {
                        // i is not advanced here, so spline.SmoothingDistance()[point] receives
                        // the same value that goes into m_PTP_SmoothingDistance[point, 0] on the
                        // first pass of the next loop.
                        spline.SmoothingDistance()[point] = optimizer.Values[i];
                        // With m_PTP_OneSmoothingDistance only one value per point is read. After
                        // column 0 is stored, column 0 of every row is copied across all 6 columns
                        // and the loop breaks, so that single value drives all six axes of the
                        // point.
                        for ( int axis = 0; axis < 6; axis++ )
                        {
                            m_PTP_SmoothingDistance[point, axis] = optimizer.Values[i];
                            i = i + 1;
                            if ( m_PTP_OneSmoothingDistance )
                            {
                                // The copy runs over all rows at every point. Rows not yet read
                                // get their previous column 0, which is replaced when their own
                                // point is read, so after the last point every row is uniform.
                                for ( int row = 1; row <= spline.PointCount(); row++ )
                                {
                                    for ( int col = 0; col < 6; col++ )
                                    {
                                        m_PTP_SmoothingDistance[row, col] = m_PTP_SmoothingDistance[row, 0];
                                    }
                                }
                                break;
                            }
                        }
                        // Lead offsets use the same layout and the same one-value shortcut, here
                        // under m_PTP_OneLeadOffset. They are added to the knots of each pose
                        // component once the splines are calculated.
                        for ( int axis = 0; axis < 6; axis++ )
                        {
                            m_PTP_LeadOffset[point, axis] = optimizer.Values[i];
                            i = i + 1;
                            if ( m_PTP_OneLeadOffset )
                            {
                                for ( int row = 1; row <= spline.PointCount(); row++ )
                                {
                                    for ( int col = 0; col < 6; col++ )
                                    {
                                        m_PTP_LeadOffset[row, col] = m_PTP_LeadOffset[row, 0];
                                    }
                                }
                                break;
                            }
                        }
                    }

                    // The two ramp values follow the whole per-point block, so where they sit in
                    // the vector depends on PointCount() and on both m_PTP_One... flags.
                    m_StartRamp = optimizer.Values[i];
                    i = i + 1;
                    m_StopRamp = optimizer.Values[i];
                    i = i + 1;
                }

                // spline.AxisCount() trailing values are read into spline.StartTangent() and then subtracted from
                // every via point of each axis.
                for ( int axis = 0; axis < spline.AxisCount(); axis++ )
                {
                    // Indices go on right after the ramps in path mode, or right after the via
                    // points otherwise.
                    spline.StartTangent()[axis] = optimizer.Values[i];
                    i = i + 1;
                }
                // The Values() were written from the vector at the start of this call, so the
                // subtraction does not build up across calls. Example: a via value of 500 with a
                // start tangent of 20 becomes 480.
                for ( int point = 1; point <= spline.PointCount(); point++ )
                {
                    for ( int axis = 0; axis < spline.AxisCount(); axis++ )
                    {
                        spline.AxisSplines()[axis].Values()[point] -= spline.StartTangent()[axis];
                    }
                }
                if ( m_Path )
                {
                    // createDynamicMove(true) runs only in path mode and counts as having
                    // calculated the splines, so no separate spline.Calculate() runs below.
                    createDynamicMove(true);
                    recalculated = true;
                }
            }
            // Six-element work vectors shared by every stage below. pose, joints and their
            // derivatives are overwritten sample by sample. This method writes nothing into
            // poseAcceleration before the sampling loops, so the first boundary inverse kinematics
            // receives it as constructed, all zeros.
            var pose = new DenseVector(6);
            var poseVelocity = new DenseVector(6);
            var poseAcceleration = new DenseVector(6);
            var joints = new DenseVector(6);
            var jointVelocity = new DenseVector(6);
            var jointAcceleration = new DenseVector(6);
            var jointPower = new DenseVector(6);
            int step, stepCount;
            double moveTime;
            double stepPower;
            double energy;
            double pathPower;
            double scale;
            // Scoring and the energy trace use every tenth sample. Example: if DIMPOINTS were
            // 1000, stepCount is 100, and samples 0, 10, …, 1000 give 101 evaluations, each
            // weighted by moveTime / 100. The division is integer, so a DIMPOINTS not divisible by
            // 10 is rounded down.
            step = 10;
            stepCount = GlobalMembersPath3DForm.DIMPOINTS / step;
            // Local copy used in every time scaling below. A moveTime of 0 makes the double scale
            // factors infinite.
            moveTime = m_MoveTime;
            stepPower = 0;
            energy = 0;
            pathPower = 0;
            // || short-circuits: when createDynamicMove already ran, spline.Calculate() is not
            // called. A non-zero result from spline.Calculate() skips all scoring and sets cost to
            // MAXDOUBLE.
            if ( recalculated || spline.Calculate() == 0 )
            {
                // Parameter span of axis 0 from the first to the last via point, read before this
                // call adds lead offsets below. Example: knots 0, 2, 5, 9 at indices 1 to 4 give
                // 9. Sample positions are NormalizedPositions[sample] times this span, and it also
                // appears in every time scaling.
                m_ParameterLength = spline.AxisSplines()[0].Knots()[spline.PointCount()] - spline.AxisSplines()[0].Knots()[1];
                // Fixed start value for joint 1. Together with zeros in the other joints it seeds
                // the first inverse kinematics call through robot.q.
                joints[1] = 1.570796326794895;

                for ( int point = 1; point <= spline.PointCount(); point++ )
                {
                    // Rotation knots copy axis 0's knot for this point before axis 0's lead offset
                    // is added a few lines down. If the order were reversed, the rotations would
                    // carry axis 0's offset on top of their own.
                    spline1D_ROT_X.Knots()[point] = spline.AxisSplines()[0].Knots()[point];
                    spline1D_ROT_Y.Knots()[point] = spline1D_ROT_X.Knots()[point];
                    spline1D_ROT_Z.Knots()[point] = spline1D_ROT_X.Knots()[point];
                    for ( int axis = 0; axis < 3; axis++ )
                    {
                        // Columns 0 to 2 of the lead offsets shift the Cartesian knots and columns
                        // 3 to 5 the rotation knots, so each of the six pose components gets its
                        // own knot shift at a via point.
                        spline.AxisSplines()[axis].Knots()[point] += m_PTP_LeadOffset[point, axis];
                        spline.AxisSplines()[axis].SmoothingDistance()[point] = m_PTP_SmoothingDistance[point, axis];
                    }
                    spline1D_ROT_X.Knots()[point] += m_PTP_LeadOffset[point, 3];
                    spline1D_ROT_Y.Knots()[point] += m_PTP_LeadOffset[point, 4];
                    spline1D_ROT_Z.Knots()[point] += m_PTP_LeadOffset[point, 5];
                    // && binds tighter than ||. This is true for OptimalHybrid3530, or for m_PTP
                    // together with a 3550 joint spline. Otherwise the rotation smoothing comes
                    // from spline.SmoothingDistance().
                    if ( spline.InterpolationType() == SplineTypes.Linear || m_PTP && spline_q[0].InterpolationType() == SplineTypes.Cubic )
                    {
                        // Here the rotations take their smoothing distances from columns 3 to 5,
                        // as the Cartesian axes do from columns 0 to 2.
                        spline1D_ROT_X.SmoothingDistance()[point] = m_PTP_SmoothingDistance[point, 3];
                        spline1D_ROT_Y.SmoothingDistance()[point] = m_PTP_SmoothingDistance[point, 4];
                        spline1D_ROT_Z.SmoothingDistance()[point] = m_PTP_SmoothingDistance[point, 5];
                    }
                    else
                    {
                        // End points keep spline.SmoothingDistance() unchanged. Inner points are clamped to at
                        // least 1.
                        if ( point == 1 || point == spline.PointCount() )
                        {
                            // Example: a spline.SmoothingDistance() of 0.4 stays 0.4 at the first
                            // and last point but becomes 1 at an inner point. Y and Z then copy X.
                            spline1D_ROT_X.SmoothingDistance()[point] = spline.SmoothingDistance()[point];
                        }
                        else
                        {
                            spline1D_ROT_X.SmoothingDistance()[point] = Math.Max(spline.SmoothingDistance()[point], 1d);
                        }
                        spline1D_ROT_Y.SmoothingDistance()[point] = spline1D_ROT_X.SmoothingDistance()[point];
                        spline1D_ROT_Z.SmoothingDistance()[point] = spline1D_ROT_X.SmoothingDistance()[point];
                    }
                    if ( m_PTP )
                    {
                        // k maps a via point to a joint-spline knot. With 4 or more points the
                        // first and last via points are left out: for 5 points, points 2, 3 and 4
                        // become knots 1, 2 and 3. With fewer points k equals point.
                        int k = point;
                        if ( spline.PointCount() >= 4 )
                        {
                            if ( point == 1 )
                            {
                                // continue skips only the joint part for point 1; its Cartesian
                                // and rotation knots are already set.
                                continue;
                            }
                            if ( point == spline.PointCount() )
                            {
                                // break leaves the whole point loop at the last point, after its
                                // Cartesian and rotation knots were set above, so no joint knot is
                                // made for it.
                                break;
                            }
                            k = point - 1;
                        }
                        for ( int axis = 0; axis < 6; axis++ )
                        {
                            // Axis 0's knot now includes its own lead offset. Removing column 0
                            // and adding column axis gives each joint the base knot plus its own
                            // offset. Example: base 4.8 with a column 0 offset of 0.2 gives 5.0;
                            // for axis 3 with an offset of 0.5 the joint knot is 5.0 - 0.2 + 0.5 =
                            // 5.3.
                            spline_q[axis].Knots()[k] = spline.AxisSplines()[0].Knots()[point] - m_PTP_LeadOffset[point, 0] + m_PTP_LeadOffset[point, axis];
                            // Joint knots must rise strictly. An offset that puts a knot at or
                            // below the previous one ends the evaluation at once with MAXDOUBLE,
                            // leaving the splines partly updated for this candidate.
                            if ( spline_q[axis].Knots()[k] <= spline_q[axis].Knots()[k - 1] )
                            {
                                return GlobalMembersPath3DForm.MAXDOUBLE;
                            }
                            if ( spline.PointCount() >= 4 )
                            {
                                // At the first and last joint knot every axis gets column 0's
                                // smoothing distance, so all six joints blend over the same span
                                // at both ends. The result is written back into
                                // m_PTP_SmoothingDistance.
                                if ( point == 2 && axis > 0 )
                                {
                                    m_PTP_SmoothingDistance[point, axis] = m_PTP_SmoothingDistance[point, 0];
                                }
                                if ( point == spline.PointCount() - 1 && axis > 0 )
                                {
                                    m_PTP_SmoothingDistance[point, axis] = m_PTP_SmoothingDistance[point, 0];
                                }
                            }
                            spline_q[axis].SmoothingDistance()[k] = m_PTP_SmoothingDistance[point, axis];
                        }
                        // The Values() of the Cartesian and rotation splines make up the
                        // pose that inv_kine turns into the joint values stored at knot k.
                        pose[0] = spline.AxisSplines()[0].Values()[point];
                        pose[1] = spline.AxisSplines()[1].Values()[point];
                        pose[2] = spline.AxisSplines()[2].Values()[point];
                        pose[3] = spline1D_ROT_X.Values()[point];
                        pose[4] = spline1D_ROT_Y.Values()[point];
                        pose[5] = spline1D_ROT_Z.Values()[point];
                        // robot.q gives inv_kine its starting guess: the previous point's
                        // solution, or the seed set before the loop for the first joint knot.
                        // joints is then replaced by the returned vector.
                        robot.q = joints;
                        joints = robot.inv_kine(pose);
                        for ( int axis = 0; axis < 6; axis++ )
                        {
                            spline_q[axis].Values()[k] = joints[axis];
                        }
                    }
                }
                // Cubic rotation splines get 1E+030 as both end derivatives and the other types
                // get 0; every type gets zero second derivatives at both ends. All of these are
                // set before the Calculate() calls below.
                if ( spline.InterpolationType() == SplineTypes.Cubic )
                {
                    spline1D_ROT_X.StartDerivative(1E+030);
                    spline1D_ROT_X.EndDerivative(1E+030);
                    spline1D_ROT_Y.StartDerivative(1E+030);
                    spline1D_ROT_Y.EndDerivative(1E+030);
                    spline1D_ROT_Z.StartDerivative(1E+030);
                    spline1D_ROT_Z.EndDerivative(1E+030);
                }
                else
                {
                    spline1D_ROT_X.StartDerivative(0.0);
                    spline1D_ROT_X.EndDerivative(0);
                    spline1D_ROT_Y.StartDerivative(0.0);
                    spline1D_ROT_Y.EndDerivative(0);
                    spline1D_ROT_Z.StartDerivative(0.0);
                    spline1D_ROT_Z.EndDerivative(0);
                }
                spline1D_ROT_X.StartSecondDerivative(0);
                spline1D_ROT_X.EndSecondDerivative(0);
                spline1D_ROT_Y.StartSecondDerivative(0);
                spline1D_ROT_Y.EndSecondDerivative(0);
                spline1D_ROT_Z.StartSecondDerivative(0);
                spline1D_ROT_Z.EndSecondDerivative(0);
                // The Cartesian axes are calculated again because their knots and smoothing
                // distances changed in the point loop. Any non-zero result rejects the candidate.
                for ( int axis = 0; axis < 3; axis++ )
                {
                    if ( spline.AxisSplines()[axis].Calculate() != 0 )
                    {
                        return GlobalMembersPath3DForm.MAXDOUBLE;
                    }
                }
                // || short-circuits, so after a failure on X the Y and Z splines are not
                // calculated.
                if ( spline1D_ROT_X.Calculate() != 0 || spline1D_ROT_Y.Calculate() != 0 || spline1D_ROT_Z.Calculate() != 0 )
                {
                    return GlobalMembersPath3DForm.MAXDOUBLE;
                }
                if ( m_PTP )
                {
                    // Boundary conditions for the joint splines are taken from the Cartesian path
                    // at the edges of the blended span. The start edge is at Knots()[2] - SmoothingDistance()[2]; the
                    // end edge is at Knots()[n-1] + SmoothingDistance()[n-1], with n = spline.PointCount().
                    if ( spline.PointCount() >= 4 )
                    {
                        for ( int axis = 0; axis < 6; axis++ )
                        {
                            // Start joints are seeded from the first joint knot values, so
                            // inv_kine starts near the beginning of the joint splines.
                            joints[axis] = spline_q[axis].Values()[1];
                        }
                        // Example: Knots()[2] = 3 and SmoothingDistance()[2] = 0.5 put the start
                        // edge at parameter 2.5. Axis 0's knot sets this parameter for all six
                        // splines.
                        spline.AxisSplines()[0].Evaluate(spline.AxisSplines()[0].Knots()[2] - spline.SmoothingDistance()[2]);
                        spline.AxisSplines()[1].Evaluate(spline.AxisSplines()[0].Knots()[2] - spline.SmoothingDistance()[2]);
                        spline.AxisSplines()[2].Evaluate(spline.AxisSplines()[0].Knots()[2] - spline.SmoothingDistance()[2]);
                        spline1D_ROT_X.Evaluate(spline.AxisSplines()[0].Knots()[2] - spline.SmoothingDistance()[2]);
                        spline1D_ROT_Y.Evaluate(spline.AxisSplines()[0].Knots()[2] - spline.SmoothingDistance()[2]);
                        spline1D_ROT_Z.Evaluate(spline.AxisSplines()[0].Knots()[2] - spline.SmoothingDistance()[2]);
                        pose[0] = spline.AxisSplines()[0].Value();
                        pose[1] = spline.AxisSplines()[1].Value();
                        pose[2] = spline.AxisSplines()[2].Value();
                        pose[3] = spline1D_ROT_X.Value();
                        pose[4] = spline1D_ROT_Y.Value();
                        pose[5] = spline1D_ROT_Z.Value();
                        // The velocity is read at the same start edge.
                        spline.AxisSplines()[0].Evaluate(spline.AxisSplines()[0].Knots()[2] - spline.SmoothingDistance()[2]);
                        spline.AxisSplines()[1].Evaluate(spline.AxisSplines()[0].Knots()[2] - spline.SmoothingDistance()[2]);
                        spline.AxisSplines()[2].Evaluate(spline.AxisSplines()[0].Knots()[2] - spline.SmoothingDistance()[2]);
                        spline1D_ROT_X.Evaluate(spline.AxisSplines()[0].Knots()[2] - spline.SmoothingDistance()[2]);
                        spline1D_ROT_Y.Evaluate(spline.AxisSplines()[0].Knots()[2] - spline.SmoothingDistance()[2]);
                        spline1D_ROT_Z.Evaluate(spline.AxisSplines()[0].Knots()[2] - spline.SmoothingDistance()[2]);
                        // These are derivatives with respect to the spline parameter, not scaled
                        // by Velocities or moveTime as they are in the sampling loops.
                        poseVelocity[0] = spline.AxisSplines()[0].FirstDerivative();
                        poseVelocity[1] = spline.AxisSplines()[1].FirstDerivative();
                        poseVelocity[2] = spline.AxisSplines()[2].FirstDerivative();
                        poseVelocity[3] = spline1D_ROT_X.FirstDerivative();
                        poseVelocity[4] = spline1D_ROT_Y.FirstDerivative();
                        poseVelocity[5] = spline1D_ROT_Z.FirstDerivative();
                        // Fills joints, jointVelocity and jointAcceleration at the start edge;
                        // these become the boundary data for the joint splines.
                        robot.inv_kine(pose, poseVelocity, poseAcceleration, ref joints, ref jointVelocity, ref jointAcceleration);
                        for ( int axis = 0; axis < 6; axis++ )
                        {
                            // Cubic joint splines take the velocity as their start derivative.
                            // Other types get an extra knot 0, placed SmoothingDistance()[1]
                            // before knot 1 and holding the start-edge joint value, and blend 1
                            // gets the start velocity, acceleration and zero jerk. Example: knot 1
                            // at 2.0 with smoothing 0.3 puts knot 0 at 1.7.
                            if ( spline_q[axis].InterpolationType() == SplineTypes.Cubic )
                            {
                                spline_q[axis].StartDerivative(jointVelocity[axis]);
                            }
                            else
                            {
                                spline_q[axis].Knots()[0] = spline_q[axis].Knots()[1] - spline_q[axis].SmoothingDistance()[1];
                                spline_q[axis].Values()[0] = joints[axis];
                                spline_q[axis].Blends()[1].StartVelocity(jointVelocity[axis]);
                                spline_q[axis].Blends()[1].StartAcceleration(jointAcceleration[axis]);
                                spline_q[axis].Blends()[1].StartJerk(0);
                            }
                        }
                        // The end edge is seeded from the last joint knot, at index
                        // spline_q[axis].PointCount().
                        for ( int axis = 0; axis < 6; axis++ )
                        {
                            joints[axis] = spline_q[axis].Values()[spline_q[axis].PointCount()];
                        }
                        // Value() and FirstDerivative() are both read from this single Evaluate
                        // call at the end edge.
                        spline.AxisSplines()[0].Evaluate(spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] + spline.SmoothingDistance()[spline.PointCount() - 1]);
                        spline.AxisSplines()[1].Evaluate(spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] + spline.SmoothingDistance()[spline.PointCount() - 1]);
                        spline.AxisSplines()[2].Evaluate(spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] + spline.SmoothingDistance()[spline.PointCount() - 1]);
                        spline1D_ROT_X.Evaluate(spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] + spline.SmoothingDistance()[spline.PointCount() - 1]);
                        spline1D_ROT_Y.Evaluate(spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] + spline.SmoothingDistance()[spline.PointCount() - 1]);
                        spline1D_ROT_Z.Evaluate(spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] + spline.SmoothingDistance()[spline.PointCount() - 1]);
                        pose[0] = spline.AxisSplines()[0].Value();
                        pose[1] = spline.AxisSplines()[1].Value();
                        pose[2] = spline.AxisSplines()[2].Value();
                        pose[3] = spline1D_ROT_X.Value();
                        pose[4] = spline1D_ROT_Y.Value();
                        pose[5] = spline1D_ROT_Z.Value();
                        poseVelocity[0] = spline.AxisSplines()[0].FirstDerivative();
                        poseVelocity[1] = spline.AxisSplines()[1].FirstDerivative();
                        poseVelocity[2] = spline.AxisSplines()[2].FirstDerivative();
                        poseVelocity[3] = spline1D_ROT_X.FirstDerivative();
                        poseVelocity[4] = spline1D_ROT_Y.FirstDerivative();
                        poseVelocity[5] = spline1D_ROT_Z.FirstDerivative();
                        // robot.q is seeded with the last joint knot values before the end-edge
                        // inverse kinematics.
                        robot.q = joints;
                        robot.inv_kine(pose, poseVelocity, poseAcceleration, ref joints, ref jointVelocity, ref jointAcceleration);
                        for ( int axis = 0; axis < 6; axis++ )
                        {
                            if ( spline_q[axis].InterpolationType() == SplineTypes.Cubic )
                            {
                                spline_q[axis].EndDerivative(jointVelocity[axis]);
                            }
                            else
                            {
                                // Mirror of the start: knot PointCount()+1 is placed
                                // SmoothingDistance() past the last knot and holds the end-edge
                                // joint value. Example: last knot 8.0 with smoothing 0.4 gives
                                // 8.4. The last blend gets the end velocity, acceleration and zero
                                // jerk.
                                spline_q[axis].Knots()[spline_q[axis].PointCount() + 1] = spline_q[axis].Knots()[spline_q[axis].PointCount()] + spline_q[axis].SmoothingDistance()[spline_q[axis].PointCount()];
                                spline_q[axis].Values()[spline_q[axis].PointCount() + 1] = joints[axis];
                                spline_q[axis].Blends()[spline_q[axis].PointCount()].EndVelocity(jointVelocity[axis]);
                                spline_q[axis].Blends()[spline_q[axis].PointCount()].EndAcceleration(jointAcceleration[axis]);
                                spline_q[axis].Blends()[spline_q[axis].PointCount()].EndJerk(0);
                            }
                        }
                    }
                    else
                    {
                        // With fewer than 4 points no via point is left out, and the joint splines
                        // start and end with zero first and second derivatives.
                        for ( int axis = 0; axis < 6; axis++ )
                        {
                            spline_q[axis].StartDerivative(0.0);
                            spline_q[axis].StartSecondDerivative(0);
                            spline_q[axis].EndDerivative(0);
                            spline_q[axis].EndSecondDerivative(0);
                        }
                    }
                    // With m_FixedRangeOrientation at -2 the joint smoothing distances are worked
                    // out from the joint values. The k mapping repeats the one used when the knots
                    // were built.
                    if ( m_FixedRangeOrientation == -2 )
                    {
                        for ( int point = 1; point <= spline.PointCount(); point++ )
                        {
                            int k = point;
                            if ( spline.PointCount() >= 4 )
                            {
                                if ( point == 1 )
                                {
                                    continue;
                                }
                                if ( point == spline.PointCount() )
                                {
                                    break;
                                }
                                k = point - 1;
                            }
                            // Only knots 3 .. spline.PointCount()-3 are changed, so the knots k-1 and k+1
                            // always exist.
                            if ( k > 2 && k < spline.PointCount() - 2 )
                            {
                                for ( int axis = 0; axis < 6; axis++ )
                                {
                                    // With m_FixedRangeOrientation = -2 this is 0.2 /
                                    // (m_ParameterLength / moveTime)². Example: a span of 10 over
                                    // a moveTime of 2 gives 5² = 25 and 0.2 / 25 = 0.008. The
                                    // value does not depend on axis.
                                    double curvatureScale = -0.1d * m_FixedRangeOrientation / (m_ParameterLength / moveTime * (m_ParameterLength / moveTime));
                                    // Change of slope at knot k, divided by curvatureScale and
                                    // halved. Example: values 0, 1, 3 at knots 0, 1, 2 give slopes
                                    // 1 and 2, a change of 1, and 1 / 0.008 / 2 = 62.5. Equal
                                    // slopes give 0, which the next line raises to 0.1.
                                    spline_q[axis].SmoothingDistance()[k] = Math.Abs((spline_q[axis].Values()[k + 1] - spline_q[axis].Values()[k]) / (spline_q[axis].Knots()[k + 1] - spline_q[axis].Knots()[k]) - (spline_q[axis].Values()[k] - spline_q[axis].Values()[k - 1]) / (spline_q[axis].Knots()[k] - spline_q[axis].Knots()[k - 1])) / curvatureScale / 2d;
                                    spline_q[axis].SmoothingDistance()[k] = Math.Max(spline_q[axis].SmoothingDistance()[k], 0.1d);
                                }
                            }
                        }
                    }
                    // The joint splines are calculated only after every knot, value, boundary and
                    // smoothing setting above is in place.
                    for ( int axis = 0; axis < 6; axis++ )
                    {
                        spline_q[axis].Calculate();
                    }
                }
                // Outside PTP, joint 1 of joints is reset to the fixed seed and robot.q is set
                // from joints before the Cartesian sampling below.
                if ( !m_PTP )
                {
                    joints[1] = 1.570796326794895;
                    robot.q = joints;
                }
                // FirstPassActive selects a kinematic cost made of joint travel and peak values;
                // otherwise the cost is an energy figure.
                if ( FirstPassActive )
                {
                    // The base cost grows with the parameter span.
                    cost = m_ParameterLength * 100;
                    if ( m_PTP )
                    {
                        var previous = new double[6];
                        // Joint travel is the sum of absolute joint changes between consecutive
                        // samples over all six joints; previous holds the last sample's joint
                        // values.
                        for ( int sample = 0; sample <= GlobalMembersPath3DForm.DIMPOINTS; sample += step )
                        {
                            if ( sample == 0 )
                            {
                                for ( int axis = 0; axis < 6; axis++ )
                                {
                                    spline_q[axis].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                    previous[axis] = spline_q[axis].Value();
                                }
                            }
                            else
                            {
                                for ( int axis = 0; axis < 6; axis++ )
                                {
                                    spline_q[axis].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                    cost += Math.Abs(spline_q[axis].Value() - previous[axis]);
                                    previous[axis] = spline_q[axis].Value();
                                }
                            }
                        }
                        // The factor 100 applies to both the span and the travel. Example: a span
                        // of 9 gives 900, and with a travel of 2.5 the cost is 902.5 × 100 =
                        // 90250.
                        cost *= 100;
                        for ( int axis = 0; axis < 6; axis++ )
                        {
                            // EvaluateExtrema fills the per-segment second-derivative bounds.
                            // Segment 0 is always counted and other segments only when quintic;
                            // each adds the square of its larger absolute bound. Example: min -3
                            // and max 2 give 3² = 9.
                            spline_q[axis].EvaluateExtrema();
                            for ( int segment = 0; segment <= spline_q[axis].SegmentCount(); segment++ )
                            {
                                if ( segment == 0 || spline_q[axis].Segments()[segment].Grade() == PolyGrades.Quintic )
                                {
                                    double peak = Math.Max(Math.Abs(spline_q[axis].MinSecondDerivatives()[segment]), Math.Abs(spline_q[axis].MaxSecondDerivatives()[segment]));
                                    cost += peak * peak;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Non-PTP first pass: the Cartesian path is sampled and turned into
                        // joints, travel is added with weight 100 per change, and each joint's
                        // peak absolute velocity is added squared.
                        var previousJoints = new double[6];
                        var peakVelocity = new double[6];
                        for ( int sample = 0; sample <= GlobalMembersPath3DForm.DIMPOINTS; sample += step )
                        {
                            spline.AxisSplines()[0].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            spline.AxisSplines()[1].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            spline.AxisSplines()[2].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            pose[0] = spline.AxisSplines()[0].Value();
                            pose[1] = spline.AxisSplines()[1].Value();
                            pose[2] = spline.AxisSplines()[2].Value();
                            spline1D_ROT_X.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            pose[3] = spline1D_ROT_X.Value();
                            spline1D_ROT_Y.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            pose[4] = spline1D_ROT_Y.Value();
                            spline1D_ROT_Z.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            pose[5] = spline1D_ROT_Z.Value();
                            // Time scaling by the chain rule: velocity is the parameter derivative
                            // times Velocities[sample] × span / moveTime. Example: Velocities 1.5,
                            // span 10 and moveTime 2 give a factor of 7.5.
                            scale = Velocities[sample] * m_ParameterLength / moveTime;
                            poseVelocity[0] = spline.AxisSplines()[0].FirstDerivative() * scale;
                            poseVelocity[1] = spline.AxisSplines()[1].FirstDerivative() * scale;
                            poseVelocity[2] = spline.AxisSplines()[2].FirstDerivative() * scale;
                            poseVelocity[3] = spline1D_ROT_X.FirstDerivative() * scale;
                            poseVelocity[4] = spline1D_ROT_Y.FirstDerivative() * scale;
                            poseVelocity[5] = spline1D_ROT_Z.FirstDerivative() * scale;
                            scale = Velocities[sample] * m_ParameterLength / moveTime;
                            // Acceleration is the second parameter derivative times the squared
                            // factor (7.5² = 56.25 in the example), plus the first derivative
                            // times AccelerationProfile[sample] × span / moveTime². An
                            // AccelerationProfile of 0.4 gives 0.4 × 10 / 4 = 1.0.
                            scale *= scale;
                            poseAcceleration[0] = spline.AxisSplines()[0].SecondDerivative() * scale;
                            poseAcceleration[1] = spline.AxisSplines()[1].SecondDerivative() * scale;
                            poseAcceleration[2] = spline.AxisSplines()[2].SecondDerivative() * scale;
                            poseAcceleration[3] = spline1D_ROT_X.SecondDerivative() * scale;
                            poseAcceleration[4] = spline1D_ROT_Y.SecondDerivative() * scale;
                            poseAcceleration[5] = spline1D_ROT_Z.SecondDerivative() * scale;
                            scale = AccelerationProfile[sample] * m_ParameterLength / (moveTime * moveTime);
                            poseAcceleration[0] += spline.AxisSplines()[0].FirstDerivative() * scale;
                            poseAcceleration[1] += spline.AxisSplines()[1].FirstDerivative() * scale;
                            poseAcceleration[2] += spline.AxisSplines()[2].FirstDerivative() * scale;
                            poseAcceleration[3] += spline1D_ROT_X.FirstDerivative() * scale;
                            poseAcceleration[4] += spline1D_ROT_Y.FirstDerivative() * scale;
                            poseAcceleration[5] += spline1D_ROT_Z.FirstDerivative() * scale;
                            // Turns pose and its derivatives into joints, jointVelocity and
                            // jointAcceleration; the joints of the previous sample are passed in
                            // by ref.
                            robot.inv_kine(pose, poseVelocity, poseAcceleration, ref joints, ref jointVelocity, ref jointAcceleration);
                            // The first sample only seeds the previous joints and the peak
                            // velocities, so travel is summed over the intervals between samples.
                            if ( sample == 0 )
                            {
                                for ( int axis = 0; axis < 6; axis++ )
                                {
                                    previousJoints[axis] = joints[axis];
                                    peakVelocity[axis] = Math.Abs(jointVelocity[axis]);
                                }
                            }
                            else
                            {
                                for ( int axis = 0; axis < 6; axis++ )
                                {
                                    // Unlike the PTP branch, the factor 100 is applied to each
                                    // change here, and the base span cost is not scaled again.
                                    cost += 100d * Math.Abs(joints[axis] - previousJoints[axis]);
                                    previousJoints[axis] = joints[axis];

                                    if ( peakVelocity[axis] < Math.Abs(jointVelocity[axis]) )
                                    {
                                        peakVelocity[axis] = Math.Abs(jointVelocity[axis]);
                                    }
                                }
                            }
                        }
                        for ( int axis = 0; axis < 6; axis++ )
                        {
                            // The squared peak velocities are added without a weight.
                            cost += peakVelocity[axis] * peakVelocity[axis];
                        }
                    }
                }
                else
                {
                    // Energy pass: joint power is integrated over the sampled time. Without
                    // m_Energy a Cartesian power sum is used instead.
                    if ( m_Energy)
                    {
                        for ( int sample = 0; sample <= GlobalMembersPath3DForm.DIMPOINTS; sample += step )
                        {
                            // && binds tighter than ||. The Cartesian splines are used outside
                            // PTP, or in PTP with 4 or more points while the sample lies before
                            // the start edge or after the end edge; every other sample comes from
                            // the joint splines. Edges are measured from Knots()[1] because sample
                            // parameters start at 0. Example: Knots()[1] = 1, Knots()[2] = 3 and
                            // SmoothingDistance()[2] = 0.5 give a start edge of 1.5.
                            if ( !m_PTP || spline.PointCount() >= 4 && (NormalizedPositions[sample] * m_ParameterLength < spline.AxisSplines()[0].Knots()[2] - spline.AxisSplines()[0].Knots()[1] - spline.SmoothingDistance()[2] || NormalizedPositions[sample] * m_ParameterLength > spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] - spline.AxisSplines()[0].Knots()[1] + spline.SmoothingDistance()[spline.PointCount() - 1]) )
                            {
                                spline.AxisSplines()[0].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                spline.AxisSplines()[1].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                spline.AxisSplines()[2].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                pose[0] = spline.AxisSplines()[0].Value();
                                pose[1] = spline.AxisSplines()[1].Value();
                                pose[2] = spline.AxisSplines()[2].Value();
                                spline1D_ROT_X.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                pose[3] = spline1D_ROT_X.Value();
                                spline1D_ROT_Y.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                pose[4] = spline1D_ROT_Y.Value();
                                spline1D_ROT_Z.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                pose[5] = spline1D_ROT_Z.Value();
                                scale = Velocities[sample] * m_ParameterLength / moveTime;
                                poseVelocity[0] = spline.AxisSplines()[0].FirstDerivative() * scale;
                                poseVelocity[1] = spline.AxisSplines()[1].FirstDerivative() * scale;
                                poseVelocity[2] = spline.AxisSplines()[2].FirstDerivative() * scale;
                                poseVelocity[3] = spline1D_ROT_X.FirstDerivative() * scale;
                                poseVelocity[4] = spline1D_ROT_Y.FirstDerivative() * scale;
                                poseVelocity[5] = spline1D_ROT_Z.FirstDerivative() * scale;
                                // Same scaling as the first-pass loop: the velocity factor, its
                                // square for the second derivative, and the AccelerationProfile
                                // term on the first derivative.
                                scale = Velocities[sample] * m_ParameterLength / moveTime;
                                scale *= scale;
                                poseAcceleration[0] = spline.AxisSplines()[0].SecondDerivative() * scale;
                                poseAcceleration[1] = spline.AxisSplines()[1].SecondDerivative() * scale;
                                poseAcceleration[2] = spline.AxisSplines()[2].SecondDerivative() * scale;
                                poseAcceleration[3] = spline1D_ROT_X.SecondDerivative() * scale;
                                poseAcceleration[4] = spline1D_ROT_Y.SecondDerivative() * scale;
                                poseAcceleration[5] = spline1D_ROT_Z.SecondDerivative() * scale;
                                scale = AccelerationProfile[sample] * m_ParameterLength / (moveTime * moveTime);
                                poseAcceleration[0] += spline.AxisSplines()[0].FirstDerivative() * scale;
                                poseAcceleration[1] += spline.AxisSplines()[1].FirstDerivative() * scale;
                                poseAcceleration[2] += spline.AxisSplines()[2].FirstDerivative() * scale;
                                poseAcceleration[3] += spline1D_ROT_X.FirstDerivative() * scale;
                                poseAcceleration[4] += spline1D_ROT_Y.FirstDerivative() * scale;
                                poseAcceleration[5] += spline1D_ROT_Z.FirstDerivative() * scale;
                                robot.inv_kine(pose, poseVelocity, poseAcceleration, ref joints, ref jointVelocity, ref jointAcceleration);
                            }
                            else
                            {
                                // The joint splines are sampled directly, with the same time
                                // scaling as the Cartesian case.
                                scale = Velocities[sample] * m_ParameterLength / moveTime;
                                for ( int axis = 0; axis < 6; axis++ )
                                {
                                    spline_q[axis].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                    joints[axis] = spline_q[axis].Value();
                                    jointVelocity[axis] = spline_q[axis].FirstDerivative() * scale;
                                }
                                scale = Velocities[sample] * m_ParameterLength / moveTime;
                                scale *= scale;
                                for ( int axis = 0; axis < 6; axis++ )
                                {
                                    jointAcceleration[axis] = spline_q[axis].SecondDerivative() * scale;
                                }
                                scale = AccelerationProfile[sample] * m_ParameterLength / (moveTime * moveTime);
                                for ( int axis = 0; axis < 6; axis++ )
                                {
                                    jointAcceleration[axis] += spline_q[axis].FirstDerivative() * scale;
                                }
                            }
                            // robot.power returns the power of each joint for the sampled state.
                            jointPower = robot.power(joints, jointVelocity, jointAcceleration);
                            stepPower = 0;
                            // Only the first dof joints are summed. Positive power counts in full
                            // and negative power is weighted by m_NegativePowerRatios. Example:
                            // powers 50 and -20 with a ratio of 0.3 give 50 - 6 = 44.
                            for ( int axis = 0; axis < dof; axis++ )
                            {
                                double axisPower = jointPower[axis];
                                if ( axisPower > 0 )
                                {
                                    stepPower += axisPower;
                                }
                                else
                                {
                                    stepPower += axisPower * m_NegativePowerRatios[axis];
                                }
                            }
                            // Rectangle rule with width moveTime / stepCount. Example: moveTime 2
                            // and stepCount 100 weight each sample by 0.02.
                            energy += stepPower * moveTime / stepCount;
                        }
                        cost = energy;
                    }
                    else
                    {
                        // Without m_Energy the cost comes from Cartesian power, that is
                        // acceleration times velocity for each component.
                        for ( int sample = 0; sample <= GlobalMembersPath3DForm.DIMPOINTS; sample += step )
                        {
                            if ( !m_PTP || spline.PointCount() >= 4 && (NormalizedPositions[sample] * m_ParameterLength < spline.AxisSplines()[0].Knots()[2] - spline.AxisSplines()[0].Knots()[1] - spline.SmoothingDistance()[2] || NormalizedPositions[sample] * m_ParameterLength > spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] - spline.AxisSplines()[0].Knots()[1] + spline.SmoothingDistance()[spline.PointCount() - 1]) )
                            {
                                spline.AxisSplines()[0].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                spline.AxisSplines()[1].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                spline.AxisSplines()[2].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                pose[0] = spline.AxisSplines()[0].Value();
                                pose[1] = spline.AxisSplines()[1].Value();
                                pose[2] = spline.AxisSplines()[2].Value();
                                spline1D_ROT_X.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                pose[3] = spline1D_ROT_X.Value();
                                spline1D_ROT_Y.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                pose[4] = spline1D_ROT_Y.Value();
                                spline1D_ROT_Z.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                pose[5] = spline1D_ROT_Z.Value();
                                scale = Velocities[sample] * m_ParameterLength / moveTime;
                                poseVelocity[0] = spline.AxisSplines()[0].FirstDerivative() * scale;
                                poseVelocity[1] = spline.AxisSplines()[1].FirstDerivative() * scale;
                                poseVelocity[2] = spline.AxisSplines()[2].FirstDerivative() * scale;
                                poseVelocity[3] = spline1D_ROT_X.FirstDerivative() * scale;
                                poseVelocity[4] = spline1D_ROT_Y.FirstDerivative() * scale;
                                poseVelocity[5] = spline1D_ROT_Z.FirstDerivative() * scale;
                                scale = Velocities[sample] * m_ParameterLength / moveTime;
                                scale *= scale;
                                poseAcceleration[0] = spline.AxisSplines()[0].SecondDerivative() * scale;
                                poseAcceleration[1] = spline.AxisSplines()[1].SecondDerivative() * scale;
                                poseAcceleration[2] = spline.AxisSplines()[2].SecondDerivative() * scale;
                                poseAcceleration[3] = spline1D_ROT_X.SecondDerivative() * scale;
                                poseAcceleration[4] = spline1D_ROT_Y.SecondDerivative() * scale;
                                poseAcceleration[5] = spline1D_ROT_Z.SecondDerivative() * scale;
                                scale = AccelerationProfile[sample] * m_ParameterLength / (moveTime * moveTime);
                                poseAcceleration[0] += spline.AxisSplines()[0].FirstDerivative() * scale;
                                poseAcceleration[1] += spline.AxisSplines()[1].FirstDerivative() * scale;
                                poseAcceleration[2] += spline.AxisSplines()[2].FirstDerivative() * scale;
                                poseAcceleration[3] += spline1D_ROT_X.FirstDerivative() * scale;
                                poseAcceleration[4] += spline1D_ROT_Y.FirstDerivative() * scale;
                                poseAcceleration[5] += spline1D_ROT_Z.FirstDerivative() * scale;
                            }
                            else
                            {
                                scale = Velocities[sample] * m_ParameterLength / moveTime;
                                for ( int axis = 0; axis < 6; axis++ )
                                {
                                    spline_q[axis].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                    joints[axis] = spline_q[axis].Value();
                                    jointVelocity[axis] = spline_q[axis].FirstDerivative() * scale;
                                }
                                scale = Velocities[sample] * m_ParameterLength / moveTime;
                                scale *= scale;
                                for ( int axis = 0; axis < 6; axis++ )
                                {
                                    jointAcceleration[axis] = spline_q[axis].SecondDerivative() * scale;
                                }
                                scale = AccelerationProfile[sample] * m_ParameterLength / (moveTime * moveTime);
                                for ( int axis = 0; axis < 6; axis++ )
                                {
                                    jointAcceleration[axis] += spline_q[axis].FirstDerivative() * scale;
                                }
                                // Forward kinematics turns the joint state into pose, poseVelocity
                                // and poseAcceleration, so both branches feed the same sum.
                                robot.kine(joints, jointVelocity, jointAcceleration, ref pose, ref poseVelocity, ref poseAcceleration);
                            }
                            pathPower = 0;
                            // The constant 9.81 is added to the z acceleration before the products
                            // are summed.
                            poseAcceleration[2] += 9.81;
                            // Sums acceleration times velocity over the first dof components. Only
                            // a positive sum adds to the energy, so a sample with net negative
                            // power adds nothing.
                            for ( int axis = 0; axis < dof; axis++ )
                            {
                                scale = poseAcceleration[axis] * poseVelocity[axis];
                                pathPower += scale;
                            }
                            if ( pathPower > 0 )
                            {
                                energy += pathPower * moveTime / stepCount;
                            }
                        }
                        cost = energy;
                    }
                }
            }
            else
            {
                // The candidate still goes through the best-cost check and the status update
                // below; MAXDOUBLE can win only if bestCost is larger still.
                cost = GlobalMembersPath3DForm.MAXDOUBLE;
            }
            if ( cost < bestCost )
            {
                // An improvement saves the first ActiveCount values and writes a full trace of
                // this candidate into the next m_pointPairs slot.
                bestCost = cost;
                for ( int index = 0; index < optimizer.ActiveCount; index++ )
                {
                    SavedValues[index] = optimizer.Values[index];
                }
                int bufferIndex;
                // Ring buffer of slots: the index goes up by one and wraps back to 1. Example:
                // with DIMCURVES 5, fill index 4 gives slot 1 and fill index 2 gives slot 3, so
                // slots run from 1 to 4.
                if ( m_DataBufferFillIndex >= GlobalMembersPath3DForm.DIMCURVES - 1 )
                {
                    bufferIndex = 1;
                }
                else
                {
                    bufferIndex = m_DataBufferFillIndex + 1;
                }
                // Every sample is written here, not every tenth. Per sample, columns 0 and 1 hold
                // the x value, 2 and 3 y and z, 4 to 6 the rotations, and 7 to 12 the joints.
                for ( int sample = 0; sample <= GlobalMembersPath3DForm.DIMPOINTS; sample++ )
                {
                    if ( !m_PTP || spline.PointCount() >= 4 && (NormalizedPositions[sample] * m_ParameterLength < spline.AxisSplines()[0].Knots()[2] - spline.AxisSplines()[0].Knots()[1] - spline.SmoothingDistance()[2] || NormalizedPositions[sample] * m_ParameterLength > spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] - spline.AxisSplines()[0].Knots()[1] + spline.SmoothingDistance()[spline.PointCount() - 1]) )
                    {
                        spline.AxisSplines()[0].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                        spline.AxisSplines()[1].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                        spline.AxisSplines()[2].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                        // Columns 0 and 1 both receive axis 0's value.
                        m_pointPairs[bufferIndex, sample, 0] = Convert.ToSingle(spline.AxisSplines()[0].Value());
                        m_pointPairs[bufferIndex, sample, 1] = Convert.ToSingle(spline.AxisSplines()[0].Value());
                        m_pointPairs[bufferIndex, sample, 2] = Convert.ToSingle(spline.AxisSplines()[1].Value());
                        m_pointPairs[bufferIndex, sample, 3] = Convert.ToSingle(spline.AxisSplines()[2].Value());
                        spline1D_ROT_X.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                        m_pointPairs[bufferIndex, sample, 4] = Convert.ToSingle(spline1D_ROT_X.Value());
                        spline1D_ROT_Y.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                        m_pointPairs[bufferIndex, sample, 5] = Convert.ToSingle(spline1D_ROT_Y.Value());
                        spline1D_ROT_Z.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                        m_pointPairs[bufferIndex, sample, 6] = Convert.ToSingle(spline1D_ROT_Z.Value());
                        pose[0] = spline.AxisSplines()[0].Value();
                        pose[1] = spline.AxisSplines()[1].Value();
                        pose[2] = spline.AxisSplines()[2].Value();
                        pose[3] = spline1D_ROT_X.Value();
                        pose[4] = spline1D_ROT_Y.Value();
                        pose[5] = spline1D_ROT_Z.Value();
                        // Single-argument inv_kine, which starts from whatever robot.q holds after
                        // the scoring stage.
                        joints = robot.inv_kine(pose);
                        for ( int axis = 0; axis < 6; axis++ )
                        {
                            m_pointPairs[bufferIndex, sample, axis + 7] = Convert.ToSingle(joints[axis]);
                        }
                    }
                    else
                    {
                        for ( int axis = 0; axis < 6; axis++ )
                        {
                            spline_q[axis].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            joints[axis] = spline_q[axis].Value();
                        }
                        // Forward kinematics gives the pose that is plotted for joint-space
                        // samples.
                        pose = robot.kine(joints);
                        m_pointPairs[bufferIndex, sample, 0] = Convert.ToSingle(pose[0]);
                        m_pointPairs[bufferIndex, sample, 1] = Convert.ToSingle(pose[0]);
                        m_pointPairs[bufferIndex, sample, 2] = Convert.ToSingle(pose[1]);
                        m_pointPairs[bufferIndex, sample, 3] = Convert.ToSingle(pose[2]);
                        m_pointPairs[bufferIndex, sample, 4] = Convert.ToSingle(pose[3]);
                        m_pointPairs[bufferIndex, sample, 5] = Convert.ToSingle(pose[4]);
                        m_pointPairs[bufferIndex, sample, 6] = Convert.ToSingle(pose[5]);
                        for ( int axis = 0; axis < 6; axis++ )
                        {
                            m_pointPairs[bufferIndex, sample, axis + 7] = Convert.ToSingle(joints[axis]);
                        }
                    }
                }
                // Energy trace: columns 14 to 19 get torque, 20 to 25 joint velocity and 13 the
                // weighted step power, and columns 7 to 12 are replaced by the joint quantity
                // selected by the mode flags.
                if ( m_Energy)
                {
                    // Recomputes the energy of the best path so torque, velocity and power can be
                    // stored. Each value is written into its ten sample columns so the plot has no
                    // gaps. The sum starts again, as the scoring pass already used it.
                    energy = 0;
                    for ( int sample = 0; sample <= GlobalMembersPath3DForm.DIMPOINTS; sample += step )
                    {
                        // torque is filled for every sample by one of the two branches below.
                        DenseVector torque;
                        if ( !m_PTP || spline.PointCount() >= 4 && (NormalizedPositions[sample] * m_ParameterLength < spline.AxisSplines()[0].Knots()[2] - spline.AxisSplines()[0].Knots()[1] - spline.SmoothingDistance()[2] || NormalizedPositions[sample] * m_ParameterLength > spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] - spline.AxisSplines()[0].Knots()[1] + spline.SmoothingDistance()[spline.PointCount() - 1]) )
                        {
                            spline.AxisSplines()[0].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            spline.AxisSplines()[1].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            spline.AxisSplines()[2].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            pose[0] = spline.AxisSplines()[0].Value();
                            pose[1] = spline.AxisSplines()[1].Value();
                            pose[2] = spline.AxisSplines()[2].Value();
                            spline1D_ROT_X.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            pose[3] = spline1D_ROT_X.Value();
                            spline1D_ROT_Y.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            pose[4] = spline1D_ROT_Y.Value();
                            spline1D_ROT_Z.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            pose[5] = spline1D_ROT_Z.Value();
                            scale = Velocities[sample] * m_ParameterLength / moveTime;
                            poseVelocity[0] = spline.AxisSplines()[0].FirstDerivative() * scale;
                            poseVelocity[1] = spline.AxisSplines()[1].FirstDerivative() * scale;
                            poseVelocity[2] = spline.AxisSplines()[2].FirstDerivative() * scale;
                            poseVelocity[3] = spline1D_ROT_X.FirstDerivative() * scale;
                            poseVelocity[4] = spline1D_ROT_Y.FirstDerivative() * scale;
                            poseVelocity[5] = spline1D_ROT_Z.FirstDerivative() * scale;
                            scale = Velocities[sample] * m_ParameterLength / moveTime;
                            scale *= scale;
                            poseAcceleration[0] = spline.AxisSplines()[0].SecondDerivative() * scale;
                            poseAcceleration[1] = spline.AxisSplines()[1].SecondDerivative() * scale;
                            poseAcceleration[2] = spline.AxisSplines()[2].SecondDerivative() * scale;
                            poseAcceleration[3] = spline1D_ROT_X.SecondDerivative() * scale;
                            poseAcceleration[4] = spline1D_ROT_Y.SecondDerivative() * scale;
                            poseAcceleration[5] = spline1D_ROT_Z.SecondDerivative() * scale;
                            scale = AccelerationProfile[sample] * m_ParameterLength / (moveTime * moveTime);
                            poseAcceleration[0] += spline.AxisSplines()[0].FirstDerivative() * scale;
                            poseAcceleration[1] += spline.AxisSplines()[1].FirstDerivative() * scale;
                            poseAcceleration[2] += spline.AxisSplines()[2].FirstDerivative() * scale;
                            poseAcceleration[3] += spline1D_ROT_X.FirstDerivative() * scale;
                            poseAcceleration[4] += spline1D_ROT_Y.FirstDerivative() * scale;
                            poseAcceleration[5] += spline1D_ROT_Z.FirstDerivative() * scale;
                            robot.inv_kine(pose, poseVelocity, poseAcceleration, ref joints, ref jointVelocity, ref jointAcceleration);
                        }
                        else
                        {
                            scale = Velocities[sample] * m_ParameterLength / moveTime;
                            for ( int axis = 0; axis < 6; axis++ )
                            {
                                spline_q[axis].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                joints[axis] = spline_q[axis].Value();
                                jointVelocity[axis] = spline_q[axis].FirstDerivative() * scale;
                            }
                            scale = Velocities[sample] * m_ParameterLength / moveTime;
                            scale *= scale;
                            for ( int axis = 0; axis < 6; axis++ )
                            {
                                jointAcceleration[axis] = spline_q[axis].SecondDerivative() * scale;
                            }
                            scale = AccelerationProfile[sample] * m_ParameterLength / (moveTime * moveTime);
                            for ( int axis = 0; axis < 6; axis++ )
                            {
                                jointAcceleration[axis] += spline_q[axis].FirstDerivative() * scale;
                            }
                        }
                        torque = new DenseVector(6);
                        // Parallel robots get torque from torque_and_forces with zero external
                        // force and torque inputs; the five force outputs are not read afterwards.
                        if ( b_IsParallelRobot )
                        {
                            var forceIn = new DenseVector(3);
                            var torqueIn = new DenseVector(3);
                            var forceOut1 = new DenseVector(3);
                            var forceOut2 = new DenseVector(3);
                            var forceOut3 = new DenseVector(3);
                            var forceOut4 = new DenseVector(3);
                            var forceOut5 = new DenseVector(3);
                            torque = ((SiMoRob.ParallelRobot.ParallelRobot)robot).torque_and_forces(joints, jointVelocity, jointAcceleration, forceIn, torqueIn, ref forceOut1, ref forceOut2, ref forceOut3, ref forceOut4, ref forceOut5);
                        }
                        else
                        {
                            torque = robot.torque(joints, jointVelocity, jointAcceleration);
                        }
                        for ( int axis = 0; axis < dof; axis++ )
                        {
                            // Power here is torque times velocity for each joint.
                            jointPower[axis] = torque[axis] * jointVelocity[axis];
                        }
                        stepPower = 0;
                        pathPower = 0;
                        for ( int axis = 0; axis < dof; axis++ )
                        {
                            // Each sampled value fills columns sample to sample + step - 1, capped
                            // at DIMPOINTS. Example: sample 20 fills 20 to 29, while the last
                            // sample, DIMPOINTS, fills only itself.
                            for ( int fill = sample; fill < sample + step && fill <= GlobalMembersPath3DForm.DIMPOINTS; fill++ )
                            {
                                m_pointPairs[bufferIndex, fill, axis + 14] = Convert.ToSingle(torque[axis]);
                                if ( Robot_OffsetPivot == 0f && axis == 0 )
                                {
                                    m_pointPairs[bufferIndex, fill, axis + 20] = Convert.ToSingle(jointVelocity[axis]);
                                }
                                else
                                {
                                    m_pointPairs[bufferIndex, fill, axis + 20] = Convert.ToSingle(jointVelocity[axis]);
                                }
                            }
                            // For parallel robots, column 7+axis gets the first quantity whose
                            // flag is set, in the order m_Path, m_ShowAccel, m_Energy. Magnitudes
                            // below 1e-10 are stored as 0.
                            if ( b_IsParallelRobot )
                            {
                                for ( int fill = sample; fill < sample + step && fill <= GlobalMembersPath3DForm.DIMPOINTS; fill++ )
                                {
                                    if ( m_Path )
                                    {
                                        m_pointPairs[bufferIndex, fill, axis + 7] = Convert.ToSingle(torque[axis]);
                                    }
                                    else if ( m_ShowAccel )
                                    {
                                        m_pointPairs[bufferIndex, fill, axis + 7] = Convert.ToSingle(jointAcceleration[axis]);
                                    }
                                    else if ( m_Energy )
                                    {
                                        m_pointPairs[bufferIndex, fill, axis + 7] = Convert.ToSingle(jointVelocity[axis]);
                                    }
                                    else
                                    {
                                        m_pointPairs[bufferIndex, fill, axis + 7] = Convert.ToSingle(joints[axis]);
                                    }
                                    m_pointPairs[bufferIndex, fill, axis + 7] = Math.Abs(m_pointPairs[bufferIndex, fill, axis + 7]) < 1e-10 ? 0f : m_pointPairs[bufferIndex, fill, axis + 7];
                                }
                            }
                            // Positive power counts in full, as in the scoring pass. For serial
                            // robots column 7+axis is filled in the same way in both power
                            // branches.
                            if ( jointPower[axis] > 0 )
                            {
                                stepPower += jointPower[axis];
                                if ( !b_IsParallelRobot )
                                {
                                    for ( int fill = sample; fill < sample + step && fill <= GlobalMembersPath3DForm.DIMPOINTS; fill++ )
                                    {
                                        if ( m_Path )
                                        {
                                            // With Robot_OffsetPivot at 0 and m_Path set, axes 3
                                            // and 4 are plotted as 0.
                                            if ( Robot_OffsetPivot == 0f && (axis == 3 || axis == 4) )
                                            {
                                                m_pointPairs[bufferIndex, fill, axis + 7] = 0f;
                                            }
                                            else
                                            {
                                                m_pointPairs[bufferIndex, fill, axis + 7] = Convert.ToSingle(torque[axis]);
                                            }
                                        }
                                        else if ( m_ShowAccel )
                                        {
                                            if ( Robot_OffsetPivot == 0f && axis == 0 )
                                            {
                                                m_pointPairs[bufferIndex, fill, axis + 7] = Convert.ToSingle(jointAcceleration[axis]);
                                            }
                                            else
                                            {
                                                m_pointPairs[bufferIndex, fill, axis + 7] = Convert.ToSingle(jointAcceleration[axis]);
                                            }
                                        }
                                        else if ( Robot_OffsetPivot == 0f && axis == 0 )
                                        {
                                            m_pointPairs[bufferIndex, fill, axis + 7] = Convert.ToSingle(jointVelocity[axis]);
                                        }
                                        else
                                        {
                                            m_pointPairs[bufferIndex, fill, axis + 7] = Convert.ToSingle(jointVelocity[axis]);
                                        }
                                        m_pointPairs[bufferIndex, fill, axis + 7] = Math.Abs(m_pointPairs[bufferIndex, fill, axis + 7]) < 1e-10 ? 0f : m_pointPairs[bufferIndex, fill, axis + 7];
                                    }
                                }
                            }
                            else
                            {
                                // Negative power is weighted by m_NegativePowerRatios, as in the
                                // scoring pass.
                                stepPower += jointPower[axis] * m_NegativePowerRatios[axis];
                                if ( !b_IsParallelRobot )
                                {
                                    for ( int fill = sample; fill < sample + step && fill <= GlobalMembersPath3DForm.DIMPOINTS; fill++ )
                                    {
                                        if ( m_Path )
                                        {
                                            if ( Robot_OffsetPivot == 0f && (axis == 3 || axis == 4) )
                                            {
                                                m_pointPairs[bufferIndex, fill, axis + 7] = 0f;
                                            }
                                            else
                                            {
                                                m_pointPairs[bufferIndex, fill, axis + 7] = Convert.ToSingle(torque[axis]);
                                            }
                                        }
                                        else if ( m_ShowAccel )
                                        {
                                            if ( Robot_OffsetPivot == 0f && axis == 0 )
                                            {
                                                m_pointPairs[bufferIndex, fill, axis + 7] = Convert.ToSingle(jointAcceleration[axis]);
                                            }
                                            else
                                            {
                                                m_pointPairs[bufferIndex, fill, axis + 7] = Convert.ToSingle(jointAcceleration[axis]);
                                            }
                                        }
                                        else if ( Robot_OffsetPivot == 0f && axis == 0 )
                                        {
                                            m_pointPairs[bufferIndex, fill, axis + 7] = Convert.ToSingle(jointVelocity[axis]);
                                        }
                                        else
                                        {
                                            m_pointPairs[bufferIndex, fill, axis + 7] = Convert.ToSingle(jointVelocity[axis]);
                                        }
                                        m_pointPairs[bufferIndex, fill, axis + 7] = Math.Abs(m_pointPairs[bufferIndex, fill, axis + 7]) < 1e-10 ? 0f : m_pointPairs[bufferIndex, fill, axis + 7];
                                    }
                                }
                            }
                            // pathPower keeps the unweighted sum of joint power for this sample.
                            pathPower += jointPower[axis];
                        }
                        // Same weighting and step as the scoring loop, so bestCandidateEnergy matches the
                        // energy cost.
                        energy += stepPower * moveTime / stepCount;
                        // Column 13 holds the weighted step power, spread over the same ten
                        // columns as the other values.
                        for ( int fill = sample; fill < sample + step && fill <= GlobalMembersPath3DForm.DIMPOINTS; fill++ )
                        {
                            m_pointPairs[bufferIndex, fill, 13] = Convert.ToSingle(stepPower);
                        }
                    }
                    // Kept for the first-pass comparison against BestEnergy after the trace.
                    bestCandidateEnergy = energy;
                }
                else
                {
                    // The non-energy trace repeats the Cartesian power sampling and stores each
                    // sample's power in column 13, negative values included.
                    for ( int sample = 0; sample <= GlobalMembersPath3DForm.DIMPOINTS; sample += step )
                    {
                        if ( !m_PTP || spline.PointCount() >= 4 && (NormalizedPositions[sample] * m_ParameterLength < spline.AxisSplines()[0].Knots()[2] - spline.AxisSplines()[0].Knots()[1] - spline.SmoothingDistance()[2] || NormalizedPositions[sample] * m_ParameterLength > spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] - spline.AxisSplines()[0].Knots()[1] + spline.SmoothingDistance()[spline.PointCount() - 1]) )
                        {
                            spline.AxisSplines()[0].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            spline.AxisSplines()[1].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            spline.AxisSplines()[2].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            pose[0] = spline.AxisSplines()[0].Value();
                            pose[1] = spline.AxisSplines()[1].Value();
                            pose[2] = spline.AxisSplines()[2].Value();
                            spline1D_ROT_X.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            pose[3] = spline1D_ROT_X.Value();
                            spline1D_ROT_Y.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            pose[4] = spline1D_ROT_Y.Value();
                            spline1D_ROT_Z.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            pose[5] = spline1D_ROT_Z.Value();
                            scale = Velocities[sample] * m_ParameterLength / moveTime;
                            poseVelocity[0] = spline.AxisSplines()[0].FirstDerivative() * scale;
                            poseVelocity[1] = spline.AxisSplines()[1].FirstDerivative() * scale;
                            poseVelocity[2] = spline.AxisSplines()[2].FirstDerivative() * scale;
                            poseVelocity[3] = spline1D_ROT_X.FirstDerivative() * scale;
                            poseVelocity[4] = spline1D_ROT_Y.FirstDerivative() * scale;
                            poseVelocity[5] = spline1D_ROT_Z.FirstDerivative() * scale;
                            scale = Velocities[sample] * m_ParameterLength / moveTime;
                            scale *= scale;
                            poseAcceleration[0] = spline.AxisSplines()[0].SecondDerivative() * scale;
                            poseAcceleration[1] = spline.AxisSplines()[1].SecondDerivative() * scale;
                            poseAcceleration[2] = spline.AxisSplines()[2].SecondDerivative() * scale;
                            poseAcceleration[3] = spline1D_ROT_X.SecondDerivative() * scale;
                            poseAcceleration[4] = spline1D_ROT_Y.SecondDerivative() * scale;
                            poseAcceleration[5] = spline1D_ROT_Z.SecondDerivative() * scale;
                            scale = AccelerationProfile[sample] * m_ParameterLength / (moveTime * moveTime);
                            poseAcceleration[0] += spline.AxisSplines()[0].FirstDerivative() * scale;
                            poseAcceleration[1] += spline.AxisSplines()[1].FirstDerivative() * scale;
                            poseAcceleration[2] += spline.AxisSplines()[2].FirstDerivative() * scale;
                            poseAcceleration[3] += spline1D_ROT_X.FirstDerivative() * scale;
                            poseAcceleration[4] += spline1D_ROT_Y.FirstDerivative() * scale;
                            poseAcceleration[5] += spline1D_ROT_Z.FirstDerivative() * scale;
                        }
                        else
                        {
                            scale = Velocities[sample] * m_ParameterLength / moveTime;
                            for ( int axis = 0; axis < 6; axis++ )
                            {
                                spline_q[axis].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                joints[axis] = spline_q[axis].Value();
                                jointVelocity[axis] = spline_q[axis].FirstDerivative() * scale;
                            }
                            scale = Velocities[sample] * m_ParameterLength / moveTime;
                            scale *= scale;
                            for ( int axis = 0; axis < 6; axis++ )
                            {
                                jointAcceleration[axis] = spline_q[axis].SecondDerivative() * scale;
                            }
                            scale = AccelerationProfile[sample] * m_ParameterLength / (moveTime * moveTime);
                            for ( int axis = 0; axis < 6; axis++ )
                            {
                                jointAcceleration[axis] += spline_q[axis].FirstDerivative() * scale;
                            }
                            // Forward kinematics supplies the Cartesian state for joint-space
                            // samples.
                            robot.kine(joints, jointVelocity, jointAcceleration, ref pose, ref poseVelocity, ref poseAcceleration);
                        }
                        pathPower = 0;
                        // Same constant and same sum as in the scoring loop.
                        poseAcceleration[2] += 9.81;
                        for ( int axis = 0; axis < dof; axis++ )
                        {
                            scale = poseAcceleration[axis] * poseVelocity[axis];
                            pathPower += scale;
                        }
                        if ( pathPower > 0 )
                        {
                            energy += pathPower * moveTime / stepCount;
                        }
                        for ( int fill = sample; fill < sample + step && fill <= GlobalMembersPath3DForm.DIMPOINTS; fill++ )
                        {
                            m_pointPairs[bufferIndex, fill, 13] = Convert.ToSingle(pathPower);
                        }
                    }
                }
                // The fill index is updated only after the slot is complete.
                m_DataBufferFillIndex = bufferIndex;
            }
            // Counts every call, rejected candidates included.
            evaluationCount++;
            // Default unit text for the status line; it is replaced in the first pass with energy.
            string unit = StringTable.StringEntry103();
            double shownValue;
            // In the first pass with energy, BestEnergy follows bestCandidateEnergy, which changes only
            // on a bestCost improvement. That can also overwrite SavedValues.
            if ( m_Energy && FirstPassActive )
            {
                // Only a lower bestCandidateEnergy updates BestEnergy, and the value shown is then
                // BestEnergy rather than bestCost.
                if ( bestCandidateEnergy < BestEnergy )
                {
                    BestEnergy = bestCandidateEnergy;
                    for ( int index = 0; index < optimizer.ActiveCount; index++ )
                    {
                        SavedValues[index] = optimizer.Values[index];
                    }
                }
                shownValue = BestEnergy;
                unit = StringTable.StringEntry044();
            }
            else
            {
                shownValue = bestCost;
            }
            // Graphs refresh on every second evaluation, unless paused or unless spline1D is the
            // same object as spline1D_Z.
            if ( !_appPaused && !ReferenceEquals(spline1D, spline1D_Z) && evaluationCount % 2 == 0 )
            {
                RefreshGraphs(StringTable.StringEntry097());
            }
            // Every tenth evaluation the status text shows the best value, the evaluation count
            // and this call's cost, worded by mode.
            if ( evaluationCount % 10 == 0 )
            {
                if ( m_Energy)
                {
                    SetText(StringTable.StringEntry091() + shownValue + StringTable.StringEntry092() + evaluationCount + StringTable.StringEntry102() + cost + unit);
                }
                else if ( m_PTP )
                {
                    SetText(StringTable.StringEntry093() + bestCost + StringTable.StringEntry092() + evaluationCount + StringTable.StringEntry102() + cost + StringTable.StringEntry103());
                }
                else
                {
                    SetText(StringTable.StringEntry094() + bestCost + StringTable.StringEntry095() + evaluationCount + StringTable.StringEntry102() + cost);
                }
            }
            // In manual mode, optimizer.StopRequest is set to 1 after every evaluation.
            if ( m_OptimizationStatus == OptimizationStatus.Manual )
            {
                optimizer.StopRequest = 1;
            }
            // Returns this call's own cost, not bestCost, so the optimizer sees the score of every
            // candidate.
            return cost;
        }
    }
}
