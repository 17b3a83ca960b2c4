// Stands in for System.Windows.Forms.DataVisualization.Charting (Mono's assembly throws
// NotImplementedException on ChartAreas.Add, so the project does not reference it). A small
// replacement for the chart area, axis and cursor members the program calls.

using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
	public class ChartArea : ChartNamedElement
	{
		public ChartArea()
		{
			AxisX = new Axis(this, AxisName.X);
			AxisY = new Axis(this, AxisName.Y);
			AxisX2 = new Axis(this, AxisName.X2);
			AxisY2 = new Axis(this, AxisName.Y2);
			CursorX = new Cursor(this);
		}

		public Axis AxisX { get; }

		public Axis AxisY { get; }

		public Axis AxisX2 { get; }

		public Axis AxisY2 { get; }

		public Cursor CursorX { get; }

		public Color BackColor { get; set; } = Color.White;

		public Color BorderColor { get; set; } = Color.Black;

		public ChartDashStyle BorderDashStyle { get; set; }

		public Color BackSecondaryColor { get; set; }

		public Color ShadowColor { get; set; }

		public Area3DStyle Area3DStyle { get; } = new Area3DStyle();
	}

	/// <summary>Accepted and ignored: the area is drawn flat.</summary>
	public class Area3DStyle
	{
		public int Inclination { get; set; }

		public bool IsClustered { get; set; }

		public LightStyle LightStyle { get; set; }

		public int Rotation { get; set; }

		public int WallWidth { get; set; }
	}

	/// <summary>
	/// One axis of an area. X carries every series of the area, Y the primary series and Y2 the
	/// secondary ones; X2 carries none. NaN limits follow the data, widened to whole label steps.
	/// </summary>
	public class Axis
	{
		private readonly ChartArea area;

		internal Axis(ChartArea area, AxisName name)
		{
			this.area = area;
			AxisName = name;
		}

		public AxisName AxisName { get; }

		public double Minimum { get; set; } = double.NaN;

		public double Maximum { get; set; } = double.NaN;

		public string Title { get; set; } = string.Empty;

		public StringAlignment TitleAlignment { get; set; } = StringAlignment.Center;

		public TextOrientation TextOrientation { get; set; }

		public Color LineColor { get; set; } = Color.Black;

		public LabelStyle LabelStyle { get; } = new LabelStyle();

		public Grid MajorGrid { get; } = new Grid();

		public TickMark MajorTickMark { get; } = new TickMark();

		public IntervalAutoMode IntervalAutoMode { get; set; }

		public LabelAutoFitStyles LabelAutoFitStyle { get; set; }

		/// <summary>The axis value at a pixel of the chart, on the scale the chart draws with.</summary>
		public double PixelPositionToValue(double position)
		{
			return Scale().ToValue(position);
		}

		internal bool Vertical
		{
			get { return AxisName == AxisName.Y || AxisName == AxisName.Y2; }
		}

		internal IEnumerable<Series> PlottedSeries()
		{
			return area.Chart.Series.Where(series => series.ChartArea == area.Name && (AxisName == AxisName.X
				|| AxisName == AxisName.Y && series.YAxisType == AxisType.Primary
				|| AxisName == AxisName.Y2 && series.YAxisType == AxisType.Secondary));
		}

		internal AxisScale Scale()
		{
			double low = double.PositiveInfinity;
			double high = double.NegativeInfinity;
			foreach (Series series in PlottedSeries())
			{
				foreach (DataPoint point in series.Points)
				{
					double value = Vertical ? point.YValues[0] : point.XValue;
					if (!double.IsNaN(value) && !double.IsInfinity(value))
					{
						low = Math.Min(low, value);
						high = Math.Max(high, value);
					}
				}
			}
			if (low > high)
			{
				low = 0.0;
				high = 1.0;
			}
			if (!double.IsNaN(Minimum))
			{
				low = Minimum;
			}
			if (!double.IsNaN(Maximum))
			{
				high = Maximum;
			}
			if (!(high > low))
			{
				high = low + 1.0;
			}
			// A step of 1, 2 or 5 times a power of ten that gives about five labels.
			double step = (high - low) / 5.0;
			double decade = Math.Pow(10.0, Math.Floor(Math.Log10(step)));
			step = decade * (step / decade < 1.5 ? 1.0 : step / decade < 3.0 ? 2.0 : step / decade < 7.0 ? 5.0 : 10.0);
			if (double.IsNaN(Minimum))
			{
				low = Math.Floor(low / step) * step;
			}
			if (double.IsNaN(Maximum))
			{
				high = Math.Ceiling(high / step) * step;
			}
			RectangleF plot = area.Chart.PlotRectangle(area);
			return Vertical ? new AxisScale(low, high, step, plot.Bottom, -plot.Height) : new AxisScale(low, high, step, plot.Left, plot.Width);
		}
	}

	/// <summary>
	/// Maps values to pixels for one axis: Min sits at pixel Start and Max at Start + Length
	/// (Length is negative for vertical axes, which grow upwards).
	/// </summary>
	internal sealed class AxisScale
	{
		internal readonly double Min;

		internal readonly double Max;

		internal readonly double Step;

		private readonly float start;

		private readonly float length;

		internal AxisScale(double min, double max, double step, float start, float length)
		{
			Min = min;
			Max = max;
			Step = step;
			this.start = start;
			this.length = length;
		}

		internal float ToPixel(double value)
		{
			// Bounded, because GDI+ fails on coordinates far outside the control.
			return (float)Math.Max(-1E5, Math.Min(1E5, start + (value - Min) / (Max - Min) * length));
		}

		internal double ToValue(double pixel)
		{
			return Min + (pixel - start) / length * (Max - Min);
		}
	}

	public class LabelStyle
	{
		public bool Enabled { get; set; } = true;

		public Font Font { get; set; } = new Font(FontFamily.GenericSansSerif, 8f);

		public bool IsStaggered { get; set; }
	}

	public class Grid
	{
		public bool Enabled { get; set; } = true;

		public Color LineColor { get; set; } = Color.Black;

		public ChartDashStyle LineDashStyle { get; set; } = ChartDashStyle.Solid;
	}

	/// <summary>Accepted and ignored: the grid lines mark the label steps.</summary>
	public class TickMark
	{
		public float Size { get; set; } = 1f;
	}

	/// <summary>
	/// The vertical cursor line of an area. Position is an X value (NaN: no cursor); when the user
	/// may move it, the chart sets it from the mouse, rounded to Interval.
	/// </summary>
	public class Cursor
	{
		private readonly ChartArea area;

		private double position = double.NaN;

		internal Cursor(ChartArea area)
		{
			this.area = area;
		}

		public double Position
		{
			get { return position; }
			set
			{
				position = value;
				area.Chart?.Invalidate();
			}
		}

		public double Interval { get; set; } = 1.0;

		public bool IsUserEnabled { get; set; }

		/// <summary>Accepted and ignored: no range selection is drawn.</summary>
		public bool IsUserSelectionEnabled { get; set; }

		public Color SelectionColor { get; set; }
	}
}
