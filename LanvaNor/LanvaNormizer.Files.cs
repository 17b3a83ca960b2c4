using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Windows.Forms;
using MathNet.Numerics.LinearAlgebra.Double;
using App.Text;
using SiMoPoly;
using Path3D;

namespace LanvaNor
{
	public partial class LanvaNormizer
	{
		private const string XmlFilter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";

		// Column names of the robot configuration's tables, in the order new Robot(L, E) reads
		// them (see the Link class).
		private static readonly string[] LinkColumns = { "JointType", "Theta", "D", "A", "Alpha", "Offset", "Mass",
			"CmX", "CmY", "CmZ", "Ixx", "Ixy", "Ixz", "Iyy", "Iyz", "Izz", "Immobile" };
		private static readonly string[] MotorColumns = { "Im", "Gr", "B", "Cf" };

		// The robot configuration loaded last, which a saved document names.
		private string robotConfigFileName = StringTable.StringEntry044();
		// The application the machine controller runs: every CAM plan carries it, and FileLoad2D
		// reads plans of this one only.
		private string camApplication = "Annin_11_bal";
		// The 3D viewer's key holder.
		private ExportDefaults viewerLicense = new ExportDefaults();

		public void FileNewRobotic()
		{
			FileNew(OptimizationCategory.Robotic);
		}

		public void FileNewCAM()
		{
			FileNew(OptimizationCategory.CAM);
		}

		private void FileNew(OptimizationCategory category)
		{
			Path3DDialog.m_OptiCategory = category;
			Path3DDialog.m_OptimizationStatus = OptimizationStatus.NoOpti;
			Path3DDialog.SetDocumentDefaults();
			Path3DDialog.m_DataBufferFillIndex = 0;
			Path3DDialog.DirtyBit = false;
		}

		public void FileOpen()
		{
			OpenAndRead(FileOpenWithFileName);
		}

		/// <summary>
		/// Reads a document written by FileWrite: the settings row, the grids, the robot CAM plan it
		/// names (which the Manual button then loads) and, last, the robot configuration it names;
		/// relative names are taken from the document's folder. The caption becomes the full path,
		/// which WaitForResults writes CAM.xml beside.
		/// </summary>
		public void FileOpenWithFileName(string FileName)
		{
			try
			{
				DataSet document = new DataSet();
				document.ReadXml(FileName);
				string folder = Path.GetDirectoryName(Path.GetFullPath(FileName));
				DataRow settings = document.Tables["Settings"].Rows[0];
				Path3DDialog.m_OptiCategory = (OptimizationCategory)Convert.ToInt32(settings["Category"]);
				Path3DDialog.m_OptimizationStatus = OptimizationStatus.NoOpti;
				// By index: the code compares the selected items with the table's own instances.
				Path3DDialog.comboBoxSplineType.SelectedIndex = Convert.ToInt32(settings["SplineType"]);
				Path3DDialog.comboBoxMoveType.SelectedIndex = Convert.ToInt32(settings["MoveType"]);
				Path3DDialog.comboBoxSmoothGrade.SelectedIndex = Convert.ToInt32(settings["SmoothGrade"]);
				Path3DDialog.checkBoxGA.Checked = Convert.ToBoolean(settings["GA"]);
				Path3DDialog.checkBoxEnergy.Checked = Convert.ToBoolean(settings["Energy"]);
				Path3DDialog.checkBoxPath.Checked = Convert.ToBoolean(settings["Path"]);
				Path3DDialog.textBoxDeltaRange.Text = settings["DeltaRange"].ToString();
				Path3DDialog.textBoxDeltaOrientation.Text = settings["DeltaOrientation"].ToString();
				FillGrid(Path3DDialog.dataGridViewBasePoints, document.Tables["BasePoints"]);
				FillGrid(Path3DDialog.dataGridViewRamps, document.Tables["Ramps"]);
				FillGrid(Path3DDialog.dataGridViewTangents, document.Tables["Tangents"]);
				Path3DDialog.RobotCamFileName = StringTable.StringEntry044();
				if (settings["RobotCam"].ToString() != StringTable.StringEntry044())
				{
					Path3DDialog.RobotCamFileName = Path.Combine(folder, settings["RobotCam"].ToString());
				}
				Path3DDialog.Text = Path.GetFullPath(FileName);
				Path3DDialog.m_DataBufferFillIndex = 0;
				Path3DDialog.SetDisplayMode();
				Path3DDialog.DirtyBit = false;
				// Last, so that the document stays open when its arm can't be read.
				if (settings["RobotConfig"].ToString() != StringTable.StringEntry044())
				{
					LoadRobotConfig(Path.Combine(folder, settings["RobotConfig"].ToString()));
				}
			}
			catch (Exception e)
			{
				CouldNot("read", FileName, e);
			}
		}

