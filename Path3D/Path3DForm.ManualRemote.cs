/*
 * Turns the waypoint grid into a sampled robot motion and a single cost figure shown as text.
 * ButtonManualRemote first reads positions, rotations, smoothing distances, ranges and lead
 * offsets from the grid into the shared Cartesian spline, three rotation splines and the six
 * spline_q joint splines. It solves inverse kinematics at each waypoint and at the ends of the
 * smoothing zones. It then samples either the Cartesian or the joint curves into m_pointPairs for
 * plotting. The cost comes from one of three modes, picked by m_Energy and m_PTP. Each Calculate
 * must run after its knots, values and boundary conditions are set and before any Evaluate on that
 * spline.
 */
using System;
using System.Windows.Forms;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra;
using App.Text;

namespace Path3D
{
    public partial class Path3DForm : Form
    {
        /// <summary>
        /// Runs the whole manual computation in order on the UI thread. The grid is read, the
        /// splines are built and solved, the curves are sampled, and the cost text and result are
        /// shown. The early returns leave all spline fields untouched.
        /// </summary>
        public void ButtonManualRemote()
        {
            // When the first ramp cell equals -1, no path is computed. The grid's numbers and RGB
            // columns are only copied into s_Numbers and i_NumbersRGB and written back, and
            // m_MoveTime is set to -1.
            if (Convert.ToDouble(dataGridViewRamps[0, 0].Value) == -1)
            {
                // Resets the first twelve s_Numbers entries to the same table entry that the
                // licence checks below compare against.
                for (int i = 0; i < 12; i++)
                    s_Numbers[i] = StringTable.StringEntry044();
                // Each cell is copied inside its own try block, so a cell that is null or fails
                // conversion leaves the stored entry as it was and the other columns are still
                // read.
                for (int i = 0; i < dataGridViewBasePoints.Rows.Count; i++)
                {
                    try { s_Numbers[i] = dataGridViewBasePoints[0, i].Value.ToString(); }
                    catch { }
                    try { if (dataGridViewBasePoints[3, i].Value != null) i_NumbersRGB[i, 0] = Convert.ToInt16(dataGridViewBasePoints[3, i].Value); }
                    catch { }
                    try { if (dataGridViewBasePoints[4, i].Value != null) i_NumbersRGB[i, 1] = Convert.ToInt16(dataGridViewBasePoints[4, i].Value); }
                    catch { }
                    try { if (dataGridViewBasePoints[5, i].Value != null) i_NumbersRGB[i, 2] = Convert.ToInt16(dataGridViewBasePoints[5, i].Value); }
                    catch { }
                    try { if (dataGridViewBasePoints[6, i].Value != null) i_NumbersRGB[i, 3] = Convert.ToInt16(dataGridViewBasePoints[6, i].Value); }
                    catch { }
                }
                // Writes the RGB values back into grid columns 3 to 6, but only for at most twelve
                // rows and never for the last grid row.
                for (int i = 0; i < Math.Min(12, dataGridViewBasePoints.Rows.Count - 1); i++)
                    for (int ii = 0; ii < 4; ii++)
                        dataGridViewBasePoints[3 + ii, i].Value = i_NumbersRGB[i, ii];
                m_MoveTime = -1;
                return;
            }
            // Both licence checks run before any state changes, so a failed check shows its
            // message and leaves the previous path and plots intact.
            if (spline1D_Y.LicenseKey() == StringTable.StringEntry044())
            {
                MessageBox.Show(StringTable.StringEntry270());
                return;
            }
            if (robot.LicenseKey == StringTable.StringEntry044())
            {
                MessageBox.Show(StringTable.StringEntry271());
                return;
            }
            // At least two grid rows are needed, because PointCount is Rows.Count - 1. Two rows
            // therefore give one waypoint.
            if (dataGridViewBasePoints.Rows.Count <= 1) return;
            // The category is set before SetDisplayMode, and the button enabling and disabling
            // further down branches on it.
            m_OptiCategory = OptimizationCategory.Robotic;
            SetDisplayMode();
            if (comboBoxSplineType.SelectedItem == (object)StringTable.StringEntry085()) m_PTP = true;
            else m_PTP = false;
            // The combo box index is offset by one, so index 0 selects movement type value 1.
            m_ActualMoveType = (SiMoPoly.MovementTypes)(comboBoxMoveType.SelectedIndex + 1);
            // Row 0 of the ramp grid supplies the move time in column 0 and the start and stop
            // ramps in columns 1 and 2.
            m_MoveTime = Convert.ToDouble(dataGridViewRamps[0, 0].Value);
            m_StartRamp = Convert.ToDouble(dataGridViewRamps[1, 0].Value);
            m_StopRamp = Convert.ToDouble(dataGridViewRamps[2, 0].Value);

            #region initialization of fundamental splines

            // Waypoints are stored 1-based: slot 1 is the first grid row and slot PointCount is the
            // last. The arrays allocated below are sized PointCount + 1 so that these indices fit.
            spline.PointCount(dataGridViewBasePoints.Rows.Count - 1);
            // The rotation splines use the same waypoint count as the Cartesian spline, so they
            // can share its knot parameters in the loop below.
            spline1D_ROT_X.PointCount(spline.PointCount());
            spline1D_ROT_Y.PointCount(spline.PointCount());
            spline1D_ROT_Z.PointCount(spline.PointCount());
            // With four or more waypoints the joint splines leave out the first and last waypoint,
            // so they have PointCount - 2 points. Their ends are set instead by the velocity and
            // acceleration boundary values computed after the Cartesian splines.
            if (spline.PointCount() >= 4)
                for (int i = 0; i < 6; i++) spline_q[i].PointCount(spline.PointCount() - 2);
            else
                for (int i = 0; i < 6; i++) spline_q[i].PointCount(spline.PointCount());
            // Two selections map to Linear, and one of them is the same entry that set m_PTP. A
            // PTP move therefore always uses a linear Cartesian spline, and any selection not
            // listed falls through to Quintic.
            if (comboBoxSplineType.SelectedItem == (object)StringTable.StringEntry107() || comboBoxSplineType.SelectedItem == (object)StringTable.StringEntry085()) spline.InterpolationType(SiMoPoly.SplineTypes.Linear);
            else if (comboBoxSplineType.SelectedItem == (object)StringTable.StringEntry197()) spline.InterpolationType(SiMoPoly.SplineTypes.Cubic);
            else if (comboBoxSplineType.SelectedItem == (object)StringTable.StringEntry198()) spline.InterpolationType(SiMoPoly.SplineTypes.Quartic);
            else spline.InterpolationType(SiMoPoly.SplineTypes.Quintic);
            createDynamicMove(true);
            // A quintic spline always forces the energy checkbox on, so m_Energy is true for every
            // quintic move.
            if (spline.InterpolationType() == SiMoPoly.SplineTypes.Quintic) checkBoxEnergy.Checked = true;
            m_Energy = checkBoxEnergy.Checked;
            // The rotation splines are always linear. Only their end slopes follow the Cartesian
            // type.
            spline1D_ROT_X.InterpolationType(SiMoPoly.SplineTypes.Linear);
            spline1D_ROT_Y.InterpolationType(SiMoPoly.SplineTypes.Linear);
            spline1D_ROT_Z.InterpolationType(SiMoPoly.SplineTypes.Linear);
            if (spline.InterpolationType() == SiMoPoly.SplineTypes.Cubic)
            {
                // In the cubic case both end slopes of each rotation spline are set to 1e+30; for
                // every other type they are set to zero.
                spline1D_ROT_X.StartDerivative(((1e+30)));
                spline1D_ROT_X.EndDerivative(((1e+30)));
                spline1D_ROT_Y.StartDerivative(((1e+30)));
                spline1D_ROT_Y.EndDerivative(((1e+30)));
                spline1D_ROT_Z.StartDerivative(((1e+30)));
                spline1D_ROT_Z.EndDerivative(((1e+30)));
            }
            else
            {
                spline1D_ROT_X.StartDerivative(0);
                spline1D_ROT_X.EndDerivative(0);
                spline1D_ROT_Y.StartDerivative(0);
                spline1D_ROT_Y.EndDerivative(0);
                spline1D_ROT_Z.StartDerivative(0);
                spline1D_ROT_Z.EndDerivative(0);
            }
            // The second derivatives at both ends are zero for all three rotation splines,
            // whatever the interpolation type.
            spline1D_ROT_X.StartSecondDerivative(0);
            spline1D_ROT_X.EndSecondDerivative(0);
            spline1D_ROT_Y.StartSecondDerivative(0);
            spline1D_ROT_Y.EndSecondDerivative(0);
            spline1D_ROT_Z.StartSecondDerivative(0);
            spline1D_ROT_Z.EndSecondDerivative(0);

            // Index 0 of these arrays is never filled by the loop below, which runs from 1 to
            // PointCount.
            m_RangePoint = new double[spline.PointCount() + 1];
            m_RangeOrientation = new double[spline.PointCount() + 1];
            // Each row of m_PTP_SmoothingDistance holds six per-axis values: column 0 copies the
            // main smoothing distance, and columns 1 to 5 come from the grid.
            m_PTP_SmoothingDistance = new double[spline.PointCount() + 1, 6];
            m_PTP_LeadOffset = new double[spline.PointCount() + 1, 6];
            int zeroSmoothingCount = 0;
            for (int i = 1; i <= spline.PointCount(); i++)
            {
                for (int ii = 0; ii < spline.AxisCount(); ii++)
                {
                    // Grid columns 0 to AxisCount-1 hold the position values of each waypoint.
                    // Column 6 holds the main smoothing distance, and columns 15 to 19 hold the
                    // smoothing distances for axes 1 to 5.
                    spline.AxisSplines()[ii].Values()[i] = Convert.ToDouble(dataGridViewBasePoints[ii, i - 1].Value);
                }
                spline.SmoothingDistance()[i] = Convert.ToDouble(dataGridViewBasePoints[6, i - 1].Value);
                m_PTP_SmoothingDistance[i, 0] = spline.SmoothingDistance()[i];
                for (int ii = 1; ii < 6; ii++)
                {
                    m_PTP_SmoothingDistance[i, ii] = Convert.ToDouble(dataGridViewBasePoints[14 + ii, i - 1].Value);
                }
                // zeroSmoothingCount counts waypoints with zero smoothing. When every waypoint has zero
                // smoothing, the joint splines switch to PSPL below.
                if (spline.SmoothingDistance()[i] == 0) zeroSmoothingCount++;
                // Columns 7 and 8 give the point and orientation ranges. Columns 9 to 14 give one
                // lead offset for each of the six axes.
                m_RangePoint[i] = Convert.ToDouble(dataGridViewBasePoints[7, i - 1].Value);
                m_RangeOrientation[i] = Convert.ToDouble(dataGridViewBasePoints[8, i - 1].Value);
                for (int ii = 0; ii < 6; ii++)
                    m_PTP_LeadOffset[i, ii] = Convert.ToDouble(dataGridViewBasePoints[9 + ii, i - 1].Value);
            }
            // Example: five waypoints that all have smoothing 0 make every joint spline Cubic,
            // while a single nonzero smoothing makes all six Linear. This choice later decides how
            // the joint boundaries are set and which smoothing the rotation splines get.
            if (zeroSmoothingCount == spline.PointCount())
                for (int i = 0; i < 6; i++) spline_q[i].InterpolationType(SiMoPoly.SplineTypes.Cubic);
            else
                for (int i = 0; i < 6; i++) spline_q[i].InterpolationType(SiMoPoly.SplineTypes.Linear);

            // Row 0 of the tangent grid gives the start tangent and row 1 the end tangent, one
            // column per Cartesian axis.
            for (int ii = 0; ii < spline.AxisCount(); ii++)
            {
                spline.StartTangent()[ii] = Convert.ToDouble(dataGridViewTangents[ii, 0].Value);
                spline.EndTangent()[ii] = Convert.ToDouble(dataGridViewTangents[ii, 1].Value);
            }
            // In linear mode the start tangent is subtracted from every waypoint. Example: an X
            // value of 105 with a start tangent of 5 is stored as 100, and the sampled and
            // kinematic poses use the shifted values.
            if (spline.InterpolationType() == SiMoPoly.SplineTypes.Linear)
            {
                for (int i = 1; i <= spline.PointCount(); i++)
                {
                    for (int ii = 0; ii < spline.AxisCount(); ii++)
                    {
                        spline.AxisSplines()[ii].Values()[i] -= spline.StartTangent()[ii];
                    }
                }
            }
            // This first Calculate fills the Knots() parameter values, which the loop below copies
            // and shifts.
            spline.Calculate();
            #endregion initialization of fundamental splines
            #region definition of PTP items
            // The six-element vectors are reused for every kinematics call below. Pose elements 0
            // to 2 are the Cartesian positions and elements 3 to 5 the three rotation values.
            DenseVector pose = new DenseVector(6);
            DenseVector poseVelocity = new DenseVector(6);
            DenseVector poseAcceleration = new DenseVector(6);
            DenseVector joints = new DenseVector(6);
            DenseVector jointVelocity = new DenseVector(6);
            DenseVector jointAcceleration = new DenseVector(6);
            DenseVector power = new DenseVector(6);
            // joints is the starting guess for the first inverse kinematics call. Each later call is
            // seeded with the previous solution through robot.q, so the branch chosen depends on
            // the order in which waypoints are processed.
            joints[1] = Math.PI / 2;
            double moveTime;
            int knot;
            // Each waypoint gets its knots, values and smoothing for the Cartesian and rotation
            // splines. Interior waypoints also get an inverse-kinematics solution stored as a
            // joint-spline knot.
            for (int i = 1; i <= spline.PointCount(); i++)
            {
                #region calculation of basic function samples for all three curves and additional rotation axis interpolation points
                // The rotation splines share the parameter of AxisSplines()[0], taken before its lead
                // offset is added. Each one then gets its own offset from columns 3 to 5.
                spline1D_ROT_X.Knots()[i] = spline.AxisSplines()[0].Knots()[i];
                spline1D_ROT_Y.Knots()[i] = spline1D_ROT_X.Knots()[i];
                spline1D_ROT_Z.Knots()[i] = spline1D_ROT_X.Knots()[i];
                for (int ii = 0; ii < 3; ii++)
                {
                    // The lead offset is added to the X, Y and Z knots only after the rotation
                    // splines have copied the unshifted X knot. Each Cartesian axis also gets its
                    // own smoothing distance.
                    spline.AxisSplines()[ii].Knots()[i] += m_PTP_LeadOffset[i, ii];
                    spline.AxisSplines()[ii].SmoothingDistance()[i] = m_PTP_SmoothingDistance[i, ii];
                }
                spline1D_ROT_X.Knots()[i] += m_PTP_LeadOffset[i, 3];
                spline1D_ROT_Y.Knots()[i] += m_PTP_LeadOffset[i, 4];
                spline1D_ROT_Z.Knots()[i] += m_PTP_LeadOffset[i, 5];
                // The rotation values are read from grid columns 3 to 5 of the same row.
                spline1D_ROT_X.Values()[i] = Convert.ToDouble(dataGridViewBasePoints[3, i - 1].Value);
                spline1D_ROT_Y.Values()[i] = Convert.ToDouble(dataGridViewBasePoints[4, i - 1].Value);
                spline1D_ROT_Z.Values()[i] = Convert.ToDouble(dataGridViewBasePoints[5, i - 1].Value);
                // Per-axis rotation smoothing is used in linear mode, or in PTP mode with cubic
                // joint splines. Otherwise all three rotation splines share the main smoothing,
                // and interior waypoints get at least 1. Example: 0.4 stays 0.4 at the first and
                // last waypoint and becomes 1 elsewhere.
                if (spline.InterpolationType() == SiMoPoly.SplineTypes.Linear
                    || (m_PTP
                    && spline_q[0].InterpolationType() == SiMoPoly.SplineTypes.Cubic))
                {
                    spline1D_ROT_X.SmoothingDistance()[i] = m_PTP_SmoothingDistance[i, 3];
                    spline1D_ROT_Y.SmoothingDistance()[i] = m_PTP_SmoothingDistance[i, 4];
                    spline1D_ROT_Z.SmoothingDistance()[i] = m_PTP_SmoothingDistance[i, 5];
                }
                else
                {
                    if (i == 1 || i == spline.PointCount())
                        spline1D_ROT_X.SmoothingDistance()[i] = spline.SmoothingDistance()[i];
                    else
                        spline1D_ROT_X.SmoothingDistance()[i] = Math.Max(spline.SmoothingDistance()[i], 1);
                    spline1D_ROT_Y.SmoothingDistance()[i] = spline1D_ROT_X.SmoothingDistance()[i];
                    spline1D_ROT_Z.SmoothingDistance()[i] = spline1D_ROT_X.SmoothingDistance()[i];
                }
                knot = i;
                // With four or more waypoints the first and last waypoints are skipped for the
                // joint splines, and knot moves down by one. For example, with PointCount = 6,
                // waypoints 2 to 5 fill joint slots 1 to 4.
                if (spline.PointCount() >= 4)
                {
                    if (i == 1) continue;
                    if (i == spline.PointCount()) break;
                    knot = i - 1;
                }
                // The pose comes from the stored waypoint values, which in linear mode already
                // have the start tangent subtracted.
                pose[0] = spline.AxisSplines()[0].Values()[i];
                pose[1] = spline.AxisSplines()[1].Values()[i];
                pose[2] = spline.AxisSplines()[2].Values()[i];
                pose[3] = spline1D_ROT_X.Values()[i];
                pose[4] = spline1D_ROT_Y.Values()[i];
                pose[5] = spline1D_ROT_Z.Values()[i];
                robot.q = joints;
                joints = robot.inv_kine(pose);
                for (int iii = 0; iii < 6; iii++)
                {
                    // Removing the X lead offset recovers the unshifted parameter, and then this
                    // axis's own offset is added. Example: X knot 12 that already includes an X
                    // offset of 2, with a joint offset of 1, gives a joint knot of 12 - 2 + 1 =
                    // 11.
                    spline_q[iii].Knots()[knot] = spline.AxisSplines()[0].Knots()[i] - m_PTP_LeadOffset[i, 0] + m_PTP_LeadOffset[i, iii];
                    spline_q[iii].Values()[knot] = joints[iii];
                    spline_q[iii].SmoothingDistance()[knot] = m_PTP_SmoothingDistance[i, iii];
                    // The grade is SelectedIndex * 2 + 1, so only odd enum values are reached:
                    // index 0 gives 1, index 1 gives 3, and index 2 gives 5.
                    spline_q[iii].Blends()[knot].Grade((SiMoPoly.PolyGrades)(comboBoxSmoothGrade.SelectedIndex * 2 + 1));
                    // Only the Septic, Nonic and Undecic grades turn on peak constraint. All lower
                    // grades turn it off again, so no earlier setting on a reused blend carries
                    // over.
                    if (spline_q[iii].Blends()[knot].Grade() == SiMoPoly.PolyGrades.Septic
                        || spline_q[iii].Blends()[knot].Grade() == SiMoPoly.PolyGrades.Nonic
                        || spline_q[iii].Blends()[knot].Grade() == SiMoPoly.PolyGrades.Undecic
                        ) spline_q[iii].Blends()[knot].ConstrainPeak(true);
                    else
                        spline_q[iii].Blends()[knot].ConstrainPeak(false);
                }

                #endregion calculation of basic function samples for all three curves and additional rotation axis interpolation points
            }
            // The Cartesian and rotation splines are solved again, because their knots moved after
            // the first Calculate. They must be solved before the Evaluate calls below read them.
            for (int iii = 0; iii < 3; iii++)
                spline.AxisSplines()[iii].Calculate();
            spline1D_ROT_X.Calculate();
            spline1D_ROT_Y.Calculate();
            spline1D_ROT_Z.Calculate();
            if (spline.PointCount() >= 4)
            {
                // The seed is the joint solution at the first joint knot. The pose and derivatives
                // are taken where smoothing around waypoint 2 begins.
                for (int i = 0; i < 6; i++) joints[i] = spline_q[i].Values()[1];
                // Every evaluation point uses the X knot, which includes the X lead offset. The
                // rotation splines are evaluated at that same parameter.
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
                robot.q = joints;
                // poseAcceleration is still all zeros here, so only joints and jointVelocity come from the Cartesian state. The
                // acceleration result is passed on as the start acceleration.
                robot.inv_kine(pose, poseVelocity, poseAcceleration, ref joints, ref jointVelocity, ref jointAcceleration);
                for (int i = 0; i < 6; i++)
                {
                    // A cubic joint spline only takes a start slope. A linear one gets an extra
                    // knot 0, placed one smoothing distance before knot 1, and its first blend
                    // gets the start velocity and acceleration with zero jerk. Example: knot 1 at
                    // 4 with smoothing 1 puts knot 0 at 3.
                    if (spline_q[i].InterpolationType() == SiMoPoly.SplineTypes.Cubic)
                    {
                        spline_q[i].StartDerivative(jointVelocity[i]);
                    }
                    else
                    {
                        spline_q[i].Knots()[0] = spline_q[i].Knots()[1] - spline_q[i].SmoothingDistance()[1];
                        spline_q[i].Values()[0] = joints[i];
                        spline_q[i].Blends()[1].StartVelocity(jointVelocity[i]);
                        spline_q[i].Blends()[1].StartAcceleration(jointAcceleration[i]);
                        spline_q[i].Blends()[1].StartJerk(0);
                    }
                }
                // The seed for the end condition is the last joint knot. The pose and derivatives
                // are taken where smoothing around waypoint PointCount-1 ends.
                for (int i = 0; i < 6; i++)
                {
                    joints[i] = spline_q[i].Values()[spline_q[i].PointCount()];
                }
                // The end state is taken at the X knot of waypoint PointCount - 1 plus that
                // waypoint's main smoothing distance.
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
                for (int i = 0; i < 6; i++)
                {
                    // Cubic joint splines take the end slope, and linear ones get the extra knot
                    // and end blend conditions set below.
                    if (spline_q[i].InterpolationType() == SiMoPoly.SplineTypes.Cubic)
                    {
                        spline_q[i].EndDerivative(jointVelocity[i]);
                    }
                    else
                    {
                        // This mirrors the start: an extra knot PointCount+1 is placed one smoothing
                        // distance after the last joint knot.
                        spline_q[i].Knots()[spline_q[i].PointCount() + 1] = spline_q[i].Knots()[spline_q[i].PointCount()] + spline_q[i].SmoothingDistance()[spline_q[i].PointCount()];
                        spline_q[i].Values()[spline_q[i].PointCount() + 1] = joints[i];
                        spline_q[i].Blends()[spline_q[i].PointCount()].EndVelocity(jointVelocity[i]);
                        spline_q[i].Blends()[spline_q[i].PointCount()].EndAcceleration(jointAcceleration[i]);
                        spline_q[i].Blends()[spline_q[i].PointCount()].EndJerk(0);
                    }
                }
            }
            else
            {
                // With fewer than four waypoints every joint spline keeps all waypoints. Both end
                // slopes and both second derivatives are set to zero, and no extra knots are
                // added.
                for (int i = 0; i < 6; i++)
                {
                    spline_q[i].StartDerivative(0);
                    spline_q[i].StartSecondDerivative(0);
                    spline_q[i].EndDerivative(0);
                    spline_q[i].EndSecondDerivative(0);
                }
            }
            #endregion definition of PTP items

            m_FixedRangeOrientation = Convert.ToDouble(textBoxDeltaOrientation.Text);
            // The category was set to Robotic, so only ButtonAction1 is disabled here, once every
            // entry has been read. The same buttons are enabled again at the end of the method.
            if (m_OptiCategory == OptimizationCategory.CAM)
                ButtonAction2.Enabled = false;
            if (m_OptiCategory == OptimizationCategory.Robotic)
                ButtonAction1.Enabled = false;
            // Buttons are disabled only from here on. An exception before the matching enable
            // calls at the end leaves them disabled.
            ButtonStartStop.Enabled = false;
            // profile generation of all three curves
            moveTime = m_MoveTime;
            // The parameter length is measured from waypoint 1 to waypoint PointCount. Samples use
            // NormalizedPositions[i] times this length, so they are measured from waypoint 1's
            // parameter.
            m_ParameterLength = spline.AxisSplines()[0].Knots()[spline.PointCount()] - spline.AxisSplines()[0].Knots()[1];
            // Only when the orientation field equals -2 are the interior joint smoothing distances
            // replaced by values computed from the change in slope at each knot.
            if (m_FixedRangeOrientation == -2)
            {
                for (int i = 1; i <= spline.PointCount(); i++)
                {
                    // This uses the same waypoint-to-joint-knot mapping as the loop above, so knot
                    // indexes the joint spline arrays.
                    knot = i;
                    if (spline.PointCount() >= 4)
                    {
                        if (i == 1) continue;
                        if (i == spline.PointCount()) break;
                        knot = i - 1;
                    }
                    // Only joint knots 3 to PointCount-3 are resized. Knots near the ends keep their
                    // grid values.
                    if (knot > 2 && knot < spline.PointCount() - 2)
                    {
                        for (int ii = 0; ii < 6; ii++)
                        {
                            // Example: with a parameter length of 100 and moveTime = 10, curvatureScale is
                            // 0.2 / 100 = 0.002. A slope change of 0.5 then gives 0.5 / 0.002 / 2
                            // = 125, and the floor on the next line is 0.1.
                            double curvatureScale = -0.1 * m_FixedRangeOrientation / (m_ParameterLength / moveTime * (m_ParameterLength / moveTime));
                            // The slope from knot - 1 to knot is compared with the slope from knot
                            // to knot + 1. Both neighbours exist because of the knot range check
                            // above.
                            spline_q[ii].SmoothingDistance()[knot] = Math.Abs((spline_q[ii].Values()[knot + 1] - spline_q[ii].Values()[knot]) / (spline_q[ii].Knots()[knot + 1] - spline_q[ii].Knots()[knot])
                                - (spline_q[ii].Values()[knot] - spline_q[ii].Values()[knot - 1]) / (spline_q[ii].Knots()[knot] - spline_q[ii].Knots()[knot - 1])) / curvatureScale / 2;
                            spline_q[ii].SmoothingDistance()[knot] = Math.Max(spline_q[ii].SmoothingDistance()[knot], 0.1);
                        }
                    }
                }
            }
            // Each joint spline is solved only after its values, boundary conditions and possibly
            // resized smoothing distances are all set.
            for (int i = 0; i < 6; i++)
            {
                spline_q[i].Calculate();
            }
            // The loop runs up to and including DIMPOINTS, so DIMPOINTS + 1 samples are filled.
            // Each sample position is NormalizedPositions[i] times the parameter length.
            for (int i = 0; i <= GlobalMembersPath3DForm.DIMPOINTS; i++)
            {
                // The Cartesian splines are sampled when m_PTP is off, or when the sample lies
                // before smoothing at waypoint 2 begins or after smoothing at waypoint PointCount
                // - 1 ends. All other samples come from the joint splines. Example: knots 0 and 5
                // with smoothing 1 at waypoint 2 send samples below 4 to Cartesian.
                if (!m_PTP || (spline.PointCount() >= 4 && (NormalizedPositions[i] * m_ParameterLength < spline.AxisSplines()[0].Knots()[2] - spline.AxisSplines()[0].Knots()[1] - spline.SmoothingDistance()[2] || NormalizedPositions[i] * m_ParameterLength > spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] - spline.AxisSplines()[0].Knots()[1] + spline.SmoothingDistance()[spline.PointCount() - 1])))
                {
                    for (int ii = 0; ii < 3; ii++)
                    {
                        spline.AxisSplines()[ii].Evaluate(NormalizedPositions[i] * m_ParameterLength);
                    }
                    // Channels 0 and 1 both receive the X value. Channels 2 and 3 get Y and Z, and
                    // channels 4 to 6 get the three rotations.
                    m_pointPairs[0, i, 0] = Convert.ToSingle(spline.AxisSplines()[0].Value());
                    m_pointPairs[0, i, 1] = Convert.ToSingle(spline.AxisSplines()[0].Value());
                    m_pointPairs[0, i, 2] = Convert.ToSingle(spline.AxisSplines()[1].Value());
                    m_pointPairs[0, i, 3] = Convert.ToSingle(spline.AxisSplines()[2].Value());

                    spline1D_ROT_X.Evaluate(NormalizedPositions[i] * m_ParameterLength);
                    m_pointPairs[0, i, 4] = Convert.ToSingle(spline1D_ROT_X.Value());
                    spline1D_ROT_Y.Evaluate(NormalizedPositions[i] * m_ParameterLength);
                    m_pointPairs[0, i, 5] = Convert.ToSingle(spline1D_ROT_Y.Value());
                    spline1D_ROT_Z.Evaluate(NormalizedPositions[i] * m_ParameterLength);
                    m_pointPairs[0, i, 6] = Convert.ToSingle(spline1D_ROT_Z.Value());
                    pose[0] = spline.AxisSplines()[0].Value();
                    pose[1] = spline.AxisSplines()[1].Value();
                    pose[2] = spline.AxisSplines()[2].Value();
                    pose[3] = spline1D_ROT_X.Value();
                    pose[4] = spline1D_ROT_Y.Value();
                    pose[5] = spline1D_ROT_Z.Value();
                    joints = robot.inv_kine(pose);
                    // In the Cartesian branch the joint channels 7 to 12 are set to zero.
                    for (int ii = 0; ii < 6; ii++)
                        m_pointPairs[0, i, ii + 7] = 0f;
                }
                else
                {
                    for (int ii = 0; ii < 6; ii++)
                    {
                        spline_q[ii].Evaluate(NormalizedPositions[i] * m_ParameterLength);
                        joints[ii] = spline_q[ii].Value();
                    }
                    // In the joint branch the pose is rebuilt by forward kinematics. Channels 7 to
                    // 12 then hold the six joint values.
                    pose = robot.kine(joints);
                    m_pointPairs[0, i, 0] = Convert.ToSingle(pose[0]);
                    m_pointPairs[0, i, 1] = Convert.ToSingle(pose[0]);
                    m_pointPairs[0, i, 2] = Convert.ToSingle(pose[1]);
                    m_pointPairs[0, i, 3] = Convert.ToSingle(pose[2]);
                    m_pointPairs[0, i, 4] = Convert.ToSingle(pose[3]);
                    m_pointPairs[0, i, 5] = Convert.ToSingle(pose[4]);
                    m_pointPairs[0, i, 6] = Convert.ToSingle(pose[5]);
                    for (int ii = 0; ii < 6; ii++)
                        m_pointPairs[0, i, ii + 7] = Convert.ToSingle(joints[ii]);
                }
                // Channel 13 is cleared here. The energy loops below fill it with the power of
                // each step, while the curvature-cost mode leaves it at zero.
                m_pointPairs[0, i, 13] = 0f;
            }
            // Every tenth sample is evaluated, giving 400 intervals of duration moveTime / 400. Each
            // result is copied into the next ten samples, up to index 4000, so the plotted arrays
            // stay fully filled.
            int step = 10, stepCount = GlobalMembersPath3DForm.DIMPOINTS / step;
            // F is reused as a scratch factor: first the velocity scale, then its square, then the
            // acceleration-profile scale.
            double energy = 0, stepPower = 0, pathPower = 0, F = 0;
            // The joint guess is reset to the same start as before the waypoint loop, zero except
            // element 1 = π/2, and is assigned before the first kinematics call of the sampling
            // pass.
            joints.Clear();
            joints[1] = 1.570796326794895;
            robot.q = joints;
            // Environment.TickCount counts milliseconds, so the difference shown later is the
            // elapsed time of the power loop.
            int startTicks = System.Environment.TickCount;
            // m_Energy selects the joint power model. PTP without m_Energy selects the Cartesian
            // path-power model. Neither selects the curvature cost further down.
            if (m_Energy || m_PTP )
            {
                if (m_Energy)
                {
                    for (int i = 0; i <= GlobalMembersPath3DForm.DIMPOINTS; i += step) // calculate position and power values for ROBOTs physical speed
                    {
                        // This uses the same Cartesian-or-joint test as the plotting loop, so
                        // power samples follow the same curve that was plotted.
                        if (!m_PTP || (spline.PointCount() >= 4 && (NormalizedPositions[i] * m_ParameterLength < spline.AxisSplines()[0].Knots()[2] - spline.AxisSplines()[0].Knots()[1] - spline.SmoothingDistance()[2] || NormalizedPositions[i] * m_ParameterLength > spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] - spline.AxisSplines()[0].Knots()[1] + spline.SmoothingDistance()[spline.PointCount() - 1])))
                        {
                            for (int ii = 0; ii < 3; ii++)
                            {
                                spline.AxisSplines()[ii].Evaluate(NormalizedPositions[i] * m_ParameterLength);
                                pose[ii] = spline.AxisSplines()[ii].Value();
                            }
                            spline1D_ROT_X.Evaluate(NormalizedPositions[i] * m_ParameterLength);
                            pose[3] = spline1D_ROT_X.Value();
                            spline1D_ROT_Y.Evaluate(NormalizedPositions[i] * m_ParameterLength);
                            pose[4] = spline1D_ROT_Y.Value();
                            spline1D_ROT_Z.Evaluate(NormalizedPositions[i] * m_ParameterLength);
                            pose[5] = spline1D_ROT_Z.Value();
                            // Chain rule from the path parameter to time. Velocity is the
                            // derivative times Velocities[i]·L/moveTime. Acceleration is the second
                            // derivative times that factor squared, plus the first derivative
                            // times AccelerationProfile[i]·L/moveTime².
                            F = Velocities[i] * m_ParameterLength / moveTime;
                            for (int ii = 0; ii < 3; ii++)
                                poseVelocity[ii] = spline.AxisSplines()[ii].FirstDerivative() * F;
                            poseVelocity[3] = spline1D_ROT_X.FirstDerivative() * F;
                            poseVelocity[4] = spline1D_ROT_Y.FirstDerivative() * F;
                            poseVelocity[5] = spline1D_ROT_Z.FirstDerivative() * F;
                            F = Velocities[i] * m_ParameterLength / moveTime;
                            F *= F;
                            for (int ii = 0; ii < 3; ii++)
                                poseAcceleration[ii] = spline.AxisSplines()[ii].SecondDerivative() * F;
                            poseAcceleration[3] = spline1D_ROT_X.SecondDerivative() * F;
                            poseAcceleration[4] = spline1D_ROT_Y.SecondDerivative() * F;
                            poseAcceleration[5] = spline1D_ROT_Z.SecondDerivative() * F;
                            F = AccelerationProfile[i] * m_ParameterLength / (moveTime * moveTime);
                            for (int ii = 0; ii < 3; ii++)
                                poseAcceleration[ii] += spline.AxisSplines()[ii].FirstDerivative() * F;
                            poseAcceleration[3] += spline1D_ROT_X.FirstDerivative() * F;
                            poseAcceleration[4] += spline1D_ROT_Y.FirstDerivative() * F;
                            poseAcceleration[5] += spline1D_ROT_Z.FirstDerivative() * F;
                            // Inverse kinematics turns the Cartesian pose, velocity and
                            // acceleration into the joint state, which robot.power then reads.
                            robot.inv_kine(pose, poseVelocity, poseAcceleration, ref joints, ref jointVelocity, ref jointAcceleration);
                        }
                        else
                        {
                            // In the joint branch the chain rule is applied directly to the joint
                            // splines, and no inverse kinematics is needed.
                            F = Velocities[i] * m_ParameterLength / moveTime;
                            for (int ii = 0; ii < 6; ii++)
                            {
                                spline_q[ii].Evaluate(NormalizedPositions[i] * m_ParameterLength);
                                joints[ii] = spline_q[ii].Value();
                                jointVelocity[ii] = spline_q[ii].FirstDerivative() * F;
                            }
                            F *= F;
                            for (int ii = 0; ii < 6; ii++)
                                jointAcceleration[ii] = spline_q[ii].SecondDerivative() * F;
                            F = AccelerationProfile[i] * m_ParameterLength / (moveTime * moveTime);
                            for (int ii = 0; ii < 6; ii++)
                                jointAcceleration[ii] += spline_q[ii].FirstDerivative() * F;
                        }
                        // power holds one value per joint, and only the first dof of them are
                        // summed below.
                        power = robot.power(joints, jointVelocity, jointAcceleration);
                        stepPower = 0;
                        for (int ii = 0; ii < dof; ii++)
                        {
                            // Positive joint power counts in full, and negative power is scaled by
                            // that joint's ratio. Example: -20 with a ratio of 0.3 adds -6. The
                            // counted value fills channels 7 + ii for samples i to i + step - 1,
                            // stopping at DIMPOINTS.
                            if (power[ii] > 0)
                            {
                                stepPower += power[ii];
                                for (int fill = i; (fill < i + step) && (fill <= GlobalMembersPath3DForm.DIMPOINTS); fill++)
                                {
                                    m_pointPairs[0, fill, ii + 7] =
                                        Convert.ToSingle(power[ii]);
                                }
                            }
                            else
                            {
                                stepPower += power[ii] * m_NegativePowerRatios[ii];
                                for (int fill = i; (fill < i + step) && (fill <= GlobalMembersPath3DForm.DIMPOINTS); fill++)
                                {
                                    m_pointPairs[0, fill, ii + 7] =
                                        Convert.ToSingle(power[ii] * m_NegativePowerRatios[ii]);
                                }
                            }
                        }
                        // energy is a rectangle-rule sum. For example, moveTime = 2 with a constant stepPower of 50
                        // gives 400 · 50 · 2 / 400 = 100.
                        energy += stepPower * moveTime / stepCount;
                        for (int fill = i;
                            (fill < i + step) && (fill <= GlobalMembersPath3DForm.DIMPOINTS);
                            fill++)
                        {
                            // Channel 13 gets the summed step power for the same block of samples.
                            m_pointPairs[0, fill, 13] =
                                Convert.ToSingle(stepPower);
                        }
                    }
                    int endTicks = System.Environment.TickCount;
                    // The status text combines the elapsed milliseconds, the number of steps and
                    // the accumulated energy.
                    SetText((endTicks - startTicks).ToString() + StringTable.StringEntry277() + stepCount + StringTable.StringEntry278() +
                            energy.ToString() + StringTable.StringEntry103());
                }
                else
                {
                    // PTP without m_Energy: the Cartesian state of each sample is built and the
                    // path power is summed from it.
                    for (int i = 0; i <= GlobalMembersPath3DForm.DIMPOINTS; i += step) // calculate position and power values for ROBOTs physical speed
                    {
                        if (!m_PTP || (spline.PointCount() >= 4 && (NormalizedPositions[i] * m_ParameterLength < spline.AxisSplines()[0].Knots()[2] - spline.AxisSplines()[0].Knots()[1] - spline.SmoothingDistance()[2] || NormalizedPositions[i] * m_ParameterLength > spline.AxisSplines()[0].Knots()[spline.PointCount() - 1] - spline.AxisSplines()[0].Knots()[1] + spline.SmoothingDistance()[spline.PointCount() - 1])))
                        {
                            for (int ii = 0; ii < 3; ii++)
                            {
                                spline.AxisSplines()[ii].Evaluate(NormalizedPositions[i] * m_ParameterLength);
                                pose[ii] = spline.AxisSplines()[ii].Value();
                            }
                            spline1D_ROT_X.Evaluate(NormalizedPositions[i] * m_ParameterLength);
                            pose[3] = spline1D_ROT_X.Value();
                            spline1D_ROT_Y.Evaluate(NormalizedPositions[i] * m_ParameterLength);
                            pose[4] = spline1D_ROT_Y.Value();
                            spline1D_ROT_Z.Evaluate(NormalizedPositions[i] * m_ParameterLength);
                            pose[5] = spline1D_ROT_Z.Value();
                            F = Velocities[i] * m_ParameterLength / moveTime;
                            for (int ii = 0; ii < 3; ii++)
                                poseVelocity[ii] = spline.AxisSplines()[ii].FirstDerivative() * F;
                            poseVelocity[3] = spline1D_ROT_X.FirstDerivative() * F;
                            poseVelocity[4] = spline1D_ROT_Y.FirstDerivative() * F;
                            poseVelocity[5] = spline1D_ROT_Z.FirstDerivative() * F;
                            F = Velocities[i] * m_ParameterLength / moveTime;
                            F *= F;
                            for (int ii = 0; ii < 3; ii++)
                                poseAcceleration[ii] = spline.AxisSplines()[ii].SecondDerivative() * F;
                            poseAcceleration[3] = spline1D_ROT_X.SecondDerivative() * F;
                            poseAcceleration[4] = spline1D_ROT_Y.SecondDerivative() * F;
                            poseAcceleration[5] = spline1D_ROT_Z.SecondDerivative() * F;
                            F = AccelerationProfile[i] * m_ParameterLength / (moveTime * moveTime);
                            for (int ii = 0; ii < 3; ii++)
                                poseAcceleration[ii] += spline.AxisSplines()[ii].FirstDerivative() * F;
                            poseAcceleration[3] += spline1D_ROT_X.FirstDerivative() * F;
                            poseAcceleration[4] += spline1D_ROT_Y.FirstDerivative() * F;
                            poseAcceleration[5] += spline1D_ROT_Z.FirstDerivative() * F;
                        }
                        else
                        {
                            F = Velocities[i] * m_ParameterLength / moveTime;
                            for (int ii = 0; ii < 6; ii++)
                            {
                                spline_q[ii].Evaluate(NormalizedPositions[i] * m_ParameterLength);
                                joints[ii] = spline_q[ii].Value();
                                jointVelocity[ii] = spline_q[ii].FirstDerivative() * F;
                            }
                            F *= F;
                            for (int ii = 0; ii < 6; ii++)
                                jointAcceleration[ii] = spline_q[ii].SecondDerivative() * F;
                            F = AccelerationProfile[i] * m_ParameterLength / (moveTime * moveTime);
                            for (int ii = 0; ii < 6; ii++)
                                jointAcceleration[ii] += spline_q[ii].FirstDerivative() * F;
                            // In joint mode the Cartesian state is rebuilt by forward kinematics,
                            // so both branches end with pose, poseVelocity and poseAcceleration filled.
                            robot.kine(joints, jointVelocity, jointAcceleration, ref pose, ref poseVelocity, ref poseAcceleration);
                        }

                        // pathPower is reset for each step. Gravity is added to the Z acceleration
                        // once per step, before the per-axis products are formed.
                        pathPower = 0;
                        // Gravity is added to the Z acceleration before acceleration times
                        // velocity is summed. Only positive totals add to energy.
                        poseAcceleration[2] += 9.81; // gravity
                        for (int ii = 0; ii < dof; ii++)
                        {
                            // For each of the first dof axes the product of acceleration and
                            // velocity is formed. Example: acceleration 2 and velocity 3 give 6.
                            // Each product also fills that axis's plot channel.
                            F = poseAcceleration[ii] * poseVelocity[ii];
                            pathPower += F;
                            for (int fill = i; (fill < i + step) && (fill <= GlobalMembersPath3DForm.DIMPOINTS); fill++)
                            {
                                m_pointPairs[0, fill, ii + 7] = Convert.ToSingle(F);
                            }
                        }
                        // Example: pathPower 50 with moveTime 2 and stepCount 400 adds 0.25. A
                        // step whose total is zero or negative adds nothing.
                        if (pathPower > 0) energy += pathPower * moveTime / stepCount;
                        for (int fill = i; (fill < i + step) && (fill <= GlobalMembersPath3DForm.DIMPOINTS); fill++)
                        {
                            m_pointPairs[0, fill, 13] =
                                Convert.ToSingle(pathPower);
                        }
                    }
                    int endTicks = System.Environment.TickCount;
                    SetText((endTicks - startTicks).ToString() + StringTable.StringEntry277() + stepCount + StringTable.StringEntry279() +
                            energy.ToString());
                }
            }
            else
            {
                // A nonzero return from Calculate sets the cost to double.MaxValue instead of
                // evaluating extrema.
                if (spline.Calculate() == 0)
                {
                    spline.EvaluateExtrema();
                    energy = 0;
                    // The sum runs over segments 1 to PointCount - 1. Example: three waypoints
                    // whose max-minus-min curvature differences are 3 and 4 give 9 + 16 = 25, and
                    // the root taken next is 5.
                    for (int i = 1; i < spline.PointCount(); i++)
                    {
                        energy +=
                            Math.Pow(spline.MaxCurvatures()[i] -
                                     spline.MinCurvatures()[i], 2);
                    }
                    // The cost is the root of the summed squared differences from the best trigger
                    // costs, plus MaxCurvatures()[0] and the parameter length.
                    energy = Math.Sqrt(energy) + spline.MaxCurvatures()[0] + (spline.AxisSplines()[0].Knots()[spline.PointCount()] - spline.AxisSplines()[0].Knots()[1]);
                }
                else energy = double.MaxValue;
                SetText(
                    StringTable.StringEntry280() + energy.ToString());
            }
            // The status is set and the buttons disabled earlier are enabled again, and only after
            // the chosen mode has written its text.
            m_OptimizationStatus = OptimizationStatus.Manual;
            if (m_OptiCategory == OptimizationCategory.CAM)
                ButtonAction2.Enabled = true;
            if (m_OptiCategory == OptimizationCategory.Robotic)
                ButtonAction1.Enabled = true;
            ButtonStartStop.Enabled = true;
            ShowResult(StringTable.StringEntry098());
        }
    }
}
