/*
 * Adjusts one SDK-held player stat, but only when the game's easy-mode flag equals the configured
 * one. It reads the current value, applies the chosen arithmetic with the configured integer and
 * writes the result back. Nothing happens when there is no SDK instance.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace Balance
{
    [InspectorDropdownName("ChangePlayerStat")]
    public class ChangePlayerStat : ICharacterModifyAction
    {
        [SerializeField]
        private bool changeIfEasyMode;
        [SerializeField]
        private Operation operation;
        [SerializeField]
        private PlayerStatTag stat;
        [SerializeField]
        private int value;

        public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
        {
            // A true changeIfEasyMode applies the change only in easy mode, and false applies it
            // only outside easy mode.
            if (SDK.Instance == null ||
                changeIfEasyMode != R.game.world.isEasyMode)
                yield break;

            var current = SDK.Instance.GetStat(stat);
            // For example, Minus with value 5 turns a stat of 12 into 7, and Set ignores the
            // current value.
            switch (operation)
            {
                case Operation.Divide:
                    current /= value;
                    break;
                case Operation.Minus:
                    current -= value;
                    break;
                case Operation.Multiple:
                    current *= value;
                    break;
                case Operation.Plus:
                    current += value;
                    break;
                case Operation.Set:
                    current = value;
                    break;
            }
            SDK.Instance.SetStat(stat, current);
        }

        private enum Operation
        {
            Plus,
            Minus,
            Multiple,
            Divide,
            Set
        }
    }
}
