/*
 * Radial layout of a task locator's buttons: neighbouring buttons sit distance apart, so the circle
 * grows with the number of active buttons. Radius is the circumradius of that regular polygon (0
 * with one button or none), and each layout pass places the buttons at that radius.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

public class TaskLocatorRadialLayout : RadialLayout
{
    public float distance;

    public float Radius
    {
        get
        {
            int active = 0;
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeInHierarchy)
                    active++;
            }
            return active > 1 ? distance / (2f * Mathf.Sin(Mathf.PI / active)) : 0f;
        }
    }

    protected override void OnEnable()
    {
        fDistance = Radius;
        base.OnEnable();
    }

    public override void CalculateLayoutInputHorizontal()
    {
        fDistance = Radius;
        base.CalculateLayoutInputHorizontal();
    }

    public override void CalculateLayoutInputVertical()
    {
        fDistance = Radius;
        base.CalculateLayoutInputVertical();
    }
}
