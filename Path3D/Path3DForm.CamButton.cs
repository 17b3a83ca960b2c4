/*
 * Turns the base-point grid into three one-dimensional splines that share one set of knots, and
 * switches the grid between a CAM layout and a path layout. ButtonCAM_Click and ButtonCAMEvaluate
 * both read the move type, ramp values and base-point rows, then set up spline1D_X, spline1D_Y and
 * spline1D_Z with an interpolation type, blends, segments and end conditions before calling
 * RecalculateSplines. The click handler also marks the data dirty and switches to CAM mode. It
 * disables the buttons while it builds, can wait for results, and shows the graphs window; the
 * evaluate method ends with RefreshGraphs instead. Both return at once while the progress check
 * box is checked, and OnProgressCheckedChanged ties that box to a saved caption and to stopping
 * the optimisation. SetDisplayMode reads m_OptiCategory and m_OptimizationStatus, so the category
 * has to be set before it is called.
 */
using System;
using System.Windows.Forms;

using SiMoPoly;
using License;
using App.Text;

namespace Path3D
{
	public partial class Path3DForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Checking the box saves the current caption before replacing it, so GetText has to run
		/// before SetText or the saved text would be lost. Unchecking restores that caption. While
		/// the box stays checked, both spline-building methods return without doing anything.
		/// </summary>
		private void OnProgressCheckedChanged(object sender, EventArgs e)
		{
			if (checkBoxProgress.Checked)
			{
				m_DisplayProgress = true;
				savedStatusText = GetText();
				SetText(StringTable.StringEntry281());
			}
			else
			{
				// The status is set to Stopped before the caption is restored, so a later
				// SetDisplayMode call is no longer held back by its Running test.
				m_OptimizationStatus = OptimizationStatus.Stopped;
				m_DisplayProgress = false;
				SetText(savedStatusText);
			}
		}
		
		/// <summary>
		/// Cancelling the close and hiding keeps the form instance, with its grids and spline
		/// fields, alive, so it can be shown again with the same data.
		/// </summary>
		private void HideInsteadOfClosing(object sender, FormClosingEventArgs e)
		{
			e.Cancel = true;
			this.Hide();
		}
		
