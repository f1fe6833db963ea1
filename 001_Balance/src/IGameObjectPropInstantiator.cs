/*
 * A world entity that creates its game object in the scene itself (PropsEntity and its subclasses
 * do so in CreateInstance). When the dungeon's theme is applied, a marker whose model is one of
 * these gets the object CreateInstance makes, at the marker's place.
 */
using UnityEngine;

public interface IGameObjectPropInstantiator
{
	GameObject CreateInstance();
}
