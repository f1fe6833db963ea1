/*
 * Moves every readable item from the pool component of the active task's holder, whether prop or
 * character, into the pool of the move controller's current character, which may differ from
 * context. It then has the source remove its exchange pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExchangeAction : Balance.ICharacterModifyAction
{
    public IEnumerable<Balance.ICharacterModifyAction> Handle(CharacterEntity context)
    {
        var loot = context.ActiveTask.TaskHolder;

        // Any holder that is not a PropsEntity is cast to CharacterEntity.
        var secondPool = loot is PropsEntity
            ? ((PropsEntity) loot).Instance.GetComponent<ItemsPoolComponent>()
            : ((CharacterEntity) loot).Instance.GetComponent<ItemsPoolComponent>();

        foreach (var item in secondPool.Pool.ReadableItems)
        {
            var itemInstance = item;
            SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter.ItemsPool.Pool.AddItems(
                itemInstance, true);
        }


        secondPool.RemoveExchangePool();

        yield break;
    }
}