		/// <summary>
		/// Lays out the grid and buttons for the current category, but changes no layout property
		/// while the optimisation is Running. In that case the only change is that CAM mode still
		/// disables ButtonAction1. ButtonCAM_Click sets the category first and then calls this.
		/// </summary>
		public void SetDisplayMode()
		{
			if (m_OptiCategory == OptimizationCategory.CAM)
			{
				// This runs before the status test, so in CAM mode ButtonAction1 is disabled even
				// during a run.
				ButtonAction1.Enabled = false;
				
				if (m_OptimizationStatus != OptimizationStatus.Running)
				{
					// Outside a run, the CAM layout hides ButtonAction1 and shows a usable
					// ButtonAction2.
					ButtonAction1.Visible = false;
					ButtonAction2.Visible = true;
					ButtonAction2.Enabled = true;
					ButtonStartStop.Text = StringTable.StringEntry106();
					
					// Columns 3 to 5 are hidden (the grid refuses a width below a column's minimum)
					// and CAM mode shows columns 20 to 22 in their place; the non-CAM branch
					// reverses both sets.
					dataGridViewBasePoints.Columns[3].Visible = false;
					dataGridViewBasePoints.Columns[4].Visible = false;
					dataGridViewBasePoints.Columns[5].Visible = false;
					dataGridViewBasePoints.Columns[20].Width = 50;
					dataGridViewBasePoints.Columns[21].Width = 50;
					dataGridViewBasePoints.Columns[22].Width = 50;
					dataGridViewBasePoints.Columns[20].Visible = true;
					dataGridViewBasePoints.Columns[21].Visible = true;
					dataGridViewBasePoints.Columns[22].Visible = true;
					
					// CAM headers and tooltips are fixed texts. The path layout below picks
					// between two text sets by spline type.
					ColumnE2.HeaderText = StringTable.StringEntry142();
					ColumnE2.ToolTipText = StringTable.StringEntry144();
					ColumnF2.HeaderText = StringTable.StringEntry282();
					ColumnF2.ToolTipText = StringTable.StringEntry283();
					ColumnG1.HeaderText = StringTable.StringEntry151();
					ColumnG1.ToolTipText = StringTable.StringEntry152();
					ColumnG2.HeaderText = StringTable.StringEntry153();
					ColumnG2.ToolTipText = StringTable.StringEntry154();
					ColumnH1.HeaderText = StringTable.StringEntry155();
					ColumnH1.ToolTipText = StringTable.StringEntry156();
					ColumnH2.HeaderText = StringTable.StringEntry157();
					ColumnH2.ToolTipText = StringTable.StringEntry158();
					ColumnI1.HeaderText = StringTable.StringEntry159();
					ColumnI1.ToolTipText = StringTable.StringEntry160();
					ColumnI2.HeaderText = StringTable.StringEntry161();
					ColumnI2.ToolTipText = StringTable.StringEntry162();
					ColumnJ1.HeaderText = StringTable.StringEntry163();
					ColumnJ1.ToolTipText = StringTable.StringEntry164();
					ColumnJ2.HeaderText = StringTable.StringEntry165();
					ColumnJ2.ToolTipText = StringTable.StringEntry166();
					ColumnK1.HeaderText = StringTable.StringEntry167();
					ColumnK1.ToolTipText = StringTable.StringEntry168();
					ColumnK2.HeaderText = StringTable.StringEntry169();
					ColumnK2.ToolTipText = StringTable.StringEntry170();
					ColumnL1.HeaderText = StringTable.StringEntry171();
					ColumnL1.ToolTipText = StringTable.StringEntry172();
					// Both inputs stay disabled in CAM mode, and the path branch enables them
					// again. The tangents grid is not touched here.
					checkBoxEnergy.Enabled = false;
					textBoxDeltaOrientation.Enabled = false;
				}
			}
			else
			{
				if (m_OptimizationStatus != OptimizationStatus.Running)
				{
					// The path layout is the reverse of the CAM layout: ButtonAction1 is shown and
					// enabled, ButtonAction2 is hidden and disabled, and the start/stop button
					// gets a different caption.
					ButtonAction1.Visible = true;
					ButtonAction1.Enabled = true;
					ButtonAction2.Visible = false;
					ButtonStartStop.Text = StringTable.StringEntry098();
					
					ButtonAction2.Enabled = false;
					
					dataGridViewBasePoints.Columns[3].Width = 42;
					dataGridViewBasePoints.Columns[4].Width = 42;
					dataGridViewBasePoints.Columns[5].Width = 42;
					dataGridViewBasePoints.Columns[3].Visible = true;
					dataGridViewBasePoints.Columns[4].Visible = true;
					dataGridViewBasePoints.Columns[5].Visible = true;
					dataGridViewBasePoints.Columns[20].Visible = false;
					dataGridViewBasePoints.Columns[21].Visible = false;
					dataGridViewBasePoints.Columns[22].Visible = false;
					
					ColumnE2.HeaderText = StringTable.StringEntry142();
					ColumnF2.HeaderText = StringTable.StringEntry148();
					
					// The cast to object makes == a reference comparison, so this matches only
					// when SelectedItem is the same string instance the table returns, not just an
					// equal text. The spline-type tests in both build methods work the same way.
					// When it does not match, the second text set is used.
					if (comboBoxSplineType.SelectedItem == (object) StringTable.StringEntry085())
					{
						ColumnF2.ToolTipText = StringTable.StringEntry150();
						ColumnE2.ToolTipText = StringTable.StringEntry284();
						ColumnG1.HeaderText = StringTable.StringEntry285();
						ColumnG1.ToolTipText = StringTable.StringEntry286();
						ColumnG2.HeaderText = StringTable.StringEntry287();
						ColumnG2.ToolTipText = StringTable.StringEntry288();
						ColumnH1.HeaderText = StringTable.StringEntry289();
						ColumnH1.ToolTipText = StringTable.StringEntry290();
						ColumnH2.HeaderText = StringTable.StringEntry291();
						ColumnH2.ToolTipText = StringTable.StringEntry292();
						ColumnI1.HeaderText = StringTable.StringEntry293();
						ColumnI1.ToolTipText = StringTable.StringEntry294();
						ColumnI2.HeaderText = StringTable.StringEntry295();
						ColumnI2.ToolTipText = StringTable.StringEntry296();
						ColumnJ1.HeaderText = StringTable.StringEntry297();
						ColumnJ1.ToolTipText = StringTable.StringEntry298();
						ColumnJ2.HeaderText = StringTable.StringEntry299();
						ColumnJ2.ToolTipText = StringTable.StringEntry300();
						ColumnK1.HeaderText = StringTable.StringEntry301();
						ColumnK1.ToolTipText = StringTable.StringEntry302();
						ColumnK2.HeaderText = StringTable.StringEntry303();
						ColumnK2.ToolTipText = StringTable.StringEntry304();
						ColumnL1.HeaderText = StringTable.StringEntry305();
						ColumnL1.ToolTipText = StringTable.StringEntry306();
					}
					else
					{
						ColumnE2.ToolTipText = StringTable.StringEntry307();
						ColumnG1.HeaderText = StringTable.StringEntry308();
						ColumnG1.ToolTipText = StringTable.StringEntry309();
						ColumnG2.HeaderText = StringTable.StringEntry310();
						ColumnG2.ToolTipText = StringTable.StringEntry311();
						ColumnH1.HeaderText = StringTable.StringEntry312();
						ColumnH1.ToolTipText = StringTable.StringEntry313();
						ColumnH2.HeaderText = StringTable.StringEntry314();
						ColumnH2.ToolTipText = StringTable.StringEntry315();
						ColumnI1.HeaderText = StringTable.StringEntry316();
						ColumnI1.ToolTipText = StringTable.StringEntry317();
						ColumnI2.HeaderText = StringTable.StringEntry318();
						ColumnI2.ToolTipText = StringTable.StringEntry319();
						ColumnJ1.HeaderText = StringTable.StringEntry320();
						ColumnJ1.ToolTipText = StringTable.StringEntry321();
						ColumnJ2.HeaderText = StringTable.StringEntry322();
						ColumnJ2.ToolTipText = StringTable.StringEntry323();
						ColumnK1.HeaderText = StringTable.StringEntry324();
						ColumnK1.ToolTipText = StringTable.StringEntry325();
						ColumnK2.HeaderText = StringTable.StringEntry326();
						ColumnK2.ToolTipText = StringTable.StringEntry327();
						ColumnL1.HeaderText = StringTable.StringEntry328();
						ColumnL1.ToolTipText = StringTable.StringEntry329();
					}
					
					// The tangents grid is enabled only in this branch, and only outside a run.
					dataGridViewTangents.Enabled = true;
					checkBoxEnergy.Enabled = true;
					textBoxDeltaOrientation.Enabled = true;
				}
			}
		}
		
