/*
 * Shared balance asset holding the enter, exit and per-second inside actions that a touch trigger
 * can use instead of its own.
 */
using FullInspector;
using FullSerializer;
using UnityEngine;

namespace Balance
{
    public class PropsTouchEventAsset : BalanceObject<PropsTouchEventAsset>
    {
        public ICharacterModifyAction enter;
        public ICharacterModifyAction exit;

        [InspectorComment("Inside action will be executed every second")]
        public ICharacterModifyAction inside;
    }
}