		/// <summary>
		/// Writes the document as one DataSet XML with its schema: a settings row (category, combo
		/// indices, check boxes but not checkBoxProgress, which only drives runs, the two text boxes,
		/// the robot configuration and robot CAM plan) and each grid as cell text.
		/// </summary>
		public void FileWrite(string Path)
		{
			DataSet document = new DataSet("Path3D");
			DataTable settings = document.Tables.Add("Settings");
			settings.Columns.Add("Category", typeof(int));
			settings.Columns.Add("SplineType", typeof(int));
			settings.Columns.Add("MoveType", typeof(int));
			settings.Columns.Add("SmoothGrade", typeof(int));
			settings.Columns.Add("GA", typeof(bool));
			settings.Columns.Add("Energy", typeof(bool));
			settings.Columns.Add("Path", typeof(bool));
			settings.Columns.Add("DeltaRange", typeof(string));
			settings.Columns.Add("DeltaOrientation", typeof(string));
			settings.Columns.Add("RobotConfig", typeof(string));
			settings.Columns.Add("RobotCam", typeof(string));
			settings.Rows.Add((int)Path3DDialog.m_OptiCategory,
				Path3DDialog.comboBoxSplineType.SelectedIndex, Path3DDialog.comboBoxMoveType.SelectedIndex, Path3DDialog.comboBoxSmoothGrade.SelectedIndex,
				Path3DDialog.checkBoxGA.Checked, Path3DDialog.checkBoxEnergy.Checked, Path3DDialog.checkBoxPath.Checked,
				Path3DDialog.textBoxDeltaRange.Text, Path3DDialog.textBoxDeltaOrientation.Text,
				robotConfigFileName, Path3DDialog.RobotCamFileName);
			document.Tables.Add(GridTable("BasePoints", Path3DDialog.dataGridViewBasePoints));
			document.Tables.Add(GridTable("Ramps", Path3DDialog.dataGridViewRamps));
			document.Tables.Add(GridTable("Tangents", Path3DDialog.dataGridViewTangents));
			document.WriteXml(Path, XmlWriteMode.WriteSchema);
			Path3DDialog.Text = System.IO.Path.GetFullPath(Path);
			Path3DDialog.DirtyBit = false;
		}

		/// <summary>
		/// One string column per grid column; an empty cell stays DBNull, so it is read back as
		/// null, which Convert.ToDouble takes as 0.
		/// </summary>
		private static DataTable GridTable(string name, DataGridView grid)
		{
			DataTable table = new DataTable(name);
			for (int col = 0; col < grid.ColumnCount; col++)
			{
				table.Columns.Add("C" + col, typeof(string));
			}
			foreach (DataGridViewRow row in grid.Rows)
			{
				if (row.IsNewRow)
				{
					continue;
				}
				DataRow cells = table.Rows.Add();
				for (int col = 0; col < grid.ColumnCount; col++)
				{
					string text = Convert.ToString(row.Cells[col].Value);
					if (text != StringTable.StringEntry044())
					{
						cells[col] = text;
					}
				}
			}
			return table;
		}

		private static void FillGrid(DataGridView grid, DataTable table)
		{
			grid.Rows.Clear();
			if (table.Rows.Count > 0)
			{
				grid.Rows.Add(table.Rows.Count);
			}
			for (int row = 0; row < table.Rows.Count; row++)
			{
				for (int col = 0; col < Math.Min(table.Columns.Count, grid.ColumnCount); col++)
				{
					object cell = table.Rows[row][col];
					grid[col, row].Value = cell == DBNull.Value ? null : cell;
				}
			}
		}

		/// <summary>
		/// An untitled document, or one whose file is gone, is saved under a new name.
		/// </summary>
		public void FileSave()
		{
			if (Path3DDialog.Text == "CAM0" || !File.Exists(Path3DDialog.Text))
			{
				FileSaveAs();
				return;
			}
			WriteReported(Path3DDialog.Text);
		}

