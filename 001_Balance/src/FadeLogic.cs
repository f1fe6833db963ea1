/*
 * Runs an alpha timeline with DOTween. At Start the object snaps to invisibleAlpha, then 0.01 s
 * later it fades in. It holds for visibleTime, fades out, and is destroyed at the end of the
 * fade-out if destroyOnFinish is set.
 */
using DG.Tweening;
using UnityEngine;

public class FadeLogic : MonoBehaviour {

	public float fadeInTime = 1f;
	public float fadeOutTime = 1f;

	public float visibleTime = 1f;
	public float invisibleAlpha;
	public float visibleAlpha = 1f;
	public bool destroyOnFinish;
	// Use this for initialization
	void Start() {
		gameObject.DOFade(invisibleAlpha, 0f);
		Invoke("DoFadeIn", 0.01f);
	}


	void DoFadeIn()
	{
		gameObject.DOFade(visibleAlpha, fadeInTime);
		// Times count from the start of the fade-in: with 1 s settings, fade-out starts at 2 s and
		// the object is destroyed at 3 s.
		Invoke("DoFadeOut", fadeInTime + visibleTime);
		if(destroyOnFinish)
		{
			Invoke("DestroyOnFinish", fadeInTime + visibleTime + fadeOutTime);
		}
	}



	void DoFadeOut()
	{
		gameObject.DOFade(invisibleAlpha, fadeOutTime);
	}

	void DestroyOnFinish()
	{
		Object.Destroy(gameObject);
	}
}
