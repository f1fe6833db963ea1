/*
 * Holds per-state character settings: movement, selection and control flags, the state's tasks,
 * and the actions run on entering and leaving the state. CharacterDescription maps state types to
 * these, and every member is read-only outside the class.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balance
{
    public class CharStateConfig : BalanceObject<CharStateConfig>
    {
        public bool CanMove { get; private set; }

        public bool CanSelect { get; private set; }

        public bool CanControl { get; private set; }

        public List<Task> Tasks { get; private set; }

        public ICharacterModifyAction[] OnStateEnterActions { get; private set; }

        public ICharacterModifyAction[] OnStateExitActions { get; private set; }
    }
}
