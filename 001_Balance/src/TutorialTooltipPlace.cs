using UnityEngine;

/// <summary>
/// Marks a spot a tutorial tooltip can attach to, with the pivot sides, the arrow anchor and the
/// lookup name.
/// </summary>
public class TutorialTooltipPlace : MonoBehaviour
{
    public DescriptionToolTip.PivotHorizontalType HorizontalPivotType;
    public DescriptionToolTip.PivotVerticalType VerticalPivotType;
    public GameObject arrowPositionObject;
    public string placeName;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
