/*
 * Scores one optimizer candidate for a robot move and returns its cost, or double.MaxValue when
 * the candidate's curves cannot be built. It reads IOptimization.Values into the Cartesian axis
 * curves and the three rotation curves. Depending on the spline type and m_Path, it also reads
 * smoothing distances, lead offsets, ramps and a shared offset, then recomputes the curves and, in
 * PTP mode, builds six joint curves in spline_q from inverse-kinematics solutions at the points.
 * The move is then sampled at every step-th entry of NormalizedPositions, Velocities and
 * AccelerationProfile, and either joint power from robot.power (when m_Energy is set) or a
 * Cartesian acceleration-times-velocity power with gravity is summed over time. When the cost
 * beats bestCost, a full trajectory trace is written into the next slot of m_pointPairs. The
 * curves, robot.q and the trace buffer are all changed in place, so IOptimization.Values must hold
 * the candidate before each call.
 */
using System;
using System.Windows.Forms;
using MathNet.Numerics.LinearAlgebra.Double;
using App.Text;
namespace Path3D
{
    public partial class Path3DForm : System.Windows.Forms.Form
    {

        /// <summary>
        /// Scores the candidate now held in IOptimization.Values; the result is the cost to minimise,
        /// and double.MaxValue marks a candidate that cannot be built or evaluated.
        /// </summary>
        public double TargetFunctionEnergyRemote()
        {
            int paramIndex;
            int point;
            int i, j;
            double cost;
            double v;
            // These six-element vectors are created once below and then overwritten at every
            // sample rather than reallocated. The six-argument inv_kine and kine calls fill some
            // of them through ref, so their contents carry over from one call into the next.
            DenseVector pose, jointPower, jointAcceleration, poseVelocity, poseAcceleration, jointVelocity;
            int ir, axis;
            double curvatureScale;
            double stepPower;
            int bufferIndex;
            int joint;
            // paramIndex starts at zero, so the vector begins with point 1's axis values. Point
            // indices here are 1-based, and this loop never writes slot 0 of the value arrays.
            paramIndex = 0;
            // Unpacks the optimizer vector in a fixed order, and paramIndex runs across every section, so
            // reordering any section here shifts every value read after it.
            for (point = 1; point <= spline.PointCount(); point++)
            {
                for (i = 0; i < spline.AxisCount(); i++)
                {
                    // The value of axis i at this point is overwritten in place. For the Linear,
                    // Quintic and Cubic types it is later reduced by the shared offset, so it
                    // becomes relative only after that subtraction.
                    spline.AxisSplines()[i].Values()[point] = IOptimization.Values[paramIndex];
                    paramIndex++;
                }
                // The per-axis values sit right after the spline.AxisCount() values of the same point, so
                // for each point the slice holds spline.AxisCount() entries and then the same number of
                // rotation entries.
                for (j = 0; j < spline.AxisCount(); paramIndex++, j++)
                {
                    // Only j = 0, 1 and 2 are stored, but paramIndex still steps once for every j, so those
                    // slots are used up even when spline.AxisCount() is above three.
                    switch (j)
                    {
                        case 0:
                            spline1D_ROT_X.Values()[point] = IOptimization.Values[paramIndex];
                            break;
                        case 1:
                            spline1D_ROT_Y.Values()[point] = IOptimization.Values[paramIndex];
                            break;
                        case 2:
                            spline1D_ROT_Z.Values()[point] = IOptimization.Values[paramIndex];
                            break;
                    }
                }
            }
            // recalculated stays false when the spline type is not Linear, Quintic or Cubic, or
            // when m_Path is off. In those cases spline.Calculate() alone decides whether the
            // candidate gets scored.
            bool recalculated = false;
            var splineType = spline.InterpolationType();
            // Smoothing distances, lead offsets, ramps and the global offset are only part of the
            // vector for these spline types; for any other type paramIndex stops after the point values.
            if (splineType == SiMoPoly.SplineTypes.Linear || splineType == SiMoPoly.SplineTypes.Quintic || splineType == SiMoPoly.SplineTypes.Cubic)
            {
                // With m_Path set, each point uses up to six smoothing distances and six lead
                // offsets, and two ramp values follow after all points. Example: 3 points with
                // neither One flag set use 3 × 12 + 2 = 38 values from this block.
                if (m_Path)
                {
                    for (point = 1; point <= spline.PointCount(); point++)
                    {
                        // spline.SmoothingDistance() takes the same value as the first smoothing distance of this
                        // point, because it is read before paramIndex moves on.
                        spline.SmoothingDistance()[point] = IOptimization.Values[paramIndex];
                        // When m_PTP_OneSmoothingDistance is set, the loop reads one value at j =
                        // 0, copies column 0 into all six columns of every point, then breaks. So
                        // only one value per point is used from the vector instead of six.
                        for (j = 0; j < 6; j++)
                        {
                            m_PTP_SmoothingDistance[point, j] = IOptimization.Values[paramIndex];
                            paramIndex++;
                            if (m_PTP_OneSmoothingDistance)
                            {
                                // This copy runs over every point, including points not yet read.
                                // Their column 0 still holds the previous candidate's value until
                                // their own iteration overwrites it and repeats the copy.
                                for (i = 1; i <= spline.PointCount(); i++)
                                {
                                    for (ir = 0; ir < 6; ir++)
                                        m_PTP_SmoothingDistance[i, ir] = m_PTP_SmoothingDistance[i, 0];
                                }
                                break;
                            }
                        }
                        // Lead offsets follow the same layout as the smoothing distances. Six are
                        // read per point, or one per point when m_PTP_OneLeadOffset is set, and
                        // that one is spread to all six columns.
                        for (axis = 0; axis < 6; axis++)
                        {
                            m_PTP_LeadOffset[point, axis] = IOptimization.Values[paramIndex];
                            paramIndex++;
                            if (m_PTP_OneLeadOffset)
                            {
                                for (i = 1; i <= spline.PointCount(); i++)
                                {
                                    for (ir = 0; ir < 6; ir++)
                                        m_PTP_LeadOffset[i, ir] = m_PTP_LeadOffset[i, 0];
                                }

                                break;
                            }
                        }
                    }
                    // The start and stop ramps come once per candidate, after the whole per-point
                    // block. They are only stored in fields here and are set before
                    // createDynamicMove runs.
                    m_StartRamp = IOptimization.Values[paramIndex];
                    paramIndex++;
                    m_StopRamp = IOptimization.Values[paramIndex];
                    paramIndex++;
                }
                // These spline.AxisCount() values are a shared offset, and they are subtracted from every
                // point below, so the optimizer is working relative to them.
                for (i = 0; i < spline.AxisCount(); i++)
                {
                    // StartTangent() serves as the store for the offset vector. Example: a raw
                    // point value of 120 and an offset of 20 leave 100 after the loop below.
                    spline.StartTangent()[i] = IOptimization.Values[paramIndex];
                    paramIndex++;
                }
                // Only the Cartesian axis curves are shifted by the offset; the rotation curves
                // keep the raw values read at the top.
                for (point = 1; point <= spline.PointCount(); point++)
                {
                    for (i = 0; i < spline.AxisCount(); i++)
                        spline.AxisSplines()[i].Values()[point] -= spline.StartTangent()[i];
                }
                // createDynamicMove is only called when m_Path is set. Without m_Path, even the
                // Linear, Quintic and Cubic types rely on spline.Calculate() in the test below.
                if (m_Path)
                {
                    // createDynamicMove builds the path itself, so recalculated skips the
                    // spline.Calculate() check below.
                    createDynamicMove(true);
                    recalculated = true;
                }
            }
            // Each work vector has six entries. Poses hold three positions followed by three
            // rotations, as the later pose[0..5] assignments show; joint vectors hold one value
            // per joint.
            pose = new DenseVector(6);
            jointPower = new DenseVector(6);
            jointAcceleration = new DenseVector(6);
            poseVelocity = new DenseVector(6);
            poseAcceleration = new DenseVector(6);
            jointVelocity = new DenseVector(6);
            // joints seeds inverse kinematics. robot.q is set from it before each point's solve,
            // so each solution starts from the one found for the previous point.
            DenseVector joints = new DenseVector(6);
            // Changing step alters both the sampling and the weight moveTime / stepCount, so the
            // total stays on the same time scale. stepCount uses integer division and drops any
            // remainder when DIMPOINTS is not a multiple of step.
            int step = 10;
            // Samples run from 0 to 4000 in steps of step, which gives 401 evaluations, and each
            // one stands for stepCount = 400 parts of the move time.
            int stepCount = GlobalMembersPath3DForm.DIMPOINTS / step;
            double moveTime = m_MoveTime;
            // pathEnergy accumulates the Cartesian power score used when m_Energy is false; energy
            // accumulates the joint power score used when m_Energy is true.
            double pathEnergy = 0.0;
            double energy = 0.0;
            // The || short-circuits, so spline.Calculate() runs only when createDynamicMove was
            // not called. A nonzero return is treated as failure and leads to the else branch that
            // sets cost to double.MaxValue.
            if (recalculated || spline.Calculate() == 0)
            {
                // m_ParameterLength is the knot span of axis 0 from point 1 to the last point.
                // Samples multiply NormalizedPositions by it, and the PTP tests below compare that
                // product with knot distances measured from knot 1. Example: knots 0 and 5 give 5,
                // and a normalized position of 0.4 maps to 2.
                m_ParameterLength = spline.AxisSplines()[0].Knots()[spline.PointCount()] - spline.AxisSplines()[0].Knots()[1];
                // Index 1 of the inverse-kinematics seed is set to 90 degrees (π/2 radians); the
                // other entries stay at zero from the new DenseVector.
                joints[1] = 90.0 / 180.0 * Math.PI;
                int iLin;
                for (point = 1; point <= spline.PointCount(); point++)
                {
                    // This copy has to come before the loop below adds m_PTP_LeadOffset to axis
                    // 0's knot. The rotation knots therefore start from the unshifted value and
                    // then get their own lead offsets, columns 3 to 5.
                    spline1D_ROT_X.Knots()[point] = spline.AxisSplines()[0].Knots()[point];
                    spline1D_ROT_Y.Knots()[point] = spline1D_ROT_X.Knots()[point];
                    spline1D_ROT_Z.Knots()[point] = spline1D_ROT_X.Knots()[point];
                    for (i = 0; i < 3; i++)
                    {
                        spline.AxisSplines()[i].Knots()[point] = spline.AxisSplines()[i].Knots()[point] + m_PTP_LeadOffset[point, i];
                        spline.AxisSplines()[i].SmoothingDistance()[point] = m_PTP_SmoothingDistance[point, i];
                    }
                    spline1D_ROT_X.Knots()[point] = spline1D_ROT_X.Knots()[point] + m_PTP_LeadOffset[point, 3];
                    spline1D_ROT_Y.Knots()[point] = spline1D_ROT_Y.Knots()[point] + m_PTP_LeadOffset[point, 4];
                    spline1D_ROT_Z.Knots()[point] = spline1D_ROT_Z.Knots()[point] + m_PTP_LeadOffset[point, 5];

                    // && binds tighter than ||, so m_PTP only guards the Cubic test on
                    // spline_q[0]. Per-axis rotation smoothing from columns 3 to 5 applies to
                    // Linear paths, or in PTP mode when the joint curves are Cubic.
                    if (spline.InterpolationType() == SiMoPoly.SplineTypes.Linear || m_PTP && spline_q[0].InterpolationType() == SiMoPoly.SplineTypes.Cubic)
                    {
                        spline1D_ROT_X.SmoothingDistance()[point] = m_PTP_SmoothingDistance[point, 3];
                        spline1D_ROT_Y.SmoothingDistance()[point] = m_PTP_SmoothingDistance[point, 4];
                        spline1D_ROT_Z.SmoothingDistance()[point] = m_PTP_SmoothingDistance[point, 5];
                    }
                    else
                    {
                        // When the spline type is not used for per-axis smoothing, the end points
                        // keep spline.SmoothingDistance() as it stands, while inner points are held to at least
                        // 1.0.
                        if (point == 1 || point == spline.PointCount())
                            spline1D_ROT_X.SmoothingDistance()[point] = spline.SmoothingDistance()[point];
                        else
                            spline1D_ROT_X.SmoothingDistance()[point] = Math.Max(spline.SmoothingDistance()[point], 1.0);
                        // Y and Z copy X's value, so in this branch all three rotations share one
                        // smoothing distance.
                        spline1D_ROT_Y.SmoothingDistance()[point] = spline1D_ROT_X.SmoothingDistance()[point];
                        spline1D_ROT_Z.SmoothingDistance()[point] = spline1D_ROT_X.SmoothingDistance()[point];
                    }
                    // In PTP mode each point also becomes a knot of the six joint curves in
                    // spline_q. With four or more points, the first and last points are skipped
                    // and the rest shift down by one, so point 2 becomes joint knot 1. With fewer
                    // points, iLin equals point.
                    if (m_PTP)
                    {
                        iLin = point;
                        if (spline.PointCount() >= 4)
                        {
                            if (point == 1)
                                continue;
                            if (point == spline.PointCount())
                                break;
                            iLin = point - 1;
                        }
                        for (i = 0; i < 6; i++)
                        {
                            // Axis 0's knot already includes lead offset 0 from the loop above.
                            // Taking that out and adding offset i leaves the base knot plus joint
                            // i's own lead offset.
                            spline_q[i].Knots()[iLin] = spline.AxisSplines()[0].Knots()[point] - m_PTP_LeadOffset[point, 0] + m_PTP_LeadOffset[point, i];
                            // Knots of a joint curve must strictly increase; if they do not, the
                            // candidate is rejected with double.MaxValue. When iLin is 0 this
                            // reads index -1, so the Knots() array has to allow that index.
                            if (spline_q[i].Knots()[iLin] <= spline_q[i].Knots()[iLin - 1])
                            {
                                return double.MaxValue;
                            }
                            // At the first and last inner points (point 2 and PointCount() - 1),
                            // every joint takes joint 0's smoothing distance, and this is written
                            // back into m_PTP_SmoothingDistance. The two hand-over segments
                            // therefore share one value across all joints.
                            if (spline.PointCount() >= 4)
                            {
                                if (point == 2)
                                {
                                    if (i > 0)
                                        m_PTP_SmoothingDistance[point, i] = m_PTP_SmoothingDistance[point, 0];
                                }
                                if (point == spline.PointCount() - 1)
                                {
                                    if (i > 0)
                                        m_PTP_SmoothingDistance[point, i] = m_PTP_SmoothingDistance[point, 0];
                                }
                            }
                            // The joint curve's smoothing at this knot comes from
                            // m_PTP_SmoothingDistance for joint i, after any equalising done just
                            // above.
                            spline_q[i].SmoothingDistance()[iLin] = m_PTP_SmoothingDistance[point, i];
                        }
                        // The pose comes from the stored point values, not from evaluating the
                        // curves, so each joint knot solves for the exact Cartesian target of its
                        // point.
                        pose[0] = spline.AxisSplines()[0].Values()[point];
                        pose[1] = spline.AxisSplines()[1].Values()[point];
                        pose[2] = spline.AxisSplines()[2].Values()[point];
                        pose[3] = spline1D_ROT_X.Values()[point];
                        pose[4] = spline1D_ROT_Y.Values()[point];
                        pose[5] = spline1D_ROT_Z.Values()[point];
                        robot.q = joints;
                        // The single-argument inv_kine returns the joint solution that becomes
                        // this joint knot's value. Because it is stored back into joints, the next
                        // point's robot.q seed starts from it.
                        joints = robot.inv_kine(pose);
                        for (i = 0; i < 6; i++)
                            spline_q[i].Values()[iLin] = joints[i];
                    }
                }

                // For Cubic the rotation curves get 1e30 as their start and end first derivative;
                // every other type gets zero slope at both ends. The second derivatives are set to
                // zero at both ends for every type.
                if (spline.InterpolationType() == SiMoPoly.SplineTypes.Cubic)
                {
                    spline1D_ROT_X.StartDerivative(1e30);
                    spline1D_ROT_X.EndDerivative(1e30);
                    spline1D_ROT_Y.StartDerivative(1e30);
                    spline1D_ROT_Y.EndDerivative(1e30);
                    spline1D_ROT_Z.StartDerivative(1e30);
                    spline1D_ROT_Z.EndDerivative(1e30);
                }
                else
                {
                    spline1D_ROT_X.StartDerivative(0.0);
                    spline1D_ROT_X.EndDerivative(0.0);
                    spline1D_ROT_Y.StartDerivative(0.0);
                    spline1D_ROT_Y.EndDerivative(0.0);
                    spline1D_ROT_Z.StartDerivative(0.0);
                    spline1D_ROT_Z.EndDerivative(0.0);
                }
                spline1D_ROT_X.StartSecondDerivative(0.0);
                spline1D_ROT_X.EndSecondDerivative(0.0);
                spline1D_ROT_Y.StartSecondDerivative(0.0);
                spline1D_ROT_Y.EndSecondDerivative(0.0);
                spline1D_ROT_Z.StartSecondDerivative(0.0);
                spline1D_ROT_Z.EndSecondDerivative(0.0);
                // The three Cartesian axis curves are computed first. Any nonzero result rejects
                // the candidate before the rotation and joint curves are computed.
                iLin = 0; 
                while(iLin < 3) 
                {
                    if (spline.AxisSplines()[iLin].Calculate() != 0)
                    {
                        return double.MaxValue;
                    }
                    checked { ++iLin; }
                }

                // || short-circuits, so a failing X curve leaves Y and Z uncomputed for this call;
                // the method returns at once anyway.
                if (spline1D_ROT_X.Calculate() != 0 || spline1D_ROT_Y.Calculate() != 0 || spline1D_ROT_Z.Calculate() != 0)
                {
                    return double.MaxValue;
                }
                // In PTP mode with four or more points, the joint curves cover the middle of the
                // move. Their boundary values come from the Cartesian curves at knot(2) −
                // smoothing(2) and at knot(n − 1) + smoothing(n − 1).
                if (m_PTP)
                {
                    if (spline.PointCount() >= 4)
                    {
                        // The joint-space segment starts at the first inner joint knot; the
                        // Cartesian state just before it, offset by spline.SmoothingDistance()[2], gives the joint
                        // boundary values.
                        for (i = 0; i < 6; i++)
                            joints[i] = spline_q[i].Values()[1];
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
                        // The velocity is taken at the same hand-over point.
                        spline.AxisSplines()[0].Evaluate(spline.AxisSplines()[0].Knots()[2] - spline.SmoothingDistance()[2]);
                        spline.AxisSplines()[1].Evaluate(spline.AxisSplines()[0].Knots()[2] - spline.SmoothingDistance()[2]);
                        spline.AxisSplines()[2].Evaluate(spline.AxisSplines()[0].Knots()[2] - spline.SmoothingDistance()[2]);
                        spline1D_ROT_X.Evaluate(spline.AxisSplines()[0].Knots()[2] - spline.SmoothingDistance()[2]);
                        spline1D_ROT_Y.Evaluate(spline.AxisSplines()[0].Knots()[2] - spline.SmoothingDistance()[2]);
                        spline1D_ROT_Z.Evaluate(spline.AxisSplines()[0].Knots()[2] - spline.SmoothingDistance()[2]);
                        poseVelocity[0] = spline.AxisSplines()[0].FirstDerivative();
                        poseVelocity[1] = spline.AxisSplines()[1].FirstDerivative();
                        poseVelocity[2] = spline.AxisSplines()[2].FirstDerivative();
                        poseVelocity[3] = spline1D_ROT_X.FirstDerivative();
                        poseVelocity[4] = spline1D_ROT_Y.FirstDerivative();
                        poseVelocity[5] = spline1D_ROT_Z.FirstDerivative();
                        // The joint velocity and acceleration at the hand-over fill the boundary
                        // conditions of each joint curve.
                        robot.inv_kine(pose, poseVelocity, poseAcceleration, ref joints, ref jointVelocity, ref jointAcceleration);
                        for (i = 0; i < 6; i++)
                        {
                            // Cubic joint curves take only the start slope. Other types get an
                            // extra knot 0, placed one smoothing distance before knot 1, holding
                            // the hand-over joint angles; their first blend then starts with the
                            // hand-over velocity and acceleration and zero jerk.
                            if (spline_q[i].InterpolationType() == SiMoPoly.SplineTypes.Cubic)
                            {
                                spline_q[i].StartDerivative(jointVelocity[i]);
                            }
                            else
                            {
                                // Example: joint knot 1 at 2.0 with smoothing 0.5 puts knot 0 at
                                // 1.5.
                                spline_q[i].Knots()[0] = spline_q[i].Knots()[1] - spline_q[i].SmoothingDistance()[1];
                                spline_q[i].Values()[0] = joints[i];
                                spline_q[i].Blends()[1].StartVelocity(jointVelocity[i]);
                                spline_q[i].Blends()[1].StartAcceleration(jointAcceleration[i]);
                                spline_q[i].Blends()[1].StartJerk(0.0);
                            }
                        }
                        // The last joint point's angles seed the end hand-over solve, through the
                        // robot.q assignment below.
                        for (i = 0; i < 6; i++)
                            joints[i] = spline_q[i].Values()[spline_q[i].PointCount()];
                        // The end hand-over mirrors the start: it lies one smoothing distance
                        // after the second-to-last Cartesian knot, where the hand-over pose and
                        // velocity are read.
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
                        robot.q = joints;
                        robot.inv_kine(pose, poseVelocity, poseAcceleration, ref joints, ref jointVelocity, ref jointAcceleration);
                        for (i = 0; i < 6; i++)
                        {
                            if (spline_q[i].InterpolationType() == SiMoPoly.SplineTypes.Cubic)
                            {
                                spline_q[i].EndDerivative(jointVelocity[i]);
                            }
                            else
                            {
                                // An extra knot past the last joint point is added the same way
                                // knot 0 is added at the start: one smoothing distance after the
                                // last knot, holding the end hand-over angles.
                                spline_q[i].Knots()[spline_q[i].PointCount() + 1] = spline_q[i].Knots()[spline_q[i].PointCount()] + spline_q[i].SmoothingDistance()[spline_q[i].PointCount()];
                                spline_q[i].Values()[spline_q[i].PointCount() + 1] = joints[i];
                                spline_q[i].Blends()[spline_q[i].PointCount()].EndVelocity(jointVelocity[i]);
                                spline_q[i].Blends()[spline_q[i].PointCount()].EndAcceleration(jointAcceleration[i]);
                                spline_q[i].Blends()[spline_q[i].PointCount()].EndJerk(0.0);
                            }
                        }
                    }
                    else
                    {
                        // With fewer than four points the joint curves span the whole move. They
                        // are pinned to rest at both ends, with zero first and second derivatives.
                        for (i = 0; i < 6; i++)
                        {
                            spline_q[i].StartDerivative(0.0);
                            spline_q[i].StartSecondDerivative(0.0);
                            spline_q[i].EndDerivative(0.0);
                            spline_q[i].EndSecondDerivative(0.0);
                        }
                    }
                    // Automatic joint smoothing is switched on only by an exact match with -2.0.
                    // Any other value leaves the smoothing distances already set on spline_q.
                    if (m_FixedRangeOrientation == -2.0)
                    {
                        for (point = 1; point <= spline.PointCount(); point++)
                        {
                            iLin = point;
                            if (spline.PointCount() >= 4)
                            {
                                if (point == 1)
                                    continue;
                                if (point == spline.PointCount())
                                    break;
                                iLin = point - 1;
                            }
                            // Only joint knots with 2 < iLin < PointCount() − 2 change, so the
                            // knots nearest each end keep their distances. Example: 8 points give
                            // iLin 1 to 6, and only 3, 4 and 5 are recomputed.
                            if (iLin > 2 && iLin < spline.PointCount() - 2)
                            {
                                for (i = 0; i < 6; i++)
                                {
                                    // curvatureScale scales with the inverse square of path speed; with
                                    // m_FixedRangeOrientation at -2 it is 0.2 / (L/T)^2.
                                    curvatureScale = -0.1 * m_FixedRangeOrientation / (m_ParameterLength / moveTime * (m_ParameterLength / moveTime));
                                    // The distance is the absolute change in slope across the
                                    // knot, then divided by curvatureScale and by 2. Example:
                                    // slopes 0.4 and 0.1 with L/T = 1 give curvatureScale 0.2 and
                                    // a distance of 0.3 / 0.2 / 2 = 0.75.
                                    spline_q[i].SmoothingDistance()[iLin] = Math.Abs(1.0 * (spline_q[i].Values()[iLin + 1] - spline_q[i].Values()[iLin]) / (spline_q[i].Knots()[iLin + 1] - spline_q[i].Knots()[iLin]) - 1.0 * (spline_q[i].Values()[iLin] - spline_q[i].Values()[iLin - 1]) / (spline_q[i].Knots()[iLin] - spline_q[i].Knots()[iLin - 1]));
                                    spline_q[i].SmoothingDistance()[iLin] = 1.0 * spline_q[i].SmoothingDistance()[iLin] / curvatureScale / 2.0;
                                    // The 0.1 floor keeps a knot with no slope change from getting
                                    // a zero smoothing distance.
                                    spline_q[i].SmoothingDistance()[iLin] = Math.Max(spline_q[i].SmoothingDistance()[iLin], 0.1);
                                }
                            }
                        }
                    }
                    // A joint curve that fails to compute rejects the candidate, as the Cartesian
                    // ones do.
                    for (i = 0; i < 6; i++)
                        if (spline_q[i].Calculate() != 0)
                        {
                            return double.MaxValue;
                        }
                }
                // Outside PTP mode robot.q is reset to the 90-degree seed before sampling. In PTP
                // mode joints keeps the last solution computed above.
                if (!m_PTP)
                {
                    joints[1] = 90.0 / 180.0 * Math.PI;
                    robot.q = joints;
                }
                // With m_Energy set, the score is summed joint power from robot.power, with
                // negative power weighted per joint. Otherwise it is a Cartesian power built from
                // acceleration times velocity. Both loops visit samples 0, step, 2·step and so on,
                // up to DIMPOINTS inclusive.
                if (m_Energy)
                {
                    int sample = 0; 
                    while(sample <= GlobalMembersPath3DForm.DIMPOINTS) 
                    {
                        // A sample uses the Cartesian curves outside PTP mode. In PTP mode with
                        // four or more points, it uses them only when its parameter offset lies
                        // before the start hand-over or after the end hand-over; every other
                        // sample is read from the joint curves. With fewer than four PTP points,
                        // every sample comes from the joint curves.
                        if (!m_PTP || (spline.PointCount() >= 4 && (NormalizedPositions[sample] * m_ParameterLength < spline.AxisSplines()[0].Knots()[2] - spline.AxisSplines()[0].Knots()[1] - spline.SmoothingDistance()[2] || NormalizedPositions[sample] * m_ParameterLength > spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] - spline.AxisSplines()[0].Knots()[1] + spline.SmoothingDistance()[spline.PointCount() - 1])))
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
                            // v turns the parameter derivative into a time derivative by the chain
                            // rule: ds/dt = Velocities[sample] · L / T. Example: L = 5, T = 2 and
                            // a profile value of 1.0 give 2.5 per second.
                            v = Velocities[sample] * m_ParameterLength / moveTime;
                            poseVelocity[0] = spline.AxisSplines()[0].FirstDerivative() * v;
                            poseVelocity[1] = spline.AxisSplines()[1].FirstDerivative() * v;
                            poseVelocity[2] = spline.AxisSplines()[2].FirstDerivative() * v;
                            poseVelocity[3] = spline1D_ROT_X.FirstDerivative() * v;
                            poseVelocity[4] = spline1D_ROT_Y.FirstDerivative() * v;
                            poseVelocity[5] = spline1D_ROT_Z.FirstDerivative() * v;
                            v = Velocities[sample] * m_ParameterLength / moveTime;
                            // Acceleration is the second parameter derivative times (ds/dt)², plus
                            // the first derivative times d²s/dt², which is added below from
                            // AccelerationProfile · L / T².
                            v *= v;
                            poseAcceleration[0] = spline.AxisSplines()[0].SecondDerivative() * v;
                            poseAcceleration[1] = spline.AxisSplines()[1].SecondDerivative() * v;
                            poseAcceleration[2] = spline.AxisSplines()[2].SecondDerivative() * v;
                            poseAcceleration[3] = spline1D_ROT_X.SecondDerivative() * v;
                            poseAcceleration[4] = spline1D_ROT_Y.SecondDerivative() * v;
                            poseAcceleration[5] = spline1D_ROT_Z.SecondDerivative() * v;
                            // Example: AccelerationProfile 0.8 with L = 5 and T = 2 gives v = 0.8
                            // · 5 / 4 = 1.0.
                            v = AccelerationProfile[sample] * m_ParameterLength / (moveTime * moveTime);
                            poseAcceleration[0] = poseAcceleration[0] + spline.AxisSplines()[0].FirstDerivative() * v;
                            poseAcceleration[1] = poseAcceleration[1] + spline.AxisSplines()[1].FirstDerivative() * v;
                            poseAcceleration[2] = poseAcceleration[2] + spline.AxisSplines()[2].FirstDerivative() * v;
                            poseAcceleration[3] = poseAcceleration[3] + spline1D_ROT_X.FirstDerivative() * v;
                            poseAcceleration[4] = poseAcceleration[4] + spline1D_ROT_Y.FirstDerivative() * v;
                            poseAcceleration[5] = poseAcceleration[5] + spline1D_ROT_Z.FirstDerivative() * v;
                            // The six-argument inv_kine fills joints, jointVelocity and
                            // jointAcceleration through ref, so the robot.power call below sees
                            // this sample's joint state.
                            robot.inv_kine(pose, poseVelocity, poseAcceleration, ref joints, ref jointVelocity, ref jointAcceleration);
                        }
                        else
                        {
                            v = Velocities[sample] * m_ParameterLength / moveTime;
                            for (i = 0; i < 6; i++)
                            {
                                spline_q[i].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                joints[i] = spline_q[i].Value();
                                jointVelocity[i] = spline_q[i].FirstDerivative() * v;
                            }
                            v *= v;
                            for (i = 0; i < 6; i++)
                                jointAcceleration[i] = spline_q[i].SecondDerivative() * v;
                            v = AccelerationProfile[sample] * m_ParameterLength / (moveTime * moveTime);
                            for (i = 0; i < 6; i++)
                                jointAcceleration[i] = jointAcceleration[i] + spline_q[i].FirstDerivative() * v;
                        }

                        // Only the first dof entries of the returned power vector are summed.
                        jointPower = robot.power(joints, jointVelocity, jointAcceleration);
                        stepPower = 0.0 ;
                        for (iLin = 0; iLin < dof; iLin++)
                        {
                            v = jointPower[iLin];
                            // Positive power counts in full; negative power is scaled by
                            // m_NegativePowerRatios for that joint. Example: −20 with a ratio of
                            // 0.3 adds −6, a ratio of 0 drops it, and a ratio of 1 subtracts all
                            // of it.
                            if (v > 0.0)
                            {
                                stepPower = stepPower + v;
                            }
                            else
                            {
                                stepPower = stepPower + v * m_NegativePowerRatios[iLin];
                            }
                        }
                        // Rectangle-rule sum: each evaluated sample covers moveTime/400 seconds.
                        energy = energy + stepPower * moveTime / stepCount;
                        sample += step;
                    }
                    // Negative stepPower values stay in this sum, so the energy cost can come out
                    // below zero.
                    cost = energy;
                }
                else
                {
                    cost = 0.0;
                    int sample = 0;
                    while(sample <= GlobalMembersPath3DForm.DIMPOINTS)
                    {
                        // This uses the same split between Cartesian and joint samples as the
                        // energy loop, with the same hand-over bounds.
                        if (!m_PTP || (spline.PointCount() >= 4 && (NormalizedPositions[sample] * m_ParameterLength < spline.AxisSplines()[0].Knots()[2] - spline.AxisSplines()[0].Knots()[1] - spline.SmoothingDistance()[2] || NormalizedPositions[sample] * m_ParameterLength > spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] - spline.AxisSplines()[0].Knots()[1] + spline.SmoothingDistance()[spline.PointCount() - 1])))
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
                            v = Velocities[sample] * m_ParameterLength / moveTime;
                            poseVelocity[0] = spline.AxisSplines()[0].FirstDerivative() * v;
                            poseVelocity[1] = spline.AxisSplines()[1].FirstDerivative() * v;
                            poseVelocity[2] = spline.AxisSplines()[2].FirstDerivative() * v;
                            poseVelocity[3] = spline1D_ROT_X.FirstDerivative() * v;
                            poseVelocity[4] = spline1D_ROT_Y.FirstDerivative() * v;
                            poseVelocity[5] = spline1D_ROT_Z.FirstDerivative() * v;
                            v = Velocities[sample] * m_ParameterLength / moveTime;
                            v *= v;
                            poseAcceleration[0] = 1.0 * spline.AxisSplines()[0].SecondDerivative() * v;
                            poseAcceleration[1] = 1.0 * spline.AxisSplines()[1].SecondDerivative() * v;
                            poseAcceleration[2] = 1.0 * spline.AxisSplines()[2].SecondDerivative() * v;
                            poseAcceleration[3] = 1.0 * spline1D_ROT_X.SecondDerivative() * v;
                            poseAcceleration[4] = 1.0 * spline1D_ROT_Y.SecondDerivative() * v;
                            poseAcceleration[5] = 1.0 * spline1D_ROT_Z.SecondDerivative() * v;
                            v = AccelerationProfile[sample] * m_ParameterLength / (moveTime * moveTime);
                            poseAcceleration[0] = poseAcceleration[0] + spline.AxisSplines()[0].FirstDerivative() * v;
                            poseAcceleration[1] = poseAcceleration[1] + spline.AxisSplines()[1].FirstDerivative() * v;
                            poseAcceleration[2] = poseAcceleration[2] + spline.AxisSplines()[2].FirstDerivative() * v;
                            poseAcceleration[3] = poseAcceleration[3] + spline1D_ROT_X.FirstDerivative() * v;
                            poseAcceleration[4] = poseAcceleration[4] + spline1D_ROT_Y.FirstDerivative() * v;
                            poseAcceleration[5] = poseAcceleration[5] + spline1D_ROT_Z.FirstDerivative() * v;
                        }
                        else
                        {
                            v = Velocities[sample] * m_ParameterLength / moveTime;
                            for (i = 0; i < 6; i++)
                            {
                                spline_q[i].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                joints[i] = spline_q[i].Value();
                                jointVelocity[i] = spline_q[i].FirstDerivative() * v;
                            }
                            v = Velocities[sample] * m_ParameterLength / moveTime;
                            v *= v;
                            for (i = 0; i < 6; i++)
                                jointAcceleration[i] = spline_q[i].SecondDerivative() * v;
                            v = AccelerationProfile[sample] * m_ParameterLength / (moveTime * moveTime);
                            for (i = 0; i < 6; i++)
                                jointAcceleration[i] = jointAcceleration[i] + spline_q[i].FirstDerivative() * v;
                            // In joint-space samples, forward kinematics refills pose,
                            // poseVelocity and poseAcceleration, so the power sum below always
                            // works on Cartesian quantities.
                            robot.kine(joints, jointVelocity, jointAcceleration, ref pose, ref poseVelocity, ref poseAcceleration);
                        }
                        stepPower = 0.0;
                        // The energy is directly calculated by moving along the trajectory. This approach leads to smoother paths but also allows u-turn onto the trajectory, so in such poins it might happen that joint torques can be harnessed for energy regeneration tus making the total energy smaller 
                        poseAcceleration[2] = poseAcceleration[2] + 9.81;
                        // The sum runs over the first dof components of acceleration times
                        // velocity. Because 9.81 is added to component 2 just above, motion along
                        // that axis also pays for gravity.
                        for (i = 0; i < dof; i++)
                        {
                            v = poseAcceleration[i] * poseVelocity[i];
                            stepPower = stepPower + v;
                        }
                        // Only positive step sums are added, so no sample can lower pathEnergy.
                        // Example: a step sum of 12 with moveTime 2 and stepCount 400 adds 0.06.
                        if (stepPower > 0.0)
                            pathEnergy = pathEnergy + stepPower * moveTime / stepCount;
                        sample += step;
                    }
                    cost = pathEnergy;
                }
            }
            else
            {
                // Because the bestCost test below is strict, double.MaxValue never replaces a
                // finite bestCost. The early double.MaxValue returns above skip evaluationCount,
                // the progress text and the manual-mode stop request altogether.
                cost = double.MaxValue;
            }
            // Only strict improvements record a trace. bufferIndex moves to the next slot of
            // m_pointPairs, and the whole trajectory is written there.
            if (cost < bestCost)
            {
                bestCost = cost;
                // Buffer slot bufferIndex steps from 1 up to 1999 and then wraps back to 1, so slot 0 is
                // never written here.
                if (m_DataBufferFillIndex >= GlobalMembersPath3DForm.DIMCURVES - 1)
                    bufferIndex = 1;
                else
                    bufferIndex = m_DataBufferFillIndex + 1;
                // Every one of the 4001 samples is stored, not only every step-th one.
                for (int sample = 0; sample <= GlobalMembersPath3DForm.DIMPOINTS; sample++)
                {
                    if (!m_PTP || (spline.PointCount() >= 4 && (NormalizedPositions[sample] * m_ParameterLength < spline.AxisSplines()[0].Knots()[2] - spline.AxisSplines()[0].Knots()[1] - spline.SmoothingDistance()[2] || NormalizedPositions[sample] * m_ParameterLength > spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] - spline.AxisSplines()[0].Knots()[1] + spline.SmoothingDistance()[spline.PointCount() - 1])))
                    {
                        spline.AxisSplines()[0].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                        spline.AxisSplines()[1].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                        spline.AxisSplines()[2].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                        // Columns 0 and 1 both receive axis 0's value, followed by axes 1 and 2 in
                        // columns 2 and 3 and the three rotations in columns 4 to 6. Columns 7 to
                        // 12 get the joint angles.
                        m_pointPairs[bufferIndex, sample, 0] = System.Convert.ToSingle(spline.AxisSplines()[0].Value());
                        m_pointPairs[bufferIndex, sample, 1] = System.Convert.ToSingle(spline.AxisSplines()[0].Value());
                        m_pointPairs[bufferIndex, sample, 2] = System.Convert.ToSingle(spline.AxisSplines()[1].Value());
                        m_pointPairs[bufferIndex, sample, 3] = System.Convert.ToSingle(spline.AxisSplines()[2].Value());
                        spline1D_ROT_X.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                        m_pointPairs[bufferIndex, sample, 4] = System.Convert.ToSingle(spline1D_ROT_X.Value());
                        spline1D_ROT_Y.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                        m_pointPairs[bufferIndex, sample, 5] = System.Convert.ToSingle(spline1D_ROT_Y.Value());
                        spline1D_ROT_Z.Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                        m_pointPairs[bufferIndex, sample, 6] = System.Convert.ToSingle(spline1D_ROT_Z.Value());
                        pose[0] = spline.AxisSplines()[0].Value();
                        pose[1] = spline.AxisSplines()[1].Value();
                        pose[2] = spline.AxisSplines()[2].Value();
                        pose[3] = spline1D_ROT_X.Value();
                        pose[4] = spline1D_ROT_Y.Value();
                        pose[5] = spline1D_ROT_Z.Value();
                        // The single-argument inv_kine result replaces joints, and those values
                        // fill the joint-angle columns for this sample.
                        joints = robot.inv_kine(pose);
                        for (i = 0; i < 6; i++)
                            m_pointPairs[bufferIndex, sample, i + 7] = System.Convert.ToSingle(joints[i]);
                    }
                    else
                    {
                        for (i = 0; i < 6; i++)
                        {
                            spline_q[i].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                            joints[i] = spline_q[i].Value();
                        }
                        // Joint-space samples go the other way: forward kinematics gives the pose,
                        // which is stored in the same column layout as the Cartesian samples.
                        pose = robot.kine(joints);
                        m_pointPairs[bufferIndex, sample, 0] = System.Convert.ToSingle(pose[0]);
                        m_pointPairs[bufferIndex, sample, 1] = System.Convert.ToSingle(pose[0]);
                        m_pointPairs[bufferIndex, sample, 2] = System.Convert.ToSingle(pose[1]);
                        m_pointPairs[bufferIndex, sample, 3] = System.Convert.ToSingle(pose[2]);
                        m_pointPairs[bufferIndex, sample, 4] = System.Convert.ToSingle(pose[3]);
                        m_pointPairs[bufferIndex, sample, 5] = System.Convert.ToSingle(pose[4]);
                        m_pointPairs[bufferIndex, sample, 6] = System.Convert.ToSingle(pose[5]);
                        for (i = 0; i < 6; i++)
                            m_pointPairs[bufferIndex, sample, i + 7] = System.Convert.ToSingle(joints[i]);
                    }
                }
                // This pass repeats the scoring loop to write per-sample power into the trace;
                // cost has already been set above.
                if (m_Energy)
                {
                    int sample = 0;
                    while(sample <= GlobalMembersPath3DForm.DIMPOINTS) //Energy
                    {
                        if (!m_PTP || (spline.PointCount() >= 4 && (NormalizedPositions[sample] * m_ParameterLength < spline.AxisSplines()[0].Knots()[2] - spline.AxisSplines()[0].Knots()[1] - spline.SmoothingDistance()[2] || NormalizedPositions[sample] * m_ParameterLength > spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] - spline.AxisSplines()[0].Knots()[1] + spline.SmoothingDistance()[spline.PointCount() - 1])))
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
                            v = Velocities[sample] * m_ParameterLength / moveTime;
                            poseVelocity[0] = spline.AxisSplines()[0].FirstDerivative() * v;
                            poseVelocity[1] = spline.AxisSplines()[1].FirstDerivative() * v;
                            poseVelocity[2] = spline.AxisSplines()[2].FirstDerivative() * v;
                            poseVelocity[3] = spline1D_ROT_X.FirstDerivative() * v;
                            poseVelocity[4] = spline1D_ROT_Y.FirstDerivative() * v;
                            poseVelocity[5] = spline1D_ROT_Z.FirstDerivative() * v;
                            v = Velocities[sample] * m_ParameterLength / moveTime;
                            v *= v;
                            poseAcceleration[0] = 1.0 * spline.AxisSplines()[0].SecondDerivative() * v;
                            poseAcceleration[1] = 1.0 * spline.AxisSplines()[1].SecondDerivative() * v;
                            poseAcceleration[2] = 1.0 * spline.AxisSplines()[2].SecondDerivative() * v;
                            poseAcceleration[3] = 1.0 * spline1D_ROT_X.SecondDerivative() * v;
                            poseAcceleration[4] = 1.0 * spline1D_ROT_Y.SecondDerivative() * v;
                            poseAcceleration[5] = 1.0 * spline1D_ROT_Z.SecondDerivative() * v;
                            v = AccelerationProfile[sample] * m_ParameterLength / (moveTime * moveTime);
                            poseAcceleration[0] = poseAcceleration[0] + spline.AxisSplines()[0].FirstDerivative() * v;
                            poseAcceleration[1] = poseAcceleration[1] + spline.AxisSplines()[1].FirstDerivative() * v;
                            poseAcceleration[2] = poseAcceleration[2] + spline.AxisSplines()[2].FirstDerivative() * v;
                            poseAcceleration[3] = poseAcceleration[3] + spline1D_ROT_X.FirstDerivative() * v;
                            poseAcceleration[4] = poseAcceleration[4] + spline1D_ROT_Y.FirstDerivative() * v;
                            poseAcceleration[5] = poseAcceleration[5] + spline1D_ROT_Z.FirstDerivative() * v;
                            robot.inv_kine(pose, poseVelocity, poseAcceleration, ref joints, ref jointVelocity, ref jointAcceleration);
                        }
                        else
                        {
                            v = Velocities[sample] * m_ParameterLength / moveTime;
                            for (i = 0; i < 6; i++)
                            {
                                spline_q[i].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                joints[i] = spline_q[i].Value();
                                jointVelocity[i] = spline_q[i].FirstDerivative() * v;
                            }
                            v = Velocities[sample] * m_ParameterLength / moveTime;
                            v *= v;
                            for (i = 0; i < 6; i++)
                                jointAcceleration[i] = spline_q[i].SecondDerivative() * v;
                            v = AccelerationProfile[sample] * m_ParameterLength / (moveTime * moveTime);
                            for (i = 0; i < 6; i++)
                                jointAcceleration[i] = jointAcceleration[i] + spline_q[i].FirstDerivative() * v;
                        }
                        jointPower = robot.power(joints, jointVelocity, jointAcceleration);
                        stepPower = 0.0;
                        // Power columns are indexed as joint + 7, so with dof at six, columns 7 to
                        // 12 hold the weighted joint power.
                        for (joint = 0; joint < dof; joint++)
                        {
                            if (jointPower[joint] > 0.0)
                            {
                                stepPower = stepPower + jointPower[joint];
                                // The power columns 7 to 12 overwrite the joint angles stored
                                // above, and each value is copied across the step samples it
                                // stands for, stopping at index 4000.
                                for (ir = sample; ir < sample + step && ir <= GlobalMembersPath3DForm.DIMPOINTS; ir++)
                                    m_pointPairs[bufferIndex, ir, joint + 7] = System.Convert.ToSingle(jointPower[joint]);
                            }
                            else
                            {
                                stepPower = stepPower + jointPower[joint] * m_NegativePowerRatios[joint];
                                for (ir = sample; ir < sample + step && ir <= GlobalMembersPath3DForm.DIMPOINTS; ir++)
                                    m_pointPairs[bufferIndex, ir, joint + 7] = System.Convert.ToSingle(jointPower[joint] * m_NegativePowerRatios[joint]);
                            }
                        }
                        energy = energy + stepPower * moveTime / stepCount;
                        // Column 13 holds the step total over the same run of samples. At sample
                        // DIMPOINTS, the upper bound limits the fill to that single index.
                        for (ir = sample; ir < sample + step && ir <= GlobalMembersPath3DForm.DIMPOINTS; ir++)
                            m_pointPairs[bufferIndex, ir, 13] = System.Convert.ToSingle(stepPower);
                        sample += step;
                    }
                }
                else
                {
                    int sample = 0;
                    // Without m_Energy, the trace keeps the joint angles in columns 7 to 12, and
                    // only column 13 gets the per-step Cartesian power. That column includes
                    // negative values, which the score itself leaves out.
                    while (sample <= GlobalMembersPath3DForm.DIMPOINTS) //Power
                    {
                        if (!m_PTP || (spline.PointCount() >= 4 && (NormalizedPositions[sample] * m_ParameterLength < spline.AxisSplines()[0].Knots()[2] - spline.AxisSplines()[0].Knots()[1] - spline.SmoothingDistance()[2] || NormalizedPositions[sample] * m_ParameterLength > spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] - spline.AxisSplines()[0].Knots()[1] + spline.SmoothingDistance()[spline.PointCount() - 1])))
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
                            v = Velocities[sample] * m_ParameterLength / moveTime;
                            poseVelocity[0] = spline.AxisSplines()[0].FirstDerivative() * v;
                            poseVelocity[1] = spline.AxisSplines()[1].FirstDerivative() * v;
                            poseVelocity[2] = spline.AxisSplines()[2].FirstDerivative() * v;
                            poseVelocity[3] = spline1D_ROT_X.FirstDerivative() * v;
                            poseVelocity[4] = spline1D_ROT_Y.FirstDerivative() * v;
                            poseVelocity[5] = spline1D_ROT_Z.FirstDerivative() * v;
                            v = Velocities[sample] * m_ParameterLength / moveTime;
                            v *= v;
                            poseAcceleration[0] = 1.0 * spline.AxisSplines()[0].SecondDerivative() * v;
                            poseAcceleration[1] = 1.0 * spline.AxisSplines()[1].SecondDerivative() * v;
                            poseAcceleration[2] = 1.0 * spline.AxisSplines()[2].SecondDerivative() * v;
                            poseAcceleration[3] = 1.0 * spline1D_ROT_X.SecondDerivative() * v;
                            poseAcceleration[4] = 1.0 * spline1D_ROT_Y.SecondDerivative() * v;
                            poseAcceleration[5] = 1.0 * spline1D_ROT_Z.SecondDerivative() * v;
                            v = AccelerationProfile[sample] * m_ParameterLength / (moveTime * moveTime);
                            poseAcceleration[0] = poseAcceleration[0] + spline.AxisSplines()[0].FirstDerivative() * v;
                            poseAcceleration[1] = poseAcceleration[1] + spline.AxisSplines()[1].FirstDerivative() * v;
                            poseAcceleration[2] = poseAcceleration[2] + spline.AxisSplines()[2].FirstDerivative() * v;
                            poseAcceleration[3] = poseAcceleration[3] + spline1D_ROT_X.FirstDerivative() * v;
                            poseAcceleration[4] = poseAcceleration[4] + spline1D_ROT_Y.FirstDerivative() * v;
                            poseAcceleration[5] = poseAcceleration[5] + spline1D_ROT_Z.FirstDerivative() * v;
                        }
                        else
                        {
                            v = Velocities[sample] * m_ParameterLength / moveTime;
                            for (i = 0; i < 6; i++)
                            {
                                spline_q[i].Evaluate(NormalizedPositions[sample] * m_ParameterLength);
                                joints[i] = spline_q[i].Value();
                                jointVelocity[i] = spline_q[i].FirstDerivative() * v;
                            }
                            v = Velocities[sample] * m_ParameterLength / moveTime;
                            v *= v;
                            for (i = 0; i < 6; i++)
                                jointAcceleration[i] = spline_q[i].SecondDerivative() * v;
                            v = AccelerationProfile[sample] * m_ParameterLength / (moveTime * moveTime);
                            for (i = 0; i < 6; i++)
                                jointAcceleration[i] = jointAcceleration[i] + spline_q[i].FirstDerivative() * v;
                            robot.kine(joints, jointVelocity, jointAcceleration, ref pose, ref poseVelocity, ref poseAcceleration);
                        }
                        stepPower = 0.0;
                        // The energy is directly calculated by moving along the trajectory. This approach leads to smoother paths but also allows u-turn onto the trajectory, so in such poins it might happen that joint torques can be harnessed for energy regeneration tus making the total energy smaller 
                        poseAcceleration[2] = poseAcceleration[2] + 9.81;
                        for (i = 0; i < dof; i++)
                        {
                            v = poseAcceleration[i] * poseVelocity[i];
                            stepPower = stepPower + v;
                        }
                        if (stepPower > 0.0)
                            pathEnergy = pathEnergy + stepPower * moveTime / stepCount;
                        for (ir = sample; ir < sample + step && ir <= GlobalMembersPath3DForm.DIMPOINTS; ir++)
                            m_pointPairs[bufferIndex, ir, 13] = System.Convert.ToSingle(stepPower);
                        sample += step;
                    }
                } // If m_Energy 
                // The fill index is updated only after the whole trace has been written, so it
                // names the slot just completed.
                m_DataBufferFillIndex = bufferIndex;
            }
            // evaluationCount counts every call that gets this far. The progress text is refreshed
            // on every tenth call and shows bestCost, the count and this candidate's cost.
            evaluationCount++;
            if (evaluationCount % 10 == 0)
            {
                // The message prefix depends on the mode, and m_Energy takes precedence over
                // m_PTP.
                if (m_Energy)
                {
                    SetText(StringTable.StringEntry091() + bestCost.ToString() + StringTable.StringEntry092() + evaluationCount.ToString() + StringTable.StringEntry102() + cost.ToString() + StringTable.StringEntry103());
                }
                else if( m_PTP ) {
                    SetText(StringTable.StringEntry093() + bestCost.ToString() + StringTable.StringEntry092() + evaluationCount.ToString() + StringTable.StringEntry102() + cost.ToString() + StringTable.StringEntry103());
                } else {
                    SetText(StringTable.StringEntry094() + bestCost.ToString() + StringTable.StringEntry095() + evaluationCount.ToString() + StringTable.StringEntry102() + cost.ToString());
                }
            }

            // In manual mode, IOptimization.StopRequest is set to 1 after every evaluation.
            if (m_OptimizationStatus == OptimizationStatus.Manual)
                IOptimization.StopRequest = 1;
            

            // This is the same value compared with bestCost above, so a candidate rejected by
            // spline.Calculate() also returns double.MaxValue here.
            return cost;
        }

    }
}
