/*
 * Sets up, scores and reads back a remote optimization of the 3D path spline. optimizeSplineRemote
 * chooses the genetic or hill-climbing optimizer and packs the path into one flat vector with
 * bounds and step sizes. The vector holds base-point positions and orientations, then, for path
 * moves, smoothing distances, lead offsets and ramps, then spline offsets. TargetFunction decodes
 * each candidate in that same order into the form's splines, scores it, and on an improvement
 * stores a sampled curve in m_pointPairs and lowers bestCost. resultsSplineRemote decodes the
 * final Values the same way, rebuilds the axis, rotation and, for PTP, joint splines, and updates
 * the display. Because all three share one parameter order, a layout change in one must be made in
 * the others.
 */
using System;
using System.Windows.Forms;
using App.Text;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using SiMoPO;
using SiMoPO.GA;
using SiMoPO.HC;
using SiMoPoly;
using SiMoRob;

namespace Path3D
{
	public partial class Path3DForm : Form
	{
		/// <summary>
		/// Configures the optimizer for a run: it resets the counters TargetFunction updates, sizes
		/// ActiveCount and fills Values, LowerBounds, UpperBounds and Steps in the order the
		/// decoders read them. It then counts the pinned parameters and reports the counts in a
		/// message box.
		/// </summary>
		public void optimizeSplineRemote()
		{
			// bestCost starts at double.MaxValue so that the first candidate that calculates
			// counts as an improvement. A fill index of 0 makes TargetFunction write its first
			// curve into ring slot 1.
			this.m_OptimizationStatus = OptimizationStatus.Running;
			this.m_DataBufferFillIndex = 0;
			this.evaluationCount = 0;
			this.bestCost = double.MaxValue;
			if (this.m_OptimizationType == OptimizationType.GeneticAlgorithms)
			{
				// From here on IOptimization stands for the chosen optimizer. The HillClimbing
				// step arrays are still written only when the type is not GeneticAlgorithms.
				this.IOptimization = this.GeneticAlgorithm;
			}
			else
			{
				this.IOptimization = this.HillClimbing;
			}
			// Lower is better: rejected candidates score double.MaxValue and only a cost below
			// bestCost is kept.
			this.IOptimization.Maximize = 0;
			// Each base point contributes AxisCount() position values and AxisCount() orientation values, hence
			// the factor 2. For example 8 points and 3 axes give 48 parameters before any path
			// extras.
			this.IOptimization.ActiveCount = this.spline.PointCount() * this.spline.AxisCount() * 2;
			// The same three interpolation types guard the filling further down, so ActiveCount
			// and the written layout agree. Any other type gets only the per-point position and
			// orientation parameters.
			if (this.spline.InterpolationType() == SplineTypes.Quintic || this.spline.InterpolationType() == SplineTypes.Linear || this.spline.InterpolationType() == SplineTypes.Cubic)
			{
				if (this.m_Path)
				{
					// The path extras per point are one or six smoothing distances and one or six
					// lead offsets, plus two ramps and three spline offsets. Both flags set gives
					// 2 per point, neither gives 12, which with the 3 offsets and 2 ramps makes 3
					// + 12a + 2 in total.
					if (this.m_PTP_OneLeadOffset && this.m_PTP_OneSmoothingDistance)
					{
						// Both flags set with 8 points adds 3 + 16 + 2 = 21 parameters.
						this.IOptimization.ActiveCount = this.IOptimization.ActiveCount + (3 + 2 * this.spline.PointCount() + 2);
					}
					else if (!this.m_PTP_OneLeadOffset && !this.m_PTP_OneSmoothingDistance)
					{
						this.IOptimization.ActiveCount = this.IOptimization.ActiveCount + (3 + 12 * this.spline.PointCount() + 2);
					}
					else
					{
						// Exactly one flag set gives 1 + 6 = 7 values per point, so 8 points add 3
						// + 56 + 2 = 61.
						this.IOptimization.ActiveCount = this.IOptimization.ActiveCount + (3 + 7 * this.spline.PointCount() + 2);
					}
				}
				else
				{
					// Without path extras only the AxisCount() spline offsets, assumed to be three here,
					// are appended.
					this.IOptimization.ActiveCount = this.IOptimization.ActiveCount + 3;
				}
			}
			// Clears the stop flag that TargetFunction raises while the status is Manual.
			this.IOptimization.StopRequest = 0;
			if (this.m_OptimizationType == OptimizationType.GeneticAlgorithms)
			{
				// Population 10, at most 1000 iterations, crossover rate 0 and mutation rate 0.8,
				// with migration on at threshold 0.001.
				this.GeneticAlgorithm.PopulationSize = 10;
				this.GeneticAlgorithm.MaxIterations = 1000;
				this.GeneticAlgorithm.SetRandomShare(0.0);
				this.GeneticAlgorithm.CrossoverRate = 0.0;
				this.GeneticAlgorithm.MutationRate = 0.8;
				this.GeneticAlgorithm.Parameters.Migration = 1;
				this.GeneticAlgorithm.Parameters.MigrationThreshold = 0.001;
			}
			else
			{
				this.HillClimbing.Mode = SearchTypes.RestartN;
			}
			// stepLevels is written into HillClimbing.F and stepDivisions into HillClimbing.e for every parameter.
			// pathStepDivisions replaces stepDivisions only for the smoothing, lead and ramp parameters.
			int stepLevels;
			int stepDivisions = stepLevels = 0;
			int pathStepDivisions = 0;
			if (this.m_Energy || this.m_PTP)
			{
				// Energy and PTP runs use TargetFunctionEnergy. All other runs use the curvature
				// cost in TargetFunction.
				this.IOptimization.Objective = new TargetFunctionCall(this.TargetFunctionEnergy);
				stepLevels = 6;
				// A negative m_FixedRangePoint between -10 and 0 is truncated into stepDivisions and
				// switches pathStepDivisions to -2 for the path extras. It also sends the position bounds
				// below to the per-point m_RangePoint table.
				if (this.m_Path && this.m_FixedRangePoint < 0.0 && this.m_FixedRangePoint > -10.0)
				{
					// The cast truncates toward zero, so -3.7 gives a stepDivisions of -3.
					stepDivisions = (int)this.m_FixedRangePoint;
					pathStepDivisions = -2;
				}
			}
			else
			{
				this.IOptimization.Objective = new TargetFunctionCall(this.TargetFunction);
				if (this.spline.InterpolationType() == SplineTypes.Cubic)
				{
					// Cubic splines get 0 step levels here and the other types 3. Energy and PTP
					// runs always get 6.
					stepLevels = 0;
				}
				else
				{
					stepLevels = 3;
				}
			}
			int paramIndex = 0;
			// Base points are indexed from 1 to PointCount(), so PointCount() is the last valid index.
			for (int i = 1; i <= this.spline.PointCount(); i++)
			{
				// A non-negative m_FixedRangePoint gives every interior point the same position
				// range. A negative one sends every point to its own entry in m_RangePoint.
				if (this.m_FixedRangePoint >= 0.0)
				{
					for (int j = 0; j < this.spline.AxisCount(); j++)
					{
						// Values()[i] is read with the 1-based point index, and each axis gets its
						// own slot in the vector.
						this.IOptimization.Values[paramIndex] = this.spline.AxisSplines()[j].Values()[i];
						// Only points 3 to PointCount()-2 may move. With 8 points, points 3 to 6
						// get plus or minus m_FixedRangePoint, and points 1, 2, 7 and 8 get equal
						// bounds, which pins them. An m_FixedRangePoint of 0 pins every point.
						if (i > 2 && i < this.spline.PointCount() - 1)
						{
							this.IOptimization.LowerBounds[paramIndex] = this.IOptimization.Values[paramIndex] - this.m_FixedRangePoint;
							this.IOptimization.UpperBounds[paramIndex] = this.IOptimization.Values[paramIndex] + this.m_FixedRangePoint;
						}
						else
						{
							this.IOptimization.LowerBounds[paramIndex] = this.IOptimization.Values[paramIndex];
							this.IOptimization.UpperBounds[paramIndex] = this.IOptimization.Values[paramIndex];
						}
						// Every position and orientation parameter uses a step of 0.001.
						this.IOptimization.Steps[paramIndex] = 0.001;
						if (this.m_OptimizationType != OptimizationType.GeneticAlgorithms)
						{
							this.HillClimbing.StepLevels[paramIndex] = stepLevels;
							this.HillClimbing.StepDivisions[paramIndex] = stepDivisions;
						}
						paramIndex++;
					}
				}
				else
				{
					for (int k = 0; k < this.spline.AxisCount(); k++)
					{
						this.IOptimization.Values[paramIndex] = this.spline.AxisSplines()[k].Values()[i];
						// This branch has no pinning by index, so end points can move unless their
						// m_RangePoint entry is 0.
						this.IOptimization.LowerBounds[paramIndex] = this.IOptimization.Values[paramIndex] - this.m_RangePoint[i];
						this.IOptimization.UpperBounds[paramIndex] = this.IOptimization.Values[paramIndex] + this.m_RangePoint[i];
						this.IOptimization.Steps[paramIndex] = 0.001;
						if (this.m_OptimizationType != OptimizationType.GeneticAlgorithms)
						{
							this.HillClimbing.StepLevels[paramIndex] = stepLevels;
							this.HillClimbing.StepDivisions[paramIndex] = stepDivisions;
						}
						paramIndex++;
					}
				}
				// Orientations follow the same two range rules as positions. They use
				// m_FixedRangeOrientation and the per-point m_RangeOrientation table, and their
				// values come from the three rotation splines.
				if (this.m_FixedRangeOrientation >= 0.0)
				{
					for (int l = 0; l < this.spline.AxisCount(); l++)
					{
						// The switch fills only axes 0 to 2. If AxisCount() were larger, the extra slots
						// would keep whatever value they held before.
						switch (l)
						{
						case 0:
							this.IOptimization.Values[paramIndex] = this.spline1D_ROT_X.Values()[i];
							break;
						case 1:
							this.IOptimization.Values[paramIndex] = this.spline1D_ROT_Y.Values()[i];
							break;
						case 2:
							this.IOptimization.Values[paramIndex] = this.spline1D_ROT_Z.Values()[i];
							break;
						}
						if (i > 2 && i < this.spline.PointCount() - 1)
						{
							this.IOptimization.LowerBounds[paramIndex] = this.IOptimization.Values[paramIndex] - this.m_FixedRangeOrientation;
							this.IOptimization.UpperBounds[paramIndex] = this.IOptimization.Values[paramIndex] + this.m_FixedRangeOrientation;
						}
						else
						{
							this.IOptimization.LowerBounds[paramIndex] = this.IOptimization.Values[paramIndex];
							this.IOptimization.UpperBounds[paramIndex] = this.IOptimization.Values[paramIndex];
						}
						this.IOptimization.Steps[paramIndex] = 0.001;
						if (this.m_OptimizationType != OptimizationType.GeneticAlgorithms)
						{
							this.HillClimbing.StepLevels[paramIndex] = stepLevels;
							this.HillClimbing.StepDivisions[paramIndex] = stepDivisions;
						}
						paramIndex++;
					}
				}
				else
				{
					for (int m = 0; m < this.spline.AxisCount(); m++)
					{
						switch (m)
						{
						case 0:
							this.IOptimization.Values[paramIndex] = this.spline1D_ROT_X.Values()[i];
							break;
						case 1:
							this.IOptimization.Values[paramIndex] = this.spline1D_ROT_Y.Values()[i];
							break;
						case 2:
							this.IOptimization.Values[paramIndex] = this.spline1D_ROT_Z.Values()[i];
							break;
						}
						// A value of -2 for m_FixedRangeOrientation also lands here. It
						// additionally pins the smoothing distances below and, in
						// resultsSplineRemote, switches on the computed joint smoothing.
						this.IOptimization.LowerBounds[paramIndex] = this.IOptimization.Values[paramIndex] - this.m_RangeOrientation[i];
						this.IOptimization.UpperBounds[paramIndex] = this.IOptimization.Values[paramIndex] + this.m_RangeOrientation[i];
						this.IOptimization.Steps[paramIndex] = 0.001;
						if (this.m_OptimizationType != OptimizationType.GeneticAlgorithms)
						{
							this.HillClimbing.StepLevels[paramIndex] = stepLevels;
							this.HillClimbing.StepDivisions[paramIndex] = stepDivisions;
						}
						paramIndex++;
					}
				}
			}
			if (this.spline.InterpolationType() == SplineTypes.Quintic || this.spline.InterpolationType() == SplineTypes.Linear || this.spline.InterpolationType() == SplineTypes.Cubic)
			{
				if (this.m_Path)
				{
					for (int i = 1; i <= this.spline.PointCount(); i++)
					{
						// Writes six smoothing values per point, or only the first when
						// m_PTP_OneSmoothingDistance breaks out after one pass. This matches the
						// 1-or-6 count in ActiveCount.
						for (int n = 0; n < 6; n++)
						{
							this.IOptimization.Values[paramIndex] = this.m_PTP_SmoothingDistance[i, n];
							// The lower bound equals the current value, so a smoothing distance
							// can only grow, up to six times its value. A value of 0.5 gives the
							// range 0.5 to 3.0.
							this.IOptimization.LowerBounds[paramIndex] = this.m_PTP_SmoothingDistance[i, n];
							if (this.m_FixedRangeOrientation == -2.0)
							{
								this.IOptimization.UpperBounds[paramIndex] = this.m_PTP_SmoothingDistance[i, n];
							}
							else
							{
								this.IOptimization.UpperBounds[paramIndex] = 6.0 * this.m_PTP_SmoothingDistance[i, n];
							}
							// Parallel robots use a finer step of 0.001 for smoothing and lead
							// parameters, against 0.01 otherwise.
							if (this.b_IsParallelRobot)
							{
								this.IOptimization.Steps[paramIndex] = 0.001;
							}
							else
							{
								this.IOptimization.Steps[paramIndex] = 0.01;
							}
							if (this.m_OptimizationType != OptimizationType.GeneticAlgorithms)
							{
								this.HillClimbing.StepLevels[paramIndex] = stepLevels;
								this.HillClimbing.StepDivisions[paramIndex] = pathStepDivisions;
							}
							paramIndex++;
							if (this.m_PTP_OneSmoothingDistance)
							{
								break;
							}
						}
						for (int axis = 0; axis < 6; axis++)
						{
							this.IOptimization.Values[paramIndex] = this.m_PTP_LeadOffset[i, axis];
							// Lead offsets may shift by plus or minus 0.25 on interior points
							// only. The two points at each end are pinned, as with positions.
							if (i > 2 && i < this.spline.PointCount() - 1)
							{
								this.IOptimization.LowerBounds[paramIndex] = this.m_PTP_LeadOffset[i, axis] - 0.25;
								this.IOptimization.UpperBounds[paramIndex] = this.m_PTP_LeadOffset[i, axis] + 0.25;
							}
							else
							{
								this.IOptimization.LowerBounds[paramIndex] = this.m_PTP_LeadOffset[i, axis];
								this.IOptimization.UpperBounds[paramIndex] = this.m_PTP_LeadOffset[i, axis];
							}
							if (this.b_IsParallelRobot)
							{
								this.IOptimization.Steps[paramIndex] = 0.001;
							}
							else
							{
								this.IOptimization.Steps[paramIndex] = 0.01;
							}
							if (this.m_OptimizationType != OptimizationType.GeneticAlgorithms)
							{
								this.HillClimbing.StepLevels[paramIndex] = stepLevels;
								this.HillClimbing.StepDivisions[paramIndex] = pathStepDivisions;
							}
							paramIndex++;
							if (this.m_PTP_OneLeadOffset)
							{
								break;
							}
						}
					}
					this.IOptimization.Values[paramIndex] = this.m_StartRamp;
					// Ramps move at most 0.12 either way and stay between 0.08 and 0.5. A start
					// ramp of 0.15 gives the range 0.08 to 0.27, and 0.45 gives 0.33 to 0.5.
					this.IOptimization.LowerBounds[paramIndex] = Math.Max(0.08, this.m_StartRamp - 0.12);
                    this.IOptimization.UpperBounds[paramIndex] = Math.Min(this.m_StartRamp + 0.12, 0.5);
					this.IOptimization.Steps[paramIndex] = 0.01;
					if (this.m_OptimizationType != OptimizationType.GeneticAlgorithms)
					{
						this.HillClimbing.StepLevels[paramIndex] = stepLevels;
						this.HillClimbing.StepDivisions[paramIndex] = pathStepDivisions;
					}
					paramIndex++;
					this.IOptimization.Values[paramIndex] = this.m_StopRamp;
                    this.IOptimization.LowerBounds[paramIndex] = Math.Max(0.08, this.m_StopRamp - 0.12);
                    this.IOptimization.UpperBounds[paramIndex] = Math.Min(this.m_StopRamp + 0.12, 0.5);
					this.IOptimization.Steps[paramIndex] = 0.01;
					if (this.m_OptimizationType != OptimizationType.GeneticAlgorithms)
					{
						this.HillClimbing.StepLevels[paramIndex] = stepLevels;
						this.HillClimbing.StepDivisions[paramIndex] = pathStepDivisions;
					}
					paramIndex++;
					this.createDynamicMove(true);
				}
				// The spline offsets come last and are bounded by plus or minus spline.EndTangent().
				for (int i2 = 0; i2 < this.spline.AxisCount(); i2++)
				{
					// The decoders write this value back into StartTangent and subtract it from
					// every axis value of every point. It therefore acts as one shift applied to
					// the whole path, per axis.
					this.IOptimization.Values[paramIndex] = this.spline.StartTangent()[i2];
					this.IOptimization.LowerBounds[paramIndex] = this.IOptimization.Values[paramIndex] - this.spline.EndTangent()[i2];
					this.IOptimization.UpperBounds[paramIndex] = this.IOptimization.Values[paramIndex] + this.spline.EndTangent()[i2];
					this.IOptimization.Steps[paramIndex] = 0.001;
					if (this.m_OptimizationType != OptimizationType.GeneticAlgorithms)
					{
						this.HillClimbing.StepLevels[paramIndex] = stepLevels;
						this.HillClimbing.StepDivisions[paramIndex] = stepDivisions;
					}
					paramIndex++;
				}
			}
			// paramIndex is reused here as the count of parameters whose bounds are equal, that is, the
			// pinned ones. The message reports the total, the pinned count and the free count.
			paramIndex = 0;
			for (int i2 = 0; i2 < this.IOptimization.ActiveCount; i2++)
			{
				if (this.IOptimization.LowerBounds[i2] == this.IOptimization.UpperBounds[i2])
				{
					paramIndex++;
				}
			}
			MessageBox.Show(this.IOptimization.ActiveCount.ToString() + StringTable.StringEntry099() + paramIndex.ToString() + StringTable.StringEntry100() + (this.IOptimization.ActiveCount - paramIndex).ToString() + StringTable.StringEntry101());
		}

