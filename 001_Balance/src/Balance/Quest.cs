/*
 * Defines quest balance data: localisation keys, two sets of condition getters and sprite
 * references. It also defines go-to actions, where QuestGameGoTo sends its target to the UIGoTo
 * singleton component.
 */
using FullInspector;
using UnityEngine;

namespace Balance
{
    public class Quest : BalanceObject<Quest>
    {
        [SerializeField]
        protected string captionKey = string.Empty;
        /// <summary>
        /// Resolved from the key on every read; nothing is cached.
        /// </summary>
        public string caption { get { return LC.T(captionKey); } }

        [SerializeField]
        protected string descriptionKey = string.Empty;
        public string description { get { return LC.T(descriptionKey); } }

        public IConditionGetter[] triggerConditions;
        public IConditionGetter[] conditions;

        public AssetRef<Sprite> icon;
        public AssetRef<Sprite> image;
    }

    public abstract class QuestGoTo
    {
        public abstract void OnGoTo();
    }

    public class QuestGameGoTo : QuestGoTo
    {
        public UIGoTo.Target target;

        public override void OnGoTo()
        {
            SingletonComponent<UIGoTo>.Instance.GoToTarget(target);
        }
    }
}
