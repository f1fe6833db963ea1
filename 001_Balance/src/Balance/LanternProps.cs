using FullInspector;
using Debug = UnityEngine.Debug;

#if UNITY_EDITOR
#endif

namespace Balance
{
    public class LanternProps : CommonProps
    {
    }

    public class LanternSettings 
    {
        public LanternProps Lantern { get; private set; }

		[InspectorRange(0, 1)]
        public float Probability { get; private set; }

        public float DistanceBetween { get; private set; }
        
        public float colliderSize = 2f;
        public float colliderHeight = 3f;
    }
}
