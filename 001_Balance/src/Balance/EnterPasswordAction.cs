/*
 * Sends a configured number, as a button press by the acting character, to the interface component
 * under the prop that holds the character's active task. Without such a component, nothing
 * happens.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace Balance
{
    [InspectorDropdownName("EnterPasswordAction")]
    public class EnterPasswordAction : ICharacterModifyAction
    {
        [SerializeField]
        private int number;

        public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
        {
            var maze = (PropsEntity) context.ActiveTask.TaskHolder;
            // The true argument makes the search include inactive children.
            var mazeActivator = maze.Instance.GetComponentInChildren<PropsInterfaceUI>(true);
            if (mazeActivator != null)
                mazeActivator.OnButtonPressed(number, context);

            yield break;
        }
    }
}
