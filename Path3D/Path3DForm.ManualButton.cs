/*
 * Turns the base points, ramps, tangents, lead offsets and smoothing widths entered in the grids
 * into a Cartesian position spline, three linear orientation splines and six joint splines, with
 * inverse kinematics linking the two spaces. It then samples the result at NormalizedPositions
 * into m_pointPairs for the charts: pose columns 0–6, joints 7–12, power 13, torques 14–19 and
 * joint velocities 20–25. In energy mode it adds robot dynamics and integrates power over
 * moveTime; in PTP-only mode it integrates a Cartesian power measure; otherwise it reports a
 * curvature figure. Several early returns run first: a move time of -1 restores colour cells,
 * guard checks show messages, and a set RobotCamFileName loads a file instead.
 */
using System;
using System.Windows.Forms;

using MathNet.Numerics.LinearAlgebra.Double;
using App.Text;
using SiMoPoly;

namespace Path3D
{
    public partial class Path3DForm : Form
    {
        /// <summary>
        /// This is the event handler for the Manual button.
        /// </summary>
        /// <param name="sender">a <see cref="System.Object" /> for the sender of this event.</param>
        /// <param name="e">a <see cref="System.EventArgs" /> object that contains the event data.</param>
        public void ButtonManual_Click(object sender, EventArgs e)
        {
            // Loop and scratch variables shared by every phase below; i, j and k are reused for
            // different index meanings in turn, so each loop resets them.
            int i;
            // Pose vectors hold three positions followed by the X, Y and Z rotations, in the order
            // they are filled from the axis splines and the three orientation splines.
            DenseVector pose;
            DenseVector poseVelocity;
            DenseVector poseAcceleration;
            DenseVector joints;
            // qd and qdd are joint velocities and accelerations; inv_kine and the joint-spline
            // branches fill them through ref or by direct assignment.
            DenseVector qd;
            DenseVector qdd;
            DenseVector jointPower;
            int j;
            int step;
            int stepCount;
            // moveTime copies m_MoveTime so the time scaling below uses the value read from the
            // ramps grid in this run.
            double moveTime;
            double energy;
            double factor;
            int startTicks;

            if (System.Convert.ToDouble(dataGridViewRamps[0, 0].Value) == -1.0)
            {
                // Twelve slots are filled first so that slots for rows the grid does not have keep
                // this string-table entry; s_Numbers must hold at least twelve entries.
                for (i = 0; i < 12; i++)
                {
                    s_Numbers[i] = StringTable.StringEntry044();
                }

                // Every row is visited, including the last one that the compute path leaves out.
                // Each cell is read in its own try block, so a failure on one cell skips just that
                // value; an index past the end of s_Numbers or i_NumbersRGB is also swallowed by
                // the catch.
                for (i = 0; i < dataGridViewBasePoints.Rows.Count; i++)
                {
                    try
                    {
                        // A null Value throws on ToString, which the catch absorbs, so that label
                        // keeps the entry written by the fill loop.
                        s_Numbers[i] = dataGridViewBasePoints[0, i].Value.ToString();
                    }
                    catch
                    {
                        // ignored
                    }

                    try
                    {
                        if (dataGridViewBasePoints[3, i].Value != null)
                        {
                            // Convert.ToInt16 throws on text that is not a number or is outside
                            // the short range; the catch then leaves the previously stored value
                            // in place.
                            i_NumbersRGB[i, 0] = System.Convert.ToInt16(dataGridViewBasePoints[3, i].Value);
                        }
                    }
                    catch
                    {
                        // ignored
                    }

                    try
                    {
                        if (dataGridViewBasePoints[4, i].Value != null)
                        {
                            i_NumbersRGB[i, 1] = System.Convert.ToInt16(dataGridViewBasePoints[4, i].Value);
                        }
                    }
                    catch
                    {
                        // ignored
                    }

                    try
                    {
                        if (dataGridViewBasePoints[5, i].Value != null)
                        {
                            i_NumbersRGB[i, 2] = System.Convert.ToInt16(dataGridViewBasePoints[5, i].Value);
                        }
                    }
                    catch
                    {
                        // ignored
                    }

                    try
                    {
                        if (dataGridViewBasePoints[6, i].Value != null)
                        {
                            i_NumbersRGB[i, 3] = System.Convert.ToInt16(dataGridViewBasePoints[6, i].Value);
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }

                // Writes the stored values back into columns 3–6 for at most twelve rows and stops
                // one row short of Rows.Count, so the final grid row is not touched. Example: with
                // 5 rows, rows 0–3 are rewritten; a cell that failed to parse above now shows the
                // older stored value.
                for (i = 0; i < System.Math.Min(12, dataGridViewBasePoints.Rows.Count - 1); i++)
                {
                    for (j = 0; j < 4; j++)
                    {
                        dataGridViewBasePoints[3 + j, i].Value = i_NumbersRGB[i, j];
                    }
                }

                // m_MoveTime is left at -1 on this path, so nothing reads a move time from the
                // ramps grid in this call.
                this.m_MoveTime = -1;
                return;
            }

            // Each of the three guards compares against the same string-table entry that the
            // colour-restore branch writes into s_Numbers; a match shows a message and stops
            // before any state is changed.
            if (spline1D_Y.v() == StringTable.StringEntry044())
            {
                MessageBox.Show(StringTable.StringEntry270());
                return;
            }

            if (this.robot.LicenseKey == StringTable.StringEntry044())
            {
                MessageBox.Show(StringTable.StringEntry271());
                return;
            }

            // When a file name other than that entry is stored, the handler loads it through
            // FileLoad2D and returns, so no trajectory is computed in the same click.
            if (this.RobotCamFileName != StringTable.StringEntry044())
            {
                this.FileLoad2D(this.RobotCamFileName);

                return;
            }

            // Computation happens only when the progress box is unchecked and the base grid has at
            // least two rows. The last row is not counted as a point, so two rows give one point;
            // otherwise the click does nothing.
            if ((!(this.checkBoxProgress.Checked)) && (dataGridViewBasePoints.Rows.Count > 1))
            {
                // The dirty flag is raised before any validation below, so a run that stops at a
                // license check still marks the data as changed.
                this.DirtyBit = true;

                // SetDisplayMode runs after the category is set, so the display reflects the
                // Robotic category before the move parameters are read.
                m_OptiCategory = OptimizationCategory.Robotic; // will be modified afterwards manually if necessary
                SetDisplayMode();

                // PTP mode is chosen by the same combo entry that also selects linear
                // interpolation for the Cartesian spline further down.
                if (comboBoxSplineType.SelectedItem == StringTable.StringEntry085())
                {
                    this.m_PTP = true;
                }
                else
                {
                    this.m_PTP = false;
                }

                // The move type is the combo index plus one, so index 0 maps to enum value 1; with
                // no selection the index is -1 and the cast gives 0.
                this.m_ActualMoveType =
                    (SiMoPoly.MovementTypes) System.Convert.ToInt32(comboBoxMoveType.SelectedIndex + 1);
                // Ramps row 0 holds move time, start ramp and stop ramp in columns 0, 1 and 2.
                this.m_MoveTime = System.Convert.ToDouble(dataGridViewRamps[0, 0].Value);
                this.m_StartRamp = System.Convert.ToDouble(dataGridViewRamps[1, 0].Value);
                this.m_StopRamp = System.Convert.ToDouble(dataGridViewRamps[2, 0].Value);

                //Bad License key found
                if ((this.m_ActualMoveType != SiMoPoly.MovementTypes.Cycloid) &&
                    (this.License.LicenseKey == StringTable.StringEntry044()))
                {
                    // Any move type other than Cycloid needs a license key different from this
                    // entry; without one the buttons are restored to their usable state and the
                    // handler returns before the splines are resized.
                    MessageBox.Show(StringTable.StringEntry275());

                    // CAM-300
                    if (m_OptiCategory == OptimizationCategory.CAM)
                    {
                        this.ButtonAction2.Enabled = true;
                    }
                    if (m_OptiCategory == OptimizationCategory.Robotic)
                    {
                        this.ButtonAction1.Enabled = true;
                    }
                    this.ButtonStartStop.Enabled = true;
                    this.ButtonStartStop.Text = StringTable.StringEntry098();
                    
                    return;
                }

                // The point count is the grid row count minus one, so the last grid row is never a
                // point; with 6 rows the path has 5 points. The three orientation splines are
                // sized to match because they share the same knots.
                this.spline.PointCount(dataGridViewBasePoints.Rows.Count - 1);
                this.spline1D_ROT_X.PointCount(this.spline.PointCount());
                this.spline1D_ROT_Y.PointCount(this.spline.PointCount());
                this.spline1D_ROT_Z.PointCount(this.spline.PointCount());

                // With four or more points the joint splines get two fewer points: the first and
                // last Cartesian points are skipped when joint points are built, and the joint
                // ends are later set from the blend edges around points 2 and count-1. Example: 6
                // Cartesian points give 4 joint points.
                if (this.spline.PointCount() >= 4)
                {
                    for (i = 0; i < 6; i++)
                        this.spline_q[i].PointCount(this.spline.PointCount() - 2);
                }
                else
                {
                    // Below four points each Cartesian point becomes one joint point, and the
                    // joint ends later get zero derivatives instead of kinematic boundary values.
                    for (i = 0; i < 6; i++)
                        this.spline_q[i].PointCount(this.spline.PointCount());
                }

                // Two combo entries map to Linear, two others to Cubic and Quartic, and anything
                // else, including no selection, falls through to Quintic.
                if ((comboBoxSplineType.SelectedItem == StringTable.StringEntry107()) ||
                    (comboBoxSplineType.SelectedItem == StringTable.StringEntry085()))
                {
                    this.spline.InterpolationType(SiMoPoly.SplineTypes.Linear);
                }
                else if (comboBoxSplineType.SelectedItem == StringTable.StringEntry197())
                {
                    this.spline.InterpolationType(SiMoPoly.SplineTypes.Cubic);
                }
                else if (comboBoxSplineType.SelectedItem == StringTable.StringEntry198())
                {
                    this.spline.InterpolationType(SiMoPoly.SplineTypes.Quartic);
                }
                else
                {
                    this.spline.InterpolationType(SiMoPoly.SplineTypes.Quintic);
                }

                // Quintic interpolation forces the energy box on, so m_Energy is true for every
                // quintic run whatever the user checked.
                if (this.spline.InterpolationType() == SiMoPoly.SplineTypes.Quintic)
                {
                    this.checkBoxEnergy.Checked = true;
                }

                this.m_Energy = this.checkBoxEnergy.Checked;

                // Orientation splines are linear in every case; only their end first derivatives
                // vary, 1e+30 when the position spline is cubic and 0.0 otherwise, while end
                // second derivatives are 0.0 in both cases.
                this.spline1D_ROT_X.InterpolationType(SiMoPoly.SplineTypes.Linear);
                this.spline1D_ROT_Y.InterpolationType(SiMoPoly.SplineTypes.Linear);
                this.spline1D_ROT_Z.InterpolationType(SiMoPoly.SplineTypes.Linear);
                if (this.spline.InterpolationType() == SiMoPoly.SplineTypes.Cubic)
                {
                    this.spline1D_ROT_X.StartDerivative(1e+30);
                    this.spline1D_ROT_X.EndDerivative(1e+30);
                    this.spline1D_ROT_Y.StartDerivative(1e+30);
                    this.spline1D_ROT_Y.EndDerivative(1e+30);
                    this.spline1D_ROT_Z.StartDerivative(1e+30);
                    this.spline1D_ROT_Z.EndDerivative(1e+30);
                }
                else
                {
                    this.spline1D_ROT_X.StartDerivative(0.0);
                    this.spline1D_ROT_X.EndDerivative(0.0);
                    this.spline1D_ROT_Y.StartDerivative(0.0);
                    this.spline1D_ROT_Y.EndDerivative(0.0);
                    this.spline1D_ROT_Z.StartDerivative(0.0);
                    this.spline1D_ROT_Z.EndDerivative(0.0);
                }

                this.spline1D_ROT_X.StartSecondDerivative(0.0);
                this.spline1D_ROT_X.EndSecondDerivative(0.0);
                this.spline1D_ROT_Y.StartSecondDerivative(0.0);
                this.spline1D_ROT_Y.EndSecondDerivative(0.0);
                this.spline1D_ROT_Z.StartSecondDerivative(0.0);
                this.spline1D_ROT_Z.EndSecondDerivative(0.0);

                // Arrays are sized count+1 because points are numbered from 1; index 0 is not
                // written here. The second dimension of six covers the three position axes
                // followed by the three rotations.
                this.m_RangePoint = new double[this.spline.PointCount() + 1];
                this.m_RangeOrientation = new double[this.spline.PointCount() + 1];
                this.m_PTP_SmoothingDistance = new double[this.spline.PointCount() + 1, 6];
                this.m_PTP_LeadOffset = new double[this.spline.PointCount() + 1, 6];
                // j counts points whose smoothing distance is zero; it decides below whether the
                // joint splines become cubic or linear.
                j = 0;

                // Point i is read from grid row i-1: position values from the first AxisCount()
                // columns, its smoothing distance from column 6, the other five smoothing widths
                // from columns 15–19, ranges from columns 7–8 and six lead offsets from columns
                // 9–14.
                for (i = 1; i <= this.spline.PointCount(); i++)
                {
                    for (int k = 0; k < this.spline.AxisCount(); k++)
                    {
                        // This writes into Values() at index i, so the axis arrays must already
                        // hold at least count+1 entries after the PointCount call above.
                        this.spline.AxisSplines()[k].Values()[i] = System.Convert.ToDouble(dataGridViewBasePoints[k, i - 1].Value);
                    }

                    // Column 6 is the smoothing distance here, while the colour-restore branch
                    // parses the same column, like columns 3–5, as a short value.
                    this.spline.SmoothingDistance()[i] = System.Convert.ToDouble(dataGridViewBasePoints[6, i - 1].Value);
                    // Index 0 of the per-axis smoothing widths is the point's own smoothing
                    // distance, so the first position axis and joint 0 share it.
                    this.m_PTP_SmoothingDistance[i, 0] = this.spline.SmoothingDistance()[i];

                    for (int k = 1; k < 6; k++)
                    {
                        // k starts at 1 because index 0 is already set; indices 1–5 come from
                        // columns 15–19.
                        this.m_PTP_SmoothingDistance[i, k] = System.Convert.ToDouble(dataGridViewBasePoints[14 + k, i - 1].Value);
                    }

                    // A positive smoothing distance, or quartic or quintic interpolation, also
                    // needs a license key. The check runs per point, so the return happens at the
                    // first point that needs it, after the earlier points have already been
                    // written into the splines.
                    if ((this.spline.SmoothingDistance()[i] > 0.0) || (this.spline.InterpolationType() == SiMoPoly.SplineTypes.Quartic) ||
                        (this.spline.InterpolationType() == SiMoPoly.SplineTypes.Quintic))
                    {
                        if (this.License.LicenseKey == StringTable.StringEntry044())
                        {
                            MessageBox.Show(StringTable.StringEntry275());

                            // CAM-300
                            if (m_OptiCategory == OptimizationCategory.CAM)
                            {
                                this.ButtonAction2.Enabled = true;
                            }
                            if (m_OptiCategory == OptimizationCategory.Robotic)
                            {
                                this.ButtonAction1.Enabled = true;
                            }
                            this.ButtonStartStop.Enabled = true;
                            // Unlike the move-type license exit above, this one also writes a
                            // status text before restoring the button caption.
                            this.SetText(StringTable.StringEntry109());
                            this.ButtonStartStop.Text = StringTable.StringEntry098();
                            
                            return;
                        }
                    }

                    //Calculate the number of points where the smoothing factors are zero.
                    //If it happens to be equal to the number of total points indicates  
                    //use LSPB Poly for all the Joint Trajectories.
                    if (this.spline.SmoothingDistance()[i] == 0.0)
                    {
                        // Example: five points with smoothing 0, 0, 2, 0, 0 give j = 4, which
                        // differs from the count 5, so the joint splines become linear with
                        // blends.
                        j++;
                    }

                    // The range values are stored per point for use outside this method; nothing
                    // later in this handler reads them.
                    this.m_RangePoint[i] = System.Convert.ToDouble(dataGridViewBasePoints[7, i - 1].Value);
                    this.m_RangeOrientation[i] = System.Convert.ToDouble(dataGridViewBasePoints[8, i - 1].Value);

                    for (int k = 0; k < 6; k++)
                    {
                        this.m_PTP_LeadOffset[i, k] = System.Convert.ToDouble(dataGridViewBasePoints[9 + k, i - 1].Value);
                    }
                }

                // Only when every point has zero smoothing do all six joint splines become cubic;
                // a single smoothed point makes all of them linear, which is what the blend setup
                // below expects.
                if (j == this.spline.PointCount())
                {
                    for (i = 0; i < 6; i++)
                        this.spline_q[i].InterpolationType(SiMoPoly.SplineTypes.Cubic);
                }
                else
                {
                    for (i = 0; i < 6; i++)
                        this.spline_q[i].InterpolationType(SiMoPoly.SplineTypes.Linear);
                }

                // load user tangents
                for (i = 0; i < spline.AxisCount(); i++)
                {
                    // Tangents grid row 0 holds the start tangent and row 1 the end tangent, one
                    // column per position axis.
                    spline.StartTangent()[i] = Convert.ToDouble(dataGridViewTangents[i, 0].Value);
                    spline.EndTangent()[i] = Convert.ToDouble(dataGridViewTangents[i, 1].Value);
                }

                // For a linear path the start tangent is subtracted from every point on its axis.
                // Example: values 10 and 20 with a start tangent of 5 become 5 and 15; the grid
                // itself is unchanged.
                if (spline.InterpolationType() == SplineTypes.Linear)
                {
                    for (j = 1; j <= spline.PointCount(); j++)
                    {
                        for (int k = 0; k < spline.AxisCount(); k++)
                        {
                            spline.AxisSplines()[k].Values()[j] -= spline.StartTangent()[k];
                        }
                    }
                }
                
                // CAM-300
                createDynamicMove(true);

                pose = new DenseVector(6);
                poseVelocity = new DenseVector(6);
                poseAcceleration = new DenseVector(6);
                joints = new DenseVector(6);
                qd = new DenseVector(6);
                qdd = new DenseVector(6);
                jointPower = new DenseVector(6);
                // robot.q is set to the previous result before each inverse kinematics call, so
                // the first call starts from joints 1 and 2 at π/2 (1.5707963267948966) and the
                // other joints at zero.
                joints[1] = 1.5707963267948966;
                joints[2] = 1.5707963267948966;

                // Per point, the orientation knots copy the first axis's knot before any lead
                // offset is added; the position knots then get offsets 0–2 and the orientation
                // knots offsets 3–5. Swapping these steps would add offset 0 to every orientation
                // knot.
                for (i = 1; i <= this.spline.PointCount(); i++)
                {
                    this.spline1D_ROT_X.Knots()[i] = this.spline.AxisSplines()[0].Knots()[i];
                    this.spline1D_ROT_Y.Knots()[i] = this.spline1D_ROT_X.Knots()[i];
                    this.spline1D_ROT_Z.Knots()[i] = this.spline1D_ROT_X.Knots()[i];

                    for (j = 0; j < 3; j++)
                    {
                        this.spline.AxisSplines()[j].Knots()[i] += this.m_PTP_LeadOffset[i, j];
                        this.spline.AxisSplines()[j].SmoothingDistance()[i] = this.m_PTP_SmoothingDistance[i, j];
                    }

                    this.spline1D_ROT_X.Knots()[i] += this.m_PTP_LeadOffset[i, 3];
                    this.spline1D_ROT_Y.Knots()[i] += this.m_PTP_LeadOffset[i, 4];
                    this.spline1D_ROT_Z.Knots()[i] += this.m_PTP_LeadOffset[i, 5];
                    // Rotation values come from grid columns 3–5 of the same row as the position
                    // values.
                    this.spline1D_ROT_X.Values()[i] = System.Convert.ToDouble(dataGridViewBasePoints[3, i - 1].Value);
                    this.spline1D_ROT_Y.Values()[i] = System.Convert.ToDouble(dataGridViewBasePoints[4, i - 1].Value);
                    this.spline1D_ROT_Z.Values()[i] = System.Convert.ToDouble(dataGridViewBasePoints[5, i - 1].Value);
                    
                    // Orientation smoothing takes the per-axis widths for a linear path, or in PTP
                    // mode with cubic joint splines; checking spline_q[0] covers all six because
                    // they are set together. Otherwise all three rotations share the path's
                    // smoothing distance, raised to at least 1.0 at inner points; for example 0.3
                    // becomes 1.0 inside but stays 0.3 at the first and last point.
                    if ((this.spline.InterpolationType() == SiMoPoly.SplineTypes.Linear) ||
                        ((this.m_PTP) && (this.spline_q[0].InterpolationType() == SiMoPoly.SplineTypes.Cubic)))
                    {
                        this.spline1D_ROT_X.SmoothingDistance()[i] = this.m_PTP_SmoothingDistance[i, 3];
                        this.spline1D_ROT_Y.SmoothingDistance()[i] = this.m_PTP_SmoothingDistance[i, 4];
                        this.spline1D_ROT_Z.SmoothingDistance()[i] = this.m_PTP_SmoothingDistance[i, 5];
                    }
                    else
                    {
                        if ((i == 1) || (i == this.spline.PointCount()))
                        {
                            this.spline1D_ROT_X.SmoothingDistance()[i] = this.spline.SmoothingDistance()[i];
                        }
                        else
                        {
                            this.spline1D_ROT_X.SmoothingDistance()[i] = System.Math.Max(this.spline.SmoothingDistance()[i], 1.0);
                        }

                        this.spline1D_ROT_Y.SmoothingDistance()[i] = this.spline1D_ROT_X.SmoothingDistance()[i];
                        this.spline1D_ROT_Z.SmoothingDistance()[i] = this.spline1D_ROT_X.SmoothingDistance()[i];
                    }

                    // j is the joint-spline index for point i. With four or more points, point 1
                    // is skipped and the loop ends at the last point after its Cartesian data is
                    // stored, so inner point i maps to joint point i-1; six points give joint
                    // points 1–4 from points 2–5.
                    j = i;

                    if (this.spline.PointCount() >= 4)
                    {
                        if (i == 1)
                        {
                            continue;
                        }

                        if (i == this.spline.PointCount())
                        {
                            break;
                        }

                        j = i - 1;
                    }

                    // The pose uses the stored point values directly, not an evaluated spline, so
                    // the joint points pass exactly through the inverse kinematics of the entered
                    // points.
                    pose[0] = this.spline.AxisSplines()[0].Values()[i];
                    pose[1] = this.spline.AxisSplines()[1].Values()[i];
                    pose[2] = this.spline.AxisSplines()[2].Values()[i];
                    pose[3] = this.spline1D_ROT_X.Values()[i];
                    pose[4] = this.spline1D_ROT_Y.Values()[i];
                    pose[5] = this.spline1D_ROT_Z.Values()[i];
                    // Feeding the previous joint result in as robot.q before each call links
                    // consecutive points, so the order of this loop matters.
                    this.robot.q = joints;
                    joints = this.robot.inv_kine(pose);

                    for (int k = 0; k < 6; k++)
                    {
                        // The joint knot is the first axis's shifted knot with offset 0 removed
                        // and joint k's own offset added. Example: knot 10 with offsets 2 and 0.5
                        // gives an axis knot of 12, joint 0 knot 12 and joint 1 knot 10.5.
                        this.spline_q[k].Knots()[j] = this.spline.AxisSplines()[0].Knots()[i] - this.m_PTP_LeadOffset[i, 0] +
                            this.m_PTP_LeadOffset[i, k];
                        this.spline_q[k].Values()[j] = joints[k];
                        this.spline_q[k].SmoothingDistance()[j] = this.m_PTP_SmoothingDistance[i, k];

                        // The blend grade is the odd value 2 × index + 1 cast to PolyGrades, so
                        // combo index 0 gives 1 and index 2 gives 5. Septic, Nonic and Undecic
                        // grades get a constrained peak and every other grade does not.
                        this.spline_q[k].Blends()[j].Grade(
                            (SiMoPoly.PolyGrades) (2 * comboBoxSmoothGrade.SelectedIndex + 1));

                        if ((this.spline_q[k].Blends()[j].Grade() == SiMoPoly.PolyGrades.Septic) ||
                            (this.spline_q[k].Blends()[j].Grade() == SiMoPoly.PolyGrades.Nonic) ||
                            (this.spline_q[k].Blends()[j].Grade() == SiMoPoly.PolyGrades.Undecic))
                        {
                            this.spline_q[k].Blends()[j].ConstrainPeak(true);
                        }
                        else
                        {
                            this.spline_q[k].Blends()[j].ConstrainPeak(false);
                        }
                    }
                }

                // Position and orientation splines must be calculated here, before they are
                // evaluated for the joint boundary values; the joint splines are calculated later,
                // once those boundaries are set.
                for (i = 0; i < 3; i++)
                {
                    this.spline.AxisSplines()[i].Calculate();
                }

                this.spline1D_ROT_X.Calculate();
                this.spline1D_ROT_Y.Calculate();
                this.spline1D_ROT_Z.Calculate();
                
                // With four or more points the joint ends are fixed by the Cartesian path where
                // the blend around point 2 starts, at knot 2 minus smoothing 2, and where the
                // blend around point count-1 ends; inverse kinematics there supplies joint
                // position, velocity and acceleration.
                if (this.spline.PointCount() >= 4)
                {
                    for (i = 0; i < 6; i++)
                    {
                        // Starting from the first joint-spline values keeps the boundary inverse
                        // kinematics on the same solution as the stored joint points.
                        joints[i] = this.spline_q[i].Values()[1];
                    }

                    this.spline.AxisSplines()[0].Evaluate(this.spline.AxisSplines()[0].Knots()[2] - this.spline.SmoothingDistance()[2]);
                    this.spline.AxisSplines()[1].Evaluate(this.spline.AxisSplines()[0].Knots()[2] - this.spline.SmoothingDistance()[2]);
                    this.spline.AxisSplines()[2].Evaluate(this.spline.AxisSplines()[0].Knots()[2] - this.spline.SmoothingDistance()[2]);
                    this.spline1D_ROT_X.Evaluate(this.spline.AxisSplines()[0].Knots()[2] - this.spline.SmoothingDistance()[2]);
                    this.spline1D_ROT_Y.Evaluate(this.spline.AxisSplines()[0].Knots()[2] - this.spline.SmoothingDistance()[2]);
                    this.spline1D_ROT_Z.Evaluate(this.spline.AxisSplines()[0].Knots()[2] - this.spline.SmoothingDistance()[2]);
                    pose[0] = this.spline.AxisSplines()[0].Value();
                    pose[1] = this.spline.AxisSplines()[1].Value();
                    pose[2] = this.spline.AxisSplines()[2].Value();
                    pose[3] = this.spline1D_ROT_X.Value();
                    pose[4] = this.spline1D_ROT_Y.Value();
                    pose[5] = this.spline1D_ROT_Z.Value();
                    // The splines are evaluated again at the same parameter before their
                    // derivatives are read. poseVelocity holds parameter derivatives without time
                    // scaling, and poseAcceleration is still all zeros from its construction.
                    this.spline.AxisSplines()[0].Evaluate(this.spline.AxisSplines()[0].Knots()[2] - this.spline.SmoothingDistance()[2]);
                    this.spline.AxisSplines()[1].Evaluate(this.spline.AxisSplines()[0].Knots()[2] - this.spline.SmoothingDistance()[2]);
                    this.spline.AxisSplines()[2].Evaluate(this.spline.AxisSplines()[0].Knots()[2] - this.spline.SmoothingDistance()[2]);
                    this.spline1D_ROT_X.Evaluate(this.spline.AxisSplines()[0].Knots()[2] - this.spline.SmoothingDistance()[2]);
                    this.spline1D_ROT_Y.Evaluate(this.spline.AxisSplines()[0].Knots()[2] - this.spline.SmoothingDistance()[2]);
                    this.spline1D_ROT_Z.Evaluate(this.spline.AxisSplines()[0].Knots()[2] - this.spline.SmoothingDistance()[2]);
                    poseVelocity[0] = this.spline.AxisSplines()[0].FirstDerivative();
                    poseVelocity[1] = this.spline.AxisSplines()[1].FirstDerivative();
                    poseVelocity[2] = this.spline.AxisSplines()[2].FirstDerivative();
                    poseVelocity[3] = this.spline1D_ROT_X.FirstDerivative();
                    poseVelocity[4] = this.spline1D_ROT_Y.FirstDerivative();
                    poseVelocity[5] = this.spline1D_ROT_Z.FirstDerivative();
                    this.robot.q = joints;
                    // The ref form overwrites joints, qd and qdd with the boundary configuration
                    // and its rates for use as start conditions.
                    this.robot.inv_kine(pose, poseVelocity, poseAcceleration, ref joints, ref qd, ref qdd);

                    // Cubic joint splines take the boundary velocity as their start derivative.
                    // Blended linear ones instead get an extra point at index 0, one smoothing
                    // width before knot 1 and holding the boundary joints, and their first blend
                    // starts with that velocity and acceleration and zero jerk.
                    for (i = 0; i < 6; i++)
                    {
                        if (this.spline_q[i].InterpolationType() == SiMoPoly.SplineTypes.Cubic)
                        {
                            this.spline_q[i].StartDerivative(qd[i]);
                        }
                        else
                        {
                            this.spline_q[i].Knots()[0] = this.spline_q[i].Knots()[1] - this.spline_q[i].SmoothingDistance()[1];
                            this.spline_q[i].Values()[0] = joints[i];
                            this.spline_q[i].Blends()[1].StartVelocity(qd[i]);
                            this.spline_q[i].Blends()[1].StartAcceleration(qdd[i]);
                            this.spline_q[i].Blends()[1].StartJerk(0.0);
                        }
                    }

                    for (i = 0; i < 6; i++)
                    {
                        // The end boundary starts from the last joint-spline values, matching the
                        // treatment of the start.
                        joints[i] = this.spline_q[i].Values()[this.spline_q[i].PointCount()];
                    }

                    // The end point is evaluated at knot count-1 plus its smoothing distance, the
                    // mirror of the start boundary at knot 2 minus its width.
                    this.spline.AxisSplines()[0].Evaluate(this.spline.AxisSplines()[0].Knots()[this.spline.PointCount() - 1] +
                                         this.spline.SmoothingDistance()[this.spline.PointCount() - 1]);
                    this.spline.AxisSplines()[1].Evaluate(this.spline.AxisSplines()[0].Knots()[this.spline.PointCount() - 1] +
                                         this.spline.SmoothingDistance()[this.spline.PointCount() - 1]);
                    this.spline.AxisSplines()[2].Evaluate(this.spline.AxisSplines()[0].Knots()[this.spline.PointCount() - 1] +
                                         this.spline.SmoothingDistance()[this.spline.PointCount() - 1]);
                    
                   this.spline1D_ROT_X.Evaluate(this.spline.AxisSplines()[0].Knots()[this.spline.PointCount() - 1] +
                                          this.spline.SmoothingDistance()[this.spline.PointCount() - 1]);
                    this.spline1D_ROT_Y.Evaluate(this.spline.AxisSplines()[0].Knots()[this.spline.PointCount() - 1] +
                                          this.spline.SmoothingDistance()[this.spline.PointCount() - 1]);
                    this.spline1D_ROT_Z.Evaluate(this.spline.AxisSplines()[0].Knots()[this.spline.PointCount() - 1] +
                                          this.spline.SmoothingDistance()[this.spline.PointCount() - 1]);
                    pose[0] = this.spline.AxisSplines()[0].Value();
                    pose[1] = this.spline.AxisSplines()[1].Value();
                    pose[2] = this.spline.AxisSplines()[2].Value();
                    pose[3] = this.spline1D_ROT_X.Value();
                    pose[4] = this.spline1D_ROT_Y.Value();
                    pose[5] = this.spline1D_ROT_Z.Value();
                    poseVelocity[0] = this.spline.AxisSplines()[0].FirstDerivative();
                    poseVelocity[1] = this.spline.AxisSplines()[1].FirstDerivative();
                    poseVelocity[2] = this.spline.AxisSplines()[2].FirstDerivative();
                    poseVelocity[3] = this.spline1D_ROT_X.FirstDerivative();
                    poseVelocity[4] = this.spline1D_ROT_Y.FirstDerivative();
                    poseVelocity[5] = this.spline1D_ROT_Z.FirstDerivative();
                    this.robot.q = joints;
                    this.robot.inv_kine(pose, poseVelocity, poseAcceleration, ref joints, ref qd, ref qdd);

                    for (i = 0; i < 6; i++)
                    {
                        if (this.spline_q[i].InterpolationType() == SiMoPoly.SplineTypes.Cubic)
                        {
                            this.spline_q[i].EndDerivative(qd[i]);
                        }
                        else
                        {
                            // Blended joint splines get an extra point at index count+1, one
                            // smoothing width past the last knot, so the knot and value arrays
                            // must hold count+2 entries.
                            this.spline_q[i].Knots()[this.spline_q[i].PointCount() + 1] =
                                this.spline_q[i].Knots()[this.spline_q[i].PointCount()] + this.spline_q[i].SmoothingDistance()[
                                    this.spline_q[i].PointCount()];
                            this.spline_q[i].Values()[this.spline_q[i].PointCount() + 1] = joints[i];
                            this.spline_q[i].Blends()[this.spline_q[i].PointCount()].EndVelocity(qd[i]);
                            this.spline_q[i].Blends()[this.spline_q[i].PointCount()].EndAcceleration(qdd[i]);
                            this.spline_q[i].Blends()[this.spline_q[i].PointCount()].EndJerk(0.0);
                        }
                    }
                }
                else
                {
                    // With fewer than four points there are no skipped end points, so the joint
                    // splines start and end at rest with zero first and second derivatives.
                    for (i = 0; i < 6; i++)
                    {
                        this.spline_q[i].StartDerivative(0.0);
                        this.spline_q[i].StartSecondDerivative(0.0);
                        this.spline_q[i].EndDerivative(0.0);
                        this.spline_q[i].EndSecondDerivative(0.0);
                    }
                }
                
                // The orientation box is parsed as a number; the value -2 selects the automatic
                // blend widths below.
                this.m_FixedRangeOrientation =
                    System.Convert.ToDouble(
                        textBoxDeltaOrientation.Text);

                // CAM-300
                if (m_OptiCategory == OptimizationCategory.CAM)
                {
                    // Only the action button for the current category is disabled, together with
                    // the start/stop button, until the run finishes.
                    this.ButtonAction2.Enabled = false;
                }
                if (m_OptiCategory == OptimizationCategory.Robotic)
                {
                    this.ButtonAction1.Enabled = false;
                }
                // Action buttons stay disabled while computing. They are disabled only once every
                // entry has been read, so an entry that is no number leaves them usable.
                this.ButtonStartStop.Enabled = false;

                // These two flags pick what the energy loop writes into the joint chart columns:
                // torque when path is checked, otherwise acceleration, otherwise velocity.
                this.m_Path = checkBoxPath.Checked;
                this.m_ShowAccel = checkBoxGA.Checked;
                moveTime = this.m_MoveTime;
                // The parameter length is the knot span of the first axis from point 1 to the last
                // point, including lead offsets; knots 0 and 50 give 50. Every sample is evaluated
                // at NormalizedPositions[i] times this length.
                this.m_ParameterLength = this.spline.AxisSplines()[0].Knots()[this.spline.PointCount()] - this.spline.AxisSplines()[0].Knots()[1];

                // A value of -2 in the orientation box derives each inner joint blend width from
                // the change in slope on both sides of the knot, scaled by (length/moveTime)², with a
                // floor of 0.1. Only knots 3..count-3 are changed.
                if (this.m_FixedRangeOrientation == -2)
                {
                    double curvatureScale;
                    // The index mapping repeats the one used when joint points were built, so j
                    // addresses the same joint point here.
                    for (i = 1; i <= this.spline.PointCount(); i++)
                    {
                        j = i;
                        if (this.spline.PointCount() >= 4)
                        {
                            if (i == 1)
                            {
                                continue;
                            }

                            if (i == this.spline.PointCount())
                            {
                                break;
                            }

                            j = i - 1;
                        }

                        if ((j > 2) && (j < this.spline.PointCount() - 2))
                        {
                            for (int k = 0; k < 6; k++)
                            {
                                // Example: length 100 and moveTime 2 give (100/2)² = 2500 and a
                                // scale of 0.2/2500 = 8e-5; a slope change of 0.01 then gives 0.01
                                // / 8e-5 / 2 = 62.5 as the blend width.
                                curvatureScale = -0.1 * this.m_FixedRangeOrientation /
                                              System.Math.Pow(this.m_ParameterLength / moveTime, 2.0);

                                this.spline_q[k].SmoothingDistance()[j] = System.Math.Abs(
                                                              (this.spline_q[k].Values()[j + 1] - this.spline_q[k].Values()[j]) /
                                                              (this.spline_q[k].Knots()[j + 1] - this.spline_q[k].Knots()[j]) -
                                                              (this.spline_q[k].Values()[j] - this.spline_q[k].Values()[j - 1]) /
                                                              (this.spline_q[k].Knots()[j] - this.spline_q[k].Knots()[j - 1])) /
                                                          curvatureScale / 2;
                                this.spline_q[k].SmoothingDistance()[j] = System.Math.Max(this.spline_q[k].SmoothingDistance()[j], 0.1);
                            }
                        }
                    }
                }

                // The joint splines are calculated only now, after boundary values, extra end
                // points and any automatic widths are in place; calculating earlier would miss
                // those inputs.
                for (i = 0; i < 6; i++)
                {
                    this.spline_q[i].Calculate();
                }

                // Samples run from 0 through DIMPOINTS inclusive. The Cartesian splines are used
                // outside PTP, or in PTP with four or more points when the sample lies before the
                // blend at point 2 or after the blend at point count-1; otherwise the joint
                // splines give the pose through forward kinematics. PTP with fewer than four
                // points uses the joint splines throughout.
                for (i = 0; i <= GlobalMembersPath3DForm.DIMPOINTS; i++)
                {
                    if ((!(this.m_PTP)) ||
                        ((this.spline.PointCount() >= 4) &&
                         (((this.NormalizedPositions[i] * this.m_ParameterLength) <
                           (this.spline.AxisSplines()[0].Knots()[2] - this.spline.AxisSplines()[0].Knots()[1] - this.spline.SmoothingDistance()[2])) ||
                          ((this.NormalizedPositions[i] * this.m_ParameterLength) >
                           (this.spline.AxisSplines()[0].Knots()[this.spline.PointCount() - 1] - this.spline.AxisSplines()[0].Knots()[1] +
                            this.spline.SmoothingDistance()[this.spline.PointCount() - 1])))))
                    {
                        this.spline.AxisSplines()[0].Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                        this.spline.AxisSplines()[1].Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                        this.spline.AxisSplines()[2].Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                        // Columns 0 and 1 both receive the first axis value; the second and third
                        // axes go to columns 2 and 3 and the rotations to 4–6.
                        this.m_pointPairs[0, i, 0] = System.Convert.ToSingle(this.spline.AxisSplines()[0].Value());
                        this.m_pointPairs[0, i, 1] = System.Convert.ToSingle(this.spline.AxisSplines()[0].Value());
                        this.m_pointPairs[0, i, 2] = System.Convert.ToSingle(this.spline.AxisSplines()[1].Value());
                        this.m_pointPairs[0, i, 3] = System.Convert.ToSingle(this.spline.AxisSplines()[2].Value());
                        this.spline1D_ROT_X.Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                        this.m_pointPairs[0, i, 4] = System.Convert.ToSingle(this.spline1D_ROT_X.Value());
                        this.spline1D_ROT_Y.Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                        this.m_pointPairs[0, i, 5] = System.Convert.ToSingle(this.spline1D_ROT_Y.Value());
                        this.spline1D_ROT_Z.Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                        this.m_pointPairs[0, i, 6] = System.Convert.ToSingle(this.spline1D_ROT_Z.Value());

                        pose[0] = this.spline.AxisSplines()[0].Value();
                        pose[1] = this.spline.AxisSplines()[1].Value();
                        pose[2] = this.spline.AxisSplines()[2].Value();
                        pose[3] = this.spline1D_ROT_X.Value();
                        pose[4] = this.spline1D_ROT_Y.Value();
                        pose[5] = this.spline1D_ROT_Z.Value();
                        // Joint columns 7–12 get the inverse kinematics of the sampled pose in
                        // this branch.
                        joints = this.robot.inv_kine(pose);

                        for (j = 0; j < 6; j++)
                        {
                            this.m_pointPairs[0, i, j + 7] = 0f;
                            this.m_pointPairs[0, i, j + 7] = System.Convert.ToSingle(joints[j]);
                        }
                    }
                    else
                    {
                        // Inside the PTP blend region the joints come from the joint splines, and
                        // the pose columns are filled from forward kinematics of those joints.
                        for (j = 0; j < 6; j++)
                        {
                            this.spline_q[j].Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                            joints[j] = this.spline_q[j].Value();
                        }

                        pose = this.robot.kine(joints);
                        this.m_pointPairs[0, i, 0] = System.Convert.ToSingle(pose[0]);
                        this.m_pointPairs[0, i, 1] = System.Convert.ToSingle(pose[0]);
                        this.m_pointPairs[0, i, 2] = System.Convert.ToSingle(pose[1]);
                        this.m_pointPairs[0, i, 3] = System.Convert.ToSingle(pose[2]);
                        this.m_pointPairs[0, i, 4] = System.Convert.ToSingle(pose[3]);
                        this.m_pointPairs[0, i, 5] = System.Convert.ToSingle(pose[4]);
                        this.m_pointPairs[0, i, 6] = System.Convert.ToSingle(pose[5]);

                        for (j = 0; j < 6; j++)
                        {
                            this.m_pointPairs[0, i, j + 7] = 0f;
                            this.m_pointPairs[0, i, j + 7] = System.Convert.ToSingle(joints[j]);
                        }
                    }

                    // Column 13 is cleared for every sample; the energy loops overwrite it with
                    // power where they run.
                    this.m_pointPairs[0, i, 13] = 0f;
                }

                // Dynamics are evaluated only every step samples: 4000 / 10 = 400 steps, and each
                // result is copied into the step chart slots that follow it.
                step = 10;
                // Integer division, so any remainder of DIMPOINTS beyond a whole multiple of step
                // is not counted in stepCount.
                stepCount = GlobalMembersPath3DForm.DIMPOINTS / step;

                // energy accumulates across all sampled steps; stepPower and pathPower are reset
                // for each sample inside the loops.
                energy = 0.0;
                double stepPower = 0.0;
                double pathPower = 0.0;

                // Compute the robot dynamics for the trajectory - the power peaks...
                joints[1] = 1.570796326794895;
                // joints still holds the last sampled configuration, with entry 1 just replaced,
                // and becomes robot.q before the dynamics loop.
                this.robot.q = joints;
                // Environment.TickCount is in milliseconds, so the status text reports the elapsed
                // time of the dynamics loop in milliseconds.
                startTicks = Environment.TickCount;

                // Energy mode computes torque-based joint power; PTP without energy computes a
                // Cartesian power measure; with neither, the else branch reports a curvature
                // figure instead.
                if ((this.m_Energy) || (this.m_PTP))
                {
                    int t2;
                    DenseVector torque;

                    if (this.m_Energy)
                    {
                        //Powers
                        for (i = 0; i <= GlobalMembersPath3DForm.DIMPOINTS; i += step)
                        {
                            // The Cartesian or joint choice matches the sampling loop above, but
                            // it is made only at every step-th sample.
                            if ((!this.m_PTP) ||
                                ((this.spline.PointCount() >= 4) &&
                                 (((this.NormalizedPositions[i] * this.m_ParameterLength) <
                                   (this.spline.AxisSplines()[0].Knots()[2] - this.spline.AxisSplines()[0].Knots()[1] - this.spline.SmoothingDistance()[2])) ||
                                  ((this.NormalizedPositions[i] * this.m_ParameterLength) >
                                   (this.spline.AxisSplines()[0].Knots()[this.spline.PointCount() - 1] - this.spline.AxisSplines()[0].Knots()[1] +
                                    this.spline.SmoothingDistance()[this.spline.PointCount() - 1])))))
                            {
                                this.spline.AxisSplines()[0].Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                                this.spline.AxisSplines()[1].Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                                this.spline.AxisSplines()[2].Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                                pose[0] = this.spline.AxisSplines()[0].Value();
                                pose[1] = this.spline.AxisSplines()[1].Value();
                                pose[2] = this.spline.AxisSplines()[2].Value();
                                this.spline1D_ROT_X.Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                                pose[3] = this.spline1D_ROT_X.Value();
                                this.spline1D_ROT_Y.Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                                pose[4] = this.spline1D_ROT_Y.Value();
                                this.spline1D_ROT_Z.Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                                pose[5] = this.spline1D_ROT_Z.Value();
                                // The spline derivative is per parameter unit; multiplying by
                                // Velocities[i] * m_ParameterLength / moveTime turns it into velocity
                                // over time. Acceleration gets the second derivative times this
                                // factor squared plus the first derivative times
                                // AccelerationProfile scaled by 1/moveTime², following the chain rule.
                                factor = this.Velocities[i] * this.m_ParameterLength / moveTime;

                                // Example: Velocities[i] = 1.2, length 50 and moveTime 2 give a
                                // factor of 30, so a first derivative of 0.1 becomes a velocity of
                                // 3; the squared factor 900 then scales the second derivative.
                                poseVelocity[0] = this.spline.AxisSplines()[0].FirstDerivative() * factor;
                                poseVelocity[1] = this.spline.AxisSplines()[1].FirstDerivative() * factor;
                                poseVelocity[2] = this.spline.AxisSplines()[2].FirstDerivative() * factor;
                                poseVelocity[3] = this.spline1D_ROT_X.FirstDerivative() * factor;
                                poseVelocity[4] = this.spline1D_ROT_Y.FirstDerivative() * factor;
                                poseVelocity[5] = this.spline1D_ROT_Z.FirstDerivative() * factor;
                                factor = this.Velocities[i] * this.m_ParameterLength / moveTime;
                                factor *= factor;

                                poseAcceleration[0] = this.spline.AxisSplines()[0].SecondDerivative() * factor;
                                poseAcceleration[1] = this.spline.AxisSplines()[1].SecondDerivative() * factor;
                                poseAcceleration[2] = this.spline.AxisSplines()[2].SecondDerivative() * factor;
                                poseAcceleration[3] = this.spline1D_ROT_X.SecondDerivative() * factor;
                                poseAcceleration[4] = this.spline1D_ROT_Y.SecondDerivative() * factor;
                                poseAcceleration[5] = this.spline1D_ROT_Z.SecondDerivative() * factor;
                                factor = this.AccelerationProfile[i] * this.m_ParameterLength / (moveTime * moveTime);

                                poseAcceleration[0] += this.spline.AxisSplines()[0].FirstDerivative() * factor;
                                poseAcceleration[1] += this.spline.AxisSplines()[1].FirstDerivative() * factor;
                                poseAcceleration[2] += this.spline.AxisSplines()[2].FirstDerivative() * factor;
                                poseAcceleration[3] += this.spline1D_ROT_X.FirstDerivative() * factor;
                                poseAcceleration[4] += this.spline1D_ROT_Y.FirstDerivative() * factor;
                                poseAcceleration[5] += this.spline1D_ROT_Z.FirstDerivative() * factor;

                                // The ref form fills joints, qd and qdd from the Cartesian state,
                                // which feed the torque call below.
                                this.robot.inv_kine(pose, poseVelocity, poseAcceleration, ref joints, ref qd, ref qdd);
                            }
                            else
                            {
                                // In the blend region the joint splines are differentiated
                                // directly with the same time scaling, so no inverse kinematics is
                                // needed.
                                factor = this.Velocities[i] * this.m_ParameterLength / moveTime;
                                for (j = 0; j < 6; j++)
                                {
                                    this.spline_q[j].Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                                    joints[j] = this.spline_q[j].Value();
                                    qd[j] = this.spline_q[j].FirstDerivative() * factor;
                                }

                                factor *= factor;

                                for (j = 0; j < 6; j++)
                                {
                                    qdd[j] = this.spline_q[j].SecondDerivative() * factor;
                                }

                                factor = this.AccelerationProfile[i] * this.m_ParameterLength / (moveTime * moveTime);

                                for (j = 0; j < 6; j++)
                                {
                                    qdd[j] += this.spline_q[j].FirstDerivative() * factor;
                                }
                            }

                            // A fresh vector is created each sample and then replaced by the
                            // vector that the dynamics call returns.
                            torque = new DenseVector(6);

                            // For a parallel robot the cast robot's torque_and_forces receives
                            // zero external force and torque vectors; the five output force
                            // vectors are filled but not read afterwards.
                            if (b_IsParallelRobot)
                            {
                                DenseVector forceIn = new DenseVector(3);
                                DenseVector torqueIn = new DenseVector(3);
                                DenseVector forceOut1 = new DenseVector(3);
                                DenseVector forceOut2 = new DenseVector(3);
                                DenseVector forceOut3 = new DenseVector(3);
                                DenseVector forceOut4 = new DenseVector(3);
                                DenseVector forceOut5 = new DenseVector(3);

                                torque =
                                    ((SiMoRob.ParallelRobot.ParallelRobot) this.robot).torque_and_forces(joints, qd, qdd, forceIn, torqueIn,
                                        ref forceOut1, ref forceOut2, ref forceOut3, ref forceOut4, ref forceOut5);
                            }
                            else
                            {
                                // Serial robots use the plain inverse dynamics call with the
                                // sampled joints, velocities and accelerations.
                                torque = this.robot.torque(joints, qd, qdd);
                            }

                            // dof bounds the joint loops; it indexes six-element vectors, so it
                            // must not exceed 6.
                            for (int k = 0; k < dof; k++)
                            {
                                // Joint power is torque times joint velocity and keeps its sign;
                                // negative values mark braking joints.
                                jointPower[k] = torque[k] * qd[k];
                            }

                            stepPower = 0.0;
                            pathPower = 0.0;

                            for (int k = 0; k < dof; k++)
                            {
                                // Each sampled result is copied into every slot from i up to but
                                // not including i + step, clipped at DIMPOINTS; torque goes to
                                // columns 14–19 and joint velocity to 20–25.
                                for (t2 = i; t2 < i + step && t2 <= GlobalMembersPath3DForm.DIMPOINTS; t2++)
                                {
                                    this.m_pointPairs[0, t2, k + 14] = System.Convert.ToSingle(torque[k]);

                                    if (this.Robot_OffsetPivot == 0 && k == 0)
                                    {
                                        this.m_pointPairs[0, t2, k + 20] = System.Convert.ToSingle(qd[k]);
                                    }
                                    else
                                    {
                                        this.m_pointPairs[0, t2, k + 20] = System.Convert.ToSingle(qd[k]);
                                    }
                                }

                                // For parallel robots the joint columns show torque when path is
                                // checked, otherwise acceleration, otherwise velocity, since
                                // m_Energy is true in this branch; magnitudes below 1e-10 are
                                // stored as 0.
                                if (b_IsParallelRobot)
                                {
                                    for (t2 = i; t2 < i + step && t2 <= GlobalMembersPath3DForm.DIMPOINTS; t2++)
                                    {
                                        if (m_Path)
                                        {
                                            this.m_pointPairs[0, t2, k + 7] = System.Convert.ToSingle(torque[k]);
                                        }
                                        else if (m_ShowAccel)
                                        {
                                            this.m_pointPairs[0, t2, k + 7] = System.Convert.ToSingle(qdd[k]);
                                        }
                                        else if (m_Energy)
                                        {
                                            this.m_pointPairs[0, t2, k + 7] = System.Convert.ToSingle(qd[k]);
                                        }
                                        else
                                        {
                                            this.m_pointPairs[0, t2, k + 7] = System.Convert.ToSingle(joints[k]);
                                        }

                                        this.m_pointPairs[0, t2, k + 7] =
                                            (System.Math.Abs(this.m_pointPairs[0, t2, k + 7]) <
                                             1e-10)
                                                ? 0
                                                : this.m_pointPairs[0, t2, k + 7];
                                    }
                                }

                                // Positive joint power counts in full toward stepPower, and the
                                // chart columns for serial robots are written in the same pass.
                                if (jointPower[k] > 0.0)
                                {
                                    stepPower += jointPower[k];

                                    if (!b_IsParallelRobot)
                                    {
                                        for (t2 = i; t2 < i + step && t2 <= GlobalMembersPath3DForm.DIMPOINTS; t2++)
                                        {
                                            if (m_Path)
                                            {
                                                // With Robot_OffsetPivot at zero, joints at index 3
                                                // and 4 are charted as zero torque in path mode, and
                                                // the rest of that slot's update is skipped.
                                                if (Robot_OffsetPivot == 0 && (k == 3 || k == 4))
                                                {
                                                    m_pointPairs[0, t2, k + 7] = 0;
                                                    continue;
                                                }

                                                m_pointPairs[0, t2, k + 7] = Convert.ToSingle(torque[k]);
                                            }
                                            else if (m_ShowAccel)
                                            {
                                                if (Robot_OffsetPivot == 0 && k == 0)
                                                    m_pointPairs[0, t2, k + 7] = Convert.ToSingle(qdd[k]);
                                                else
                                                    m_pointPairs[0, t2, k + 7] = Convert.ToSingle(qdd[k]);
                                            }
                                            else
                                            {
                                                if (Robot_OffsetPivot == 0 && k == 0)
                                                    m_pointPairs[0, t2, k + 7] = Convert.ToSingle(qd[k]);
                                                else
                                                    m_pointPairs[0, t2, k + 7] = Convert.ToSingle(qd[k]);
                                            }

                                            if (System.Math.Abs(m_pointPairs[0, t2, k + 7]) <
                                                1e-10)
                                                m_pointPairs[0, t2, k + 7] = 0;
                                            else
                                                m_pointPairs[0, t2, k + 7] = m_pointPairs[0, t2, k + 7];
                                        }
                                    }
                                }
                                else
                                {
                                    // Negative power is weighted per joint. Example: -10 with a
                                    // ratio of 0.3 subtracts 3 from stepPower, while a ratio of 0
                                    // ignores braking entirely.
                                    stepPower += (jointPower[k] * m_NegativePowerRatios[k]);

                                    if (!b_IsParallelRobot)
                                    {
                                        for (t2 = i; t2 < i + step && t2 <= GlobalMembersPath3DForm.DIMPOINTS; t2++)
                                        {
                                            if (m_Path)
                                            {
                                                if (Robot_OffsetPivot == 0 && (k == 3 || k == 4))
                                                {
                                                    m_pointPairs[0, t2, k + 7] = 0;
                                                    continue;
                                                }

                                                m_pointPairs[0, t2, k + 7] = Convert.ToSingle(torque[k]);
                                            }
                                            else if (m_ShowAccel)
                                            {
                                                if (Robot_OffsetPivot == 0 && k == 0)
                                                    m_pointPairs[0, t2, k + 7] = Convert.ToSingle(qdd[k]);
                                                else
                                                    m_pointPairs[0, t2, k + 7] = Convert.ToSingle(qdd[k]);
                                            }
                                            else
                                            {
                                                if (Robot_OffsetPivot == 0 && k == 0)
                                                    m_pointPairs[0, t2, k + 7] = Convert.ToSingle(qd[k]);
                                                else
                                                    m_pointPairs[0, t2, k + 7] = Convert.ToSingle(qd[k]);
                                            }

                                            if (System.Math.Abs(m_pointPairs[0, t2, k + 7]) <
                                                1e-10)
                                                m_pointPairs[0, t2, k + 7] = 0;
                                            else
                                                m_pointPairs[0, t2, k + 7] = m_pointPairs[0, t2, k + 7];
                                        }
                                    }
                                }

                                // pathPower is the unweighted sum of joint power for this sample;
                                // in this branch it is not used for energy or charts.
                                pathPower += jointPower[k];
                            }

                            // Power is integrated as a rectangle sum: each of the 400 steps covers
                            // moveTime / stepCount seconds, so with moveTime = 2 and stepCount = 400 each sample adds
                            // stepPower * 0.005.
                            energy += stepPower * moveTime / stepCount;

                            // Column 13 shows the weighted step power for every slot that this
                            // sample covers.
                            for (j = i; j < i + step && j <= GlobalMembersPath3DForm.DIMPOINTS; j++)
                            {
                                this.m_pointPairs[0, j, 13] = System.Convert.ToSingle(stepPower);
                            }
                        }

                        // The status text joins elapsed milliseconds, step count and total energy
                        // with string-table separators.
                        t2 = Environment.TickCount;
                        this.SetText(System.Convert.ToString(t2 - startTicks) + StringTable.StringEntry277() + System.Convert.ToString(stepCount) +
                                StringTable.StringEntry278() + System.Convert.ToString(energy) +
                                StringTable.StringEntry103());
                    }
                    else
                    {
                        //Forces/Torques
                        for (i = 0; i <= GlobalMembersPath3DForm.DIMPOINTS; i += step)
                        {
                            // The PTP-only branch needs Cartesian pose, velocity and acceleration:
                            // outside the blend region they come from the Cartesian splines,
                            // inside it from forward kinematics of the joint splines.
                            if ((!(this.m_PTP)) ||
                                ((this.spline.PointCount() >= 4) &&
                                 (((this.NormalizedPositions[i] * this.m_ParameterLength) <
                                   (this.spline.AxisSplines()[0].Knots()[2] - this.spline.AxisSplines()[0].Knots()[1] - this.spline.SmoothingDistance()[2])) ||
                                  ((this.NormalizedPositions[i] * this.m_ParameterLength) >
                                   (this.spline.AxisSplines()[0].Knots()[this.spline.PointCount() - 1] - this.spline.AxisSplines()[0].Knots()[1] +
                                    this.spline.SmoothingDistance()[this.spline.PointCount() - 1])))))
                            {
                                this.spline.AxisSplines()[0].Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                                this.spline.AxisSplines()[1].Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                                this.spline.AxisSplines()[2].Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                                pose[0] = this.spline.AxisSplines()[0].Value();
                                pose[1] = this.spline.AxisSplines()[1].Value();
                                pose[2] = this.spline.AxisSplines()[2].Value();
                                this.spline1D_ROT_X.Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                                pose[3] = this.spline1D_ROT_X.Value();
                                this.spline1D_ROT_Y.Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                                pose[4] = this.spline1D_ROT_Y.Value();
                                this.spline1D_ROT_Z.Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                                pose[5] = this.spline1D_ROT_Z.Value();
                                factor = this.Velocities[i] * this.m_ParameterLength / moveTime;

                                poseVelocity[0] = this.spline.AxisSplines()[0].FirstDerivative() * factor;
                                poseVelocity[1] = this.spline.AxisSplines()[1].FirstDerivative() * factor;
                                poseVelocity[2] = this.spline.AxisSplines()[2].FirstDerivative() * factor;
                                poseVelocity[3] = this.spline1D_ROT_X.FirstDerivative() * factor;
                                poseVelocity[4] = this.spline1D_ROT_Y.FirstDerivative() * factor;
                                poseVelocity[5] = this.spline1D_ROT_Z.FirstDerivative() * factor;
                                factor *= factor;

                                poseAcceleration[0] = this.spline.AxisSplines()[0].SecondDerivative() * factor;
                                poseAcceleration[1] = this.spline.AxisSplines()[1].SecondDerivative() * factor;
                                poseAcceleration[2] = this.spline.AxisSplines()[2].SecondDerivative() * factor;
                                poseAcceleration[3] = this.spline1D_ROT_X.SecondDerivative() * factor;
                                poseAcceleration[4] = this.spline1D_ROT_Y.SecondDerivative() * factor;
                                poseAcceleration[5] = this.spline1D_ROT_Z.SecondDerivative() * factor;
                                factor = this.AccelerationProfile[i] * this.m_ParameterLength / (moveTime * moveTime);

                                poseAcceleration[0] += this.spline.AxisSplines()[0].FirstDerivative() * factor;
                                poseAcceleration[1] += this.spline.AxisSplines()[1].FirstDerivative() * factor;
                                poseAcceleration[2] += this.spline.AxisSplines()[2].FirstDerivative() * factor;
                                poseAcceleration[3] += this.spline1D_ROT_X.FirstDerivative() * factor;
                                poseAcceleration[4] += this.spline1D_ROT_Y.FirstDerivative() * factor;
                                poseAcceleration[5] += this.spline1D_ROT_Z.FirstDerivative() * factor;
                            }
                            else
                            {
                                factor = this.Velocities[i] * this.m_ParameterLength / moveTime;
                                for (j = 0; j < 6; j++)
                                {
                                    this.spline_q[j].Evaluate(this.NormalizedPositions[i] * this.m_ParameterLength);
                                    joints[j] = this.spline_q[j].Value();
                                    qd[j] = this.spline_q[j].FirstDerivative() * factor;
                                }

                                factor *= factor;

                                for (j = 0; j < 6; j++)
                                {
                                    qdd[j] = this.spline_q[j].SecondDerivative() * factor;
                                }

                                factor = this.AccelerationProfile[i] * this.m_ParameterLength / (moveTime * moveTime);

                                for (j = 0; j < 6; j++)
                                {
                                    qdd[j] += (this.spline_q[j].FirstDerivative() * factor);
                                }

                                // The ref form of kine turns joint position, velocity and
                                // acceleration into the Cartesian ones used for the power sum
                                // below.
                                this.robot.kine(joints, qd, qdd, ref pose, ref poseVelocity, ref poseAcceleration);

                            }

                            // pathPower is reset each sample and becomes the sum over dof of
                            // acceleration times velocity.
                            pathPower = 0.0;
                            poseAcceleration[2] += 9.81; //9.81m/s^2

                            for (j = 0; j < dof; j++)
                            {
                                // With gravity added to index 2, a vertical velocity of 0.5 and
                                // zero acceleration contributes 9.81 × 0.5 = 4.905 to the sum.
                                factor = poseAcceleration[j] * poseVelocity[j];
                                pathPower += factor;
                            }

                            // Only positive samples add to energy; negative ones add nothing,
                            // though column 13 still charts them.
                            if (pathPower > 0.0)
                            {
                                energy += pathPower * moveTime / stepCount;
                            }

                            for (j = i; j < i + step && j <= GlobalMembersPath3DForm.DIMPOINTS; j++)
                            {
                                this.m_pointPairs[0, j, 13] = System.Convert.ToSingle(pathPower);
                            }
                        }

                        t2 = Environment.TickCount;
                        this.SetText(System.Convert.ToString(t2 - startTicks) + StringTable.StringEntry277() + System.Convert.ToString(stepCount) +
                                StringTable.StringEntry279() + System.Convert.ToString(energy) +
                                StringTable.StringEntry103());
                    }
                }
                else
                {
                    // Without energy or PTP, the result is a geometric measure: root of the
                    // squared differences between spline MaxCurvatures() and MinCurvatures() at inner points, plus MaxCurvatures()[0]
                    // and the parameter span. A nonzero Calculate result reports double.MaxValue.
                    if (this.spline.Calculate() == 0)
                    {
                        // Extrema are evaluated only after a successful Calculate, since the
                        // curvature arrays read below come from it.
                        this.spline.EvaluateExtrema();
                        energy = 0.0;
                        // Inner curvature spans from point 1 to count-1 are squared and summed.
                        // Example: differences 3 and 4 give 25, whose root 5 plus
                        // MaxCurvatures()[0] = 2 and a span of 50 yields 57.
                        for (i = 1; i < this.spline.PointCount(); i++)
                        {
                            energy += System.Math.Pow(this.spline.MaxCurvatures()[i] - this.spline.MinCurvatures()[i], 2.0);
                        }

                        energy = System.Math.Sqrt(energy) + this.spline.MaxCurvatures()[0] +
                            (this.spline.AxisSplines()[0].Knots()[this.spline.PointCount()] - this.spline.AxisSplines()[0].Knots()[1]);
                    }
                    else
                    {
                        energy = double.MaxValue;
                    }

                    // The figure is shown after a string-table label; a failed Calculate shows
                    // double.MaxValue.
                    this.SetText(StringTable.StringEntry280() + energy);
                }

                // The status is set to Manual, and the buttons disabled before the computation are
                // re-enabled for the current category.
                this.m_OptimizationStatus = OptimizationStatus.Manual;

                if (m_OptiCategory == OptimizationCategory.CAM)
                {
                    this.ButtonAction2.Enabled = true;
                }
                if (m_OptiCategory == OptimizationCategory.Robotic)
                {
                    this.ButtonAction1.Enabled = true;
                }
                this.ButtonStartStop.Enabled = true;
                this.ShowResult(StringTable.StringEntry098());

                // The buffer index is reset before the charts are refreshed, and both the Graphs
                // window and this form are made topmost.
                this.m_DataBufferFillIndex = 0;
                this.Graphs.Show();
                this.Graphs.updateCharts(false);
                this.Graphs.TopMost = true;
                this.TopMost = true;
            }
        }
    }
}