		public int FileSaveAs()
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Filter = XmlFilter;
				if (Path3DDialog.Text != "CAM0")
				{
					dialog.FileName = Path3DDialog.Text;
				}
				DialogResult result = dialog.ShowDialog();
				if (result == DialogResult.OK)
				{
					WriteReported(dialog.FileName);
				}
				return (int)result;
			}
		}

		private void WriteReported(string FileName)
		{
			try
			{
				FileWrite(FileName);
			}
			catch (Exception e)
			{
				CouldNot("write", FileName, e);
			}
		}

		/// <summary>
		/// The chosen robot CAM plan goes to FileLoad2D, which rebuilds the six axes from it and its
		/// sibling files; false when it can't be read.
		/// </summary>
		public bool FileOpenRobotCam()
		{
			return OpenAndRead(Path3DDialog.FileLoad2D);
		}

		public bool FileOpenRobotConfig()
		{
			return OpenAndRead(LoadRobotConfig);
		}

		/// <summary>
		/// Reads a robot configuration, a DataSet XML with a Link row per link (LinkColumns), a
		/// Motor row per joint (MotorColumns and the joint's NegativePowerRatio) and one Geometry
		/// row with the arm's sizes for the 3D view. Numbers are in the invariant format. The robot
		/// is built before anything is set, so a file that can't be read leaves the previous one.
		/// </summary>
		internal void LoadRobotConfig(string FileName)
		{
			DataSet config = new DataSet();
			config.ReadXml(FileName);
			DataTable motors = config.Tables["Motor"];
			DataRow geometry = config.Tables["Geometry"].Rows[0];
			DenseMatrix L = ReadMatrix(config.Tables["Link"], LinkColumns);
			DenseMatrix ratios = ReadMatrix(motors, new[] { "NegativePowerRatio" });
			Path3DDialog.robot = new SiMoRob.Robot(L, ReadMatrix(motors, MotorColumns));
			Path3DDialog.dof = L.RowCount;
			// Robot(L, E) is a serial arm; the sources hold no parallel model to build.
			Path3DDialog.b_IsParallelRobot = false;
			for (int i = 0; i < Math.Min(ratios.RowCount, Path3DDialog.m_NegativePowerRatios.Length); i++)
			{
				Path3DDialog.m_NegativePowerRatios[i] = ratios[i, 0];
			}
			Path3DDialog.Robot_OffsetPivot = (float)Number(geometry, "OffsetPivot");
			robotLength1 = (float)Number(geometry, "Length1");
			robotLength2 = (float)Number(geometry, "Length2");
			robotLengthToolVector = (float)Number(geometry, "LengthToolVector");
			robotBaseEccentricityX = (float)Number(geometry, "BaseEccentricityX");
			robotBaseEccentricityZ = (float)Number(geometry, "BaseEccentricityZ");
			robotOriginX = (float)Number(geometry, "OriginX");
			robotOriginY = (float)Number(geometry, "OriginY");
			robotOriginZ = (float)Number(geometry, "OriginZ");
			robotConfigFileName = Path.GetFullPath(FileName);
		}

		private static DenseMatrix ReadMatrix(DataTable table, string[] columns)
		{
			DenseMatrix matrix = new DenseMatrix(table.Rows.Count, columns.Length);
			for (int row = 0; row < table.Rows.Count; row++)
			{
				for (int col = 0; col < columns.Length; col++)
				{
					matrix[row, col] = Number(table.Rows[row], columns[col]);
				}
			}
			return matrix;
		}

		private static double Number(DataRow row, string column)
		{
			return Convert.ToDouble(row[column], CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The machine controller's configuration: a DataSet XML whose CAMPlan row names the
		/// application the controller runs, which every exported CAM plan then carries.
		/// </summary>
		public void FileOpenJetControlMCConfig()
		{
			OpenAndRead(FileName =>
			{
				DataSet config = new DataSet();
				config.ReadXml(FileName);
				camApplication = config.Tables["CAMPlan"].Rows[0]["APPLICATION"].ToString();
			});
		}

		public void FileExportCAM()
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				// FileLoad2D finds the other axes beside a plan named *_a.xml.
				dialog.Filter = "CAM plans (*_a.xml)|*_a.xml|" + XmlFilter;
				dialog.FileName = "CAM_a.xml";
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					FileWriteCAM(dialog.FileName, false);
				}
			}
		}

		/// <summary>
		/// Writes the CAM curves as a CAM plan over the move's 4001 samples: the master X to Path
		/// and the followers Y and Z to the sibling files FileLoad2D reads them from (CamAxisFile).
		/// Each file holds CAMPlan (the controller's application), CAMHeader (MOVING_TIME) and
		/// CAMLawPath (sample, position, velocity, acceleration in time). The siblings are written
		/// first, so that a reader watching Path finds them complete. quiet (the call from
		/// WaitForResults) leaves errors to the caller instead of telling the user.
		/// </summary>
		public void FileWriteCAM(string Path, bool quiet)
		{
			try
			{
				ISpline1D[] axes = { Path3DDialog.spline1D_X, Path3DDialog.spline1D_Y, Path3DDialog.spline1D_Z };
				for (int axis = axes.Length - 1; axis >= 0; axis--)
				{
					CamPlan(axes[axis]).WriteXml(CamAxisFile(Path, axis));
				}
			}
			catch (Exception e) when (!quiet)
			{
				CouldNot("write", Path, e);
			}
		}

		/// <summary>
		/// The file of one axis of a plan, named as FileLoad2D reads it: the plan itself for axis
		/// 0; beside a *_camsource.xml plan *_quat_N.xml, otherwise *_qN+1.xml in place of *_a.xml
		/// (or of .xml, so CAM.xml's Y axis is CAM_q2.xml).
		/// </summary>
		internal static string CamAxisFile(string plan, int axis)
		{
			if (axis == 0)
			{
				return plan;
			}
			if (plan.EndsWith("_camsource.xml"))
			{
				return plan.Replace("_camsource.xml", "_quat_" + axis + ".xml");
			}
			string stem = plan.EndsWith("_a.xml") ? plan.Substring(0, plan.Length - 6) : Path.ChangeExtension(plan, null);
			return stem + "_q" + (axis + 1) + ".xml";
		}

		/// <summary>
		/// One axis over the move: the normalised profile gives the master parameter and its time
		/// derivatives, and the chain rule through the curve (as Graphs draws it) the axis's.
		/// Numbers are short, in the XML format FileLoad2D reads, and the law rows are attributes.
		/// </summary>
		private DataSet CamPlan(ISpline1D curve)
		{
			DataSet plan = new DataSet("CAM");
			plan.Tables.Add("CAMPlan").Columns.Add("APPLICATION");
			plan.Tables["CAMPlan"].Rows.Add(camApplication);
			plan.Tables.Add("CAMHeader").Columns.Add("MOVING_TIME");
			plan.Tables["CAMHeader"].Rows.Add(XmlConvert.ToString(Path3DDialog.m_MoveTime));
			DataTable law = plan.Tables.Add("CAMLawPath");
			foreach (string column in new[] { "CAM_status", "TimeAngle", "Data0", "Data1", "Data2" })
			{
				law.Columns.Add(column).ColumnMapping = MappingType.Attribute;
			}
			double moveTime = Path3DDialog.m_MoveTime;
			double parameterLength = Path3DDialog.m_ParameterLength;
			for (int i = 0; i <= GlobalMembersPath3DForm.DIMPOINTS; i++)
			{
				double velocity = Path3DDialog.Velocities[i] * parameterLength / moveTime;
				double acceleration = Path3DDialog.AccelerationProfile[i] * parameterLength / (moveTime * moveTime);
				curve.Evaluate(Path3DDialog.NormalizedPositions[i] * parameterLength + curve.Knots()[1]);
				law.Rows.Add("0", i.ToString(CultureInfo.InvariantCulture), Short(curve.Value()), Short(curve.FirstDerivative() * velocity),
					Short(curve.SecondDerivative() * velocity * velocity + curve.FirstDerivative() * acceleration));
			}
			return plan;
		}

		// Four decimals keep the plan files small; adding 0 turns -0 into 0.
		private static string Short(double value)
		{
			return XmlConvert.ToString(Math.Round(value, 4) + 0.0);
		}

		public void HTMLHelp_Click()
		{
			string page = Path.Combine(Path.GetDirectoryName(typeof(LanvaNormizer).Assembly.Location), "Path3DHelp.html");
			try
			{
				Process.Start(page);
			}
			catch (Exception)
			{
				// No browser (none is installed, or none is registered for HTML): say where it is.
				MessageBox.Show("The help page is " + page, "Help");
			}
		}

		/// <summary>
		/// The modules of the Licenses menu; each has its own key holder.
		/// </summary>
		internal enum LicenseModule { Base, OptimizeCurves, Viewer3D, Robotics, HC, GA }

		public void License_Base_Click()
		{
			EnterLicenseKey(LicenseModule.Base, "Base");
		}

		public void License_Optimize_Curves_Click()
		{
			EnterLicenseKey(LicenseModule.OptimizeCurves, "Optimize Curves");
		}

		public void License_3D_Viewer_Click()
		{
			EnterLicenseKey(LicenseModule.Viewer3D, "3D Viewer");
		}

		public void License_Robotics_Click()
		{
			EnterLicenseKey(LicenseModule.Robotics, "Robotics");
		}

		public void License_HC_Click()
		{
			EnterLicenseKey(LicenseModule.HC, "HC");
		}

		public void License_GA_Click()
		{
			EnterLicenseKey(LicenseModule.GA, "GA");
		}

		private void EnterLicenseKey(LicenseModule module, string title)
		{
			string key = Microsoft.VisualBasic.Interaction.InputBox("License key:", title, StringTable.StringEntry044(), -1, -1);
			// An empty answer is Cancel; an empty key would also clear the holder.
			if (key == StringTable.StringEntry044())
			{
				return;
			}
			MessageBox.Show(SetLicenseKey(module, key) ? "The key was accepted." : "The key was refused.", title);
		}

		/// <summary>
		/// Gives the key to the module's key holder, which checks it (StringResolver.dy), and tells
		/// whether the holder now answers a key; the program's gates read the same getters.
		/// </summary>
		internal bool SetLicenseKey(LicenseModule module, string key)
		{
			switch (module)
			{
				case LicenseModule.Base:
					Path3DDialog.License.LicenseKey = key;
					return Path3DDialog.License.LicenseKey != StringTable.StringEntry044();
				case LicenseModule.OptimizeCurves:
					// The curve key is shared by every polynomial; the splines read it from their
					// first segment, where the library sets it too (PathSpline.Reset).
					Path3DDialog.spline1D_Y.Segments()[0].LoadName(key);
					return Path3DDialog.spline1D_Y.v() != StringTable.StringEntry044();
				case LicenseModule.Viewer3D:
					viewerLicense.LicenseKey = key;
					return viewerLicense.LicenseKey != StringTable.StringEntry044();
				case LicenseModule.Robotics:
					Path3DDialog.robot.LicenseKey = key;
					return Path3DDialog.robot.LicenseKey != StringTable.StringEntry044();
				case LicenseModule.HC:
					Path3DDialog.HillClimbing.Name = key;
					return Path3DDialog.HillClimbing.k() != StringTable.StringEntry044();
				default:
					Path3DDialog.GeneticAlgorithm.Name = key;
					return Path3DDialog.GeneticAlgorithm.k() != StringTable.StringEntry044();
			}
		}

		/// <summary>
		/// The product name and version come from the program's assembly into AppInfo, which
		/// holds them.
		/// </summary>
		public void About_Click()
		{
			AssemblyName program = typeof(LanvaNormizer).Assembly.GetName();
			AppInfo.ProductName = program.Name;
			AppInfo.ProductVersion = program.Version.ToString();
			MessageBox.Show(AppInfo.ProductName + " " + AppInfo.ProductVersion, "About");
		}

		private static void CouldNot(string verb, string FileName, Exception e)
		{
			MessageBox.Show("Could not " + verb + " " + FileName + ": " + e.Message);
		}

		/// <summary>
		/// Asks for an XML file and hands it to read; false when none is chosen or read throws,
		/// which the user is told.
		/// </summary>
		private static bool OpenAndRead(Action<string> read)
		{
			string FileName;
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = XmlFilter;
				if (dialog.ShowDialog() != DialogResult.OK)
				{
					return false;
				}
				FileName = dialog.FileName;
			}
			try
			{
				read(FileName);
				return true;
			}
			catch (Exception e)
			{
				CouldNot("read", FileName, e);
				return false;
			}
		}
	}
}
