using System;
using System.Windows.Forms;
using MathNet.Numerics.LinearAlgebra.Double;
using App.Text;
using SiMoPoly;

namespace Path3D
{
	public partial class Path3DForm : Form
	{
		private System.ComponentModel.IContainer components;
		internal System.Windows.Forms.Button ButtonAction1;
		internal System.Windows.Forms.Button ButtonAction2;
		internal System.Windows.Forms.Button ButtonStartStop;
		internal System.Windows.Forms.ComboBox comboBoxMoveType;
		internal System.Windows.Forms.ComboBox comboBoxSmoothGrade;
		internal System.Windows.Forms.ComboBox comboBoxSplineType;
		internal System.Windows.Forms.ContextMenuStrip ContextMenuGrid;
		public System.Windows.Forms.DataGridView dataGridViewBasePoints;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnE1;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnF1;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnG1;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnG2;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnH1;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnH2;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnI1;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnI2;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnJ1;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnJ2;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnK1;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnK2;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnL1;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnL2;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnM1;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnM2;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnN1;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnN2;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnO;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnR;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnT;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnU;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnV;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnW;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnX;
		internal System.Windows.Forms.DataGridViewTextBoxColumn ColumnY;
		internal System.Windows.Forms.Label LabelInfo1;
		internal System.Windows.Forms.Label LabelInfo2;
		internal System.Windows.Forms.Label LabelInfo3;
		internal System.Windows.Forms.Label LabelStatusInfo;
		internal System.Windows.Forms.StatusStrip statusStrip;
		internal System.Windows.Forms.TextBox textBoxDeltaOrientation;
		internal System.Windows.Forms.TextBox textBoxDeltaRange;
		internal System.Windows.Forms.ToolStripMenuItem MenuItemInsertRow;
		internal System.Windows.Forms.ToolStripMenuItem MenuItemCopy;
		internal System.Windows.Forms.ToolStripMenuItem MenuItemPaste;
		internal System.Windows.Forms.ToolStripSeparator MenuSeparator;
		internal System.Windows.Forms.ToolStripStatusLabel statusLabel;

		public LanvaNor.LanvaNormizer Parent_LanvaNormizer;
		public bool DirtyBit;
		public bool _appPaused;
		public bool m_DisplayProgress;
		// The status text saved while the progress display replaces it.
		private string savedStatusText;

		// The path (one spline per axis), the CAM curves (X is the master), the curve Graphs shows,
		// the orientation splines and the joint splines.
		internal IPathSpline spline;
		public ISpline1D spline1D_X;
		public ISpline1D spline1D_Y;
		public ISpline1D spline1D_Z;
		public ISpline1D spline1D;
		internal ISpline1D spline1D_ROT_X;
		internal ISpline1D spline1D_ROT_Y;
		internal ISpline1D spline1D_ROT_Z;
		internal ISpline1D[] spline_q;
		// The normalised move law and its profile over 4001 samples: position, velocity,
		// acceleration and jerk.
		internal IMotionSpline NormMove;
		public double[] NormalizedPositions;
		public double[] Velocities;
		public double[] AccelerationProfile;
		public double[] JerkProfile;
		public double m_ParameterLength;
		internal double m_StartRamp;
		internal double m_StopRamp;
		internal MovementTypes m_ActualMoveType;

		internal bool m_PTP;
		internal double[,] m_PTP_SmoothingDistance;
		internal double[,] m_PTP_LeadOffset;
		internal bool m_PTP_OneSmoothingDistance;
		internal bool m_PTP_OneLeadOffset;
		internal double[] m_RangePoint;
		internal double[] m_RangeOrientation;
		internal double m_FixedRangePoint;
		internal double m_FixedRangeOrientation;

		public SiMoPO.IParameterOptimization IOptimization;
		internal SiMoPO.GA.IGeneticAlgorithm GeneticAlgorithm = ParallelRunner.CreateWorker(GlobalMembersPath3DForm.MAXDIMENSION);
		internal SiMoPO.HC.IHillClimbing HillClimbing = OptimizerRunner.CreateOptimizer(GlobalMembersPath3DForm.MAXDIMENSION);
		internal OptimizationType m_OptimizationType;
		internal System.Threading.Thread optimizerThread;
		internal double bestCost;
		internal double BestEnergy;
		internal double bestCandidateEnergy;
		internal int evaluationCount;
		internal double[] SavedValues;
		internal bool FirstPassActive;
		internal bool RunSecondPass;
		public int m_DataBufferFillIndex;

		public License.DefaultSettings License = new License.DefaultSettings();
		public int dof;
		// Point labels and colours of the label mode (move time -1).
		public string[] s_Numbers;
		public int[,] i_NumbersRGB;

