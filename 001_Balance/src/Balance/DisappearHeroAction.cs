/*
 * Makes a character vanish over a configured time and can destroy it. The target is either the
 * acting character or the holder of its active task.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace Balance
{
    [InspectorDropdownName("DisappearHeroAction")]
    public class DisappearHeroAction : ICharacterModifyAction
    {
        [SerializeField]
        private bool destroy;
        [SerializeField]
        private float disapperaranceTime = 1;
        [SerializeField]
        private bool applyOnHolder = true;

        public DisappearHeroAction()
        {
        }

        public DisappearHeroAction(float disappearanceTime, bool applyOnHolder, bool destroy)
        {
            this.disapperaranceTime = disappearanceTime;
            this.applyOnHolder = applyOnHolder;
            this.destroy = destroy;
        }

        public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
        {
            // With applyOnHolder set, the active task's holder is cast to CharacterEntity, so that
            // holder must be a character. Movement is stopped only when the target is not the
            // acting character.
            var hero = applyOnHolder ? (CharacterEntity) context.ActiveTask.TaskHolder : context;
            if (hero != context)
                hero.Instance.StopMoving();

            // The navigation agent is disabled before Disappear starts, so pathfinding no longer
            // drives the target while it disappears.
            hero.Instance.Agent.enabled = false;
            hero.Instance.Disappear(disapperaranceTime, destroy);

            yield break;
        }
    }
}
