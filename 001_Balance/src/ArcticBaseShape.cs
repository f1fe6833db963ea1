using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bounding rectangle of all zone borders, computed once and cached until the zones are moved; the
/// cache is not serialized, so it is rebuilt after loading.
/// </summary>
[System.Serializable]
public class ArcticBaseShape
{
	[System.NonSerialized]
	Rect? baseRect = null;
	public Rect BaseRect
	{
		get
		{
			// With no zones the min/max seeds would give an inverted rect, so an empty rect at the
			// origin is returned and nothing is cached.
			if (zones.Count == 0)
			{
				return new Rect(Vector2.zero, Vector2.zero);
			}

			if (!baseRect.HasValue)
			{
				var min = new Vector2(float.MaxValue, float.MaxValue);
				var max = new Vector2(float.MinValue, float.MinValue);
				foreach (var z in zones)
				{
					var rect = z.shape.border.GetBounds();
					min.x = rect.xMin < min.x ? rect.xMin : min.x;
					min.y = rect.yMin < min.y ? rect.yMin : min.y;
					max.x = rect.xMax > max.x ? rect.xMax : max.x;
					max.y = rect.yMax > max.y ? rect.yMax : max.y;
				}

				baseRect = new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
			}

			return baseRect.Value;
		}
	}

	/// <summary>
	/// Drops the cached rectangle; the world calls it after moving the zones.
	/// </summary>
	public void ResetBaseRect()
	{
		baseRect = null;
	}

	public BuildingShape shape;
	public List<ZoneShape> zones = new List<ZoneShape>();

	/// <summary>
	/// Returns the first match in zone order; default(OutsideWall) means no zone has a window wall
	/// for this cell.
	/// </summary>
	public OutsideWall FindOutsideWindowWall(int cellId)
	{
		foreach (var zone in zones)
		{
			var window = zone.FindOutsideWindowWall(cellId);
			if (window.Equals(default(OutsideWall))) continue;

			return window;
		}

		return default(OutsideWall);
	}
}