		/// <summary>
		/// Builds the CAM splines from the grids and shows the result. The steps run in a fixed
		/// order: mode switch, move parameters, licence check, createDynamicMove, spline data, end
		/// conditions, RecalculateSplines, status text, and finally the graphs window.
		/// </summary>
		public void ButtonCAM_Click(object sender, System.EventArgs e)
		{
			// The last grid row is never read as a point (the count used below is Rows.Count - 1),
			// and a plan needs two points, so two rows or fewer leave nothing to build.
			if (checkBoxProgress.Checked || dataGridViewBasePoints.Rows.Count <= 2)
			{
				return;
			}
			
			// DirtyBit is set before any of the returns below, so a licence refusal still leaves
			// the data marked as changed.
			DirtyBit = true;
			
			// The category has to be CAM before SetDisplayMode reads it. It also makes every
			// CAM-guarded button change below take effect.
			m_OptiCategory = OptimizationCategory.CAM;
			
			SetDisplayMode();
			
			// The enum value is the combo index plus one, so index 0 gives 1 and index 2 gives 3.
			// With no selection the index is -1 and the value becomes 0.
			m_ActualMoveType = (MovementTypes) (comboBoxMoveType.SelectedIndex + 1);
			if (m_ActualMoveType == MovementTypes.BoundedAcceleration)
			{
				// The limits are read only for the bounded-acceleration type: velocity from row 0,
				// column 1 of the tangents grid, and acceleration from row 0, column 2.
				NormMove.VelocityLimit(Convert.ToDouble(dataGridViewTangents[1, 0].Value));
				NormMove.AccelerationLimit(Convert.ToDouble(dataGridViewTangents[2, 0].Value));
			}
			m_MoveTime  = Convert.ToDouble(dataGridViewRamps[0, 0].Value);
			m_StartRamp = Convert.ToDouble(dataGridViewRamps[1, 0].Value);
			m_StopRamp  = Convert.ToDouble(dataGridViewRamps[2, 0].Value);
			
			// This licence check runs before createDynamicMove, so a blocked move type changes no
			// spline data. The buttons and caption are reset before returning.
			if (m_ActualMoveType != MovementTypes.Cycloid && this.License.LicenseKey == StringTable.StringEntry044())
			{
				MessageBox.Show(StringTable.StringEntry275());
				// These two tests are equal and the category was set to CAM above, so here both
				// action buttons are always re-enabled together.
				if (m_OptiCategory == OptimizationCategory.CAM)
				{
					ButtonAction2.Enabled = true;
				}
				if (m_OptiCategory == OptimizationCategory.CAM)
				{
					ButtonAction1.Enabled = true;
				}
				ButtonStartStop.Enabled = true;
				SetText(StringTable.StringEntry109());
				ButtonStartStop.Text = StringTable.StringEntry106();
				return;
			}
			
			// The move type, limits and ramp values are stored in fields just above, so those
			// fields are current when this call runs.
			createDynamicMove(false);
			
			// The point count is the row count minus one, and Y and Z copy the count from X. With
			// 6 grid rows, each spline gets 5 points, numbered 1 to 5.
			spline1D_X.PointCount(dataGridViewBasePoints.Rows.Count - 1);
			spline1D_Y.PointCount(spline1D_X.PointCount());
			spline1D_Z.PointCount(spline1D_X.PointCount());
			// These arrays are indexed 1 to PointCount like the spline arrays, so they need
			// PointCount + 1 slots, and slot 0 is left at 0.
			m_RangePoint = new double[spline1D_Y.PointCount() + 1];
			m_RangeOrientation = new double[spline1D_Y.PointCount() + 1];
			for (int k = 1; k <= spline1D_Y.PointCount(); k++)
			{
				// Spline point k comes from grid row k - 1. X maps each knot to itself, so it is
				// linear in the knot column. Y and Z reuse the same knots and take their values
				// from columns 1 and 2.
				spline1D_X.Knots()[k] = Convert.ToDouble(dataGridViewBasePoints[0, k - 1].Value);
				spline1D_X.Values()[k] = spline1D_X.Knots()[k];
				
				spline1D_Y.Knots()[k] = spline1D_X.Knots()[k];
				spline1D_Y.Values()[k] = Convert.ToDouble(dataGridViewBasePoints[1, k - 1].Value);
				
				spline1D_Z.Knots()[k] = spline1D_X.Knots()[k];
				spline1D_Z.Values()[k] = Convert.ToDouble(dataGridViewBasePoints[2, k - 1].Value);
				
				// Only column 6 is read for smoothing, and Z gets a copy of Y's value at the same
				// point.
				spline1D_Y.SmoothingDistance()[k] = Convert.ToDouble(dataGridViewBasePoints[6, k - 1].Value);
				spline1D_Z.SmoothingDistance()[k] = spline1D_Y.SmoothingDistance()[k];
				
				// Column 8 is stored here as the orientation range. It is also read again below as
				// a flag: exactly 1 constrains the peak of the blend, and of the point-to-point
				// segment, at that point.
				m_RangePoint[k] = Convert.ToDouble(dataGridViewBasePoints[7, k - 1].Value);
				m_RangeOrientation[k] = Convert.ToDouble(dataGridViewBasePoints[8, k - 1].Value);
			}
			
			// X is always linear. Y and Z always get the same type, chosen by matching the
			// selected item against table entries; point-to-point is used when none matches.
			spline1D_X.InterpolationType(SplineTypes.Linear);
			if (comboBoxSplineType.SelectedItem == (object) StringTable.StringEntry107())
			{
				spline1D_Y.InterpolationType(SplineTypes.Linear);
				spline1D_Z.InterpolationType(SplineTypes.Linear);
			}
			else if (comboBoxSplineType.SelectedItem == (object) StringTable.StringEntry197())
			{
				spline1D_Y.InterpolationType(SplineTypes.Cubic);
				spline1D_Z.InterpolationType(SplineTypes.Cubic);
			}
			else if (comboBoxSplineType.SelectedItem == (object) StringTable.StringEntry198())
			{
				spline1D_Y.InterpolationType(SplineTypes.Quartic);
				spline1D_Z.InterpolationType(SplineTypes.Quartic);
			}
			else if (comboBoxSplineType.SelectedItem == (object) StringTable.StringEntry199())
			{
				spline1D_Y.InterpolationType(SplineTypes.Quintic);
				spline1D_Z.InterpolationType(SplineTypes.Quintic);
			}
			else
			{
				spline1D_Y.InterpolationType(SplineTypes.PointToPoint);
				spline1D_Z.InterpolationType(SplineTypes.PointToPoint);
			}
			
			for (int k = 1; k <= spline1D_Y.PointCount(); k++)
			{
				// The blend grade is 2 × index + 1, so combo indexes 0, 1 and 2 give grades 1, 3
				// and 5, cast to PolyGrades.
				spline1D_Y.Blends()[k].Grade((PolyGrades) (2 * comboBoxSmoothGrade.SelectedIndex + 1));
				spline1D_Z.Blends()[k].Grade((PolyGrades) (2 * comboBoxSmoothGrade.SelectedIndex + 1));
				if (Convert.ToDouble(dataGridViewBasePoints[8, k - 1].Value) == 1)
				{
					spline1D_Y.Blends()[k].ConstrainPeak(true);
					spline1D_Z.Blends()[k].ConstrainPeak(true);
				}
				else
				{
					spline1D_Y.Blends()[k].ConstrainPeak(false);
					spline1D_Z.Blends()[k].ConstrainPeak(false);
				}
			}
			
			// Segments run from 1 to PointCount - 1 because n points bound n - 1 segments. Segment
			// k reads row k - 1, the row of its start point.
			for (int k = 1; k < spline1D_Y.PointCount(); k++)
			{
				// Per-segment values are written only for point-to-point splines. Y takes its
				// grade from column 9 and its values from columns 11 to 16. Z takes its grade from
				// column 10 and its values from columns 17 to 22. Each pair of columns holds start
				// and end of velocity, acceleration and jerk.
				if (spline1D_Y.InterpolationType() == SplineTypes.PointToPoint)
				{
					spline1D_Y.Segments()[k].Grade((PolyGrades) (System.Convert.ToInt16(dataGridViewBasePoints[9, k - 1].Value)));
					spline1D_Y.Segments()[k].StartVelocity(Convert.ToDouble(dataGridViewBasePoints[11, k - 1].Value));
					spline1D_Y.Segments()[k].EndVelocity(Convert.ToDouble(dataGridViewBasePoints[12, k - 1].Value));
					spline1D_Y.Segments()[k].StartAcceleration(Convert.ToDouble(dataGridViewBasePoints[13, k - 1].Value));
					spline1D_Y.Segments()[k].EndAcceleration(Convert.ToDouble(dataGridViewBasePoints[14, k - 1].Value));
					spline1D_Y.Segments()[k].StartJerk(Convert.ToDouble(dataGridViewBasePoints[15, k - 1].Value));
					spline1D_Y.Segments()[k].EndJerk(Convert.ToDouble(dataGridViewBasePoints[16, k - 1].Value));
					
					spline1D_Z.Segments()[k].Grade((PolyGrades) (System.Convert.ToInt16(dataGridViewBasePoints[10, k - 1].Value)));
					spline1D_Z.Segments()[k].StartVelocity(Convert.ToDouble(dataGridViewBasePoints[17, k - 1].Value));
					spline1D_Z.Segments()[k].EndVelocity(Convert.ToDouble(dataGridViewBasePoints[18, k - 1].Value));
					spline1D_Z.Segments()[k].StartAcceleration(Convert.ToDouble(dataGridViewBasePoints[19, k - 1].Value));
					spline1D_Z.Segments()[k].EndAcceleration(Convert.ToDouble(dataGridViewBasePoints[20, k - 1].Value));
					spline1D_Z.Segments()[k].StartJerk(Convert.ToDouble(dataGridViewBasePoints[21, k - 1].Value));
					spline1D_Z.Segments()[k].EndJerk(Convert.ToDouble(dataGridViewBasePoints[22, k - 1].Value));
					
					if (Convert.ToDouble(dataGridViewBasePoints[8, k - 1].Value) == 1)
					{
						spline1D_Y.Segments()[k].ConstrainPeak(true);
						spline1D_Z.Segments()[k].ConstrainPeak(true);
					}
					else
					{
						spline1D_Y.Segments()[k].ConstrainPeak(false);
						spline1D_Z.Segments()[k].ConstrainPeak(false);
					}
				}
				
				// This licence test runs once per segment. A positive smoothing distance at point
				// k, or a quartic or quintic type, stops the build when the licence key equals the
				// table entry. Unlike the earlier check, createDynamicMove has already run and the
				// spline data is partly written, and RecalculateSplines is not called.
				if (spline1D_Y.SmoothingDistance()[k] > 0 || spline1D_Y.InterpolationType() == SplineTypes.Quartic || spline1D_Y.InterpolationType() == SplineTypes.Quintic)
				{
					if (License.LicenseKey == StringTable.StringEntry044())
					{
						MessageBox.Show(StringTable.StringEntry275());
						if (m_OptiCategory == OptimizationCategory.CAM)
						{
							ButtonAction2.Enabled = true;
						}
						if (m_OptiCategory == OptimizationCategory.CAM)
						{
							ButtonAction1.Enabled = true;
						}
						ButtonStartStop.Enabled = true;
						SetText(StringTable.StringEntry109());
						ButtonStartStop.Text = StringTable.StringEntry106();
						return;
					}
				}
			}

			// Start boundary values come from the first segment row, end values from the last
			// segment row. With n points that row is n - 2, for example row 3 for 5 points.
			spline1D_Y.StartDerivative(Convert.ToDouble(dataGridViewBasePoints[11, 0].Value));
			spline1D_Y.StartSecondDerivative(Convert.ToDouble(dataGridViewBasePoints[13, 0].Value));
			spline1D_Y.StartThirdDerivative(Convert.ToDouble(dataGridViewBasePoints[15, 0].Value));
			spline1D_Y.EndDerivative(Convert.ToDouble(dataGridViewBasePoints[12, spline1D_Y.PointCount() - 2].Value));
			spline1D_Y.EndSecondDerivative(Convert.ToDouble(dataGridViewBasePoints[14, spline1D_Y.PointCount() - 2].Value));
			spline1D_Y.EndThirdDerivative(Convert.ToDouble(dataGridViewBasePoints[16, spline1D_Y.PointCount() - 2].Value));
			
			spline1D_Z.StartDerivative(Convert.ToDouble(dataGridViewBasePoints[17, 0].Value));
			spline1D_Z.StartSecondDerivative(Convert.ToDouble(dataGridViewBasePoints[19, 0].Value));
			spline1D_Z.StartThirdDerivative(Convert.ToDouble(dataGridViewBasePoints[21, 0].Value));
			spline1D_Z.EndDerivative(Convert.ToDouble(dataGridViewBasePoints[18, spline1D_Z.PointCount() - 2].Value));
			spline1D_Z.EndSecondDerivative(Convert.ToDouble(dataGridViewBasePoints[20, spline1D_Z.PointCount() - 2].Value));
			spline1D_Z.EndThirdDerivative(Convert.ToDouble(dataGridViewBasePoints[22, spline1D_Z.PointCount() - 2].Value));
			// The buttons are disabled only once every entry has been read, so an entry that is no
			// number leaves them usable.
			if (m_OptiCategory == OptimizationCategory.CAM)
			{
				ButtonAction2.Enabled = false;
			}
			if (m_OptiCategory == OptimizationCategory.CAM)
			{
				ButtonAction1.Enabled = false;
			}
			ButtonStartStop.Enabled = false;
			
			// End conditions: when the first and last points have equal, nonzero smoothing, the
			// spline uses its own ends and the boundary derivatives are ignored. Otherwise, any
			// nonzero boundary derivative is moved onto the end blends. When all of them are zero,
			// the spline again uses its own ends. Example: smoothing 0.5 at points 1 and n takes
			// the first branch even with a start velocity of 2.
			if (spline1D_Y.SmoothingDistance()[1] != 0 && spline1D_Y.SmoothingDistance()[1] == spline1D_Y.SmoothingDistance()[spline1D_Y.PointCount()])
			{
				spline1D_Y.UseOwnEnds(true);
			}
			else if (spline1D_Y.StartDerivative() != 0 || spline1D_Y.StartSecondDerivative() != 0 || spline1D_Y.StartThirdDerivative() != 0 ||
			         spline1D_Y.EndDerivative() != 0 || spline1D_Y.EndSecondDerivative() != 0 || spline1D_Y.EndThirdDerivative() != 0)
			{
				// Slot 0 and slot PointCount + 1, just outside the 1-based point range, get copies
				// of the first and last knot and value. The first and last blends receive the
				// boundary velocity, acceleration and jerk.
				spline1D_Y.Knots()[0] = spline1D_Y.Knots()[1];
				spline1D_Y.Values()[0] = spline1D_Y.Values()[1];
				spline1D_Y.Blends()[1].StartVelocity(spline1D_Y.StartDerivative());
				spline1D_Y.Blends()[1].StartAcceleration(spline1D_Y.StartSecondDerivative());
				spline1D_Y.Blends()[1].StartJerk(spline1D_Y.StartThirdDerivative());
				
				spline1D_Y.Knots()[spline1D_Y.PointCount() + 1] = spline1D_Y.Knots()[spline1D_Y.PointCount()];
				spline1D_Y.Values()[spline1D_Y.PointCount() + 1] = spline1D_Y.Values()[spline1D_Y.PointCount()];
				spline1D_Y.Blends()[spline1D_Y.PointCount()].EndVelocity(spline1D_Y.EndDerivative());
				spline1D_Y.Blends()[spline1D_Y.PointCount()].EndAcceleration(spline1D_Y.EndSecondDerivative());
				spline1D_Y.Blends()[spline1D_Y.PointCount()].EndJerk(spline1D_Y.EndThirdDerivative());
				spline1D_Y.UseOwnEnds(false);
			}
			else
			{
				spline1D_Y.UseOwnEnds(true);
			}
			
			// Z makes the same three-way choice, using its own boundary values from columns 17 to
			// 22.
			if (spline1D_Z.SmoothingDistance()[1] != 0 && spline1D_Z.SmoothingDistance()[1] == spline1D_Z.SmoothingDistance()[spline1D_Z.PointCount()])
			{
				spline1D_Z.UseOwnEnds(true);
			}
			else if (spline1D_Z.StartDerivative() != 0 || spline1D_Z.StartSecondDerivative() != 0 || spline1D_Z.StartThirdDerivative() != 0 ||
			         spline1D_Z.EndDerivative() != 0 || spline1D_Z.EndSecondDerivative() != 0 || spline1D_Z.EndThirdDerivative() != 0)
			{
				spline1D_Z.Knots()[0] = spline1D_Z.Knots()[1];
				spline1D_Z.Values()[0] = spline1D_Z.Values()[1];
				spline1D_Z.Blends()[1].StartVelocity(spline1D_Z.StartDerivative());
				spline1D_Z.Blends()[1].StartAcceleration(spline1D_Z.StartSecondDerivative());
				spline1D_Z.Blends()[1].StartJerk(spline1D_Z.StartThirdDerivative());
				
				spline1D_Z.Knots()[spline1D_Z.PointCount() + 1] = spline1D_Z.Knots()[spline1D_Z.PointCount()];
				spline1D_Z.Values()[spline1D_Z.PointCount() + 1] = spline1D_Z.Values()[spline1D_Z.PointCount()];
				spline1D_Z.Blends()[spline1D_Z.PointCount()].EndVelocity(spline1D_Z.EndDerivative());
				spline1D_Z.Blends()[spline1D_Z.PointCount()].EndAcceleration(spline1D_Z.EndSecondDerivative());
				spline1D_Z.Blends()[spline1D_Z.PointCount()].EndJerk(spline1D_Z.EndThirdDerivative());
				spline1D_Z.UseOwnEnds(false);
			}
			else
			{
				spline1D_Z.UseOwnEnds(true);
			}
			
			// Recalculation comes last, so it sees the type, blends, segments and end conditions
			// set above.
			RecalculateSplines();
			
			if (checkBoxPath.Checked)
			{
				string comment = StringTable.StringEntry044();
				double maxForce = 0;
				double runTime = 0;
				// With the path box checked, a result of 0 from WaitForResults(2, ...) puts the
				// returned comment, maximum force and run time into the caption. Both numbers use
				// the same table format string, and one specific comment text is first swapped for
				// another. Any other result, or an unchecked box, gives the same caption the
				// licence returns use.
				if (WaitForResults(2, ref comment, ref maxForce, ref runTime) == 0)
				{
					if (comment == StringTable.StringEntry111())
					{
						comment = StringTable.StringEntry112();
					}
					SetText(StringTable.StringEntry330() + comment + StringTable.StringEntry114() +
					        maxForce.ToString(StringTable.StringEntry115()) + StringTable.StringEntry116() +
					        runTime.ToString(StringTable.StringEntry115()) + StringTable.StringEntry117());
				}
				else
				{
					SetText(StringTable.StringEntry109());
				}
			}
			else
			{
				SetText(StringTable.StringEntry109());
			}
			
			// Reaching here re-enables the buttons disabled above, on the same conditions as the
			// early returns.
			if (m_OptiCategory == OptimizationCategory.CAM)
			{
				ButtonAction2.Enabled = true;
			}
			if (m_OptiCategory == OptimizationCategory.CAM)
			{
				ButtonAction1.Enabled = true;
			}
			ButtonStartStop.Enabled = true;
			ButtonStartStop.Text = StringTable.StringEntry106();
			
			// The graphs window is shown and its charts updated, and both it and this form are set
			// topmost.
			Graphs.Show();
			Graphs.updateCharts(false);
			Graphs.TopMost = true;
			TopMost = true;
		}
		
