/*
 * Base of world entities that create their game object in the scene themselves (PropsEntity and
 * its subclasses do so in CreateInstance).
 */
public abstract class IGameObjectPropInstantiator
{
}
