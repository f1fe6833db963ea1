/*
 * Balance asset that pairs each tutorial with an enabled flag. FullInspector attributes show
 * RefreshTutorList as a button placed first in the inspector.
 */
using FullInspector;

namespace Balance
{
    public class TutorialSettings : BalanceObject<TutorialSettings>
    {
        public TutorialEnableSettings[] tutorials; 

        [System.Serializable]
        public class TutorialEnableSettings
        {
            public Tutorial tutorial;
            public bool enabled;
        }

        [InspectorButton, InspectorOrder(0)]
        void RefreshTutorList()
        {
        }
    }
}
