/*
 * Receives the sub-tutorial action player it should use.
 */
using UnityEngine;

public interface ISubTutorialActionPlayerUser
{
    void SetSubTutorialActionPlayer(ISubTutorialActionPlayer player);
}
