/*
 * Holds a balance record pairing a building entity with a description, and a selector rule that
 * admits a prop when its socket is a custom inside-window socket or when, in an arctic base model,
 * its wall anchor matches that cell's outside-window wall.
 */
using System;
using Balance;
using DungeonArchitect;
using FullInspector;
namespace Balance
{
	public class BuildingSerialized : BalanceObject<BuildingSerialized>
	{
		public BuildingEntity entity;

		public string description;
	}
}

public class OutsideWindowGenerationRules : SelectorRule
{
    public override bool CanSelect(PropTypeData prop, PropSocket socket, UnityEngine.Matrix4x4 propTransform, IDungeonModel model, System.Random random)
    {
        // Custom inside-window sockets skip the wall check entirely.
        if (socket.SocketType.StartsWith("CustomInWin"))
            return true;

        if (model is ArcticBaseEntity)
        {
            var town = model as ArcticBaseEntity;
            var wallModel = socket.model as WallTransform;
            var wall = town.shape.FindOutsideWindowWall(socket.cellId);

            if (wallModel.Anchor == wall.anchor)
                return true;
        }

        return false;
    }
}
