/*
 * Tutorial UI conditions: each class works out IsMet from the live UI state every time it is read,
 * with nothing cached, by checking the current control modal, the active scene name, a located
 * button or a located game object. ORUICondition nests other conditions, so one condition can
 * express an OR of AND groups.
 */
using UnityEngine;
using UnityEngine.UI;
using Balance.TutorialActions;

namespace Balance.TutorialUIConditions
{ 
    public class ControlModalUICondition: TutorialUIConditionBase
    {
        public string controlModalName;

        public override bool IsMet
        {
            get
            {

                ControlModal cm = ControlModal.CurrentModalControl;

                if (!cm || !cm.gameObject)
                {
                    return false;
                }

                // Compares the modal's object name with controlModalName, case-sensitive.
                return (cm.name == controlModalName);
            }
        }
    }

    public class NoActiveControlModalUICondition : TutorialUIConditionBase
    {
        public override bool IsMet
        {
            get
            {
                ControlModal cm = ControlModal.CurrentModalControl;

                // The exact negation of the first check in ControlModalUICondition: true when
                // there is no current modal or its game object is gone.
                return !cm || !cm.gameObject;
            }
        }
    }

    public class NotSceneUICondition: TutorialUIConditionBase {
		
        public string sceneName;

        public override bool IsMet
		{
			get
			{
				string curSceneName = Scene.ActiveSceneName;
				// Not a plain negation of SceneUICondition, because an empty active scene name
				// also makes this false. With sceneName "Menu", an active scene of "" gives false,
				// "Menu" gives false and "Game" gives true.
				return !(curSceneName == string.Empty || curSceneName == sceneName);
			}
		}
	}

    public class ORUICondition : TutorialUIConditionBase
    {
        /// <summary>
        /// The outer array is OR and each inner array is AND. A null outer array counts as met, an
        /// empty outer array as not met, and an empty inner group as met.
        /// </summary>
        public TutorialUIConditionBase[][] ORConditions;

        public override bool IsMet
        {
            get
            {
                if (ORConditions == null)
                {
                    return true;
                }

                // Example: {{A, B}, {C}} with A true, B false and C true. The first group stops at
                // B, the second passes, so the result is true; once one group passes, later groups
                // are not checked.
                foreach (var andConditions in ORConditions)
                {
                    bool allTrue = true;

                    foreach (var cond in andConditions)
                    {
                        if (!cond.IsMet)
                        {
                            allTrue = false;
                            break;
                        }
                    }

                    if (allTrue)
                    {
                        return true;
                    }
                }
                    

                return false;
            }
        }
    }

    public class SceneUICondition: TutorialUIConditionBase {
        public string sceneName;
        public override bool IsMet
        {
            get
            {
                return Scene.ActiveSceneName == sceneName;
            }
        }
    }

    public class UIButtonInteractibleCondition: TutorialUIConditionBase {
        public UIButtonLocator buttonLocator;
        public override bool IsMet
        {
            get
            {
                var but = this.buttonLocator.Locate ();
                if (but == null)
                {
                    return false;
                }

                return but.button.interactable;
            }
        }
    }

    public class UIObjectActiveCondition : TutorialUIConditionBase
    {
        public GameObjectLocator objectLocator;
        public override bool IsMet
        {
            get
            {
                // activeInHierarchy is true only if the object and all its parents are active; a
                // missing object counts as not met.
                GameObject go = objectLocator.Locate(true);
                if (go == null)
                {
                    return false;
                }

                return go.activeInHierarchy;
            }
        }
    }

    public class NoUIObjectActiveCondition : TutorialUIConditionBase
    {
        public GameObjectLocator objectLocator;
        public override bool IsMet
        {
            get
            {
                GameObject go = objectLocator.Locate(true);
                if (go == null)
                {
                    // A missing object counts as met, which makes this the exact inverse of
                    // UIObjectActiveCondition.
                    return true;
                }

                return !go.activeInHierarchy;
            }
        }
    }

}