		/// <summary>
		/// Rebuilds the splines from the grids the same way ButtonCAM_Click does, with these
		/// differences. It sets neither DirtyBit, the category nor the layout. It has no licence
		/// check before createDynamicMove and disables no buttons. It does not wait for results. It
		/// ends by refreshing the graphs. A change to the shared building steps has to be made in
		/// both methods to keep their results alike.
		/// </summary>
		public void ButtonCAMEvaluate()
		{
			// The guards match the click handler: nothing is built while the progress display is
			// on or with two rows or fewer.
			if (checkBoxProgress.Checked || dataGridViewBasePoints.Rows.Count <= 2)
			{
				return;
			}
			
			// Move type, limits and ramps are read exactly as in the click handler and overwrite
			// the same fields.
			m_ActualMoveType = (MovementTypes) (comboBoxMoveType.SelectedIndex + 1);
			if (m_ActualMoveType == MovementTypes.BoundedAcceleration)
			{
				NormMove.VelocityLimit(Convert.ToDouble(dataGridViewTangents[1, 0].Value));
				NormMove.AccelerationLimit(Convert.ToDouble(dataGridViewTangents[2, 0].Value));
			}
			m_MoveTime  = Convert.ToDouble(dataGridViewRamps[0, 0].Value);
			m_StartRamp = Convert.ToDouble(dataGridViewRamps[1, 0].Value);
			m_StopRamp  = Convert.ToDouble(dataGridViewRamps[2, 0].Value);
			
			// No licence test comes before this call, so it runs even when the segment test below
			// refuses the build.
			createDynamicMove(false);
			
			spline1D_X.PointCount(dataGridViewBasePoints.Rows.Count - 1);
			spline1D_Y.PointCount(spline1D_X.PointCount());
			spline1D_Z.PointCount(spline1D_X.PointCount());
			m_RangePoint = new double[spline1D_Y.PointCount() + 1];
			m_RangeOrientation = new double[spline1D_Y.PointCount() + 1];
			for (int k = 1; k <= spline1D_Y.PointCount(); k++)
			{
				spline1D_X.Knots()[k] = Convert.ToDouble(dataGridViewBasePoints[0, k - 1].Value);
				spline1D_X.Values()[k] = spline1D_X.Knots()[k];
				
				spline1D_Y.Knots()[k] = spline1D_X.Knots()[k];
				spline1D_Y.Values()[k] = Convert.ToDouble(dataGridViewBasePoints[1, k - 1].Value);
				
				spline1D_Z.Knots()[k] = spline1D_X.Knots()[k];
				spline1D_Z.Values()[k] = Convert.ToDouble(dataGridViewBasePoints[2, k - 1].Value);
				
				spline1D_Y.SmoothingDistance()[k] = Convert.ToDouble(dataGridViewBasePoints[6, k - 1].Value);
				spline1D_Z.SmoothingDistance()[k] = spline1D_Y.SmoothingDistance()[k];
				
				m_RangePoint[k] = Convert.ToDouble(dataGridViewBasePoints[7, k - 1].Value);
				m_RangeOrientation[k] = Convert.ToDouble(dataGridViewBasePoints[8, k - 1].Value);
			}
			
			spline1D_X.InterpolationType(SplineTypes.Linear);
			if (comboBoxSplineType.SelectedItem == (object) StringTable.StringEntry107())
			{
				spline1D_Y.InterpolationType(SplineTypes.Linear);
				spline1D_Z.InterpolationType(SplineTypes.Linear);
			}
			else if (comboBoxSplineType.SelectedItem == (object) StringTable.StringEntry197())
			{
				spline1D_Y.InterpolationType(SplineTypes.Cubic);
				spline1D_Z.InterpolationType(SplineTypes.Cubic);
			}
			else if (comboBoxSplineType.SelectedItem == (object) StringTable.StringEntry198())
			{
				spline1D_Y.InterpolationType(SplineTypes.Quartic);
				spline1D_Z.InterpolationType(SplineTypes.Quartic);
			}
			else if (comboBoxSplineType.SelectedItem == (object) StringTable.StringEntry199())
			{
				spline1D_Y.InterpolationType(SplineTypes.Quintic);
				spline1D_Z.InterpolationType(SplineTypes.Quintic);
			}
			else
			{
				spline1D_Y.InterpolationType(SplineTypes.PointToPoint);
				spline1D_Z.InterpolationType(SplineTypes.PointToPoint);
			}
			
			for (int k = 1; k <= spline1D_Y.PointCount(); k++)
			{
				spline1D_Y.Blends()[k].Grade((PolyGrades) (2 * comboBoxSmoothGrade.SelectedIndex + 1));
				spline1D_Z.Blends()[k].Grade((PolyGrades) (2 * comboBoxSmoothGrade.SelectedIndex + 1));
				if (Convert.ToDouble(dataGridViewBasePoints[8, k - 1].Value) == 1)
				{
					spline1D_Y.Blends()[k].ConstrainPeak(true);
					spline1D_Z.Blends()[k].ConstrainPeak(true);
				}
				else
				{
					spline1D_Y.Blends()[k].ConstrainPeak(false);
					spline1D_Z.Blends()[k].ConstrainPeak(false);
				}
			}
			
			// The segment loop matches the click handler: point-to-point values per segment, then
			// the per-segment licence test.
			for (int k = 1; k < spline1D_Y.PointCount(); k++)
			{
				if (spline1D_Y.InterpolationType() == SplineTypes.PointToPoint)
				{
					spline1D_Y.Segments()[k].Grade((PolyGrades) (System.Convert.ToInt16(dataGridViewBasePoints[9, k - 1].Value)));
					spline1D_Y.Segments()[k].StartVelocity(Convert.ToDouble(dataGridViewBasePoints[11, k - 1].Value));
					spline1D_Y.Segments()[k].EndVelocity(Convert.ToDouble(dataGridViewBasePoints[12, k - 1].Value));
					spline1D_Y.Segments()[k].StartAcceleration(Convert.ToDouble(dataGridViewBasePoints[13, k - 1].Value));
					spline1D_Y.Segments()[k].EndAcceleration(Convert.ToDouble(dataGridViewBasePoints[14, k - 1].Value));
					spline1D_Y.Segments()[k].StartJerk(Convert.ToDouble(dataGridViewBasePoints[15, k - 1].Value));
					spline1D_Y.Segments()[k].EndJerk(Convert.ToDouble(dataGridViewBasePoints[16, k - 1].Value));
					
					spline1D_Z.Segments()[k].Grade((PolyGrades) (System.Convert.ToInt16(dataGridViewBasePoints[10, k - 1].Value)));
					spline1D_Z.Segments()[k].StartVelocity(Convert.ToDouble(dataGridViewBasePoints[17, k - 1].Value));
					spline1D_Z.Segments()[k].EndVelocity(Convert.ToDouble(dataGridViewBasePoints[18, k - 1].Value));
					spline1D_Z.Segments()[k].StartAcceleration(Convert.ToDouble(dataGridViewBasePoints[19, k - 1].Value));
					spline1D_Z.Segments()[k].EndAcceleration(Convert.ToDouble(dataGridViewBasePoints[20, k - 1].Value));
					spline1D_Z.Segments()[k].StartJerk(Convert.ToDouble(dataGridViewBasePoints[21, k - 1].Value));
					spline1D_Z.Segments()[k].EndJerk(Convert.ToDouble(dataGridViewBasePoints[22, k - 1].Value));
					
					if (Convert.ToDouble(dataGridViewBasePoints[8, k - 1].Value) == 1)
					{
						spline1D_Y.Segments()[k].ConstrainPeak(true);
						spline1D_Z.Segments()[k].ConstrainPeak(true);
					}
					else
					{
						spline1D_Y.Segments()[k].ConstrainPeak(false);
						spline1D_Z.Segments()[k].ConstrainPeak(false);
					}
				}
				
				if (spline1D_Y.SmoothingDistance()[k] > 0 || spline1D_Y.InterpolationType() == SplineTypes.Quartic || spline1D_Y.InterpolationType() == SplineTypes.Quintic)
				{
					// The refusal path sets the same buttons and caption as the click handler
					// does, although this method disabled none of them. Spline data written so far
					// stays as it is.
					if (License.LicenseKey == StringTable.StringEntry044())
					{
						MessageBox.Show(StringTable.StringEntry275());
						if (m_OptiCategory == OptimizationCategory.CAM)
						{
							ButtonAction2.Enabled = true;
						}
						if (m_OptiCategory == OptimizationCategory.CAM)
						{
							ButtonAction1.Enabled = true;
						}
						ButtonStartStop.Enabled = true;
						SetText(StringTable.StringEntry109());
						ButtonStartStop.Text = StringTable.StringEntry106();
						return;
					}
				}
			}

			// The boundary values use the same rows as in the click handler: row 0 for the start
			// and row PointCount - 2 for the end. With 3 points the end row is 1.
			spline1D_Y.StartDerivative(Convert.ToDouble(dataGridViewBasePoints[11, 0].Value));
			spline1D_Y.StartSecondDerivative(Convert.ToDouble(dataGridViewBasePoints[13, 0].Value));
			spline1D_Y.StartThirdDerivative(Convert.ToDouble(dataGridViewBasePoints[15, 0].Value));
			spline1D_Y.EndDerivative(Convert.ToDouble(dataGridViewBasePoints[12, spline1D_Y.PointCount() - 2].Value));
			spline1D_Y.EndSecondDerivative(Convert.ToDouble(dataGridViewBasePoints[14, spline1D_Y.PointCount() - 2].Value));
			spline1D_Y.EndThirdDerivative(Convert.ToDouble(dataGridViewBasePoints[16, spline1D_Y.PointCount() - 2].Value));
			
			spline1D_Z.StartDerivative(Convert.ToDouble(dataGridViewBasePoints[17, 0].Value));
			spline1D_Z.StartSecondDerivative(Convert.ToDouble(dataGridViewBasePoints[19, 0].Value));
			spline1D_Z.StartThirdDerivative(Convert.ToDouble(dataGridViewBasePoints[21, 0].Value));
			spline1D_Z.EndDerivative(Convert.ToDouble(dataGridViewBasePoints[18, spline1D_Z.PointCount() - 2].Value));
			spline1D_Z.EndSecondDerivative(Convert.ToDouble(dataGridViewBasePoints[20, spline1D_Z.PointCount() - 2].Value));
			spline1D_Z.EndThirdDerivative(Convert.ToDouble(dataGridViewBasePoints[22, spline1D_Z.PointCount() - 2].Value));
			
			// The end-condition choice for Y and Z matches the click handler branch for branch.
			if (spline1D_Y.SmoothingDistance()[1] != 0 && spline1D_Y.SmoothingDistance()[1] == spline1D_Y.SmoothingDistance()[spline1D_Y.PointCount()])
			{
				spline1D_Y.UseOwnEnds(true);
			}
			else if (spline1D_Y.StartDerivative() != 0 || spline1D_Y.StartSecondDerivative() != 0 || spline1D_Y.StartThirdDerivative() != 0 ||
			         spline1D_Y.EndDerivative() != 0 || spline1D_Y.EndSecondDerivative() != 0 || spline1D_Y.EndThirdDerivative() != 0)
			{
				spline1D_Y.Knots()[0] = spline1D_Y.Knots()[1];
				spline1D_Y.Values()[0] = spline1D_Y.Values()[1];
				spline1D_Y.Blends()[1].StartVelocity(spline1D_Y.StartDerivative());
				spline1D_Y.Blends()[1].StartAcceleration(spline1D_Y.StartSecondDerivative());
				spline1D_Y.Blends()[1].StartJerk(spline1D_Y.StartThirdDerivative());
				
				spline1D_Y.Knots()[spline1D_Y.PointCount() + 1] = spline1D_Y.Knots()[spline1D_Y.PointCount()];
				spline1D_Y.Values()[spline1D_Y.PointCount() + 1] = spline1D_Y.Values()[spline1D_Y.PointCount()];
				spline1D_Y.Blends()[spline1D_Y.PointCount()].EndVelocity(spline1D_Y.EndDerivative());
				spline1D_Y.Blends()[spline1D_Y.PointCount()].EndAcceleration(spline1D_Y.EndSecondDerivative());
				spline1D_Y.Blends()[spline1D_Y.PointCount()].EndJerk(spline1D_Y.EndThirdDerivative());
				spline1D_Y.UseOwnEnds(false);
			}
			else
			{
				spline1D_Y.UseOwnEnds(true);
			}
			
			if (spline1D_Z.SmoothingDistance()[1] != 0 && spline1D_Z.SmoothingDistance()[1] == spline1D_Z.SmoothingDistance()[spline1D_Z.PointCount()])
			{
				spline1D_Z.UseOwnEnds(true);
			}
			else if (spline1D_Z.StartDerivative() != 0 || spline1D_Z.StartSecondDerivative() != 0 || spline1D_Z.StartThirdDerivative() != 0 ||
			         spline1D_Z.EndDerivative() != 0 || spline1D_Z.EndSecondDerivative() != 0 || spline1D_Z.EndThirdDerivative() != 0)
			{
				spline1D_Z.Knots()[0] = spline1D_Z.Knots()[1];
				spline1D_Z.Values()[0] = spline1D_Z.Values()[1];
				spline1D_Z.Blends()[1].StartVelocity(spline1D_Z.StartDerivative());
				spline1D_Z.Blends()[1].StartAcceleration(spline1D_Z.StartSecondDerivative());
				spline1D_Z.Blends()[1].StartJerk(spline1D_Z.StartThirdDerivative());
				
				spline1D_Z.Knots()[spline1D_Z.PointCount() + 1] = spline1D_Z.Knots()[spline1D_Z.PointCount()];
				spline1D_Z.Values()[spline1D_Z.PointCount() + 1] = spline1D_Z.Values()[spline1D_Z.PointCount()];
				spline1D_Z.Blends()[spline1D_Z.PointCount()].EndVelocity(spline1D_Z.EndDerivative());
				spline1D_Z.Blends()[spline1D_Z.PointCount()].EndAcceleration(spline1D_Z.EndSecondDerivative());
				spline1D_Z.Blends()[spline1D_Z.PointCount()].EndJerk(spline1D_Z.EndThirdDerivative());
				spline1D_Z.UseOwnEnds(false);
			}
			else
			{
				spline1D_Z.UseOwnEnds(true);
			}
			
			RecalculateSplines();
			
			// This single call takes the place of the click handler's status text and graphs
			// window steps.
			RefreshGraphs(StringTable.StringEntry097());
		}
	}
}
