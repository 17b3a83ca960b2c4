using System;
using System.Windows.Forms;
using App.Text;
using SiMoPoly;

namespace Path3D
{
	public partial class Path3DForm : Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button ButtonAction1;
		private System.Windows.Forms.Button ButtonAction2;
		private System.Windows.Forms.Button ButtonStartStop;
		private System.Windows.Forms.ComboBox comboBoxMoveType;
		private System.Windows.Forms.ComboBox comboBoxSmoothGrade;
		private System.Windows.Forms.ComboBox comboBoxSplineType;
		private System.Windows.Forms.ContextMenuStrip ContextMenuGrid;
		public System.Windows.Forms.DataGridView dataGridViewBasePoints;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnE1;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnF1;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnG1;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnG2;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnH1;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnH2;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnI1;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnI2;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnJ1;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnJ2;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnK1;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnK2;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnL1;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnL2;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnM1;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnM2;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnN1;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnN2;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnO;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnR;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnT;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnU;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnV;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnW;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnX;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnY;
		private System.Windows.Forms.Label LabelInfo1;
		private System.Windows.Forms.Label LabelInfo2;
		private System.Windows.Forms.Label LabelInfo3;
		private System.Windows.Forms.Label LabelStatusInfo;
		private System.Windows.Forms.StatusStrip statusStrip;
		private System.Windows.Forms.TextBox textBoxDeltaOrientation;
		private System.Windows.Forms.TextBox textBoxDeltaRange;
		private System.Windows.Forms.ToolStripMenuItem MenuItemClear;
		private System.Windows.Forms.ToolStripMenuItem MenuItemCopy;
		private System.Windows.Forms.ToolStripMenuItem MenuItemPaste;
		private System.Windows.Forms.ToolStripSeparator MenuSeparator;
		private System.Windows.Forms.ToolStripStatusLabel statusLabel;

		public LanvaNor.LanvaNormizer Parent_LanvaNormizer;
		public bool DirtyBit;
		public bool _appPaused;
		public bool m_DisplayProgress;
		// The status text saved while the progress display replaces it.
		private string licenseFileName;

		// The path (one spline per axis), the CAM curves (X is the master), the curve Graphs shows,
		// the orientation splines and the joint splines.
		internal IIndexedStore spline;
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
		internal ISpline1D NormMove;
		public double[] NormalizedPositions;
		public double[] Velocities;
		public double[] AccelerationProfile;
		public double[] m_j;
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
		internal OpimizationType m_OpimizationType;
		internal System.Threading.Thread thread1;
		internal double bestCost;
		internal double BestEnergy;
		internal double currentValue;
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
			m_j = new double[GlobalMembersPath3DForm.DIMPOINTS + 1];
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

			spline = AltIndividualFactory.CreateAltIndividual();
			// The path has three axes, X, Y and Z.
			spline.Reset(3);
			spline1D_X = IndividualFactory.CreateIndividual();
			spline1D_Y = IndividualFactory.CreateIndividual();
			spline1D_Z = IndividualFactory.CreateIndividual();
			spline1D_ROT_X = IndividualFactory.CreateIndividual();
			spline1D_ROT_Y = IndividualFactory.CreateIndividual();
			spline1D_ROT_Z = IndividualFactory.CreateIndividual();
			spline_q = IndividualFactory.CreateIndividuals(6);
			NormMove = IndividualFactory.CreateIndividual();
			spline1D = spline1D_Z;
			IOptimization = HillClimbing;

			// A default arm, so the licence checks and the robot paths find one before a robot
			// configuration is loaded.
			robot = new SiMoRob.Robot(DefaultRobotLinks(), new MathNet.Numerics.LinearAlgebra.Double.DenseMatrix(6, 4));
			dof = 6;
			RobotCamFileName = StringTable.StringEntry044();

			dataGridViewRamps.Rows.Add();
			dataGridViewTangents.Rows.Add();
			dataGridViewTangents.Rows.Add();
			comboBoxSplineType.SelectedIndex = 0;
			comboBoxMoveType.SelectedIndex = 0;
			comboBoxSmoothGrade.SelectedIndex = 0;
			textBoxDeltaRange.Text = "0";
			textBoxDeltaOrientation.Text = "0";
			Text = "CAM0";

			Graphs = new GraphsForm(this);
		}
	}
}
