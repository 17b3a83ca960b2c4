using SharpDX;
using System.Drawing.Imaging;
using System.Windows.Forms;

public static class GlobalMembersPath3DForm
{
	/// <summary>
	/// double.MaxValue rounded to 15 significant digits, slightly below it; a rejected candidate
	/// costs this much.
	/// </summary>
	public const double MAXDOUBLE = 1.79769313486231E+308;

	public const int MAXDIMENSION = 1000;

	public const int DIMCURVES = 2000;

	public const int DIMPOINTS = 4000;
}
