using System;

/// <summary>
/// Creates path splines (PathSpline).
/// </summary>
public sealed class AlternateItemFactory
	{
	/// <summary>
	/// Creates a new independent path spline.
	/// </summary>
	public static IPathSpline CreateAlternateItem()
		{
		return new PathSpline();
		}

	/// <summary>
	/// Creates an array of independent path splines, at least one.
	/// </summary>
	public static IPathSpline[] CreateAlternateItems(int count)
		{
		// A count of zero or below is raised to one, so the array is never empty; for example, 0
		// yields one path spline.
		count = Math.Max(1, count);

		IPathSpline[] items = new IPathSpline[count];

		// Every slot is filled with a fresh instance, so the result holds no null entries.
		for (int i = 0; i < items.Length; i++)
			{
			items[i] = new PathSpline();
			}

		return items;
		}
	}
