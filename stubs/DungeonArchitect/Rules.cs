// Stand-in for Dungeon Architect's theme rules and prop types: a SelectorRule decides whether a
// prop goes on a marker, a TransformationRule offsets it; GameObjectPropTypeData is a prop that
// spawns a template game object.
using UnityEngine;

namespace DungeonArchitect
{
    public abstract class PropTypeData
    {
    }

    public class GameObjectPropTypeData : PropTypeData
    {
        public GameObject Template;
    }

    public abstract class SelectorRule
    {
        public abstract bool CanSelect(PropTypeData prop, PropSocket socket, Matrix4x4 propTransform, IDungeonModel model, System.Random random);
    }

    public abstract class TransformationRule
    {
        public abstract void GetTransform(PropSocket socket, IDungeonModel model, Matrix4x4 propTransform, System.Random random,
            out Vector3 outPosition, out Quaternion outRotation, out Vector3 outScale);
    }
}
