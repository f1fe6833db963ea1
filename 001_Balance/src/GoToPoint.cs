/*
 * Passes the configured points, delay and selectedCharacter flag to the scene's move controller. A
 * null or empty points array sends nothing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GoToPoint : Balance.ICharacterModifyAction
{
    [SerializeField]
    private bool selectedCharacter;
    [SerializeField]
    private float delay;
    [SerializeField]
    private Vector3[] points;

    public IEnumerable<Balance.ICharacterModifyAction> Handle(CharacterEntity context)
    {
        if (points == null || points.Count() == 0)
            yield break;

        SceneObj<CharacterMoveController>.SceneInstance.SetDestinationWithDelay(points, delay, selectedCharacter);
    }
}
