/*
 * Gathers the participants for the game panel's occult murder sequence. The acting character is
 * the murderer and the holder of its active task is the victim. The altar and blocker are the
 * first current-zone props chosen by their selectors.
 */
using System.Collections.Generic;
using System.Linq;
using FullInspector;
using UnityEngine;

namespace Balance
{
    [InspectorDropdownName("OccultMurderAction")]
    public class OccultMurderAction : ICharacterModifyAction
    {
        [SerializeField]
        private bool finalZone;
        [SerializeField]
        private ITaskHolderSelector altar;
        [SerializeField]
        private ITaskHolderSelector blocker;

        public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
        {
            var murderer = context;
            var victim = (CharacterEntity) context.ActiveTask.TaskHolder;
            // First throws when a selector returns nothing, so the current zone must contain a
            // prop matching each selector.
            var props = altar.GetTaskHolders(R.game.world.CurrentZone.AllProps.OfType<ITaskHolder>()).First();
            var zoneBlocker = blocker.GetTaskHolders(R.game.world.CurrentZone.AllProps.OfType<ITaskHolder>()).First();
            SceneObj<GamePanel>.SceneInstance.OccultMurder(props, zoneBlocker,murderer,victim, finalZone);
            yield break;
        }
    }
}
