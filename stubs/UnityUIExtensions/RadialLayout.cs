// Stand-in for Unity UI Extensions' RadialLayout (UnityEngine.UI.Extensions): a layout group
// that places its active children on a circle fDistance from its centre, spread evenly over the
// arc from MinAngle to MaxAngle degrees, the first at StartAngle.
namespace UnityEngine.UI.Extensions
{
    public class RadialLayout : LayoutGroup
    {
        public float fDistance;
        [Range(0f, 360f)] public float MinAngle;
        [Range(0f, 360f)] public float MaxAngle = 360f;
        [Range(0f, 360f)] public float StartAngle;

        protected override void OnEnable()
        {
            base.OnEnable();
            CalculateRadial();
        }

        public override void CalculateLayoutInputHorizontal()
        {
            CalculateRadial();
        }

        public override void CalculateLayoutInputVertical()
        {
            CalculateRadial();
        }

        public override void SetLayoutHorizontal()
        {
        }

        public override void SetLayoutVertical()
        {
        }

        private void CalculateRadial()
        {
            base.CalculateLayoutInputHorizontal();
            if (rectChildren.Count == 0)
                return;
            float step = (MaxAngle - MinAngle) / rectChildren.Count;
            float angle = StartAngle;
            foreach (RectTransform child in rectChildren)
            {
                child.localPosition = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0f) * fDistance;
                child.pivot = child.anchorMin = child.anchorMax = new Vector2(0.5f, 0.5f);
                angle += step;
            }
        }
    }
}
