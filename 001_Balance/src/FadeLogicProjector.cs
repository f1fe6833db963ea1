/*
 * Runs the same fade-in, hold, fade-out and optional destroy timeline as FadeLogic on the colour
 * property named customColorName of every child Projector's material. Start gives each projector
 * its own material copy, so the fade doesn't reach other users of the shared material. The fade-in
 * starts at once, with no snap to invisibleAlpha first.
 */
using DG.Tweening;
using UnityEngine;
public class FadeLogicProjector : MonoBehaviour
{

	public float fadeInTime = 1f;
	public float fadeOutTime = 1f;

	public float visibleTime = 1f;
	public float invisibleAlpha;
	public float visibleAlpha = 1f;
	public bool destroyOnFinish;
	public string customColorName = "_Color";
	Projector[] projectors;
	// Use this for initialization
	void Start()
	{
		projectors = gameObject.GetComponentsInChildren<Projector>();
		foreach(var pr in projectors)
		{
			pr.material = Instantiate<Material>(pr.material);
		}
		DoFadeIn();
	}


	
	void DoFadeIn()
	{
		DOFade(visibleAlpha, fadeInTime);
		
		Invoke("DoFadeOut", fadeInTime + visibleTime);
		if (destroyOnFinish)
		{
			Invoke("DestroyOnFinish", fadeInTime + visibleTime + fadeOutTime);
		}
	}



	void DoFadeOut()
	{
		DOFade(invisibleAlpha, fadeOutTime);
	}

	void DestroyOnFinish()
	{
		Object.Destroy(gameObject);
	}
	/// <summary>
	/// Projectors are collected only in Start, so children added later are not faded.
	/// </summary>
	void DOFade(float a, float duration)
	{
		foreach(var p in projectors)
		{
			p.material.DOFade(a, customColorName, duration);
		}
	}
}
