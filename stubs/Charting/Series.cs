// Stands in for System.Windows.Forms.DataVisualization.Charting (Mono's assembly throws
// NotImplementedException on ChartAreas.Add, so the project does not reference it). A small
// replacement for the series, data point and legend members the program calls.

using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
	/// <summary>
	/// Areas, legends and series are found by name and know the chart they were added to.
	/// </summary>
	public class ChartNamedElement
	{
		public string Name { get; set; } = string.Empty;

		internal Chart Chart;
	}

	public class ChartNamedElementCollection<T> : Collection<T> where T : ChartNamedElement
	{
		private readonly Chart chart;

		internal ChartNamedElementCollection(Chart chart)
		{
			this.chart = chart;
		}

		public T this[string name]
		{
			get { return this.FirstOrDefault(element => element.Name == name) ?? throw new ArgumentException(name); }
		}

		protected override void InsertItem(int index, T item)
		{
			item.Chart = chart;
			base.InsertItem(index, item);
		}
	}

	public class Series : ChartNamedElement
	{
		/// <summary>Name of the chart area the series is drawn in.</summary>
		public string ChartArea { get; set; } = string.Empty;

		/// <summary>Name of the legend that lists the series.</summary>
		public string Legend { get; set; } = string.Empty;

		public SeriesChartType ChartType { get; set; }

		public Color Color { get; set; }

		public Color BorderColor { get; set; }

		public AxisType YAxisType { get; set; }

		public int MarkerSize { get; set; } = 5;

		public MarkerStyle MarkerStyle { get; set; }

		/// <summary>Format of the value shown beside a point whose IsValueShownAsLabel is set.</summary>
		public string LabelFormat { get; set; } = string.Empty;

		public DataPointCollection Points { get; } = new DataPointCollection();
	}

	public class DataPoint
	{
		public DataPoint(double xValue, double yValue)
		{
			XValue = xValue;
			YValues = new double[] { yValue };
		}

		public double XValue { get; set; }

		public double[] YValues { get; set; }

		public bool IsValueShownAsLabel { get; set; }
	}

	public class DataPointCollection : Collection<DataPoint>
	{
		/// <summary>The first point with the smallest Y value, or null when there are none.</summary>
		public DataPoint FindMinByValue()
		{
			return FindByValue(-1);
		}

		/// <summary>The first point with the largest Y value, or null when there are none.</summary>
		public DataPoint FindMaxByValue()
		{
			return FindByValue(1);
		}

		private DataPoint FindByValue(int sign)
		{
			DataPoint found = null;
			foreach (DataPoint point in this)
			{
				if (found == null || sign * point.YValues[0].CompareTo(found.YValues[0]) > 0)
				{
					found = point;
				}
			}
			return found;
		}
	}

	/// <summary>
	/// Lists the names of its series with their colours, in the top right corner of the first area.
	/// </summary>
	public class Legend : ChartNamedElement
	{
		public bool Enabled { get; set; } = true;

		public Font Font { get; set; } = new Font(FontFamily.GenericSansSerif, 8f);

		public Color BackColor { get; set; } = Color.White;

		public bool IsTextAutoFit { get; set; }
	}
}
