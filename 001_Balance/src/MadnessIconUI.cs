/*
 * Changes the appear step so it finds the first Animator, even one on an inactive child, enables
 * it, and then hides that Animator's object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MadnessIconUI : EffectIconBigUI
{
    protected override void Appear()
    {
        var anim = GetComponentInChildren<Animator>(true);
        anim.enabled = true;
        anim.gameObject.SetActive(false);
    }
}
