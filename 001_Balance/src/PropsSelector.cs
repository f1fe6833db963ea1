/*
 * Narrows the world's props relative to one given prop. The selector runs its filters in array
 * order, each receiving the previous filter's output. The filters keep props by common-props type,
 * entity type, or sharing the given prop's room, building or zone, or they delegate to a
 * task-holder selector. Results are lazy LINQ queries, evaluated when enumerated.
 */
using System.Collections.Generic;
using UniLinq;
using FullInspector;
using UnityEngine;

public abstract class IPropsByPropsFilter
{
	public abstract IEnumerable<PropsEntity> ApplyFilter(PropsEntity inProp, IEnumerable<PropsEntity> inProps);
}

public class PropsByPropsSelector 
{
	[SerializeField]
	private IPropsByPropsFilter[] filters;

	public IEnumerable<PropsEntity> SelectBy(PropsEntity prop)
	{
		// Starts from every prop in the world. With no filters, all of them are returned.
		var props = R.game.world.AllProps;
		foreach(var fil in filters)
			props = fil.ApplyFilter(prop, props);
		return props;
	}
}

public class TakeCommonProps : IPropsByPropsFilter
{
	[SerializeField]
	private Balance.CommonProps[] props;

	public override IEnumerable<PropsEntity> ApplyFilter(PropsEntity inProp, IEnumerable<PropsEntity> inProps)
	{
		// Keeps a prop when its Props value equals any entry in the configured array.
		return inProps.Where(ip => props.Any(p => p == ip.Props));
	}
}
public class TakeFurnaces : IPropsByPropsFilter
{
	public override IEnumerable<PropsEntity> ApplyFilter(PropsEntity inProp, IEnumerable<PropsEntity> inProps)
	{
		return inProps.Where(ip=> ip is FurnaceEntity);
	}
}

public class TakeGenerators : IPropsByPropsFilter
{
	public override IEnumerable<PropsEntity> ApplyFilter(PropsEntity inProp, IEnumerable<PropsEntity> inProps)
	{
		return inProps.Where(ip=> ip is GeneratorEntity);
	}
}

public class TakeCurrentRoom : IPropsByPropsFilter
{
	public override IEnumerable<PropsEntity> ApplyFilter(PropsEntity inProp, IEnumerable<PropsEntity> inProps)
	{
		// Compares rooms directly, so when both props have a null room they still match.
		return inProps.Where(ip=> ip.room == inProp.room);
	}
}

public class TakeCurrentBuilding : IPropsByPropsFilter
{
	public override IEnumerable<PropsEntity> ApplyFilter(PropsEntity inProp, IEnumerable<PropsEntity> inProps)
	{
		// Props without a room are dropped on either side, so a roomless source prop matches
		// nothing.
		return inProps.Where(ip=> ip.room != null && inProp.room != null && ip.room.Building == inProp.room.Building);
	}
}

public class TakeCurrentZone : IPropsByPropsFilter
{
	public override IEnumerable<PropsEntity> ApplyFilter(PropsEntity inProp, IEnumerable<PropsEntity> inProps)
	{
		return inProps.Where(ip=> ip.room != null && inProp.room != null && ip.room.Building.Shape.zone == inProp.room.Building.Shape.zone);
	}
}

public class Bridge_PropsByPropsFilter_TaskHolderSelector : IPropsByPropsFilter
{
	public ITaskHolderSelector selector;
	public override IEnumerable<PropsEntity> ApplyFilter(PropsEntity inProp, IEnumerable<PropsEntity> inProps)
	{
		// Props are passed as task holders and converted back with "as", so a returned holder that
		// is not a PropsEntity comes out as a null entry.
		return selector.GetTaskHolders(inProps.Select(p=>(ITaskHolder)p)).Select(t=>t as PropsEntity);
	}
}
