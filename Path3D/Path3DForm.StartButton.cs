/*
 * Handles the Start/Stop button and holds the cost functions a parameter optimizer calls. The
 * button text chooses the branch. In path mode, the grids fill a multi-axis position spline and
 * three rotation splines, and optimizeSpline then runs on a new thread. In cam mode, they fill the
 * paired splines spline1D_Y and spline1D_Z, and optimizeCAM or optimizeSERVOsoftCAM runs instead.
 * Any other text sets a stop request. Each cost function writes a candidate vector into
 * spline1D_Y, recalculates it and sums its distance from spline1D_Z. It also keeps bestCost and
 * evaluationCount, which the two functions share, and updates the display now and then.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using SiMoPO;
using SiMoPO.HC;
using SiMoPO.GA;
using SiMoPoly;
using SiMoRob;
using License;
using App.Text;

namespace Path3D
{
    public partial class Path3DForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Runs entirely on the UI thread and only prepares state. The optimization itself runs on
        /// optimizerThread, which reads the fields and splines set here, so all of them must be
        /// filled before Start is called.
        /// </summary>
        private void OnStartButtonClick(object sender, System.EventArgs e)
        {
            // The path-mode start branch. Just before it starts the worker, the button text is set
            // to StringEntry274(). A later click whose text matches neither start entry then falls
            // through to the stop branch.
            if (ButtonStartStop.Text == StringTable.StringEntry098())
            {
                // One grid row or fewer would give zero points. The handler then returns silently,
                // without a message and without changing any state.
                if (dataGridViewBasePoints.Rows.Count <= 1)
                {
                    return;
                }
                // These checks run before any field is written. Each one that fails shows a
                // message and returns, so the form keeps its earlier configuration.
                if (this.spline1D_Y.v() == StringTable.StringEntry044())
                {
                    System.Windows.Forms.MessageBox.Show(StringTable.StringEntry270());
                    return;
                }
                if (this.robot.LicenseKey == StringTable.StringEntry044())
                {
                    System.Windows.Forms.MessageBox.Show(StringTable.StringEntry271());
                    return;
                }
                // The GA checkbox decides which optimizer object gets checked. Only the one that
                // will actually run is tested.
                if (this.checkBoxGA.Checked == true)
                {
                    if (this.GeneticAlgorithm.k() == StringTable.StringEntry044())
                    {
                        System.Windows.Forms.MessageBox.Show(StringTable.StringEntry272());
                        return;
                    }
                }
                else if (this.HillClimbing.k() == StringTable.StringEntry044())
                {
                    System.Windows.Forms.MessageBox.Show(StringTable.StringEntry273());
                    return;
                }
                // The combo index is offset by one when it is cast to MovementTypes. Index 0 gives
                // enum value 1, index 2 gives value 3, and so on.
                this.m_ActualMoveType = (SiMoPoly.MovementTypes)(this.comboBoxMoveType.SelectedIndex + 1);
                this.m_MoveTime = System.Convert.ToDouble(this.dataGridViewRamps[0, 0].Value);
                this.m_StartRamp = System.Convert.ToDouble(this.dataGridViewRamps[1, 0].Value);
                this.m_StopRamp = System.Convert.ToDouble(this.dataGridViewRamps[2, 0].Value);
                // Any movement type other than Cycloid is gated by the License key comparison.
                // When the gate fails, the action button of the active category and the start
                // button are re-enabled and the start text is restored before returning.
                if (this.m_ActualMoveType != SiMoPoly.MovementTypes.Cycloid && this.License.LicenseKey == StringTable.StringEntry044())
                {
                    System.Windows.Forms.MessageBox.Show(StringTable.StringEntry275());
                    if (this.m_OptiCategory == OptimizationCategory.CAM)
                    {
                        this.ButtonAction2.Enabled = true;
                    }
                    if (this.m_OptiCategory == OptimizationCategory.Robotic)
                    {
                        this.ButtonAction1.Enabled = true;
                    }
                    ButtonStartStop.Enabled = true;
                    ButtonStartStop.Text = StringTable.StringEntry098();
                    return;
                }
                // The point count is one less than the grid's row count, so the last grid row is
                // never read. With 5 rows there are 4 points, indexed 1 to 4.
                this.spline.PointCount(dataGridViewBasePoints.Rows.Count - 1);
                this.spline1D_ROT_X.PointCount(dataGridViewBasePoints.Rows.Count - 1);
                // The Y and Z rotation splines copy the X rotation spline's count, so all three
                // always have the same number of points as the position spline.
                this.spline1D_ROT_Y.PointCount(this.spline1D_ROT_X.PointCount());
                this.spline1D_ROT_Z.PointCount(this.spline1D_ROT_X.PointCount());
                // Both arrays get PointCount()+1 slots because points are indexed from 1. Slot 0
                // is never written here.
                this.m_RangePoint = new double[this.spline.PointCount() + 1];
                this.m_RangeOrientation = new double[this.spline.PointCount() + 1];
                for (short i = 1; i <= this.spline.PointCount(); i++)
                {
                    // Grid columns zero to AxisCount()-1 hold the position coordinates of each base point,
                    // and grid row i-1 maps to spline index i.
                    for (int j2 = 0; j2 < this.spline.AxisCount(); j2++)
                    {
                        this.spline.AxisSplines()[j2].Values()[(int)i] = System.Convert.ToDouble(dataGridViewBasePoints[j2, i - 1].Value);
                    }
                    // Column 6 is the shared smoothing distance. It also becomes column 0 of
                    // m_PTP_SmoothingDistance, and the sentinel logic below may copy that column
                    // to the other five axes.
                    this.spline.SmoothingDistance()[(int)i] = System.Convert.ToDouble(dataGridViewBasePoints[6, i - 1].Value);
                    this.m_PTP_SmoothingDistance[(int)i, 0] = this.spline.SmoothingDistance()[(int)i];
                    for (int k2 = 1; k2 < 6; k2++)
                    {
                        // Grid columns 15 to 19 give the per-axis smoothing distances for axes 1
                        // to 5. For example, k2 = 3 reads column 17.
                        this.m_PTP_SmoothingDistance[(int)i, k2] = System.Convert.ToDouble(dataGridViewBasePoints[14 + k2, i - 1].Value);
                    }
                    // Checked for each point as it is read. The spline's interpolation type is
                    // assigned only after this loop, so this test sees the type the spline already
                    // held.
                    if (this.spline.SmoothingDistance()[(int)i] > 0.0 || this.spline.InterpolationType() == SiMoPoly.SplineTypes.Quartic || this.spline.InterpolationType() == SiMoPoly.SplineTypes.Quintic)
                    {
                        // A failure here returns partway through the loop. Earlier points have
                        // then already been written into the splines and arrays, and later ones
                        // keep their old values.
                        if (this.License.LicenseKey == StringTable.StringEntry044())
                        {
                            System.Windows.Forms.MessageBox.Show(StringTable.StringEntry275());
                            if (this.m_OptiCategory == OptimizationCategory.CAM)
                            {
                                this.ButtonAction2.Enabled = true;
                            }
                            if (this.m_OptiCategory == OptimizationCategory.Robotic)
                            {
                                this.ButtonAction1.Enabled = true;
                            }
                            ButtonStartStop.Enabled = true;
                            SetText(StringTable.StringEntry109());
                            ButtonStartStop.Text = StringTable.StringEntry098();
                            return;
                        }
                    }
                    // Columns 7 and 8 give the position range and the orientation range for this
                    // point.
                    this.m_RangePoint[(int)i] = System.Convert.ToDouble(dataGridViewBasePoints[7, i - 1].Value);
                    this.m_RangeOrientation[(int)i] = System.Convert.ToDouble(dataGridViewBasePoints[8, i - 1].Value);
                    for (int k2 = 0; k2 < 6; k2++)
                    {
                        // Columns 9 to 14 give the lead offsets for axes 0 to 5, so axis k2 comes
                        // from column 9+k2.
                        this.m_PTP_LeadOffset[(int)i, k2] = System.Convert.ToDouble(dataGridViewBasePoints[9 + k2, i - 1].Value);
                    }
                }
                // The orientation box also holds these sentinel values. Minus four or minus five
                // keeps individual smoothing distances per axis. Any other value copies the first
                // column onto all axes.
                this.m_FixedRangeOrientation = System.Convert.ToDouble(this.textBoxDeltaOrientation.Text);
                if (this.m_FixedRangeOrientation == -4.0 || this.m_FixedRangeOrientation == -5.0)
                {
                    this.m_PTP_OneSmoothingDistance = false;
                }
                else
                {
                    this.m_PTP_OneSmoothingDistance = true;
                    for (short i = 1; i <= this.spline.PointCount(); i++)
                    {
                        for (int k2 = 1; k2 < 6; k2++)
                        {
                            this.m_PTP_SmoothingDistance[(int)i, k2] = this.m_PTP_SmoothingDistance[(int)i, 0];
                        }
                    }
                }
                // Lead offsets follow a similar rule with a different pair of values. Minus three
                // or minus five keeps the per-axis offsets, and any other value copies column 0 to
                // axes 1 to 5. So minus five keeps both tables individual, minus four keeps only
                // the smoothing distances individual, and minus three keeps only the lead offsets
                // individual.
                if (this.m_FixedRangeOrientation == -3.0 || this.m_FixedRangeOrientation == -5.0)
                {
                    this.m_PTP_OneLeadOffset = false;
                }
                else
                {
                    this.m_PTP_OneLeadOffset = true;
                    for (short i = 1; i <= this.spline.PointCount(); i++)
                    {
                        for (int k2 = 1; k2 < 6; k2++)
                        {
                            this.m_PTP_LeadOffset[(int)i, k2] = this.m_PTP_LeadOffset[(int)i, 0];
                        }
                    }
                }
                for (short i = 1; i <= this.spline.PointCount(); i++)
                {
                    // Grid columns 3, 4 and 5 hold the X, Y and Z orientation of each point. They
                    // feed the three rotation splines with the same 1-based index as the position
                    // spline.
                    this.spline1D_ROT_X.Values()[(int)i] = System.Convert.ToDouble(dataGridViewBasePoints[3, i - 1].Value);
                    this.spline1D_ROT_Y.Values()[(int)i] = System.Convert.ToDouble(dataGridViewBasePoints[4, i - 1].Value);
                    this.spline1D_ROT_Z.Values()[(int)i] = System.Convert.ToDouble(dataGridViewBasePoints[5, i - 1].Value);
                }
                for (int j2 = 0; j2 < this.spline.AxisCount(); j2++)
                {
                    // Row 0 of the tangents grid gives the start tangent and row 1 the end
                    // tangent, one column per axis.
                    this.spline.StartTangent()[j2] = System.Convert.ToDouble(dataGridViewTangents[j2, 0].Value);
                    this.spline.EndTangent()[j2] = System.Convert.ToDouble(dataGridViewTangents[j2, 1].Value);
                }
                // The selected combo item is compared against string-table entries to pick the
                // type. StringEntry107() and StringEntry085() both give Linear, and any item
                // matching none of the entries gives Quintic.
                if (comboBoxSplineType.SelectedItem == (object)StringTable.StringEntry107() || comboBoxSplineType.SelectedItem == (object)StringTable.StringEntry085())
                {
                    this.spline.InterpolationType(SiMoPoly.SplineTypes.Linear);
                }
                else if (comboBoxSplineType.SelectedItem == (object)StringTable.StringEntry197())
                {
                    this.spline.InterpolationType(SiMoPoly.SplineTypes.Cubic);
                }
                else if (comboBoxSplineType.SelectedItem == (object)StringTable.StringEntry198())
                {
                    this.spline.InterpolationType(SiMoPoly.SplineTypes.Quartic);
                }
                else
                {
                    this.spline.InterpolationType(SiMoPoly.SplineTypes.Quintic);
                }
                // Called only once the interpolation type is set, so it sees this run's type.
                createDynamicMove(true);
                // Choosing Quintic forces the energy checkbox on. m_Energy is read from that
                // checkbox further down, so it will be true for this run.
                if (this.spline.InterpolationType() == SiMoPoly.SplineTypes.Quintic)
                {
                    this.checkBoxEnergy.Checked = true;
                }
                // StringEntry085() gives a linear spline with m_PTP set, while StringEntry107()
                // gives a linear spline with m_PTP cleared.
                if (comboBoxSplineType.SelectedItem == (object)StringTable.StringEntry085())
                {
                    this.m_PTP = true;
                }
                else
                {
                    this.m_PTP = false;
                }
                // All three rotation splines get the same start and end derivative value, so their
                // boundary conditions do not come from the grid.
                this.spline1D_ROT_X.StartDerivative(1E+30);
                this.spline1D_ROT_X.EndDerivative(1E+30);
                this.spline1D_ROT_Y.StartDerivative(1E+30);
                this.spline1D_ROT_Y.EndDerivative(1E+30);
                this.spline1D_ROT_Z.StartDerivative(1E+30);
                this.spline1D_ROT_Z.EndDerivative(1E+30);
                this.m_FixedRangePoint = System.Convert.ToDouble(this.textBoxDeltaRange.Text);
                if (this.checkBoxGA.Checked == true)
                {
                    this.m_OptimizationType = Path3D.Path3DForm.OptimizationType.GeneticAlgorithms;
                }
                else
                {
                    this.m_OptimizationType = Path3D.Path3DForm.OptimizationType.HillClimbing;
                }
                // m_ShowAccel takes the state of the GA checkbox, not a checkbox of its own.
                this.m_ShowAccel = this.checkBoxGA.Checked;
                this.m_Path = this.checkBoxPath.Checked;
                this.m_Energy = this.checkBoxEnergy.Checked;
                // Disable the action button of the active category while the worker runs, once
                // every entry has been read, so an entry that is no number leaves it usable.
                if (this.m_OptiCategory == OptimizationCategory.CAM)
                {
                    this.ButtonAction2.Enabled = false;
                }
                if (this.m_OptiCategory == OptimizationCategory.Robotic)
                {
                    this.ButtonAction1.Enabled = false;
                }
                ButtonStartStop.Text = StringTable.StringEntry274();
                // TrySetApartmentState must come before Start. It has no effect on a thread that
                // has already started. The path worker gets AboveNormal priority, while both cam
                // workers below get Highest.
                this.optimizerThread = new System.Threading.Thread(optimizeSpline);
                this.optimizerThread.TrySetApartmentState(System.Threading.ApartmentState.STA);
                this.optimizerThread.Priority = System.Threading.ThreadPriority.AboveNormal;
                this.optimizerThread.Start();
            }
            else if (ButtonStartStop.Text == StringTable.StringEntry106())
            {
                // A cam needs two points: the boundary rows below are the first and the last.
                if (dataGridViewBasePoints.Rows.Count <= 2)
                {
                    return;
                }
                // Same optimizer check as in path mode, except the GA failure shows
                // StringEntry276() instead of StringEntry272().
                if (this.checkBoxGA.Checked == true)
                {
                    if (this.GeneticAlgorithm.k() == StringTable.StringEntry044())
                    {
                        System.Windows.Forms.MessageBox.Show(StringTable.StringEntry276());
                        return;
                    }
                }
                else if (this.HillClimbing.k() == StringTable.StringEntry044())
                {
                    System.Windows.Forms.MessageBox.Show(StringTable.StringEntry273());
                    return;
                }
                // The action button is disabled here, before the grid is read. If a conversion
                // below throws, the button stays disabled.
                if (this.m_OptiCategory == OptimizationCategory.CAM)
                {
                    this.ButtonAction2.Enabled = false;
                }
                if (this.m_OptiCategory == OptimizationCategory.Robotic)
                {
                    this.ButtonAction1.Enabled = false;
                }
                ButtonStartStop.Text = StringTable.StringEntry274();
                // Path-checked cam mode starts optimizeSERVOsoftCAM right away. It skips the
                // license gate and does not load the splines or ranges from the grid in this
                // handler.
                if (this.checkBoxPath.Checked)
                {
                    this.optimizerThread = new System.Threading.Thread(optimizeSERVOsoftCAM);
                    this.optimizerThread.TrySetApartmentState(System.Threading.ApartmentState.STA);
                    this.optimizerThread.Priority = System.Threading.ThreadPriority.Highest;
                    this.optimizerThread.Start();
                    return;
                }
                this.m_ActualMoveType = (SiMoPoly.MovementTypes)(this.comboBoxMoveType.SelectedIndex + 1);
                // Only BoundedAcceleration reads the limits, from row 0, columns 1 and 2 of the
                // tangents grid. For other movement types NormMove keeps its previous limits.
                if (this.m_ActualMoveType == SiMoPoly.MovementTypes.BoundedAcceleration)
                {
                    this.NormMove.VelocityLimit(System.Convert.ToDouble(this.dataGridViewTangents[1, 0].Value));
                    this.NormMove.AccelerationLimit(System.Convert.ToDouble(this.dataGridViewTangents[2, 0].Value));
                }
                this.m_MoveTime = System.Convert.ToDouble(this.dataGridViewRamps[0, 0].Value);
                this.m_StartRamp = System.Convert.ToDouble(this.dataGridViewRamps[1, 0].Value);
                this.m_StopRamp = System.Convert.ToDouble(this.dataGridViewRamps[2, 0].Value);
                if (this.m_ActualMoveType != SiMoPoly.MovementTypes.Cycloid && this.License.LicenseKey == StringTable.StringEntry044())
                {
                    System.Windows.Forms.MessageBox.Show(StringTable.StringEntry275());
                    if (this.m_OptiCategory == OptimizationCategory.CAM)
                    {
                        this.ButtonAction2.Enabled = true;
                    }
                    if (this.m_OptiCategory == OptimizationCategory.Robotic)
                    {
                        this.ButtonAction1.Enabled = true;
                    }
                    ButtonStartStop.Enabled = true;
                    SetText(StringTable.StringEntry109());
                    ButtonStartStop.Text = StringTable.StringEntry106();
                    return;
                }
                // In cam mode createDynamicMove runs before the splines are filled and gets false,
                // the reverse of the path-mode order.
                this.createDynamicMove(false);
                this.spline1D_Y.PointCount(dataGridViewBasePoints.Rows.Count - 1);
                this.spline1D_Z.PointCount(this.spline1D_Y.PointCount());
                this.m_RangePoint = new double[this.spline1D_Y.PointCount() + 1];
                this.m_RangeOrientation = new double[this.spline1D_Y.PointCount() + 1];
                for (short i = 1; i <= this.spline1D_Y.PointCount(); i++)
                {
                    // Column 0 gives the knot (abscissa) and columns 1 and 2 the Y and Z values. Z
                    // takes its knots from Y, so the two splines always share abscissas, and both
                    // take their smoothing distance from column 6.
                    this.spline1D_Y.Knots()[(int)i] = System.Convert.ToDouble(dataGridViewBasePoints[0, i - 1].Value);
                    this.spline1D_Y.Values()[(int)i] = System.Convert.ToDouble(dataGridViewBasePoints[1, i - 1].Value);
                    this.spline1D_Z.Knots()[(int)i] = this.spline1D_Y.Knots()[(int)i];
                    this.spline1D_Z.Values()[(int)i] = System.Convert.ToDouble(dataGridViewBasePoints[2, i - 1].Value);
                    this.spline1D_Y.SmoothingDistance()[(int)i] = System.Convert.ToDouble(dataGridViewBasePoints[6, i - 1].Value);
                    this.spline1D_Z.SmoothingDistance()[(int)i] = this.spline1D_Y.SmoothingDistance()[(int)i];
                    this.m_RangePoint[(int)i] = System.Convert.ToDouble(dataGridViewBasePoints[7, i - 1].Value);
                    this.m_RangeOrientation[(int)i] = System.Convert.ToDouble(dataGridViewBasePoints[8, i - 1].Value);
                }
                // Unlike path mode, StringEntry199() maps to Quintic, and any unmatched item gives
                // PointToPoint. Both splines always get the same type.
                if (comboBoxSplineType.SelectedItem == (object)StringTable.StringEntry107())
                {
                    this.spline1D_Y.InterpolationType(SiMoPoly.SplineTypes.Linear);
                    this.spline1D_Z.InterpolationType(SiMoPoly.SplineTypes.Linear);
                }
                else if (comboBoxSplineType.SelectedItem == (object)StringTable.StringEntry197())
                {
                    this.spline1D_Y.InterpolationType(SiMoPoly.SplineTypes.Cubic);
                    this.spline1D_Z.InterpolationType(SiMoPoly.SplineTypes.Cubic);
                }
                else if (comboBoxSplineType.SelectedItem == (object)StringTable.StringEntry198())
                {
                    this.spline1D_Y.InterpolationType(SiMoPoly.SplineTypes.Quartic);
                    this.spline1D_Z.InterpolationType(SiMoPoly.SplineTypes.Quartic);
                }
                else if (comboBoxSplineType.SelectedItem == (object)StringTable.StringEntry199())
                {
                    this.spline1D_Y.InterpolationType(SiMoPoly.SplineTypes.Quintic);
                    this.spline1D_Z.InterpolationType(SiMoPoly.SplineTypes.Quintic);
                }
                else
                {
                    this.spline1D_Y.InterpolationType(SiMoPoly.SplineTypes.PointToPoint);
                    this.spline1D_Z.InterpolationType(SiMoPoly.SplineTypes.PointToPoint);
                }
                for (short i = 1; i <= this.spline1D_Y.PointCount(); i++)
                {
                    // Blend grades are always odd. Combo index 0 gives PolyGrades value 1, index 1
                    // gives 3, and index 2 gives 5, and every point of both splines gets the same
                    // grade.
                    this.spline1D_Y.Blends()[(int)i].Grade((SiMoPoly.PolyGrades)(2 * this.comboBoxSmoothGrade.SelectedIndex + 1));
                    this.spline1D_Z.Blends()[(int)i].Grade((SiMoPoly.PolyGrades)(2 * this.comboBoxSmoothGrade.SelectedIndex + 1));
                }
                // The loop runs from 1 to PointCount()-1 because n points bound n-1 segments.
                // Segment i takes its parameters from grid row i-1, the row of its start point.
                for (short i = 1; i < this.spline1D_Y.PointCount(); i++)
                {
                    if (this.spline1D_Y.InterpolationType() == SiMoPoly.SplineTypes.PointToPoint)
                    {
                        // Y segments use column 9 for the grade and columns 11 to 16 for start/end
                        // velocity, acceleration and jerk. Z segments use column 10 and columns 17
                        // to 22 in the same order.
                        this.spline1D_Y.Segments()[(int)i].Grade((SiMoPoly.PolyGrades)System.Convert.ToInt16(dataGridViewBasePoints[9, i - 1].Value));
                        this.spline1D_Y.Segments()[(int)i].StartVelocity(System.Convert.ToDouble(dataGridViewBasePoints[11, i - 1].Value)); this.spline1D_Y.Segments()[(int)i].EndVelocity(System.Convert.ToDouble(dataGridViewBasePoints[12, i - 1].Value));
                        this.spline1D_Y.Segments()[(int)i].StartAcceleration(System.Convert.ToDouble(dataGridViewBasePoints[13, i - 1].Value)); this.spline1D_Y.Segments()[(int)i].EndAcceleration(System.Convert.ToDouble(dataGridViewBasePoints[14, i - 1].Value));
                        this.spline1D_Y.Segments()[(int)i].StartJerk(System.Convert.ToDouble(dataGridViewBasePoints[15, i - 1].Value)); this.spline1D_Y.Segments()[(int)i].EndJerk(System.Convert.ToDouble(dataGridViewBasePoints[16, i - 1].Value));

                        this.spline1D_Z.Segments()[(int)i].Grade((SiMoPoly.PolyGrades)System.Convert.ToInt16(dataGridViewBasePoints[10, i - 1].Value));
                        this.spline1D_Z.Segments()[(int)i].StartVelocity(System.Convert.ToDouble(dataGridViewBasePoints[17, i - 1].Value)); this.spline1D_Z.Segments()[(int)i].EndVelocity(System.Convert.ToDouble(dataGridViewBasePoints[18, i - 1].Value));
                        this.spline1D_Z.Segments()[(int)i].StartAcceleration(System.Convert.ToDouble(dataGridViewBasePoints[19, i - 1].Value)); this.spline1D_Z.Segments()[(int)i].EndAcceleration(System.Convert.ToDouble(dataGridViewBasePoints[20, i - 1].Value));
                        this.spline1D_Z.Segments()[(int)i].StartJerk(System.Convert.ToDouble(dataGridViewBasePoints[21, i - 1].Value)); this.spline1D_Z.Segments()[(int)i].EndJerk(System.Convert.ToDouble(dataGridViewBasePoints[22, i - 1].Value));
                    }
                    // Here the type has already been set from the combo, unlike in path mode. The
                    // last point's smoothing distance is never tested because the loop stops one
                    // short.
                    if (this.spline1D_Y.SmoothingDistance()[(int)i] > 0.0 || this.spline1D_Y.InterpolationType() == SiMoPoly.SplineTypes.Quartic || this.spline1D_Y.InterpolationType() == SiMoPoly.SplineTypes.Quintic)
                    {
                        if (this.License.LicenseKey == StringTable.StringEntry044())
                        {
                            System.Windows.Forms.MessageBox.Show(StringTable.StringEntry275());
                            if (this.m_OptiCategory == OptimizationCategory.CAM)
                            {
                                this.ButtonAction2.Enabled = true;
                            }
                            if (this.m_OptiCategory == OptimizationCategory.Robotic)
                            {
                                this.ButtonAction1.Enabled = true;
                            }
                            ButtonStartStop.Enabled = true;
                            SetText(StringTable.StringEntry109());
                            ButtonStartStop.Text = StringTable.StringEntry106();
                            return;
                        }
                    }
                }
                // Boundary values come from the first grid row for the start and from row PointCount()-2
                // for the end. With five points, for example, the end values come from grid row 3,
                // the last data row. This needs at least two points, which the row-count check
                // ensures.
                this.spline1D_Y.StartDerivative(System.Convert.ToDouble(dataGridViewBasePoints[11, 0].Value)); this.spline1D_Y.StartSecondDerivative(System.Convert.ToDouble(dataGridViewBasePoints[13, 0].Value)); this.spline1D_Y.StartThirdDerivative(System.Convert.ToDouble(dataGridViewBasePoints[15, 0].Value));
                this.spline1D_Y.EndDerivative(System.Convert.ToDouble(dataGridViewBasePoints[12, this.spline1D_Y.PointCount() - 2].Value)); this.spline1D_Y.EndSecondDerivative(System.Convert.ToDouble(dataGridViewBasePoints[14, this.spline1D_Y.PointCount() - 2].Value)); this.spline1D_Y.EndThirdDerivative(System.Convert.ToDouble(dataGridViewBasePoints[16, this.spline1D_Y.PointCount() - 2].Value));

                this.spline1D_Z.StartDerivative(System.Convert.ToDouble(dataGridViewBasePoints[17, 0].Value)); this.spline1D_Z.StartSecondDerivative(System.Convert.ToDouble(dataGridViewBasePoints[19, 0].Value)); this.spline1D_Z.StartThirdDerivative(System.Convert.ToDouble(dataGridViewBasePoints[21, 0].Value));
                this.spline1D_Z.EndDerivative(System.Convert.ToDouble(dataGridViewBasePoints[18, this.spline1D_Z.PointCount() - 2].Value)); this.spline1D_Z.EndSecondDerivative(System.Convert.ToDouble(dataGridViewBasePoints[20, this.spline1D_Z.PointCount() - 2].Value)); this.spline1D_Z.EndThirdDerivative(System.Convert.ToDouble(dataGridViewBasePoints[22, this.spline1D_Z.PointCount() - 2].Value));

                // Cam mode always clears the energy checkbox, even for Quintic.
                this.checkBoxEnergy.Checked = false;
                this.m_FixedRangePoint = System.Convert.ToDouble(this.textBoxDeltaRange.Text);
                this.m_FixedRangeOrientation = System.Convert.ToDouble(this.textBoxDeltaOrientation.Text);
                if (this.checkBoxGA.Checked == true)
                {
                    this.m_OptimizationType = Path3D.Path3DForm.OptimizationType.GeneticAlgorithms;
                }
                else
                {
                    this.m_OptimizationType = Path3D.Path3DForm.OptimizationType.HillClimbing;
                }
                this.optimizerThread = new System.Threading.Thread(optimizeCAM);
                this.optimizerThread.TrySetApartmentState(System.Threading.ApartmentState.STA);
                this.optimizerThread.Priority = System.Threading.ThreadPriority.Highest;
                this.optimizerThread.Start();
            }
            else
            {
                // Stopping only raises the optimizer's StopRequest flag. The thread is not joined
                // and no button is re-enabled here.
                this.IOptimization.StopRequest = 1;
            }
        }
        /// <summary>
        /// Floors the scaled value, so negative numbers move away from zero. For example, (2.567,
        /// 2) gives floor(256.7)/100 = 2.56, while (-2.561, 2) gives floor(-256.1)/100 = -2.57. The
        /// result depends on binary floating point, so a value such as 0.29 scaled by 100 may floor
        /// one step low.
        /// </summary>
        private double TruncateToDecimals(double number, int decimals)
        {
            return System.Math.Floor(number * System.Math.Pow(10, decimals)) / System.Math.Pow(10, decimals);
        }
        /// <summary>
        /// Cost function for fitting the Y spline to the Z spline's points. The parameter vector
        /// holds pairs of abscissa and ordinate for the inner points 2 to PointCount()-1, so its length must
        /// be 2*(PointCount()-2). The first and last points stay fixed.
        /// </summary>
        public double TargetFunctionLSFit(SiMoPO.IParameterOptimization optimizer)
        {
            int j = 0;
            double target;
            // Only the inner points are written, so the first and last knots and values keep
            // whatever was loaded. With PointCount() = 5, i runs over 2, 3 and 4 and consumes
            // Values[0] to Values[5].
            for (short i = 2; i < this.spline1D_Y.PointCount(); i++)
            {
                this.spline1D_Y.Knots()[(int)i] = optimizer.Values[j]; j++;
                this.spline1D_Y.Values()[(int)i] = optimizer.Values[j]; j++;
            }
            // Calculate must follow the parameter writes and precede Evaluate. Otherwise Evaluate
            // would read coefficients from the previous candidate.
            this.spline1D_Y.Calculate();
            target = 0.0;
            for (short i = 2; i < this.spline1D_Y.PointCount(); i++)
            {
                // Y is evaluated at Z's knots. Value() and FirstDerivative() then return results
                // for that last evaluated abscissa.
                this.spline1D_Y.Evaluate(this.spline1D_Z.Knots()[(int)i]);
                // For C_POLY, large deviations are weighted with powers five and six. Otherwise
                // the plain deviation and the square of the value from FirstDerivative() are used.
                if (this.spline1D_Z.InterpolationType() == SiMoPoly.SplineTypes.Linear)
                {
                    // The fifth power damps small deviations and magnifies large ones. A deviation
                    // of 2 adds 32, while 0.5 adds about 0.031.
                    target += System.Math.Pow(System.Math.Abs(this.spline1D_Z.Values()[(int)i] - this.spline1D_Y.Value()), 5);
                    target += System.Math.Pow(System.Math.Abs(this.spline1D_Y.FirstDerivative()), 6);
                }
                else
                {
                    target += System.Math.Pow(System.Math.Abs(this.spline1D_Z.Values()[(int)i] - this.spline1D_Y.Value()), 1);
                    target += System.Math.Pow(System.Math.Abs(this.spline1D_Y.FirstDerivative()), 2);
                }
            }
            // bestCost is only ever lowered in these functions, so it holds the minimum cost seen
            // since it was last set.
            if (target < this.bestCost) this.bestCost = target;
            evaluationCount++;
            // When not paused and spline1D is a different object from spline1D_Z, the graphs and
            // status refresh on every fourth evaluation. Otherwise only the status text updates,
            // every fiftieth evaluation.
            if (this._appPaused == false && this.spline1D != this.spline1D_Z)
            {
                if (evaluationCount % 4 == 0)
                {
                    RefreshGraphs(StringTable.StringEntry097());
                    this.SetText(StringTable.StringEntry105() + this.bestCost.ToString() + StringTable.StringEntry095() + evaluationCount.ToString() + StringTable.StringEntry102() + target.ToString());
                }
            }
            else
            {
                if (evaluationCount % 50 == 0)
                {
                    this.SetText(StringTable.StringEntry105() + this.bestCost.ToString() + StringTable.StringEntry095() + evaluationCount.ToString() + StringTable.StringEntry102() + target.ToString());
                }
            }
            return target;
        }
        /// <summary>
        /// Cost function for point-to-point fitting. Each inner point 2 to PointCount()-1 takes a
        /// pair from the vector: its Y value, then its smoothing distance. The knots stay fixed.
        /// The cost sums the absolute value difference and one thousandth of the second-derivative
        /// difference between Y and Z at Y's knots. For example, a value gap of 0.2 and a
        /// second-derivative gap of 50 add 0.2 + 0.05 = 0.25.
        /// </summary>
        public double TargetFunctionPTP(SiMoPO.IParameterOptimization optimizer)
        {
            int j = 0;
            double target;
            for (short i = 2; i < this.spline1D_Y.PointCount(); i++)
            {
                this.spline1D_Y.Values()[(int)i] = optimizer.Values[j]; j++;
                this.spline1D_Y.SmoothingDistance()[(int)i] = optimizer.Values[j]; j++;
            }
            this.spline1D_Y.Calculate();
            target = 0.0;
            for (short i = 2; i < this.spline1D_Y.PointCount(); i++)
            {
                // Both splines are evaluated at the same abscissa, the Y knot. This matters
                // because the candidate can move the Y values but not the knots.
                this.spline1D_Y.Evaluate(this.spline1D_Y.Knots()[(int)i]);
                this.spline1D_Z.Evaluate(this.spline1D_Y.Knots()[(int)i]);
                target += System.Math.Abs(this.spline1D_Z.Value() - this.spline1D_Y.Value());
                // The difference in the value from SecondDerivative() is scaled down by 1000 so that the first
                // term dominates the cost.
                target += (System.Math.Abs(this.spline1D_Z.SecondDerivative() - this.spline1D_Y.SecondDerivative()) / 1000);
            }
            // Shares bestCost, evaluationCount and the display schedule with the least-squares
            // cost function, so switching between them continues the same counters.
            if (target < this.bestCost) this.bestCost = target;
            evaluationCount++;
            if (this._appPaused == false && this.spline1D != this.spline1D_Z)
            {
                if (evaluationCount % 4 == 0)
                {
                    RefreshGraphs(StringTable.StringEntry097());
                    this.SetText(StringTable.StringEntry105() + this.bestCost.ToString() + StringTable.StringEntry095() + evaluationCount.ToString() + StringTable.StringEntry102() + target.ToString());
                }
            }
            else
            {
                if (evaluationCount % 50 == 0)
                {
                    this.SetText(StringTable.StringEntry105() + this.bestCost.ToString() + StringTable.StringEntry095() + evaluationCount.ToString() + StringTable.StringEntry102() + target.ToString());
                }
            }
            return target;
        }
    }
}
