/*
 * Sets an element's opacity every frame from the pointer's screen distance to the element's
 * position, using a formula curve clamped to 0..1.
 */
using Balance;
using DG.Tweening;
using FullInspector;
using UnityEngine;

public class HideableObjectUI : BaseBehavior
{
    Vector3 center;

    [SerializeField]
    ValueFormula formula;

    protected override void Awake()
    {
        base.Awake();
        // The position is taken once here, so later moves of the object do not change the
        // reference point.
        center = transform.position;
    }

    void Update()
    {
        HideFromDistance();
    }

    void OnEnable()
    {
        HideFromDistance();
    }

    void HideFromDistance()
    {
        float distance = (center -  InputController.MouseScreenPos).magnitude;
        // A zero duration makes the fade apply at once.
        gameObject.DOFade(Mathf.Clamp01((float)formula.GetValue(distance)), 0);
    }
}
