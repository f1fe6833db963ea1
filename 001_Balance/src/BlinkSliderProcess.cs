/*
 * Drives a slider that blinks a set of objects through GamePanel while its value is above zero and
 * at or below criticalValue, and makes them fully transparent once the value rises above it. The
 * coroutine field is set for the length of one blink and cleared after it, so blinks never
 * overlap.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BlinkSliderProcess : StatSliderProcess
{
    private readonly IEnumerable<GameObject> objsToBlink;
    private readonly float criticalValue;

    private Coroutine coroutine;
    public BlinkSliderProcess(Slider slider, Balance.Stat stat, IEnumerable<GameObject> objsToBlink, float criticalValue) : base(slider, stat)
    {
        this.objsToBlink = objsToBlink;
        this.criticalValue = criticalValue;
        // The objects start opaque when the stat is empty or below, and transparent otherwise.
        DoFade((slider.value <= 0));
    }

    protected override void OnUpdate()
    {
        if (coroutine != null)
            return;

        // Unity cannot start a coroutine on an inactive object, so the slider must be active and
        // enabled.
        if (slider.value > 0 && slider.value <= criticalValue && slider.isActiveAndEnabled)
            slider.StartCoroutine(WaitForBlinking());
        else if (slider.value > criticalValue)
        {
            DoFade(false);
        }
    }

    private void DoFade(bool fadeIn)
    {
        foreach (var obj in objsToBlink)
            obj.DOFade(fadeIn ? 1 : 0, 0f);
    }

    IEnumerator WaitForBlinking()
    {
        coroutine = GamePanel.SceneInstance.StartBlinking(objsToBlink);
        yield return coroutine;
        GamePanel.SceneInstance.StopBlinking(coroutine);
        coroutine = null;
    }
}
