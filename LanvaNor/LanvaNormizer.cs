using System;
using System.ComponentModel;
using System.Windows.Forms;
using Path3D;

namespace LanvaNor
{
	/// <summary>
	/// The document and automation object: owns the path dialog and gives automation clients and
	/// the hosts (Form1, the WPF window) its files, settings, optimizer parameters and results.
	/// </summary>
	public partial class LanvaNormizer : Component, ILanvaNor
	{
		public Path3DForm Path3DDialog;
		public string StartupFileName;

		// Arm geometry of the loaded robot configuration, read by the 3D view.
		private float robotLength1, robotLength2, robotLengthToolVector;
		private float robotBaseEccentricityX, robotBaseEccentricityZ;
		private float robotOriginX, robotOriginY, robotOriginZ;

		public LanvaNormizer()
		{
			Path3DDialog = new Path3DForm();
			Path3DDialog.Parent_LanvaNormizer = this;
		}

		public void ShowCOMDialog()
		{
			Path3DDialog.Show();
			Path3DDialog.BringToFront();
		}

		public double TargetFunctionEnergy()
		{
			return Path3DDialog.TargetFunctionEnergyRemote();
		}

		public int Dimension
		{
			get { return Path3DDialog.IOptimization.ActiveCount; }
		}

		public double GetOptiPara(int Id)
		{
			return Path3DDialog.IOptimization.Values[Id];
		}

		public void SetOptiPara(int Id, double value)
		{
			Path3DDialog.IOptimization.Values[Id] = value;
		}

		public double GetOptiParaMin(int Id)
		{
			return Path3DDialog.IOptimization.LowerBounds[Id];
		}

		public double GetOptiParaMax(int Id)
		{
			return Path3DDialog.IOptimization.UpperBounds[Id];
		}

		/// <summary>
		/// Prepares a run driven from outside: Path lets the optimizer move the path parameters
		/// (smoothing, lead offsets, ramps), and Smooth takes the orientation box's codes (-3 lead
		/// offsets per axis, -4 smoothing per axis, -5 both, otherwise one value for all axes). The
		/// path is computed from the grid and the parameter vector laid out, for GetOptiPara,
		/// TargetFunctionEnergy and SetResults.
		/// </summary>
		public void SetPathAndSmoothOptions(int Path, int Smooth)
		{
			Path3DDialog.m_Path = Path != 0;
			Path3DDialog.m_PTP_OneSmoothingDistance = Smooth != -4 && Smooth != -5;
			Path3DDialog.m_PTP_OneLeadOffset = Smooth != -3 && Smooth != -5;
			Path3DDialog.m_FixedRangePoint = Convert.ToDouble(Path3DDialog.textBoxDeltaRange.Text);
			Path3DDialog.m_OptimizationType = Path3DDialog.checkBoxGA.Checked ? Path3DForm.OptimizationType.GeneticAlgorithms : Path3DForm.OptimizationType.HillClimbing;
			Path3DDialog.ButtonManualRemote();
			Path3DDialog.optimizeSplineRemote();
		}

		public void SetResults()
		{
			Path3DDialog.resultsSplineRemote();
		}

		public float Robot_Length1 { get { return robotLength1; } }
		public float Robot_Length2 { get { return robotLength2; } }
		public float Robot_OffsetPivot { get { return Path3DDialog.Robot_OffsetPivot; } }
		public float Robot_LengthToolVector { get { return robotLengthToolVector; } }
		public float Robot_BaseEccentricityX { get { return robotBaseEccentricityX; } }
		public float Robot_BaseEccentricityZ { get { return robotBaseEccentricityZ; } }
		public float Robot_origin_x { get { return robotOriginX; } }
		public float Robot_origin_y { get { return robotOriginY; } }
		public float Robot_origin_z { get { return robotOriginZ; } }

		public float[,,] Points
		{
			get { return Path3DDialog.m_pointPairs; }
		}

		public float GetPointValue(int curveId, int pointId, int coordinateId)
		{
			return Path3DDialog.m_pointPairs[curveId, pointId, coordinateId];
		}

		public void SetPointValue(int curveId, int pointId, int coordinateId, float value)
		{
			Path3DDialog.m_pointPairs[curveId, pointId, coordinateId] = value;
		}

		public char GetNumbers(int index1, int index2)
		{
			return Path3DDialog.s_Numbers[index1][index2];
		}

		public int GetNumbersRGB(int index1, int index2)
		{
			return Path3DDialog.i_NumbersRGB[index1, index2];
		}

		public int GetNumbersLength(int index1)
		{
			return Path3DDialog.s_Numbers[index1].Length;
		}

		/// <summary>
		/// The duration of the move the results are sampled over, so a viewer can replay them.
		/// </summary>
		public float m_Runtime
		{
			get { return (float)Path3DDialog.m_MoveTime; }
		}

		public int m_OptimizationStatus
		{
			get { return (int)Path3DDialog.m_OptimizationStatus; }
			set { Path3DDialog.m_OptimizationStatus = (OptimizationStatus)value; }
		}

		public int m_DataBufferFillIndex
		{
			get { return Path3DDialog.m_DataBufferFillIndex; }
			set { Path3DDialog.m_DataBufferFillIndex = value; }
		}

		public bool m_DisplayProgress
		{
			get { return Path3DDialog.m_DisplayProgress; }
			set { Path3DDialog.m_DisplayProgress = value; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Path3DDialog.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
