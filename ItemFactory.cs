using System;

/// <summary>
/// Creates 1D splines (Spline1D).
/// </summary>
public sealed class ItemFactory
	{
	/// <summary>
	/// Creates a new independent 1D spline.
	/// </summary>
	public static IMotionSpline CreateItem()
		{
		return new Spline1D();
		}

	/// <summary>
	/// Creates an array of independent 1D splines, at least one.
	/// </summary>
	public static IMotionSpline[] CreateItems(int count)
		{
		// A count of zero or below becomes one, so callers always get a non-empty array; for
		// example, -3 yields one spline.
		count = Math.Max(1, count);

		IMotionSpline[] items = new IMotionSpline[count];

		// Each slot gets its own instance, so no two entries share state.
		for (int i = 0; i < items.Length; i++)
			{
			items[i] = new Spline1D();
			}

		return items;
		}
	}