		public Path3DForm()
		{
			InitializeComponent();
			m_pointPairs = new float[GlobalMembersPath3DForm.DIMCURVES, GlobalMembersPath3DForm.DIMPOINTS + 1, 26];
			NormalizedPositions = new double[GlobalMembersPath3DForm.DIMPOINTS + 1];
			Velocities = new double[GlobalMembersPath3DForm.DIMPOINTS + 1];
			AccelerationProfile = new double[GlobalMembersPath3DForm.DIMPOINTS + 1];
			JerkProfile = new double[GlobalMembersPath3DForm.DIMPOINTS + 1];
			m_PTP_SmoothingDistance = new double[GlobalMembersPath3DForm.MAXDIMENSION + 1, 6];
			m_PTP_LeadOffset = new double[GlobalMembersPath3DForm.MAXDIMENSION + 1, 6];
			m_RangePoint = new double[GlobalMembersPath3DForm.MAXDIMENSION + 1];
			m_RangeOrientation = new double[GlobalMembersPath3DForm.MAXDIMENSION + 1];
			m_NegativePowerRatios = new double[6];
			s_Numbers = new string[12];
			for (int i = 0; i < s_Numbers.Length; i++)
			{
				s_Numbers[i] = StringTable.StringEntry044();
			}
			i_NumbersRGB = new int[12, 4];

			spline = PathSplineFactory.Create();
			// The path has three axes, X, Y and Z.
			spline.AxisCount(3);
			spline1D_X = Spline1DFactory.Create();
			spline1D_Y = Spline1DFactory.Create();
			spline1D_Z = Spline1DFactory.Create();
			spline1D_ROT_X = Spline1DFactory.Create();
			spline1D_ROT_Y = Spline1DFactory.Create();
			spline1D_ROT_Z = Spline1DFactory.Create();
			spline_q = Spline1DFactory.CreateMany(6);
			NormMove = Spline1DFactory.Create();
			spline1D = spline1D_Z;
			IOptimization = HillClimbing;

			// A default arm, so the licence checks and the robot paths find one before a robot
			// configuration is loaded.
			robot = new SiMoRob.Robot(DefaultRobotLinks(), new DenseMatrix(6, 4));
			dof = 6;
			SetDocumentDefaults();

			Graphs = new GraphsForm(this);
		}

		/// <summary>
		/// An untitled document ("CAM0"): no base points, one empty ramps row and two empty tangents
		/// rows (the code indexes them without adding any), the first entry of each combo, zero
		/// deviations, no options and no robot CAM plan. The category is the caller's.
		/// </summary>
		internal void SetDocumentDefaults()
		{
			RobotCamFileName = StringTable.StringEntry044();
			dataGridViewBasePoints.Rows.Clear();
			dataGridViewRamps.Rows.Clear();
			dataGridViewRamps.Rows.Add();
			dataGridViewTangents.Rows.Clear();
			dataGridViewTangents.Rows.Add();
			dataGridViewTangents.Rows.Add();
			comboBoxSplineType.SelectedIndex = 0;
			comboBoxMoveType.SelectedIndex = 0;
			comboBoxSmoothGrade.SelectedIndex = 0;
			checkBoxGA.Checked = false;
			checkBoxEnergy.Checked = false;
			checkBoxPath.Checked = false;
			textBoxDeltaRange.Text = "0";
			textBoxDeltaOrientation.Text = "0";
			Text = "CAM0";
			SetDisplayMode();
		}

		/// <summary>
		/// A PUMA-like arm in the layout new Robot(L, E) reads, one row per link: joint type, theta,
		/// d, a, alpha, offset, mass, centre of mass, inertia (xx, xy, xz, yy, yz, zz), immobile.
		/// </summary>
		private static DenseMatrix DefaultRobotLinks()
		{
			double h = Math.PI / 2;
			return DenseMatrix.OfArray(new double[,] {
				{ 0, 0, 0.6, 0, h, 0, 10, 0, 0, 0, 0.35, 0, 0, 0.35, 0, 0.35, 0 },
				{ 0, 0, 0, 0.4318, 0, 0, 17.4, -0.2159, 0, 0, 0.13, 0, 0, 0.524, 0, 0.539, 0 },
				{ 0, 0, 0.15005, 0.0203, -h, 0, 4.8, 0, 0, 0.07, 0.066, 0, 0, 0.086, 0, 0.0125, 0 },
				{ 0, 0, 0.4318, 0, h, 0, 0.82, 0, 0.019, 0, 0.0018, 0, 0, 0.0013, 0, 0.0018, 0 },
				{ 0, 0, 0, 0, -h, 0, 0.34, 0, 0, 0, 0.0003, 0, 0, 0.0004, 0, 0.0003, 0 },
				{ 0, 0, 0.1, 0, 0, 0, 0.09, 0, 0, 0.032, 0.00015, 0, 0, 0.00015, 0, 0.00004, 0 } });
		}

		/// <summary>
		/// Fills the normalised profile (position, velocity, acceleration and jerk over the samples)
		/// from the movement type and the ramps. The robotic callers change the path's smoothing or
		/// offsets before they call it, so with rebuildPath it also rebuilds the path.
		/// </summary>
		public void createDynamicMove(bool rebuildPath)
		{
			NormMove.MoveType(m_ActualMoveType);
			NormMove.StartRamp(m_StartRamp);
			NormMove.StopRamp(m_StopRamp);
			double[] state = new double[4];
			for (int i = 0; i <= GlobalMembersPath3DForm.DIMPOINTS; i++)
			{
				NormMove.EvaluateMotion((double)i / GlobalMembersPath3DForm.DIMPOINTS, ref state);
				NormalizedPositions[i] = state[0];
				Velocities[i] = state[1];
				AccelerationProfile[i] = state[2];
				JerkProfile[i] = state[3];
			}
			if (rebuildPath)
			{
				spline.Calculate();
			}
		}

		/// <summary>
		/// The knot of the curve shown in Graphs nearest to x (1..PointCount()).
		/// </summary>
		public void getPointIndex(ref int index, double x)
		{
			index = 1;
			for (int i = 2; i <= spline1D.PointCount(); i++)
			{
				if (Math.Abs(spline1D.Knots()[i] - x) < Math.Abs(spline1D.Knots()[index] - x))
				{
					index = i;
				}
			}
		}

		public bool IsRobotic()
		{
			return m_OptiCategory != OptimizationCategory.CAM;
		}

		private void RefreshStatusBar(object sender, EventArgs e)
		{
			statusStrip.Refresh();
		}
	}
}
