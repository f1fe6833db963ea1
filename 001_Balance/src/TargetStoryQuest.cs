/*
 * Pairs a story quest with its targets. Each TargetProps names props and tutorial places to
 * highlight, and computed flags decide which of its fields the inspector shows.
 */
using UnityEngine;
using FullInspector;

public class TargetStoryQuest
{
    public Balance.StoryQuest Quest { get; private set; }
    public TargetProps[] Targets { get; private set; }

    public class TargetProps
    {
        public Balance.CommonProps[] props;

        public string[] tutorialPlaceNames;

        [InspectorShowIf("HighlightProps")]
        public bool showPanel;

        /// <summary>
        /// True only when showPanel is set and there is something to highlight. For example,
        /// showPanel true with no props and no place names gives false, which also hides
        /// panelTextKey and showButton.
        /// </summary>
        public bool ShowPanel
        {
            get
            {
                return showPanel && HighlightProps;
            }
        }

        [InspectorShowIf("ShowPanel")]
        public string panelTextKey;
        [InspectorShowIf("ShowPanel")]
        public bool showButton;

        #region targetParams

        [InspectorShowIf("HasProps")]
        public Vector3 tooltipWorldOffset;

        [InspectorShowIf("HasProps")]
        public Vector3 tooltipScreenOffset;

        [InspectorShowIf("HasProps")]
        public DescriptionToolTip.PivotHorizontalType HorizontalPivotType = DescriptionToolTip.PivotHorizontalType.Center;
        [InspectorShowIf("HasProps")]
        public DescriptionToolTip.PivotVerticalType VerticalPivotType;

        /// <summary>
        /// A null or empty props array gives false, which hides the tooltip offset and pivot
        /// fields.
        /// </summary>
        public bool HasProps
        {
            get
            {
                return props != null && props.Length > 0;
            }
        }
        #endregion

        /// <summary>
        /// True when there are props or at least one tutorial place name.
        /// </summary>
        public bool HighlightProps
        {
            get
            {
                return HasProps || (tutorialPlaceNames != null && tutorialPlaceNames.Length > 0);
            }
        }
    }
}
