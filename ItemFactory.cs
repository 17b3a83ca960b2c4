using System;
using Item = IMotionSpline;
using StandardItem = Spline1D;

/// <summary>
/// Creates Item objects backed by StandardItem.
/// </summary>
public sealed class ItemFactory
	{
	/// <summary>
	/// Creates a new independent Item.
	/// </summary>
	public static Item CreateItem()
		{
		return new StandardItem();
		}

	/// <summary>
	/// Creates an array of independent Item objects, at least one.
	/// </summary>
	public static Item[] CreateItems(int ClientCount)
		{
		// A count of zero or below becomes one, so callers always get a non-empty array; for
		// example, -3 yields one Item.
		ClientCount = Math.Max(1, ClientCount);

		Item[] Clients = new Item[ClientCount];

		// Each slot gets its own instance, so no two entries share state.
		for (int i = 0; i < Clients.Length; i++)
			{
			Clients[i] = new StandardItem();
			}

		return Clients;
		}
	}
