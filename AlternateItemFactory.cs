using System;
using AlternateItem = IPathSpline;
using AlternateStandardItem = PathSpline;

/// <summary>
/// Creates AlternateItem objects backed by AlternateStandardItem.
/// </summary>
public sealed class AlternateItemFactory
	{
	/// <summary>
	/// Creates a new independent AlternateItem.
	/// </summary>
	public static AlternateItem CreateAlternateItem()
		{
		return new AlternateStandardItem();
		}

	/// <summary>
	/// Creates an array of independent AlternateItem objects, at least one.
	/// </summary>
	public static AlternateItem[] CreateAlternateItems(int ClientCount)
		{
		// A count of zero or below is raised to one, so the array is never empty; for example, 0
		// yields one AlternateItem.
		ClientCount = Math.Max(1, ClientCount);

		AlternateItem[] Clients = new AlternateItem[ClientCount];

		// Every slot is filled with a fresh instance, so the result holds no null entries.
		for (int i = 0; i < Clients.Length; i++)
			{
			Clients[i] = new AlternateStandardItem();
			}

		return Clients;
		}
	}
