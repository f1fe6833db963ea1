/*
 * Balance asset for one tutorial: trigger conditions, UI conditions, actions and a debug flag.
 */
using UnityEngine;

namespace Balance {
	public class Tutorial : BalanceObject<Tutorial> {
        public bool debug;
        public IConditionGetter[] triggerConditions;
        public TutorialUIConditions.TutorialUIConditionBase[] uiConditions;
        public TutorialActions.TutorialActionBase[] actions;
	}
}