		/// <summary>
		/// Applies the optimizer's final Values to the form. It decodes them in the same order as
		/// TargetFunction, rebuilds knots and smoothing for the axis and rotation splines, and for
		/// PTP runs fills the joint splines via inverse kinematics. It then publishes bestCost and
		/// evaluationCount and returns the form to the Stopped state.
		/// </summary>
		public void resultsSplineRemote()
		{
			int paramIndex = 0;
			for (int i = 1; i <= this.spline.PointCount(); i++)
			{
				for (int j = 0; j < this.spline.AxisCount(); j++)
				{
					// Writes straight into the live axis splines, replacing whatever the last
					// evaluated candidate left there.
					this.spline.AxisSplines()[j].Values()[i] = this.IOptimization.Values[paramIndex];
					paramIndex++;
				}
				int axis = 0;
				while (axis < this.spline.AxisCount())
				{
					switch (axis)
					{
					case 0:
						this.spline1D_ROT_X.Values()[i] = this.IOptimization.Values[paramIndex];
						break;
					case 1:
						this.spline1D_ROT_Y.Values()[i] = this.IOptimization.Values[paramIndex];
						break;
					case 2:
						this.spline1D_ROT_Z.Values()[i] = this.IOptimization.Values[paramIndex];
						break;
					}
					axis++;
					paramIndex++;
				}
			}
			if (this.spline.InterpolationType() == SplineTypes.Quintic || this.spline.InterpolationType() == SplineTypes.Linear || this.spline.InterpolationType() == SplineTypes.Cubic)
			{
				if (this.m_Path)
				{
					for (int i = 1; i <= this.spline.PointCount(); i++)
					{
						// SmoothingDistance()[i] takes the first smoothing value of the point, which is read again
						// by the following loop.
						this.spline.SmoothingDistance()[i] = this.IOptimization.Values[paramIndex];
						for (int k = 0; k < 6; k++)
						{
							this.m_PTP_SmoothingDistance[i, k] = this.IOptimization.Values[paramIndex];
							paramIndex++;
							if (this.m_PTP_OneSmoothingDistance)
							{
								break;
							}
							// This copy is overwritten on the next pass, since paramIndex has already
							// advanced. It only holds for the last k, and a later assignment in
							// the loop replaces it.
							if (this.m_PTP && this.spline.PointCount() >= 4)
							{
								if (i == 2 && k > 0)
								{
									this.m_PTP_SmoothingDistance[i, k] = this.m_PTP_SmoothingDistance[i, 0];
								}
								if (i == this.spline.PointCount() - 1 && k > 0)
								{
									this.m_PTP_SmoothingDistance[i, k] = this.m_PTP_SmoothingDistance[i, 0];
								}
							}
						}
						for (int l = 0; l < 6; l++)
						{
							this.m_PTP_LeadOffset[i, l] = this.IOptimization.Values[paramIndex];
							paramIndex++;
							if (this.m_PTP_OneLeadOffset)
							{
								break;
							}
						}
					}
					// The ramps follow the per-point block, and the spline offsets come last,
					// matching the layout of optimizeSplineRemote.
					this.m_StartRamp = this.IOptimization.Values[paramIndex];
					paramIndex++;
					this.m_StopRamp = this.IOptimization.Values[paramIndex];
					paramIndex++;
                    // Runs after the ramps and per-point path values are stored in the form's
                    // fields.
                    this.createDynamicMove(true);
                }
				for (int i2 = 0; i2 < this.spline.AxisCount(); i2++)
				{
					this.spline.StartTangent()[i2] = this.IOptimization.Values[paramIndex];
					paramIndex++;
				}
				for (int i = 1; i <= this.spline.PointCount(); i++)
				{
					for (int j = 0; j < this.spline.AxisCount(); j++)
					{
						// Applies the offset. An axis value of 100 with an offset of 2 is stored
						// as 98, while the optimizer's vector keeps 100.
						this.spline.AxisSplines()[j].Values()[i] -= this.spline.StartTangent()[j];
					}
				}
			}
            // Recalculating first refreshes the Knots() values, which are copied to the orientation
            // splines before the lead offsets are added.
            this.spline.Calculate();
            for (int i = 1; i <= this.spline.PointCount(); i++)
			{
				// The rotation splines take the axis-0 knot before the lead offsets are added.
				// Axis j then ends at base knot plus lead[i, j], and rotation r at base knot plus
				// lead[i, 3 + r]. A base knot of 4.0 with lead 0.1 becomes 4.1.
				this.spline1D_ROT_X.Knots()[i] = this.spline.AxisSplines()[0].Knots()[i];
				this.spline1D_ROT_Y.Knots()[i] = this.spline1D_ROT_X.Knots()[i];
				this.spline1D_ROT_Z.Knots()[i] = this.spline1D_ROT_X.Knots()[i];
				for (int j = 0; j < 3; j++)
				{
					this.spline.AxisSplines()[j].Knots()[i] += this.m_PTP_LeadOffset[i, j];
					this.spline.AxisSplines()[j].SmoothingDistance()[i] = this.m_PTP_SmoothingDistance[i, j];
				}
				this.spline1D_ROT_X.Knots()[i] += this.m_PTP_LeadOffset[i, 3];
				this.spline1D_ROT_Y.Knots()[i] += this.m_PTP_LeadOffset[i, 4];
				this.spline1D_ROT_Z.Knots()[i] += this.m_PTP_LeadOffset[i, 5];
				// Linear paths, and PTP runs with cubic joint splines, take the rotation smoothing
				// from axis values 3 to 5. Otherwise all three rotations share the point's spline
				// smoothing, raised to at least 1.0 on interior points, so 0.4 becomes 1.0 there
				// but stays 0.4 at the first and last point.
				if (this.spline.InterpolationType() == SplineTypes.Linear || (this.m_PTP && this.spline_q[0].InterpolationType() == SplineTypes.Cubic))
				{
					this.spline1D_ROT_X.SmoothingDistance()[i] = this.m_PTP_SmoothingDistance[i, 3];
					this.spline1D_ROT_Y.SmoothingDistance()[i] = this.m_PTP_SmoothingDistance[i, 4];
					this.spline1D_ROT_Z.SmoothingDistance()[i] = this.m_PTP_SmoothingDistance[i, 5];
				}
				else
				{
					if (i == 1 || i == this.spline.PointCount())
					{
						this.spline1D_ROT_X.SmoothingDistance()[i] = this.spline.SmoothingDistance()[i];
					}
					else
					{
						this.spline1D_ROT_X.SmoothingDistance()[i] = Math.Max(this.spline.SmoothingDistance()[i], 1.0);
					}
					this.spline1D_ROT_Y.SmoothingDistance()[i] = this.spline1D_ROT_X.SmoothingDistance()[i];
					this.spline1D_ROT_Z.SmoothingDistance()[i] = this.spline1D_ROT_X.SmoothingDistance()[i];
				}
			}
			// Only axes 0 to 2 are recalculated, matching the fixed three-axis loops above.
			for (int j = 0; j < 3; j++)
			{
				this.spline.AxisSplines()[j].Calculate();
			}
			this.spline1D_ROT_X.Calculate();
			this.spline1D_ROT_Y.Calculate();
			this.spline1D_ROT_Z.Calculate();
			if (this.m_PTP)
			{
				// With the single-value flags only column 0 was decoded. These loops copy that
				// value to the other five axes before the joint splines read them.
				if (this.m_PTP_OneSmoothingDistance)
				{
					for (int i = 1; i <= this.spline.PointCount(); i++)
					{
						for (int m = 1; m < 6; m++)
						{
							this.m_PTP_SmoothingDistance[i, m] = this.m_PTP_SmoothingDistance[i, 0];
						}
					}
				}
				if (this.m_PTP_OneLeadOffset)
				{
					for (int i = 1; i <= this.spline.PointCount(); i++)
					{
						for (int n = 1; n < 6; n++)
						{
							this.m_PTP_LeadOffset[i, n] = this.m_PTP_LeadOffset[i, 0];
						}
					}
				}
				var pose = new DenseVector(6);
				var joints = new DenseVector(6);
				// Element 1 is π/2 and the rest are zero. This vector is assigned to robot.q
				// before the first inverse kinematics call.
				joints[1] = 1.5707963267948966;
				for (int i = 1; i <= this.spline.PointCount(); i++)
				{
					// With 4 or more points the first and last points are skipped and the rest
					// shift down by one. With 6 points, points 2 to 5 fill joint-spline slots 1 to
					// 4.
					paramIndex = i;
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
						paramIndex = i - 1;
					}
					for (int k = 0; k < 6; k++)
					{
						// The axis-0 knot already includes lead[i, 0]. Subtracting it and adding
						// lead[i, k] gives each joint spline the base knot plus its own lead
						// offset.
						this.spline_q[k].Knots()[paramIndex] = this.spline.AxisSplines()[0].Knots()[i] - this.m_PTP_LeadOffset[i, 0] + this.m_PTP_LeadOffset[i, k];
						this.spline_q[k].SmoothingDistance()[paramIndex] = this.m_PTP_SmoothingDistance[i, k];
					}
					pose[0] = this.spline.AxisSplines()[0].Values()[i];
					pose[1] = this.spline.AxisSplines()[1].Values()[i];
					pose[2] = this.spline.AxisSplines()[2].Values()[i];
					pose[3] = this.spline1D_ROT_X.Values()[i];
					pose[4] = this.spline1D_ROT_Y.Values()[i];
					pose[5] = this.spline1D_ROT_Z.Values()[i];
					// Each call is preceded by assigning the previous point's joint result to
					// robot.q.
					this.robot.q = joints;
					joints = this.robot.inv_kine(pose);
					for (int l = 0; l < 6; l++)
					{
						this.spline_q[l].Values()[paramIndex] = joints[l];
					}
				}
				// This mode replaces the joint smoothing distances with values derived from the
				// change of slope of each joint spline at a point.
				if (this.m_FixedRangeOrientation == -2.0)
				{
					double moveTime = this.m_MoveTime;
					// The parameter length runs from the first to the last knot of axis 0, after
					// the lead offsets were added.
					this.m_ParameterLength = this.spline.AxisSplines()[0].Knots()[this.spline.PointCount()] - this.spline.AxisSplines()[0].Knots()[1];
					for (int i = 1; i <= this.spline.PointCount(); i++)
					{
						paramIndex = i;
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
							paramIndex = i - 1;
						}
						// Only slots 3 to PointCount()-3 are changed, so both neighbours used
						// below exist. With 8 points that is slots 3, 4 and 5.
						if (paramIndex > 2 && paramIndex < this.spline.PointCount() - 2)
						{
							for (int axis = 0; axis < 6; axis++)
							{
								// With m_FixedRangeOrientation at -2, curvatureScale is 0.2 / v²,
								// where v is the parameter length over m_MoveTime. For v = 2 the
								// scale is 0.05, and a slope change of 0.5 gives 0.5 / 0.05 / 2 =
								// 5.
								double curvatureScale = -0.1 * this.m_FixedRangeOrientation / (this.m_ParameterLength / moveTime * (this.m_ParameterLength / moveTime));
								this.spline_q[axis].SmoothingDistance()[paramIndex] = Math.Abs((this.spline_q[axis].Values()[paramIndex + 1] - this.spline_q[axis].Values()[paramIndex]) / (this.spline_q[axis].Knots()[paramIndex + 1] - this.spline_q[axis].Knots()[paramIndex]) - (this.spline_q[axis].Values()[paramIndex] - this.spline_q[axis].Values()[paramIndex - 1]) / (this.spline_q[axis].Knots()[paramIndex] - this.spline_q[axis].Knots()[paramIndex - 1])) / curvatureScale / 2.0;
								// The smoothing distance never falls below 0.1, even where the
								// slope does not change.
								this.spline_q[axis].SmoothingDistance()[paramIndex] = Math.Max(this.spline_q[axis].SmoothingDistance()[paramIndex], 0.1);
							}
						}
					}
				}
				// All six joint splines are recalculated after their knots, values and smoothing
				// are in place.
				for (int i = 0; i < 6; i++)
				{
					this.spline_q[i].Calculate();
				}
			}
			if (this.m_Energy)
			{
				// Energy, PTP and plain runs each use their own label around bestCost and
				// evaluationCount, which TargetFunction accumulated.
				this.SetText(StringTable.StringEntry091() + this.bestCost.ToString() + StringTable.StringEntry092() + this.evaluationCount.ToString());
			}
            else if (this.m_PTP)
            {
                this.SetText(StringTable.StringEntry093() + this.bestCost.ToString() + StringTable.StringEntry092() + this.evaluationCount.ToString());
            }
            else
			{
				this.SetText(StringTable.StringEntry094() + this.bestCost.ToString() + StringTable.StringEntry095() + this.evaluationCount.ToString());
			}
			this.FillBasePointsGrid(StringTable.StringEntry096());
			this.m_OptimizationStatus = OptimizationStatus.Stopped;
			this.SetButtonsEnabled(StringTable.StringEntry097());
			this.ShowResult(StringTable.StringEntry098());
		}

		/// <summary>
		/// Objective for the non-energy runs. It decodes one candidate into the form's splines and
		/// returns its cost, or double.MaxValue when a spline fails to calculate. On a new best it
		/// also stores a sampled curve with joint angles in the next ring slot of m_pointPairs.
		/// </summary>
		public double TargetFunction(IParameterOptimization optimizer)
		{
			int paramIndex = 0;
			for (int i = 1; i <= this.spline.PointCount(); i++)
			{
				for (int j = 0; j < this.spline.AxisCount(); j++)
				{
					// The candidate is written into the live splines and not copied. After the run
					// they hold the last evaluated candidate, which resultsSplineRemote overwrites
					// from IOptimization.Values.
					this.spline.AxisSplines()[j].Values()[i] = optimizer.Values[paramIndex];
					paramIndex++;
				}
				int axis = 0;
				while (axis < this.spline.AxisCount())
				{
					switch (axis)
					{
					case 0:
						this.spline1D_ROT_X.Values()[i] = optimizer.Values[paramIndex];
						break;
					case 1:
						this.spline1D_ROT_Y.Values()[i] = optimizer.Values[paramIndex];
						break;
					case 2:
						this.spline1D_ROT_Z.Values()[i] = optimizer.Values[paramIndex];
						break;
					}
					axis++;
					paramIndex++;
				}
			}
			bool recalculated = false;
			if (this.spline.InterpolationType() == SplineTypes.Quintic || this.spline.InterpolationType() == SplineTypes.Linear || this.spline.InterpolationType() == SplineTypes.Cubic)
			{
				if (this.m_Path)
				{
					for (int i = 1; i <= this.spline.PointCount(); i++)
					{
						// Each point holds one or six smoothing distances and then one or six lead
						// offsets, as optimizeSplineRemote lays them out; a single value serves all
						// six axes.
						this.spline.SmoothingDistance()[i] = optimizer.Values[paramIndex];
						for (int n = 0; n < 6; n++)
						{
							this.m_PTP_SmoothingDistance[i, n] = optimizer.Values[this.m_PTP_OneSmoothingDistance ? paramIndex : paramIndex + n];
						}
						paramIndex += this.m_PTP_OneSmoothingDistance ? 1 : 6;
						for (int n = 0; n < 6; n++)
						{
							this.m_PTP_LeadOffset[i, n] = optimizer.Values[this.m_PTP_OneLeadOffset ? paramIndex : paramIndex + n];
						}
						paramIndex += this.m_PTP_OneLeadOffset ? 1 : 6;
					}
					this.m_StartRamp = optimizer.Values[paramIndex];
					paramIndex++;
					this.m_StopRamp = optimizer.Values[paramIndex];
					paramIndex++;
				}
				for (int j = 0; j < this.spline.AxisCount(); j++)
				{
					this.spline.StartTangent()[j] = optimizer.Values[paramIndex];
					paramIndex++;
				}
				for (int i = 1; i <= this.spline.PointCount(); i++)
				{
					for (int j = 0; j < this.spline.AxisCount(); j++)
					{
						// The subtraction always starts from the optimizer's values written above,
						// so the shift does not accumulate across evaluations.
						this.spline.AxisSplines()[j].Values()[i] -= this.spline.StartTangent()[j];
					}
				}
                if (this.m_Path)
				{
					// When createDynamicMove runs, the short-circuit in the next condition skips
					// spline.Calculate, and its result is not checked.
					this.createDynamicMove(true);
					recalculated = true;
				}
			}
			double cost;
			if (recalculated || this.spline.Calculate() == 0)
			{
				this.spline.EvaluateExtrema();
				cost = 0.0;
				// An example of the cost: squared spreads of 9 and 16 give a root of 5. With
				// MaxCurvatures()[0] at 2 and a parameter length of 10, the cost is 17.
				for (int i = 1; i < this.spline.PointCount(); i++)
				{
					cost += Math.Pow(this.spline.MaxCurvatures()[i] - this.spline.MinCurvatures()[i], 2.0);
				}
				// The cost is the root of the summed squared differences between MaxCurvatures() and MinCurvatures() over
				// points 1 to PointCount()-1, plus MaxCurvatures()[0], plus the parameter length.
				cost = Math.Sqrt(cost) + this.spline.MaxCurvatures()[0] + (this.spline.AxisSplines()[0].Knots()[this.spline.PointCount()] - this.spline.AxisSplines()[0].Knots()[1]);
			}
			else
			{
				// A spline that does not calculate gives cost MaxValue, which can never beat
				// bestCost.
				cost = double.MaxValue;
			}
			if (cost < this.bestCost)
			{
				this.m_ParameterLength = this.spline.AxisSplines()[0].Knots()[this.spline.PointCount()] - this.spline.AxisSplines()[0].Knots()[1];
				int bufferIndex;
				// The ring wraps from DIMCURVES-1 back to 1, so slot 0 is never written. With
				// DIMCURVES at 10, a fill index of 8 gives 9, and 9 gives 1.
				if (this.m_DataBufferFillIndex >= GlobalMembersPath3DForm.DIMCURVES - 1)
				{
					bufferIndex = 1;
				}
				else
				{
					bufferIndex = this.m_DataBufferFillIndex + 1;
				}
				for (int i = 1; i <= this.spline.PointCount(); i++)
				{
					this.spline1D_ROT_X.Knots()[i] = this.spline.AxisSplines()[0].Knots()[i];
					this.spline1D_ROT_Y.Knots()[i] = this.spline1D_ROT_X.Knots()[i];
					this.spline1D_ROT_Z.Knots()[i] = this.spline1D_ROT_X.Knots()[i];
					for (int j = 0; j < 3; j++)
					{
						this.spline.AxisSplines()[j].Knots()[i] += this.m_PTP_LeadOffset[i, j];
						this.spline.AxisSplines()[j].SmoothingDistance()[i] = this.m_PTP_SmoothingDistance[i, j];
					}
					this.spline1D_ROT_X.Knots()[i] += this.m_PTP_LeadOffset[i, 3];
					this.spline1D_ROT_Y.Knots()[i] += this.m_PTP_LeadOffset[i, 4];
					this.spline1D_ROT_Z.Knots()[i] += this.m_PTP_LeadOffset[i, 5];
					if (this.spline.InterpolationType() == SplineTypes.Linear || (this.m_PTP && this.spline_q[0].InterpolationType() == SplineTypes.Cubic))
					{
						this.spline1D_ROT_X.SmoothingDistance()[i] = this.m_PTP_SmoothingDistance[i, 3];
						this.spline1D_ROT_Y.SmoothingDistance()[i] = this.m_PTP_SmoothingDistance[i, 4];
						this.spline1D_ROT_Z.SmoothingDistance()[i] = this.m_PTP_SmoothingDistance[i, 5];
					}
					else
					{
						if (i == 1 || i == this.spline.PointCount())
						{
							this.spline1D_ROT_X.SmoothingDistance()[i] = this.spline.SmoothingDistance()[i];
						}
						else
						{
							this.spline1D_ROT_X.SmoothingDistance()[i] = Math.Max(this.spline.SmoothingDistance()[i], 1.0);
						}
						this.spline1D_ROT_Y.SmoothingDistance()[i] = this.spline1D_ROT_X.SmoothingDistance()[i];
						this.spline1D_ROT_Z.SmoothingDistance()[i] = this.spline1D_ROT_X.SmoothingDistance()[i];
					}
				}
				// These end conditions are set before the Calculate calls below. Cubic paths use
				// 1E+30 as the first derivative and the other types 0, and the second derivatives
				// are always 0.
				if (this.spline.InterpolationType() == SplineTypes.Cubic)
				{
					this.spline1D_ROT_X.StartDerivative(1E+30);
					this.spline1D_ROT_X.EndDerivative(1E+30);
					this.spline1D_ROT_Y.StartDerivative(1E+30);
					this.spline1D_ROT_Y.EndDerivative(1E+30);
					this.spline1D_ROT_Z.StartDerivative(1E+30);
					this.spline1D_ROT_Z.EndDerivative(1E+30);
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
				for (int j = 0; j < 3; j++)
				{
					// Any spline that fails to calculate rejects the candidate with cost MaxValue,
					// before bestCost takes its cost.
					if (this.spline.AxisSplines()[j].Calculate() != 0)
					{
						// Returning here leaves bestCost, the ring and evaluationCount unchanged,
						// and skips the Manual stop check.
						return double.MaxValue;
					}
				}
				if (this.spline1D_ROT_X.Calculate() != 0 || this.spline1D_ROT_Y.Calculate() != 0 || this.spline1D_ROT_Z.Calculate() != 0)
				{
					return double.MaxValue;
				}
				// bestCost moves only after all three axis splines and all three rotation splines
				// have calculated.
				this.bestCost = cost;
				var pose = new DenseVector(6);
				var joints = new DenseVector(6);
				// DIMPOINTS+1 samples are taken, since k includes DIMPOINTS. Each normalized
				// position is scaled by the parameter length, so 0.5 with a length of 12 evaluates
				// at 6.
				for (int k = 0; k <= GlobalMembersPath3DForm.DIMPOINTS; k++)
				{
					this.spline.AxisSplines()[0].Evaluate(this.NormalizedPositions[k] * this.m_ParameterLength);
					this.spline.AxisSplines()[1].Evaluate(this.NormalizedPositions[k] * this.m_ParameterLength);
					this.spline.AxisSplines()[2].Evaluate(this.NormalizedPositions[k] * this.m_ParameterLength);
					// Each sample holds 14 floats: positions in 0 to 3, rotations in 4 to 6, joint
					// angles in 7 to 12, and a zero in 13.
					this.m_pointPairs[bufferIndex, k, 0] = Convert.ToSingle(this.spline.AxisSplines()[0].Value());
					this.m_pointPairs[bufferIndex, k, 1] = Convert.ToSingle(this.spline.AxisSplines()[0].Value());
					this.m_pointPairs[bufferIndex, k, 2] = Convert.ToSingle(this.spline.AxisSplines()[1].Value());
					this.m_pointPairs[bufferIndex, k, 3] = Convert.ToSingle(this.spline.AxisSplines()[2].Value());
					this.spline1D_ROT_X.Evaluate(this.NormalizedPositions[k] * this.m_ParameterLength);
					this.m_pointPairs[bufferIndex, k, 4] = Convert.ToSingle(this.spline1D_ROT_X.Value());
					this.spline1D_ROT_Y.Evaluate(this.NormalizedPositions[k] * this.m_ParameterLength);
					this.m_pointPairs[bufferIndex, k, 5] = Convert.ToSingle(this.spline1D_ROT_Y.Value());
					this.spline1D_ROT_Z.Evaluate(this.NormalizedPositions[k] * this.m_ParameterLength);
					this.m_pointPairs[bufferIndex, k, 6] = Convert.ToSingle(this.spline1D_ROT_Z.Value());
					pose[0] = this.spline.AxisSplines()[0].Value();
					pose[1] = this.spline.AxisSplines()[1].Value();
					pose[2] = this.spline.AxisSplines()[2].Value();
					pose[3] = this.spline1D_ROT_X.Value();
					pose[4] = this.spline1D_ROT_Y.Value();
					pose[5] = this.spline1D_ROT_Z.Value();
					// Unlike resultsSplineRemote, robot.q is not set before this call.
					joints = this.robot.inv_kine(pose);
					for (int l = 0; l < 6; l++)
					{
						this.m_pointPairs[bufferIndex, k, l + 7] = Convert.ToSingle(joints[l]);
					}
					this.m_pointPairs[bufferIndex, k, 13] = 0f;
				}
				// The fill index moves to the new slot only after the whole curve is written
				// there.
				this.m_DataBufferFillIndex = bufferIndex;
			}
			this.evaluationCount++;
			// Graphs are refreshed on every second evaluation, and only while the form is not
			// paused and spline1D is not spline1D_Z.
			if (!this._appPaused && this.spline1D != this.spline1D_Z && this.evaluationCount % 2 == 0)
			{
				this.RefreshGraphs(StringTable.StringEntry097());
			}
			if (this.evaluationCount % 10 == 0)
			{
				// Every tenth evaluation shows bestCost and the count together with the cost just
				// computed.
				this.SetText(StringTable.StringEntry094() + this.bestCost.ToString() + StringTable.StringEntry095() + this.evaluationCount.ToString() + StringTable.StringEntry102() + cost.ToString());
			}
			if (this.m_OptimizationStatus == OptimizationStatus.Manual)
			{
				// Manual status signals the optimizer through StopRequest = 1.
				optimizer.StopRequest = 1;
			}
			return cost;
		}
	}
}
