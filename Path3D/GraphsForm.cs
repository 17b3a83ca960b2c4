/*
 * Plots one coordinate of a path spline held by the owning Path3DForm and lets the user edit its
 * knots. The top chart shows position, as a sampled curve plus draggable knot markers, and the
 * bottom chart shows velocity, acceleration and jerk. updateCharts recalculates the spline,
 * refills every series from the owner's profile arrays or data buffer, and sets axis limits and
 * snap steps. It then calls SetCursorPosition, which uses getChartData to fill the read-out boxes.
 * The x-axis mode and the jerk mode live in label texts, and many branches compare against those
 * strings, so label text and plotted data must change together.
 */
using App.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Path3D
{
	/// <summary>
	/// Reads and writes fields of PathDialog directly, including reassigning its spline1D, so every
	/// redraw reflects whatever state the owner holds at that moment.
	/// </summary>
	public class GraphsForm : Form
	{
		/// <summary>
		/// Lower chart. Its series are indexed by position: 0 is velocity, 1 is acceleration and 2
		/// is jerk. UpdateAxisTitles moves them between the primary and secondary Y axes.
		/// </summary>
		private Chart chart2;

		/// <summary>
		/// Upper chart. Series 0 is the sampled curve and series 1 holds the knot markers that
		/// mouse handlers hit-test and drag.
		/// </summary>
		private Chart chart1;

		private TextBox positionTextBox;

		private Label velocityLabel;

		private TextBox velocityTextBox;

		private Label accelerationLabel;

		private TextBox accelerationTextBox;

		private Label jerkLabel;

		private TextBox jerkTextBox;

		private Label xAxisLabel;

		private TextBox cursorTextBox;

		private RadioButton yRadioButton;

		private RadioButton zRadioButton;

		/// <summary>
		/// Owner whose spline, profile arrays, data buffer, optimization status and check boxes are
		/// read. The radio buttons replace its spline1D reference.
		/// </summary>
		public Path3DForm PathDialog;

		/// <summary>
		/// Cleared by chart1_MouseMove before it calls updateCharts(false), so axis limits and knot
		/// markers stay fixed while dragging. updateCharts sets it back to true whenever it skips
		/// rescaling, so one clear lasts for exactly one call.
		/// </summary>
		private bool rescaleAxes = true;

		/// <summary>
		/// Gap kept between neighbouring knots. updateCharts resets it from the x range: 0.1 when
		/// the span exceeds 10, otherwise 0.01.
		/// </summary>
		private double minKnotSpacing = 0.1;

		/// <summary>
		/// Toggled by clicking the matching label. When false, updateCharts adds no points to that
		/// series and SetCursorPosition shows the StringEntry044 text instead of a number.
		/// </summary>
		private bool showVelocity = true;

		private bool showAcceleration = true;

		private bool showJerk = true;

		private StatusStrip statusStrip;

		private ToolStripStatusLabel statusLabel;

		private GroupBox valuesGroupBox;

		private SplitContainer splitContainer;

		/// <summary>
		/// One-based knot index of the dragged marker, set by reference in PathDialog.getPointIndex
		/// on mouse down. It is then passed to ClampKnotPosition and updateDataOnPointChanged.
		/// </summary>
		private int draggedPointIndex;

		/// <summary>
		/// Non-null only from a qualifying mouse down until mouse up. MouseMove uses it to choose
		/// between dragging and hover feedback.
		/// </summary>
		private DataPoint draggedPoint;

		private RadioButton xRadioButton;

		/// <summary>
		/// Plotted samples per series. The sampling loop steps by DIMPOINTS / chartPointCount in
		/// integer division.
		/// </summary>
		private int chartPointCount = 400;

		/// <summary>
		/// Grid for snapping dragged x values, chosen in updateCharts from the x range.
		/// </summary>
		private double xSnapStep = 0.1;

		/// <summary>
		/// Grid for snapping dragged y values and rounding the top chart's Y limits, chosen in
		/// updateCharts from the y range.
		/// </summary>
		private double ySnapStep = 0.1;

		private double xGridStep = 1;

		/// <summary>
		/// Padding subtracted from the Y minimum and added to the Y maximum before both are rounded
		/// to ySnapStep.
		/// </summary>
		private double yMargin = 1;

		private Container components;

		/// <summary>
		/// PathDialog is stored before the controls are built because every later handler reads it.
		/// The window icon is taken from the running executable.
		/// </summary>
		public GraphsForm(Path3DForm Path3DDialog)
		{
			PathDialog = Path3DDialog;
			InitializeComponent();
			base.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds both charts, the read-out group and the split layout. Handlers address series by
		/// index, so the order of the Series.Add calls defines which series is velocity,
		/// acceleration, jerk, curve and markers. Both chart areas get the name from
		/// StringEntry010, which the mouse handlers use to look the area up.
		/// </summary>
		private void InitializeComponent()
		{
			ChartArea chartArea = new ChartArea();
			Legend legend = new Legend();
			Series series = new Series();
			Series series2 = new Series();
			Series series3 = new Series();
			ChartArea chartArea2 = new ChartArea();
			Legend legend2 = new Legend();
			Series series4 = new Series();
			Series series5 = new Series();
			chart2 = new Chart();
			chart1 = new Chart();
			positionTextBox = new TextBox();
			velocityLabel = new Label();
			velocityTextBox = new TextBox();
			accelerationLabel = new Label();
			accelerationTextBox = new TextBox();
			jerkLabel = new Label();
			jerkTextBox = new TextBox();
			xAxisLabel = new Label();
			cursorTextBox = new TextBox();
			yRadioButton = new RadioButton();
			zRadioButton = new RadioButton();
			statusStrip = new StatusStrip();
			statusLabel = new ToolStripStatusLabel();
			valuesGroupBox = new GroupBox();
			xRadioButton = new RadioButton();
			splitContainer = new SplitContainer();
			((System.ComponentModel.ISupportInitialize)chart2).BeginInit();
			((System.ComponentModel.ISupportInitialize)chart1).BeginInit();
			statusStrip.SuspendLayout();
			valuesGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)splitContainer).BeginInit();
			splitContainer.Panel1.SuspendLayout();
			splitContainer.Panel2.SuspendLayout();
			splitContainer.SuspendLayout();
			SuspendLayout();
			chart2.BackColor = Color.WhiteSmoke;
			chart2.BackGradientStyle = GradientStyle.TopBottom;
			chart2.BackSecondaryColor = Color.White;
			chart2.BorderlineColor = Color.FromArgb(26, 59, 105);
			chart2.BorderlineDashStyle = ChartDashStyle.Solid;
			chart2.BorderlineWidth = 2;
			chart2.BorderSkin.PageColor = Color.Transparent;
			chart2.BorderSkin.SkinStyle = BorderSkinStyle.Emboss;
			chartArea.Area3DStyle.Inclination = 15;
			chartArea.Area3DStyle.IsClustered = true;
			chartArea.Area3DStyle.LightStyle = LightStyle.Realistic;
			chartArea.Area3DStyle.Rotation = 10;
			chartArea.Area3DStyle.WallWidth = 0;
			chartArea.AxisX.IntervalAutoMode = IntervalAutoMode.VariableCount;
			chartArea.AxisX.LabelAutoFitStyle = (LabelAutoFitStyles.LabelsAngleStep30 | LabelAutoFitStyles.DecreaseFont | LabelAutoFitStyles.IncreaseFont | LabelAutoFitStyles.WordWrap);
			chartArea.AxisX.LabelStyle.Font = new Font(StringTable.StringEntry009(), 8.25f, FontStyle.Bold);
			chartArea.AxisX.LabelStyle.IsStaggered = true;
			chartArea.AxisX.LineColor = Color.FromArgb(64, 64, 64, 64);
			chartArea.AxisX.MajorGrid.LineColor = Color.FromArgb(64, 64, 64, 64);
			chartArea.AxisX2.LabelStyle.Enabled = false;
			chartArea.AxisX2.MajorGrid.Enabled = false;
			chartArea.AxisX2.MajorTickMark.Size = 2f;
			chartArea.AxisY.LabelStyle.Font = new Font(StringTable.StringEntry009(), 8.25f, FontStyle.Bold);
			chartArea.AxisY.LineColor = Color.FromArgb(64, 64, 64, 64);
			chartArea.AxisY.MajorGrid.LineColor = Color.FromArgb(64, 64, 64, 64);
			chartArea.AxisY2.MajorGrid.LineColor = Color.FromArgb(64, 64, 64, 64);
			chartArea.AxisY2.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
			chartArea.BackColor = Color.WhiteSmoke;
			chartArea.BackSecondaryColor = Color.White;
			chartArea.BorderColor = Color.FromArgb(64, 64, 64, 64);
			chartArea.BorderDashStyle = ChartDashStyle.Solid;
			chartArea.CursorX.Interval = 1E-06;
			chartArea.CursorX.IsUserEnabled = true;
			chartArea.CursorX.IsUserSelectionEnabled = true;
			chartArea.CursorX.Position = 0.0;
			chartArea.CursorX.SelectionColor = Color.Gray;
			chartArea.Name = StringTable.StringEntry010();
			chartArea.ShadowColor = Color.Transparent;
			chart2.ChartAreas.Add(chartArea);
			chart2.Dock = DockStyle.Bottom;
			legend.BackColor = Color.Transparent;
			legend.Enabled = false;
			legend.Font = new Font(StringTable.StringEntry009(), 8.25f, FontStyle.Bold);
			legend.IsTextAutoFit = false;
			legend.Name = StringTable.StringEntry010();
			chart2.Legends.Add(legend);
			chart2.Location = new Point(0, 40);
			chart2.MinimumSize = new Size(40, 0);
			chart2.Name = StringTable.StringEntry011();
			series.ChartArea = StringTable.StringEntry010();
			series.ChartType = SeriesChartType.FastLine;
			series.Color = Color.Orange;
			series.Legend = StringTable.StringEntry010();
			series.Name = StringTable.StringEntry012();
			series2.ChartArea = StringTable.StringEntry010();
			series2.ChartType = SeriesChartType.FastLine;
			series2.Color = Color.YellowGreen;
			series2.Legend = StringTable.StringEntry010();
			series2.Name = StringTable.StringEntry013();
			series2.YAxisType = AxisType.Secondary;
			series3.ChartArea = StringTable.StringEntry010();
			series3.ChartType = SeriesChartType.FastLine;
			series3.Color = Color.Red;
			series3.Legend = StringTable.StringEntry010();
			series3.MarkerSize = 1;
			series3.Name = StringTable.StringEntry014();
			series3.YAxisType = AxisType.Secondary;
			chart2.Series.Add(series);
			chart2.Series.Add(series2);
			chart2.Series.Add(series3);
			chart2.Size = new Size(484, 225);
			chart2.TabIndex = 23;
			chart2.CursorPositionChanging += chart2_CursorPositionChanging;
			chart2.CursorPositionChanged += chart2_CursorPositionChanged;
			chart1.BackColor = Color.WhiteSmoke;
			chart1.BackGradientStyle = GradientStyle.TopBottom;
			chart1.BackSecondaryColor = Color.White;
			chart1.BorderlineColor = Color.FromArgb(26, 59, 105);
			chart1.BorderlineDashStyle = ChartDashStyle.Solid;
			chart1.BorderlineWidth = 2;
			chart1.BorderSkin.PageColor = Color.Transparent;
			chart1.BorderSkin.SkinStyle = BorderSkinStyle.Emboss;
			chartArea2.Area3DStyle.Inclination = 15;
			chartArea2.Area3DStyle.IsClustered = true;
			chartArea2.Area3DStyle.LightStyle = LightStyle.Realistic;
			chartArea2.Area3DStyle.Rotation = 10;
			chartArea2.Area3DStyle.WallWidth = 0;
			chartArea2.AxisX.IntervalAutoMode = IntervalAutoMode.VariableCount;
			chartArea2.AxisX.LabelAutoFitStyle = (LabelAutoFitStyles.LabelsAngleStep30 | LabelAutoFitStyles.DecreaseFont | LabelAutoFitStyles.IncreaseFont | LabelAutoFitStyles.WordWrap);
			chartArea2.AxisX.LabelStyle.Font = new Font(StringTable.StringEntry009(), 8.25f, FontStyle.Bold);
			chartArea2.AxisX.LabelStyle.IsStaggered = true;
			chartArea2.AxisX.LineColor = Color.FromArgb(64, 64, 64, 64);
			chartArea2.AxisX.MajorGrid.LineColor = Color.FromArgb(64, 64, 64, 64);
			chartArea2.AxisX2.LabelStyle.Enabled = false;
			chartArea2.AxisX2.MajorGrid.Enabled = false;
			chartArea2.AxisX2.MajorTickMark.Size = 2f;
			chartArea2.AxisY.LabelStyle.Font = new Font(StringTable.StringEntry009(), 8.25f, FontStyle.Bold);
			chartArea2.AxisY.LineColor = Color.FromArgb(64, 64, 64, 64);
			chartArea2.AxisY.MajorGrid.LineColor = Color.FromArgb(64, 64, 64, 64);
			chartArea2.BackColor = Color.WhiteSmoke;
			chartArea2.BackSecondaryColor = Color.White;
			chartArea2.BorderColor = Color.FromArgb(64, 64, 64, 64);
			chartArea2.BorderDashStyle = ChartDashStyle.Solid;
			chartArea2.Name = StringTable.StringEntry010();
			chartArea2.ShadowColor = Color.Transparent;
			chart1.ChartAreas.Add(chartArea2);
			chart1.Dock = DockStyle.Top;
			legend2.BackColor = Color.Transparent;
			legend2.Enabled = false;
			legend2.Font = new Font(StringTable.StringEntry009(), 8.25f, FontStyle.Bold);
			legend2.IsTextAutoFit = false;
			legend2.Name = StringTable.StringEntry010();
			chart1.Legends.Add(legend2);
			chart1.Location = new Point(0, 0);
			chart1.MinimumSize = new Size(20, 50);
			chart1.Name = StringTable.StringEntry015();
			series4.ChartArea = StringTable.StringEntry010();
			series4.ChartType = SeriesChartType.FastLine;
			series4.Color = Color.LightSkyBlue;
			series4.Legend = StringTable.StringEntry010();
			series4.MarkerSize = 1;
			series4.Name = StringTable.StringEntry012();
			series5.BorderColor = Color.FromArgb(180, 26, 59, 105);
			series5.ChartArea = StringTable.StringEntry010();
			series5.ChartType = SeriesChartType.Point;
			series5.Color = Color.LightSkyBlue;
			series5.LabelFormat = StringTable.StringEntry016();
			series5.Legend = StringTable.StringEntry010();
			series5.MarkerSize = 10;
			series5.MarkerStyle = MarkerStyle.Square;
			series5.Name = StringTable.StringEntry010();
			chart1.Series.Add(series4);
			chart1.Series.Add(series5);
			chart1.Size = new Size(484, 368);
			chart1.TabIndex = 21;
			chart1.MouseDown += chart1_MouseDown;
			chart1.MouseMove += chart1_MouseMove;
			chart1.MouseUp += chart1_MouseUp;
			positionTextBox.Anchor = AnchorStyles.Left;
			positionTextBox.BackColor = Color.LightSkyBlue;
			positionTextBox.BorderStyle = BorderStyle.FixedSingle;
			positionTextBox.Location = new Point(186, 14);
			positionTextBox.Name = StringTable.StringEntry017();
			positionTextBox.ReadOnly = true;
			positionTextBox.Size = new Size(52, 20);
			positionTextBox.TabIndex = 13;
			velocityLabel.Anchor = AnchorStyles.Left;
			velocityLabel.BorderStyle = BorderStyle.Fixed3D;
			velocityLabel.Location = new Point(239, 14);
			velocityLabel.Name = StringTable.StringEntry018();
			velocityLabel.Size = new Size(25, 20);
			velocityLabel.TabIndex = 14;
			velocityLabel.Text = StringTable.StringEntry019();
			velocityLabel.TextAlign = ContentAlignment.MiddleCenter;
			velocityLabel.Click += velocityLabel_Click;
			velocityTextBox.Anchor = AnchorStyles.Left;
			velocityTextBox.BackColor = Color.Orange;
			velocityTextBox.BorderStyle = BorderStyle.FixedSingle;
			velocityTextBox.Location = new Point(265, 14);
			velocityTextBox.Name = StringTable.StringEntry020();
			velocityTextBox.ReadOnly = true;
			velocityTextBox.Size = new Size(52, 20);
			velocityTextBox.TabIndex = 15;
			accelerationLabel.Anchor = AnchorStyles.Left;
			accelerationLabel.BorderStyle = BorderStyle.Fixed3D;
			accelerationLabel.Location = new Point(318, 14);
			accelerationLabel.Name = StringTable.StringEntry021();
			accelerationLabel.Size = new Size(25, 20);
			accelerationLabel.TabIndex = 16;
			accelerationLabel.Text = StringTable.StringEntry022();
			accelerationLabel.TextAlign = ContentAlignment.MiddleCenter;
			accelerationLabel.Click += accelerationLabel_Click;
			accelerationTextBox.Anchor = AnchorStyles.Left;
			accelerationTextBox.BackColor = Color.YellowGreen;
			accelerationTextBox.BorderStyle = BorderStyle.FixedSingle;
			accelerationTextBox.Location = new Point(344, 14);
			accelerationTextBox.Name = StringTable.StringEntry023();
			accelerationTextBox.ReadOnly = true;
			accelerationTextBox.Size = new Size(52, 20);
			accelerationTextBox.TabIndex = 17;
			jerkLabel.Anchor = AnchorStyles.Left;
			jerkLabel.BorderStyle = BorderStyle.FixedSingle;
			jerkLabel.Location = new Point(397, 14);
			jerkLabel.Name = StringTable.StringEntry024();
			jerkLabel.Size = new Size(25, 20);
			jerkLabel.TabIndex = 18;
			jerkLabel.Text = StringTable.StringEntry025();
			jerkLabel.TextAlign = ContentAlignment.MiddleCenter;
			jerkLabel.MouseClick += jerkLabel_MouseClick;
			jerkTextBox.Anchor = AnchorStyles.Left;
			jerkTextBox.BackColor = Color.Red;
			jerkTextBox.BorderStyle = BorderStyle.FixedSingle;
			jerkTextBox.Location = new Point(423, 14);
			jerkTextBox.Name = StringTable.StringEntry026();
			jerkTextBox.ReadOnly = true;
			jerkTextBox.Size = new Size(52, 20);
			jerkTextBox.TabIndex = 19;
			xAxisLabel.Anchor = AnchorStyles.Left;
			xAxisLabel.BorderStyle = BorderStyle.Fixed3D;
			xAxisLabel.Location = new Point(2, 14);
			xAxisLabel.Name = StringTable.StringEntry027();
			xAxisLabel.Size = new Size(25, 20);
			xAxisLabel.TabIndex = 0;
			xAxisLabel.Text = StringTable.StringEntry028();
			xAxisLabel.TextAlign = ContentAlignment.MiddleCenter;
			xAxisLabel.Click += xAxisLabel_Click;
			cursorTextBox.Anchor = AnchorStyles.Left;
			cursorTextBox.BackColor = Color.White;
			cursorTextBox.BorderStyle = BorderStyle.FixedSingle;
			cursorTextBox.Location = new Point(28, 14);
			cursorTextBox.Name = StringTable.StringEntry029();
			cursorTextBox.Size = new Size(52, 20);
			cursorTextBox.TabIndex = 11;
			cursorTextBox.KeyDown += cursorTextBox_KeyDown;
			yRadioButton.Anchor = AnchorStyles.Left;
			yRadioButton.AutoSize = true;
			yRadioButton.Location = new Point(120, 14);
			yRadioButton.Name = StringTable.StringEntry030();
			yRadioButton.Size = new Size(32, 17);
			yRadioButton.TabIndex = 24;
			yRadioButton.TabStop = true;
			yRadioButton.Text = StringTable.StringEntry031();
			yRadioButton.TextAlign = ContentAlignment.TopCenter;
			yRadioButton.UseVisualStyleBackColor = true;
			yRadioButton.CheckedChanged += yRadioButton_CheckedChanged;
			zRadioButton.Anchor = AnchorStyles.Left;
			zRadioButton.AutoSize = true;
			zRadioButton.Location = new Point(152, 14);
			zRadioButton.Name = StringTable.StringEntry032();
			zRadioButton.Size = new Size(32, 17);
			zRadioButton.TabIndex = 25;
			zRadioButton.TabStop = true;
			zRadioButton.Text = StringTable.StringEntry033();
			zRadioButton.TextAlign = ContentAlignment.TopCenter;
			zRadioButton.UseVisualStyleBackColor = true;
			zRadioButton.CheckedChanged += zRadioButton_CheckedChanged;
			statusStrip.Items.AddRange(new ToolStripItem[1]
			{
				statusLabel
			});
			statusStrip.Location = new Point(0, 639);
			statusStrip.Name = StringTable.StringEntry034();
			statusStrip.Size = new Size(484, 22);
			statusStrip.TabIndex = 26;
			statusStrip.Text = StringTable.StringEntry034();
			statusLabel.Name = StringTable.StringEntry035();
			statusLabel.Size = new Size(0, 17);
			valuesGroupBox.Controls.Add(xRadioButton);
			valuesGroupBox.Controls.Add(xAxisLabel);
			valuesGroupBox.Controls.Add(cursorTextBox);
			valuesGroupBox.Controls.Add(yRadioButton);
			valuesGroupBox.Controls.Add(zRadioButton);
			valuesGroupBox.Controls.Add(positionTextBox);
			valuesGroupBox.Controls.Add(velocityLabel);
			valuesGroupBox.Controls.Add(velocityTextBox);
			valuesGroupBox.Controls.Add(accelerationLabel);
			valuesGroupBox.Controls.Add(accelerationTextBox);
			valuesGroupBox.Controls.Add(jerkLabel);
			valuesGroupBox.Controls.Add(jerkTextBox);
			valuesGroupBox.Dock = DockStyle.Bottom;
			valuesGroupBox.Location = new Point(0, -4);
			valuesGroupBox.Name = StringTable.StringEntry036();
			valuesGroupBox.Size = new Size(484, 44);
			valuesGroupBox.TabIndex = 27;
			valuesGroupBox.TabStop = false;
			xRadioButton.Anchor = AnchorStyles.Left;
			xRadioButton.AutoSize = true;
			xRadioButton.Location = new Point(87, 14);
			xRadioButton.Name = StringTable.StringEntry037();
			xRadioButton.Size = new Size(32, 17);
			xRadioButton.TabIndex = 26;
			xRadioButton.TabStop = true;
			xRadioButton.Text = StringTable.StringEntry028();
			xRadioButton.TextAlign = ContentAlignment.TopCenter;
			xRadioButton.UseVisualStyleBackColor = true;
			xRadioButton.CheckedChanged += xRadioButton_CheckedChanged;
			splitContainer.Dock = DockStyle.Fill;
			splitContainer.Location = new Point(0, 0);
			splitContainer.Name = StringTable.StringEntry038();
			splitContainer.Orientation = Orientation.Horizontal;
			splitContainer.Panel1.Controls.Add(chart1);
			splitContainer.Panel1MinSize = 0;
			splitContainer.Panel2.Controls.Add(valuesGroupBox);
			splitContainer.Panel2.Controls.Add(chart2);
			splitContainer.Panel2MinSize = 0;
			splitContainer.Size = new Size(484, 639);
			splitContainer.SplitterDistance = 371;
			splitContainer.SplitterWidth = 3;
			splitContainer.TabIndex = 28;
			splitContainer.SplitterMoved += splitContainer_SplitterMoved;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(484, 661);
			Controls.Add(splitContainer);
			Controls.Add(statusStrip);
			Name = StringTable.StringEntry039();
			Text = StringTable.StringEntry040();
			FormClosing += GraphsForm_FormClosing;
			Load += GraphsForm_Load;
			SizeChanged += GraphsForm_SizeChanged;
			((System.ComponentModel.ISupportInitialize)chart2).EndInit();
			((System.ComponentModel.ISupportInitialize)chart1).EndInit();
			statusStrip.ResumeLayout(false);
			statusStrip.PerformLayout();
			valuesGroupBox.ResumeLayout(false);
			valuesGroupBox.PerformLayout();
			splitContainer.Panel1.ResumeLayout(false);
			splitContainer.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)splitContainer).EndInit();
			splitContainer.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}

		private void GraphsForm_Load(object sender, EventArgs e)
		{
			// Set first because updateCharts ends by parsing this text. Text that will not parse
			// makes it show a message box.
			cursorTextBox.Text = StringTable.StringEntry041();
			yRadioButton.Checked = false;
			// Checking Z raises zRadioButton_CheckedChanged, which selects spline1D_Z and runs
			// updateCharts before the titles and heights below are applied.
			zRadioButton.Checked = true;
			yRadioButton_CheckedChanged(sender, e);
			UpdateAxisTitles();
			// Reuses the resize handler to fit both charts to their split panels on first show.
			GraphsForm_SizeChanged(sender, e);
			chart1.ChartAreas[0].AxisX.Title = StringTable.StringEntry042();
			chart1.ChartAreas[0].AxisX.TitleAlignment = StringAlignment.Near;
			chart1.ChartAreas[0].AxisX.TextOrientation = TextOrientation.Stacked;
			chart2.ChartAreas[0].AxisX.Title = StringTable.StringEntry042();
			chart2.ChartAreas[0].AxisX.TitleAlignment = StringAlignment.Near;
			chart2.ChartAreas[0].AxisX.TextOrientation = TextOrientation.Stacked;
		}

		/// <summary>
		/// Starts a knot drag only when the owner's optimization is not running, the x axis is in
		/// the mode where xAxisLabel shows the StringEntry028 text (plotting against spline
		/// abscissa), and the hit lands on a marker in chart1's series 1. Any other press leaves
		/// draggedPoint null.
		/// </summary>
		private void chart1_MouseDown(object sender, MouseEventArgs e)
		{
			HitTestResult hitTestResult = chart1.HitTest(e.X, e.Y);
			// Cleared on every press so a click off a marker cannot continue an earlier drag.
			draggedPoint = null;
			if (PathDialog.m_OptimizationStatus != OptimizationStatus.Running && xAxisLabel.Text == StringTable.StringEntry028() && hitTestResult.ChartElementType == ChartElementType.DataPoint && hitTestResult.Series == chart1.Series[1])
			{
				draggedPoint = (DataPoint)hitTestResult.Object;
				// Shows the point's value beside the marker during the drag. chart1_MouseUp turns
				// it off again.
				draggedPoint.IsValueShownAsLabel = true;
				chart1.Cursor = Cursors.SizeAll;
				// The pixel is clamped to the chart width and the value to the axis range, so
				// getPointIndex always receives an abscissa inside the visible span.
				int pixelX = e.X;
				if (pixelX < 0)
				{
					pixelX = 0;
				}
				if (pixelX > chart1.Size.Width - 1)
				{
					pixelX = chart1.Size.Width - 1;
				}
				double xValue = chart1.ChartAreas[StringTable.StringEntry010()].AxisX.PixelPositionToValue(pixelX);
				xValue = Math.Min(xValue, chart1.ChartAreas[StringTable.StringEntry010()].AxisX.Maximum);
				xValue = Math.Max(xValue, chart1.ChartAreas[StringTable.StringEntry010()].AxisX.Minimum);
				PathDialog.getPointIndex(ref draggedPointIndex, xValue);
			}
			else
			{
				chart1.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Keeps a dragged knot at least minKnotSpacing from its neighbours, so knot order is kept.
		/// Index 1 only has a right neighbour and index PointCount() only a left one.
		/// </summary>
		private void ClampKnotPosition(int knotIndex, ref double position)
		{
			// Example with knots 1.0, 2.0 and 3.0 and spacing 0.1: dragging the middle knot to 3.5
			// yields 2.9, and to 0.5 yields 1.1.
			if (knotIndex == 1)
			{
				if (position > PathDialog.spline1D.Knots()[knotIndex + 1] - minKnotSpacing)
				{
					position = PathDialog.spline1D.Knots()[knotIndex + 1] - minKnotSpacing;
				}
			}
			else if (knotIndex == PathDialog.spline1D.PointCount())
			{
				if (position < PathDialog.spline1D.Knots()[knotIndex - 1] + minKnotSpacing)
				{
					position = PathDialog.spline1D.Knots()[knotIndex - 1] + minKnotSpacing;
				}
			}
			else
			{
				// When both neighbours are closer together than twice the spacing, the lower-bound
				// check runs last and its value wins.
				if (position > PathDialog.spline1D.Knots()[knotIndex + 1] - minKnotSpacing)
				{
					position = PathDialog.spline1D.Knots()[knotIndex + 1] - minKnotSpacing;
				}
				if (position < PathDialog.spline1D.Knots()[knotIndex - 1] + minKnotSpacing)
				{
					position = PathDialog.spline1D.Knots()[knotIndex - 1] + minKnotSpacing;
				}
			}
		}

		/// <summary>
		/// While dragging, the new knot abscissa is snapped, clamped to the axis, and then kept
		/// between neighbours. The y value depends on the selected spline. The change is pushed to
		/// the owner and redrawn with rescaling suppressed, so the axes do not jump under the
		/// cursor.
		/// </summary>
		private void chart1_MouseMove(object sender, MouseEventArgs e)
		{
			if (draggedPoint != null)
			{
				int pixel = e.X;
				if (pixel < 0)
				{
					pixel = 0;
				}
				if (pixel > chart1.Size.Width)
				{
					pixel = chart1.Size.Width;
				}
				double xValue = chart1.ChartAreas[StringTable.StringEntry010()].AxisX.PixelPositionToValue(pixel);
				// Rounds to the nearest snap step. With xSnapStep 0.05, a value of 1.234 gives
				// Round(24.68) = 25, so 1.25.
				xValue = Math.Round(xValue / xSnapStep) * xSnapStep;
				xValue = Math.Min(xValue, chart1.ChartAreas[StringTable.StringEntry010()].AxisX.Maximum);
				xValue = Math.Max(xValue, chart1.ChartAreas[StringTable.StringEntry010()].AxisX.Minimum);
				ClampKnotPosition(draggedPointIndex, ref xValue);
				draggedPoint.XValue = xValue;
				double yValue;
				// For the X spline the marker's y comes from evaluating the current spline at the
				// new abscissa. The marker moves along the existing curve instead of following the
				// mouse vertically.
				if (PathDialog.spline1D == PathDialog.spline1D_X)
				{
					PathDialog.spline1D.Evaluate(xValue);
					yValue = PathDialog.spline1D.Value();
				}
				else
				{
					// For the other splines y follows the mouse. With ySnapStep 0.01, a value of
					// 3.456 snaps to 3.46 before being clamped to the Y axis limits.
					pixel = e.Y;
					if (pixel < 0)
					{
						pixel = 0;
					}
					if (pixel > chart1.Size.Height)
					{
						pixel = chart1.Size.Height;
					}
					yValue = chart1.ChartAreas[StringTable.StringEntry010()].AxisY.PixelPositionToValue(pixel);
					yValue = Math.Round(yValue / ySnapStep) * ySnapStep;
					yValue = Math.Min(yValue, chart1.ChartAreas[StringTable.StringEntry010()].AxisY.Maximum);
					yValue = Math.Max(yValue, chart1.ChartAreas[StringTable.StringEntry010()].AxisY.Minimum);
				}
				draggedPoint.YValues[0] = yValue;
				// Sends the new knot position to the owner before redrawing, so the recalculated
				// spline in updateCharts includes it.
				PathDialog.updateDataOnPointChanged(draggedPointIndex, xValue, yValue);
				rescaleAxes = false;
				updateCharts(false);
			}
			else
			{
				// Without a drag, only shows a hand cursor over knot markers. A press starts a
				// drag only under the conditions checked in chart1_MouseDown.
				HitTestResult hitTestResult = chart1.HitTest(e.X, e.Y);
				if (hitTestResult.ChartElementType == ChartElementType.DataPoint && hitTestResult.Series == chart1.Series[1])
				{
					chart1.Cursor = Cursors.Hand;
				}
				else
				{
					chart1.Cursor = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Ends the drag. The previous drag update has already set rescaleAxes back to true, so
		/// this updateCharts call recomputes limits and snap steps and rebuilds the markers from
		/// the spline.
		/// </summary>
		private void chart1_MouseUp(object sender, MouseEventArgs e)
		{
			if (draggedPoint != null)
			{
				draggedPoint.IsValueShownAsLabel = false;
				draggedPoint = null;
				chart1.Invalidate();
				updateCharts();
				chart1.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Both cursor events update the read-outs, so the values follow the cursor while it moves
		/// and again at its final position. Y-axis cursor events are ignored.
		/// </summary>
		private void chart2_CursorPositionChanged(object sender, CursorEventArgs e)
		{
			if (e.Axis.AxisName == AxisName.X)
			{
				SetCursorPosition(e.NewPosition);
			}
		}

		private void chart2_CursorPositionChanging(object sender, CursorEventArgs e)
		{
			if (e.Axis.AxisName == AxisName.X)
			{
				SetCursorPosition(e.NewPosition);
			}
		}

		/// <summary>
		/// Fills position and derivatives at cursorX for the selected spline, clamping cursorX in
		/// place. In time mode with the CAM category, the spline is evaluated at the profile's path
		/// position, and the chain rule combines spline derivatives with the profile's rates. For
		/// other categories, values are read from the owner's buffer row m_DataBufferFillIndex.
		/// Columns 7 to 9 or 10 to 12 are chosen by whether spline1D is spline1D_Y, and column 13
		/// holds position.
		/// </summary>
		public void getChartData(ref double cursorX, bool byTime, ref double position, ref double velocity, ref double acceleration, ref double jerk, int pointCount, ref int chartIndex)
		{
			if (byTime)
			{
				double moveTime = PathDialog.m_MoveTime;
				cursorX = Math.Min(cursorX, moveTime);
				cursorX = Math.Max(0.0, cursorX);
				// The cursor is scaled onto a table of 4000 samples. For moveTime 2.0 and cursor
				// at 0.5, the index is 1000. A cursor equal to moveTime gives index 4000, so each
				// sampled array must hold at least 4001 entries.
				int sampleIndex = (int)(cursorX / moveTime * GlobalMembersPath3DForm.DIMPOINTS);
				double term = 0.0;
				if (PathDialog.m_OptiCategory == OptimizationCategory.CAM)
				{
					PathDialog.spline1D.Evaluate(PathDialog.NormalizedPositions[sampleIndex] * PathDialog.m_ParameterLength + PathDialog.spline1D.Knots()[1]);
					position = PathDialog.spline1D.Value();
					// Chain rule for velocity. With Velocities[k] = 0.5, m_ParameterLength = 10
					// and moveTime = 2, the path rate is 2.5, so a spline slope of 3 gives 7.5.
					velocity = PathDialog.spline1D.FirstDerivative() * (PathDialog.Velocities[sampleIndex] * PathDialog.m_ParameterLength / moveTime);
					term = PathDialog.Velocities[sampleIndex] * PathDialog.m_ParameterLength / moveTime;
					term *= term;
					// Acceleration is f'' times the squared path rate plus f' times the path
					// acceleration taken from AccelerationProfile.
					double sum = PathDialog.spline1D.SecondDerivative() * term;
					term = PathDialog.AccelerationProfile[sampleIndex] * PathDialog.m_ParameterLength / (moveTime * moveTime);
					sum += PathDialog.spline1D.FirstDerivative() * term;
					acceleration = sum;
					// A true jerk is computed only while jerkLabel shows the StringEntry043 or
					// StringEntry025 text. Otherwise the product of velocity and acceleration is
					// reported in the jerk slot.
					if (jerkLabel.Text == StringTable.StringEntry043() || jerkLabel.Text == StringTable.StringEntry025())
					{
						term = PathDialog.Velocities[sampleIndex] * PathDialog.m_ParameterLength / moveTime;
						sum = PathDialog.AccelerationProfile[sampleIndex] * PathDialog.m_ParameterLength / (moveTime * moveTime);
						// Jerk is 3·s'·s''·f'' + f'''·s'³ + f'·s''', where s', s'' and s''' are
						// the path rate, acceleration and jerk scaled by m_ParameterLength and
						// powers of moveTime.
						sum = 3.0 * term * sum * PathDialog.spline1D.SecondDerivative();
						term = term * term * term;
						sum += PathDialog.spline1D.ThirdDerivative() * term;
						term = PathDialog.JerkProfile[sampleIndex] * PathDialog.m_ParameterLength / (moveTime * moveTime * moveTime);
						sum += PathDialog.spline1D.FirstDerivative() * term;
						jerk = sum;
					}
					else
					{
						jerk = velocity * acceleration;
					}
				}
				else
				{
					position = PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, sampleIndex, 13];
					if (PathDialog.spline1D != PathDialog.spline1D_Y)
					{
						velocity = PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, sampleIndex, 7];
						acceleration = PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, sampleIndex, 8];
						jerk = PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, sampleIndex, 9];
					}
					else
					{
						velocity = PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, sampleIndex, 10];
						acceleration = PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, sampleIndex, 11];
						jerk = PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, sampleIndex, 12];
					}
				}
				// chartIndex maps the cursor onto the plotted point count. For 400 points,
				// moveTime 2.0 and cursor 0.5, it is 100. It is clamped to [0, pointCount]
				// below.
				chartIndex = (int)(pointCount * cursorX / moveTime);
			}
			else
			{
				// In position mode the cursor is clamped to the knot span Knots()[1]..Knots()[PointCount()]. Knot
				// arrays are used 1-based throughout this class.
				cursorX = Math.Min(cursorX, PathDialog.spline1D.Knots()[PathDialog.spline1D.PointCount()]);
				cursorX = Math.Max(PathDialog.spline1D.Knots()[1], cursorX);
				PathDialog.spline1D.Evaluate(cursorX);
				position = PathDialog.spline1D.Value();
				velocity = PathDialog.spline1D.FirstDerivative();
				acceleration = PathDialog.spline1D.SecondDerivative();
				if (jerkLabel.Text == StringTable.StringEntry043() || jerkLabel.Text == StringTable.StringEntry025())
				{
					jerk = PathDialog.spline1D.ThirdDerivative();
				}
				else
				{
					jerk = velocity * acceleration;
				}
				// EvaluatedAt() is read after Evaluate(cursorX). The ratio places the evaluated abscissa within
				// the knot span. A span of zero width would divide by zero.
				chartIndex = (int)(pointCount * (PathDialog.spline1D.EvaluatedAt() - PathDialog.spline1D.Knots()[1]) / (PathDialog.spline1D.Knots()[PathDialog.spline1D.PointCount()] - PathDialog.spline1D.Knots()[1]));
			}
			chartIndex = Math.Max(0, chartIndex);
			chartIndex = Math.Min(chartIndex, pointCount);
		}

		/// <summary>
		/// Ignores NaN positions and leaves the read-outs as they are. The x-axis mode decides
		/// between time and spline abscissa. The chart cursor and the text boxes are then set from
		/// getChartData's results, with the text of StringEntry044 shown for hidden quantities.
		/// </summary>
		public void SetCursorPosition(double cursorX)
		{
			if (double.IsNaN(cursorX))
			{
				return;
			}
			int chartIndex = 0;
			double position = 0.0;
			double velocity = 0.0;
			double acceleration = 0.0;
			double jerk = 0.0;
			bool byTime = true;
			if (xAxisLabel.Text == StringTable.StringEntry028())
			{
				byTime = false;
			}
			getChartData(ref cursorX, byTime, ref position, ref velocity, ref acceleration, ref jerk, chartPointCount, ref chartIndex);
			// cursorX was clamped by reference in getChartData, so the cursor and text box show
			// the clamped value, not the requested one.
			chart2.ChartAreas[0].CursorX.Position = cursorX;
			cursorTextBox.Text = FormatValue(cursorX);
			positionTextBox.Text = FormatValue(position);
			if (showVelocity)
			{
				velocityTextBox.Text = FormatValue(velocity);
			}
			else
			{
				velocityTextBox.Text = StringTable.StringEntry044();
			}
			if (showAcceleration)
			{
				accelerationTextBox.Text = FormatValue(acceleration);
			}
			else
			{
				accelerationTextBox.Text = StringTable.StringEntry044();
			}
			if (showJerk)
			{
				jerkTextBox.Text = FormatValue(jerk);
			}
			else
			{
				jerkTextBox.Text = StringTable.StringEntry044();
			}
		}

		/// <summary>
		/// Zero is formatted with the default ToString. Every other value uses the format string
		/// from StringEntry045.
		/// </summary>
		public string FormatValue(double value)
		{
			if (value == 0.0)
			{
				return value.ToString();
			}
			return value.ToString(StringTable.StringEntry045());
		}

		/// <summary>
		/// Recalculates the spline and refills every series; the recalculation must come first
		/// because the sampling loop evaluates it. When rescaleAxes is true, it also rebuilds the
		/// knot markers and resets labels, titles, axis limits and snap steps. It then refreshes
		/// the radio texts and reapplies the cursor from its text box. inputEnergy only picks
		/// chart1's Y-axis title for non-CAM categories.
		/// </summary>
		public void updateCharts(bool inputEnergy = false)
		{
			PathDialog.spline1D.Calculate();
			double moveTime = PathDialog.m_MoveTime;
			chart1.Series[0].Points.Clear();
			double time;
			int knot;
			if (rescaleAxes)
			{
				// Markers are cleared only when rescaling. Only the CAM abscissa branch adds them
				// back, so other modes show no draggable knots.
				chart1.Series[1].Points.Clear();
				if (PathDialog.m_OptiCategory == OptimizationCategory.CAM)
				{
					if (xAxisLabel.Text == StringTable.StringEntry028())
					{
						velocityLabel.Text = StringTable.StringEntry019();
						accelerationLabel.Text = StringTable.StringEntry022();
						// Moving into abscissa mode maps the jerk label onto its counterpart in
						// that mode, so the true-jerk or product choice survives the switch.
						if (jerkLabel.Text == StringTable.StringEntry043() || jerkLabel.Text == StringTable.StringEntry046())
						{
							jerkLabel.Text = StringTable.StringEntry025();
						}
						else if (jerkLabel.Text == StringTable.StringEntry047())
						{
							jerkLabel.Text = StringTable.StringEntry048();
						}
						for (knot = 1; knot <= PathDialog.spline1D.PointCount(); knot++)
						{
							chart1.Series[1].Points.Add(new DataPoint(PathDialog.spline1D.Knots()[knot], PathDialog.spline1D.Values()[knot]));
						}
					}
					else
					{
						velocityLabel.Text = StringTable.StringEntry049();
						accelerationLabel.Text = StringTable.StringEntry050();
						if (jerkLabel.Text == StringTable.StringEntry025() || jerkLabel.Text == StringTable.StringEntry046())
						{
							jerkLabel.Text = StringTable.StringEntry043();
						}
						else if (jerkLabel.Text == StringTable.StringEntry048())
						{
							jerkLabel.Text = StringTable.StringEntry047();
						}
					}
				}
				else
				{
					// For categories other than CAM, the x axis is forced to the label text that
					// xAxisLabel_Click uses for time mode. The derivative labels depend on whether
					// the Y spline is selected.
					xAxisLabel.Text = StringTable.StringEntry051();
					chart1.ChartAreas[0].AxisX.Title = StringTable.StringEntry051();
					if (inputEnergy)
					{
						chart1.ChartAreas[0].AxisY.Title = StringTable.StringEntry052();
					}
					else
					{
						chart1.ChartAreas[0].AxisY.Title = StringTable.StringEntry053();
					}
					if (PathDialog.spline1D != PathDialog.spline1D_Y)
					{
						velocityLabel.Text = StringTable.StringEntry019();
						accelerationLabel.Text = StringTable.StringEntry022();
						jerkLabel.Text = StringTable.StringEntry025();
					}
					else
					{
						velocityLabel.Text = StringTable.StringEntry054();
						accelerationLabel.Text = StringTable.StringEntry055();
						jerkLabel.Text = StringTable.StringEntry046();
					}
				}
				UpdateAxisTitles();
			}
			chart2.Series[0].Points.Clear();
			chart2.Series[1].Points.Clear();
			chart2.Series[2].Points.Clear();
			double term = 0.0;
			double velocity = 0.0;
			double acceleration = 0.0;
			double xPlot = 0.0;
			double yPlot = 0.0;
			// With the 4000-entry table and 400 points the step is 10, so i runs 0, 10, …, 4000
			// and each series gets 401 points.
			for (int i = 0; i <= GlobalMembersPath3DForm.DIMPOINTS; i += GlobalMembersPath3DForm.DIMPOINTS / chartPointCount)
			{
				// Sample time. For i = 1000 and moveTime 2, time is 0.5.
				time = (double)i / GlobalMembersPath3DForm.DIMPOINTS * moveTime;
				// Every branch below reads FirstDerivative(), SecondDerivative(), ThirdDerivative() and EvaluatedAt(), so the spline is evaluated once
				// per sample here, before any series is filled.
				PathDialog.spline1D.Evaluate(PathDialog.NormalizedPositions[i] * PathDialog.m_ParameterLength + PathDialog.spline1D.Knots()[1]);
				if (xAxisLabel.Text == StringTable.StringEntry028())
				{
					xPlot = PathDialog.spline1D.EvaluatedAt();
					yPlot = PathDialog.spline1D.Value();
				}
				else
				{
					xPlot = time;
					yPlot = PathDialog.spline1D.Value();
				}
				// Outside CAM, the top curve comes from buffer column 13 against time, and a NaN
				// entry is plotted as 0 there and in every lower series.
				if (PathDialog.m_OptiCategory == OptimizationCategory.CAM)
				{
					chart1.Series[0].Points.Add(new DataPoint(xPlot, yPlot));
				}
				else if (double.IsNaN(PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, i, 13]))
				{
					chart1.Series[0].Points.Add(new DataPoint(time, 0.0));
				}
				else
				{
					chart1.Series[0].Points.Add(new DataPoint(time, PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, i, 13]));
				}
				// Computed in both axis modes because the product fallback for jerk uses it in
				// time mode.
				velocity = PathDialog.spline1D.FirstDerivative() * (PathDialog.Velocities[i] * PathDialog.m_ParameterLength / moveTime);
				if (xAxisLabel.Text == StringTable.StringEntry028())
				{
					xPlot = PathDialog.spline1D.EvaluatedAt();
					yPlot = PathDialog.spline1D.FirstDerivative();
				}
				else
				{
					xPlot = time;
					yPlot = velocity;
				}
				// Magnitudes below 1e-10 are plotted as exactly 0. The same cut-off is applied to
				// acceleration and jerk.
				if (Math.Abs(yPlot) < 1E-10)
				{
					yPlot = 0.0;
				}
				if (showVelocity)
				{
					if (PathDialog.m_OptiCategory == OptimizationCategory.CAM)
					{
						chart2.Series[0].Points.Add(new DataPoint(xPlot, yPlot));
					}
					else if (double.IsNaN(PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, i, 13]))
					{
						chart2.Series[0].Points.Add(new DataPoint(time, 0.0));
					}
					else if (PathDialog.spline1D != PathDialog.spline1D_Y)
					{
						chart2.Series[0].Points.Add(new DataPoint(time, PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, i, 7]));
					}
					else
					{
						chart2.Series[0].Points.Add(new DataPoint(time, PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, i, 10]));
					}
				}
				term = PathDialog.Velocities[i] * PathDialog.m_ParameterLength / moveTime;
				term *= term;
				double sum = PathDialog.spline1D.SecondDerivative() * term;
				term = PathDialog.AccelerationProfile[i] * PathDialog.m_ParameterLength / (moveTime * moveTime);
				sum += PathDialog.spline1D.FirstDerivative() * term;
				acceleration = sum;
				if (xAxisLabel.Text == StringTable.StringEntry028())
				{
					xPlot = PathDialog.spline1D.EvaluatedAt();
					yPlot = PathDialog.spline1D.SecondDerivative();
				}
				else
				{
					xPlot = time;
					yPlot = acceleration;
				}
				if (Math.Abs(yPlot) < 1E-10)
				{
					yPlot = 0.0;
				}
				if (showAcceleration)
				{
					if (PathDialog.m_OptiCategory == OptimizationCategory.CAM)
					{
						chart2.Series[1].Points.Add(new DataPoint(xPlot, yPlot));
					}
					else if (double.IsNaN(PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, i, 13]))
					{
						chart2.Series[1].Points.Add(new DataPoint(time, 0.0));
					}
					else if (PathDialog.spline1D != PathDialog.spline1D_Y)
					{
						chart2.Series[1].Points.Add(new DataPoint(time, PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, i, 8]));
					}
					else
					{
						chart2.Series[1].Points.Add(new DataPoint(time, PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, i, 11]));
					}
				}
				// Same jerk formula and label test as getChartData. In abscissa mode the raw third
				// derivative is plotted instead.
				if (jerkLabel.Text == StringTable.StringEntry043() || jerkLabel.Text == StringTable.StringEntry025())
				{
					term = PathDialog.Velocities[i] * PathDialog.m_ParameterLength / moveTime;
					sum = PathDialog.AccelerationProfile[i] * PathDialog.m_ParameterLength / (moveTime * moveTime);
					sum = 3.0 * term * sum * PathDialog.spline1D.SecondDerivative();
					term = term * term * term;
					sum += PathDialog.spline1D.ThirdDerivative() * term;
					term = PathDialog.JerkProfile[i] * PathDialog.m_ParameterLength / (moveTime * moveTime * moveTime);
					sum += PathDialog.spline1D.FirstDerivative() * term;
					if (xAxisLabel.Text == StringTable.StringEntry028())
					{
						xPlot = PathDialog.spline1D.EvaluatedAt();
						yPlot = PathDialog.spline1D.ThirdDerivative();
					}
					else
					{
						xPlot = time;
						yPlot = sum;
					}
					if (Math.Abs(yPlot) < 1E-10)
					{
						yPlot = 0.0;
					}
					if (showJerk)
					{
						if (PathDialog.m_OptiCategory == OptimizationCategory.CAM)
						{
							chart2.Series[2].Points.Add(new DataPoint(xPlot, yPlot));
						}
						else if (double.IsNaN(PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, i, 13]))
						{
							chart2.Series[2].Points.Add(new DataPoint(time, 0.0));
						}
						else if (PathDialog.spline1D != PathDialog.spline1D_Y)
						{
							chart2.Series[2].Points.Add(new DataPoint(time, PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, i, 9]));
						}
						else
						{
							chart2.Series[2].Points.Add(new DataPoint(time, PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, i, 12]));
						}
					}
				}
				else
				{
					// Product fallback. In abscissa mode it multiplies the spline's first and
					// second derivatives rather than the time-scaled values.
					if (xAxisLabel.Text == StringTable.StringEntry028())
					{
						xPlot = PathDialog.spline1D.EvaluatedAt();
						yPlot = PathDialog.spline1D.FirstDerivative() * PathDialog.spline1D.SecondDerivative();
					}
					else
					{
						xPlot = time;
						yPlot = velocity * acceleration;
					}
					if (Math.Abs(yPlot) < 1E-10)
					{
						yPlot = 0.0;
					}
					if (showJerk)
					{
						if (PathDialog.m_OptiCategory == OptimizationCategory.CAM)
						{
							chart2.Series[2].Points.Add(new DataPoint(xPlot, yPlot));
						}
						else if (double.IsNaN(PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, i, 13]))
						{
							chart2.Series[2].Points.Add(new DataPoint(time, 0.0));
						}
						else if (PathDialog.spline1D != PathDialog.spline1D_Y)
						{
							chart2.Series[2].Points.Add(new DataPoint(time, PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, i, 9]));
						}
						else
						{
							chart2.Series[2].Points.Add(new DataPoint(time, PathDialog.m_pointPairs[PathDialog.m_DataBufferFillIndex, i, 12]));
						}
					}
				}
			}
			if (rescaleAxes)
			{
				if (xAxisLabel.Text == StringTable.StringEntry028())
				{
					chart1.ChartAreas[0].AxisX.Minimum = PathDialog.spline1D.Knots()[1];
					chart1.ChartAreas[0].AxisX.Maximum = PathDialog.spline1D.Knots()[PathDialog.spline1D.PointCount()];
					chart2.ChartAreas[0].AxisX.Minimum = PathDialog.spline1D.Knots()[1];
					chart2.ChartAreas[0].AxisX.Maximum = PathDialog.spline1D.Knots()[PathDialog.spline1D.PointCount()];
				}
				else
				{
					chart1.ChartAreas[0].AxisX.Minimum = 0.0;
					chart1.ChartAreas[0].AxisX.Maximum = moveTime;
					chart2.ChartAreas[0].AxisX.Minimum = 0.0;
					chart2.ChartAreas[0].AxisX.Maximum = moveTime;
				}
				// Snap and spacing table by x span. A span of 2.0 falls in the third branch:
				// xSnapStep 0.05 and minKnotSpacing 0.01.
				if (chart1.ChartAreas[0].AxisX.Maximum - chart1.ChartAreas[0].AxisX.Minimum > 100.0)
				{
					xGridStep = 10.0;
					xSnapStep = 5.0;
					minKnotSpacing = 0.1;
				}
				else if (chart1.ChartAreas[0].AxisX.Maximum - chart1.ChartAreas[0].AxisX.Minimum > 10.0)
				{
					xGridStep = 1.0;
					xSnapStep = 0.5;
					minKnotSpacing = 0.1;
				}
				else if (chart1.ChartAreas[0].AxisX.Maximum - chart1.ChartAreas[0].AxisX.Minimum > 1.0)
				{
					xGridStep = 0.1;
					xSnapStep = 0.05;
					minKnotSpacing = 0.01;
				}
				else
				{
					xGridStep = 0.01;
					xSnapStep = 0.01;
					minKnotSpacing = 0.01;
				}
				// Y limits cover both the curve and the markers when markers exist.
				if (chart1.Series[1].Points.Count > 0)
				{
					chart1.ChartAreas[0].AxisY.Minimum = Math.Min(chart1.Series[0].Points.FindMinByValue().YValues[0], chart1.Series[1].Points.FindMinByValue().YValues[0]);
					chart1.ChartAreas[0].AxisY.Maximum = Math.Max(chart1.Series[0].Points.FindMaxByValue().YValues[0], chart1.Series[1].Points.FindMaxByValue().YValues[0]);
				}
				else
				{
					chart1.ChartAreas[0].AxisY.Minimum = chart1.Series[0].Points.FindMinByValue().YValues[0];
					chart1.ChartAreas[0].AxisY.Maximum = chart1.Series[0].Points.FindMaxByValue().YValues[0];
				}
				// Example with a minimum of -3.2 and a maximum of 4.7: the span is 7.9, so margin
				// 0.1 and snap 0.01 give limits of -3.3 and 4.8 after rounding.
				if (chart1.ChartAreas[0].AxisY.Maximum - chart1.ChartAreas[0].AxisY.Minimum > 100.0)
				{
					yMargin = 10.0;
					ySnapStep = 10.0;
				}
				else if (chart1.ChartAreas[0].AxisY.Maximum - chart1.ChartAreas[0].AxisY.Minimum > 10.0)
				{
					yMargin = 1.0;
					ySnapStep = 1.0;
				}
				else if (chart1.ChartAreas[0].AxisY.Maximum - chart1.ChartAreas[0].AxisY.Minimum > 1.0)
				{
					yMargin = 0.1;
					ySnapStep = 0.01;
				}
				else
				{
					yMargin = 0.01;
					ySnapStep = 0.01;
				}
				chart1.ChartAreas[0].AxisY.Minimum -= yMargin;
				chart1.ChartAreas[0].AxisY.Minimum = Math.Round(chart1.ChartAreas[0].AxisY.Minimum / ySnapStep) * ySnapStep;
				chart1.ChartAreas[0].AxisY.Maximum += yMargin;
				chart1.ChartAreas[0].AxisY.Maximum = Math.Round(chart1.ChartAreas[0].AxisY.Maximum / ySnapStep) * ySnapStep;
			}
			else
			{
				// Restores rescaling so a suppressed rescale applies to this single call only.
				rescaleAxes = true;
			}
			chart1.Invalidate();
			chart2.Invalidate();
			try
			{
				// Radio captions depend on the category and on the owner's energy, path and GA
				// check boxes. Errors here show a message instead of aborting the redraw.
				if (PathDialog.m_OptiCategory == OptimizationCategory.CAM)
				{
					xRadioButton.Text = StringTable.StringEntry028();
					yRadioButton.Text = StringTable.StringEntry031();
					zRadioButton.Text = StringTable.StringEntry033();
				}
				else if (PathDialog.checkBoxEnergy.Checked)
				{
					if (PathDialog.checkBoxPath.Checked)
					{
						xRadioButton.Text = StringTable.StringEntry056();
						yRadioButton.Text = StringTable.StringEntry057();
						zRadioButton.Text = StringTable.StringEntry058();
					}
					else if (PathDialog.checkBoxGA.Checked)
					{
						xRadioButton.Text = StringTable.StringEntry059();
						yRadioButton.Text = StringTable.StringEntry060();
						zRadioButton.Text = StringTable.StringEntry058();
					}
					else
					{
						xRadioButton.Text = StringTable.StringEntry061();
						yRadioButton.Text = StringTable.StringEntry062();
						zRadioButton.Text = StringTable.StringEntry058();
					}
				}
				else
				{
					xRadioButton.Text = StringTable.StringEntry028();
					yRadioButton.Text = StringTable.StringEntry063();
					zRadioButton.Text = StringTable.StringEntry058();
				}
				chart1.Update();
				chart2.Update();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			try
			{
				// Reapplies the typed cursor so the read-outs match the new data. If parsing
				// fails, the box is reset from the chart cursor and the error is shown.
				SetCursorPosition(Convert.ToDouble(cursorTextBox.Text));
			}
			catch (Exception ex2)
			{
				cursorTextBox.Text = FormatValue(chart2.ChartAreas[0].CursorX.Position);
				MessageBox.Show(ex2.Message);
			}
		}

		/// <summary>
		/// Switching radios raises this event for both buttons. Only the newly checked one changes
		/// the spline and redraws.
		/// </summary>
		private void xRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (xRadioButton.Checked)
			{
				PathDialog.spline1D = PathDialog.spline1D_X;
				chart1.ChartAreas[0].AxisY.Title = StringTable.StringEntry028();
				chart1.ChartAreas[0].AxisY.TitleAlignment = StringAlignment.Center;
				chart1.ChartAreas[0].AxisY.TextOrientation = TextOrientation.Stacked;
				updateCharts();
			}
		}

		private void yRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (yRadioButton.Checked)
			{
				PathDialog.spline1D = PathDialog.spline1D_Y;
				chart1.ChartAreas[0].AxisY.Title = StringTable.StringEntry031();
				chart1.ChartAreas[0].AxisY.TitleAlignment = StringAlignment.Center;
				chart1.ChartAreas[0].AxisY.TextOrientation = TextOrientation.Stacked;
				updateCharts();
			}
		}

		private void zRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (zRadioButton.Checked)
			{
				PathDialog.spline1D = PathDialog.spline1D_Z;
				chart1.ChartAreas[0].AxisY.Title = StringTable.StringEntry033();
				chart1.ChartAreas[0].AxisY.TitleAlignment = StringAlignment.Center;
				chart1.ChartAreas[0].AxisY.TextOrientation = TextOrientation.Stacked;
				updateCharts();
			}
		}

		/// <summary>
		/// Cancels the close and hides the form, so the instance, its toggles and its cursor are
		/// kept and can be shown again.
		/// </summary>
		private void GraphsForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			e.Cancel = true;
			Hide();
		}

		/// <summary>
		/// The lower panel also holds the values group box, so chart2 gets the panel height minus
		/// that box.
		/// </summary>
		private void GraphsForm_SizeChanged(object sender, EventArgs e)
		{
			chart1.Height = splitContainer.Panel1.Height;
			chart2.Height = splitContainer.Panel2.Height - valuesGroupBox.Height;
		}

		private void splitContainer_SplitterMoved(object sender, SplitterEventArgs e)
		{
			GraphsForm_SizeChanged(sender, e);
		}

		/// <summary>
		/// Only Enter applies the typed cursor value. A parse failure restores the previous value
		/// and shows the error.
		/// </summary>
		private void cursorTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				try
				{
					SetCursorPosition(Convert.ToDouble(cursorTextBox.Text));
				}
				catch (Exception ex)
				{
					cursorTextBox.Text = FormatValue(chart2.ChartAreas[0].CursorX.Position);
					MessageBox.Show(ex.Message);
				}
			}
		}

		/// <summary>
		/// Border style mirrors the flag: Fixed3D means shown and FixedSingle means hidden. Titles
		/// are updated before the redraw so axis assignment matches the visible series.
		/// </summary>
		private void velocityLabel_Click(object sender, EventArgs e)
		{
			if (showVelocity)
			{
				velocityLabel.BorderStyle = BorderStyle.FixedSingle;
				showVelocity = false;
			}
			else
			{
				velocityLabel.BorderStyle = BorderStyle.Fixed3D;
				showVelocity = true;
			}
			UpdateAxisTitles();
			updateCharts();
		}

		private void accelerationLabel_Click(object sender, EventArgs e)
		{
			if (showAcceleration)
			{
				accelerationLabel.BorderStyle = BorderStyle.FixedSingle;
				showAcceleration = false;
			}
			else
			{
				accelerationLabel.BorderStyle = BorderStyle.Fixed3D;
				showAcceleration = true;
			}
			UpdateAxisTitles();
			updateCharts();
		}

		/// <summary>
		/// In CAM, a right click swaps the jerk label within its pair, 043 with 047 or 025 with
		/// 048, which switches between true jerk and the velocity-acceleration product. It also
		/// forces jerk visible. A left click toggles visibility.
		/// </summary>
		private void jerkLabel_MouseClick(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				if (PathDialog.m_OptiCategory == OptimizationCategory.CAM)
				{
					if (jerkLabel.Text == StringTable.StringEntry043())
					{
						jerkLabel.Text = StringTable.StringEntry047();
					}
					else if (jerkLabel.Text == StringTable.StringEntry047())
					{
						jerkLabel.Text = StringTable.StringEntry043();
					}
					else if (jerkLabel.Text == StringTable.StringEntry025())
					{
						jerkLabel.Text = StringTable.StringEntry048();
					}
					else if (jerkLabel.Text == StringTable.StringEntry048())
					{
						jerkLabel.Text = StringTable.StringEntry025();
					}
				}
				jerkLabel.BorderStyle = BorderStyle.Fixed3D;
				showJerk = true;
				UpdateAxisTitles();
			}
			else if (e.Button == MouseButtons.Left)
			{
				if (!showJerk)
				{
					jerkLabel.BorderStyle = BorderStyle.Fixed3D;
					showJerk = true;
					UpdateAxisTitles();
				}
				else
				{
					jerkLabel.BorderStyle = BorderStyle.FixedSingle;
					showJerk = false;
					UpdateAxisTitles();
				}
			}
			updateCharts();
		}

		/// <summary>
		/// Switches from abscissa mode to time mode in any category, but back to abscissa mode only
		/// for CAM. Derivative labels, including the jerk pair (025 to 043, 048 to 047), are
		/// remapped so they agree with the new mode.
		/// </summary>
		private void xAxisLabel_Click(object sender, EventArgs e)
		{
			if (xAxisLabel.Text == StringTable.StringEntry028())
			{
				xAxisLabel.Text = StringTable.StringEntry051();
				velocityLabel.Text = StringTable.StringEntry049();
				accelerationLabel.Text = StringTable.StringEntry050();
				if (jerkLabel.Text == StringTable.StringEntry025())
				{
					jerkLabel.Text = StringTable.StringEntry043();
				}
				else if (jerkLabel.Text == StringTable.StringEntry048())
				{
					jerkLabel.Text = StringTable.StringEntry047();
				}
			}
			else if (PathDialog.m_OptiCategory == OptimizationCategory.CAM)
			{
				xAxisLabel.Text = StringTable.StringEntry028();
				velocityLabel.Text = StringTable.StringEntry019();
				accelerationLabel.Text = StringTable.StringEntry022();
				if (jerkLabel.Text == StringTable.StringEntry043())
				{
					jerkLabel.Text = StringTable.StringEntry025();
				}
				else if (jerkLabel.Text == StringTable.StringEntry047())
				{
					jerkLabel.Text = StringTable.StringEntry048();
				}
			}
			UpdateAxisTitles();
			chart1.ChartAreas[0].AxisX.Title = xAxisLabel.Text;
			chart2.ChartAreas[0].AxisX.Title = xAxisLabel.Text;
			updateCharts();
		}

		/// <summary>
		/// Assigns series to the primary or secondary Y axis by visibility and titles the axes with
		/// the label texts. Both titles are first reset to the StringEntry044 text, which stays
		/// when nothing is shown. With all three shown, velocity and acceleration share the primary
		/// axis, joined by the StringEntry058 text.
		/// </summary>
		private void UpdateAxisTitles()
		{
			chart2.ChartAreas[0].AxisY.Title = StringTable.StringEntry044();
			chart2.ChartAreas[0].AxisY2.Title = StringTable.StringEntry044();
			if (!showVelocity)
			{
				if (!showAcceleration)
				{
					if (showJerk)
					{
						chart2.Series[2].YAxisType = AxisType.Primary;
						chart2.ChartAreas[0].AxisY.Title = jerkLabel.Text;
					}
				}
				else if (!showJerk)
				{
					chart2.Series[1].YAxisType = AxisType.Primary;
					chart2.ChartAreas[0].AxisY.Title = accelerationLabel.Text;
				}
				else
				{
					chart2.Series[1].YAxisType = AxisType.Primary;
					chart2.Series[2].YAxisType = AxisType.Secondary;
					chart2.ChartAreas[0].AxisY.Title = accelerationLabel.Text;
					chart2.ChartAreas[0].AxisY2.Title = jerkLabel.Text;
				}
			}
			else if (!showAcceleration)
			{
				if (!showJerk)
				{
					chart2.Series[0].YAxisType = AxisType.Primary;
					chart2.ChartAreas[0].AxisY.Title = velocityLabel.Text;
				}
				else
				{
					chart2.Series[0].YAxisType = AxisType.Primary;
					chart2.Series[2].YAxisType = AxisType.Secondary;
					chart2.ChartAreas[0].AxisY.Title = velocityLabel.Text;
					chart2.ChartAreas[0].AxisY2.Title = jerkLabel.Text;
				}
			}
			else if (!showJerk)
			{
				chart2.Series[0].YAxisType = AxisType.Primary;
				chart2.Series[1].YAxisType = AxisType.Secondary;
				chart2.ChartAreas[0].AxisY.Title = velocityLabel.Text;
				chart2.ChartAreas[0].AxisY2.Title = accelerationLabel.Text;
			}
			else
			{
				chart2.Series[0].YAxisType = AxisType.Primary;
				chart2.Series[1].YAxisType = AxisType.Primary;
				chart2.Series[2].YAxisType = AxisType.Secondary;
				chart2.ChartAreas[0].AxisY.Title = velocityLabel.Text + StringTable.StringEntry058() + accelerationLabel.Text;
				chart2.ChartAreas[0].AxisY2.Title = jerkLabel.Text;
			}
			chart2.ChartAreas[0].AxisY.TitleAlignment = StringAlignment.Center;
			chart2.ChartAreas[0].AxisY.TextOrientation = TextOrientation.Stacked;
			chart2.ChartAreas[0].AxisY2.TitleAlignment = StringAlignment.Center;
			chart2.ChartAreas[0].AxisY2.TextOrientation = TextOrientation.Stacked;
		}
	}
}
