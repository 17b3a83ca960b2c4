// Stands in for System.Windows.Forms.DataVisualization.Charting (Mono's assembly throws
// NotImplementedException on ChartAreas.Add, so the project does not reference it). A small
// replacement for the enum members the program uses; a new chart object starts with the first.

namespace System.Windows.Forms.DataVisualization.Charting
{
	public enum SeriesChartType
	{
		FastLine,
		Point
	}

	public enum AxisType
	{
		Primary,
		Secondary
	}

	public enum AxisName
	{
		X,
		Y,
		X2,
		Y2
	}

	public enum ChartElementType
	{
		Nothing,
		DataPoint
	}

	public enum MarkerStyle
	{
		None,
		Square
	}

	public enum ChartDashStyle
	{
		NotSet,
		Dot,
		Solid
	}

	// The styles below are accepted and ignored: this chart draws flat, without 3D, gradients or skins.
	public enum TextOrientation
	{
		Auto,
		Stacked
	}

	public enum GradientStyle
	{
		None,
		TopBottom
	}

	public enum BorderSkinStyle
	{
		None,
		Emboss
	}

	public enum LightStyle
	{
		None,
		Realistic
	}

	public enum IntervalAutoMode
	{
		FixedCount,
		VariableCount
	}

	[Flags]
	public enum LabelAutoFitStyles
	{
		None = 0,
		IncreaseFont = 1,
		DecreaseFont = 2,
		LabelsAngleStep30 = 8,
		WordWrap = 64
	}
}
