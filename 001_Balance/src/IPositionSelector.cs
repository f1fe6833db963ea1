/*
 * Abstract base for position selectors, holding the serialized world offset and current-zone flag
 * that subclasses use.
 */
using System;
using System.Collections.Generic;
using FullInspector;
using UnityEngine;
using Random = System.Random;

public abstract class IPositionSelector
{
	[SerializeField]
	protected Vector3 positionOffset;

	[SerializeField]
	protected bool currentZone;

	public abstract Vector3 GetPosition(Random rand, IEnumerable<RoomEntity> rooms = null);
}
