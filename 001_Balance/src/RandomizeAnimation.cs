/*
 * On Awake, starts stateName on the nearest Animator on this object or a parent at a random
 * normalized time, so copies animate out of step.
 */
using UnityEngine;

public class RandomizeAnimation : MonoBehaviour {
    public string stateName;

    void Awake() {
        Animator animator = GetComponentInParent<Animator>();
        if (animator == null) {
            Debug.LogError("Game object does not have animator component");
            return;
        }
        animator.Play(stateName, 0, Random.value);
    }
}
