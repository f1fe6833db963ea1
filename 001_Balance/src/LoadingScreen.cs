/*
 * The app's one loading screen. The first one to wake becomes Instance and survives scene loads;
 * later copies destroy themselves. The statics drive it: Show puts it up, UpdateProgress moves the
 * bar one ProgressStep per generation or load step, CompleteInTime fills the bar over a time, and
 * LoadComplete shows the click-to-start text and hides the screen on the next click. Subclasses
 * draw it.
 */
using System;
using System.Collections;
using UnityEngine;

public abstract class LoadingScreen : MonoBehaviour
{
	public const float ProgressStepOnGenerate = 0.05f;
	public const float ProgressStepOnLoad = 0.25f;

	/// <summary>
	/// Progress added by each UpdateProgress call; a loaded world takes fewer steps than a
	/// generated one.
	/// </summary>
	public static float ProgressStep = ProgressStepOnGenerate;

	public static LoadingScreen Instance { get; private set; }

	public static bool IsLoading
	{
		get { return Instance && Instance.gameObject.activeSelf; }
	}

	[SerializeField]
	protected LoadingImagesList imageList;

	protected float currentProgress;

	/// <summary>
	/// Run by the subclass on a click or key press while set.
	/// </summary>
	protected Action ClickAction;

	private void Awake()
	{
		if (Instance)
		{
			Destroy(gameObject);
			return;
		}

		Instance = this;
		DontDestroyOnLoad(transform.root.gameObject);
		AwakeUniqueObj();
	}

	protected virtual void AwakeUniqueObj()
	{
	}

	public static void Show(Sprite backgroundImage = null)
	{
		Instance.DoShow(backgroundImage);
	}

	/// <summary>
	/// Shows the screen and fades it in over time seconds of real time, through the screen's
	/// CanvasGroup when it has one.
	/// </summary>
	public static IEnumerator ShowWithFadeOut(float time, Sprite backgroundImage)
	{
		Show(backgroundImage);

		var group = Instance.GetComponent<CanvasGroup>();
		if (!group)
			yield break;

		for (float t = 0f; t < time; t += Time.unscaledDeltaTime)
		{
			group.alpha = t / time;
			yield return null;
		}
		group.alpha = 1f;
	}

	/// <summary>
	/// One generation or load step: the bar moves on by ProgressStep, at least to progress and at
	/// most to 1.
	/// </summary>
	public static void UpdateProgress(float progress)
	{
		Instance.SetProgress(Mathf.Min(1f, Mathf.Max(progress, Instance.currentProgress + ProgressStep)));
	}

	public static Coroutine CompleteInTime(float time)
	{
		return Instance.FillSliderInTime(time);
	}

	public static void LoadComplete()
	{
		var screen = Instance;
		screen.ProgressComplete();
		screen.SetOnLoadText();
		screen.ClickAction = () =>
		{
			screen.ClickAction = null;
			screen.Hide();
		};
	}

	protected abstract void DoShow(Sprite backgroundImage = null);

	protected abstract void Hide();

	protected abstract void SetLoadingText(string text);

	protected abstract void SetOnLoadText();

	public abstract void SetProgress(float progress);

	protected abstract void ProgressComplete();

	protected abstract Coroutine FillSliderInTime(float time);
}
