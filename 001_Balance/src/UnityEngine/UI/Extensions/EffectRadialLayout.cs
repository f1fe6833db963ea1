/*
 * Places child rects on a circular arc around the group's centre. Each child sits at distance
 * fDistance and at angle StartAngle plus its index times DeltaAngle, and StartCenter shifts the
 * arc so it is centred on StartAngle. The layout is recomputed on enable and on every layout input
 * pass, and the SetLayout methods are left empty because positions are already set there.
 */
namespace UnityEngine.UI.Extensions
{
    [AddComponentMenu("Layout/Extensions/Radial Effect Layout")]
    public class EffectRadialLayout : LayoutGroup
    {
        public bool StartCenter = false;
        public float fDistance = 0;
        [Range(-360f, 360f)]
        public float DeltaAngle = 0;
        [Range(-360f, 360f)]
        public float StartAngle = 0;


        protected override void OnEnable()
        {
            base.OnEnable();
            CalculateRadial();
        }

        public override void SetLayoutHorizontal()
        {

        }

        public override void SetLayoutVertical()
        {

        }

        public override void CalculateLayoutInputVertical()
        {
            CalculateRadial();
        }


        public override void CalculateLayoutInputHorizontal()
        {
            CalculateRadial();
        }

        private void CalculateRadial()
        {
            // Clearing the tracker releases children that have since been removed, before the
            // current ones are claimed again.
            m_Tracker.Clear();
            if (transform.childCount == 0)
                return;

            float StepAngle = StartAngle;
            if (StartCenter)
                StepAngle -= DeltaAngle * (transform.childCount - 1) / 2;
            for (int i = 0; i < transform.childCount; i++)
            {
                RectTransform child = (RectTransform)transform.GetChild(i);

                if (child != null)
                {
                    // Marks anchors, position and pivot as driven so the editor locks them for
                    // this layout.
                    m_Tracker.Add(this, child, DrivenTransformProperties.Anchors | DrivenTransformProperties.AnchoredPosition | DrivenTransformProperties.Pivot);
                    // The angle is measured counterclockwise from the positive x axis.
                    Vector3 vPos = new Vector3(Mathf.Cos(StepAngle * Mathf.Deg2Rad), Mathf.Sin(StepAngle * Mathf.Deg2Rad), 0);
                    child.localPosition = vPos * fDistance;
                    // Centred anchors and pivot put each child's centre on its computed point.
                    child.pivot = child.anchorMin = child.anchorMax = new Vector2(0.5f, 0.5f);
                    StepAngle += DeltaAngle;
                }
            }


        }
    }
}
