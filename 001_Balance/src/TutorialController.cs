/*
 * Runs tutorials as coroutines for the start window system. ShowStartWindow starts the first
 * available tutorial whose UI conditions hold and returns a handle that stays active while it
 * plays. PlayTutorial plays the tutorial's actions one after another through the
 * TutorialActionPlayers instance created in Start, and currentTutorial marks the tutorial that is
 * running.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Balance;
using UnityEngine;
using StartWindows;
using Balance.TutorialActions;

public class TutorialController : SingletonComponent<TutorialController>, IStartWindowProvider
{
	public class TutorialStartWindowHandle: IStartWindowHandle
	{
		public bool IsActive()
		{
			return TutorialController.Instance.IsTutorialActive;
		}
	}
		
	private class Log : LogModule<LogModuleConfigs.Tutorial> { }

	#region State
	private TutorialInstance currentTutorial;

	public bool IsTutorialActive
	{
		get { return currentTutorial != null; }
	}

	public bool MarkAllTutorialsCompleted
	{
		get; set;
	}

	#endregion

	[SerializeField]
	protected TutorialActionPlayers tutorialActionPlayersPrefab;
	private TutorialActionPlayers tutorialActionPlayers;

	protected override void AwakeSingleton ()
	{

	}

	void Start()
	{
		tutorialActionPlayers = Scene.Instantiate (tutorialActionPlayersPrefab);
		tutorialActionPlayers.gameObject.SetParent (gameObject);
	}

	IEnumerable<TutorialInstance> availableTutorials
	{
		get
		{
			Log.TODO ("Get avialable tutorials from profile");
			yield break;
		}
	}

	IEnumerable<TutorialInstance> notCompletedTutorials
	{
		get
		{
			Log.TODO ("Get not completed tutorials from profile");
			yield break;
		}
	}

	bool hasAvailableTutorial
	{
		get
		{
			Log.TODO ("Get HasAvailableTutorial tutorials from profile");
			return false;
		}
	}

	public IStartWindowHandle ShowStartWindow (StartWindowLocation location)
	{
		// No window is shown while the app is not initialized, while no tutorial is available, or
		// while one is already running.
		if (!GameApp.Instance.IsInitialized || !hasAvailableTutorial || IsTutorialActive)
		{
			return null;
		}

			
		foreach (var tut in availableTutorials)
		{
			if (IsUIConditionsMet (tut))
			{
				StartCoroutine (PlayTutorial (tut));
				return new TutorialStartWindowHandle();
			}
		}

		//no valid trigger
		return null;
	}

	bool IsUIConditionsMet(TutorialInstance tutorial)
	{
		if (tutorial.tutorial.uiConditions == null)
		{
			return true;
		}

		// All listed conditions must hold. Null entries are ignored, and a null list counts as
		// met.
		foreach (var cond in tutorial.tutorial.uiConditions)
		{
			if (cond != null && !cond.IsMet)
			{
				return false;
			}
		}

		return true;
	}

	IEnumerator PlayTutorial(TutorialInstance tutorial)
	{
		currentTutorial = tutorial;

		bool skipTutorial = false;
		// With cheats enabled, the first settings entry for this tutorial decides. A disabled
		// entry skips the tutorial's actions, yet the tutorial still counts as active until the
		// coroutine ends.
		if (CheatManager.Enabled)
		{
			foreach (var ts in B.gameSettings.tutorialSettings.tutorials)
			{
				if (ts.tutorial == currentTutorial.tutorial)
				{
					skipTutorial = !ts.enabled;
					break;
				}
			}
		}

		if (!skipTutorial && tutorial.tutorial.actions != null)
		{
			foreach (var action in tutorial.tutorial.actions)
			{
				// Each action's coroutine finishes before the next one starts.
				yield return StartCoroutine (tutorialActionPlayers.Play (tutorial, action));
			}
		}


		// In debug builds, a tutorial flagged debug never ends, so IsTutorialActive stays true and
		// no other tutorial can start.
		if (Debug.isDebugBuild && tutorial.tutorial.debug)
		{
			while (true)
			{
				yield return null;
			}
		}

		currentTutorial = null;

		if (MarkAllTutorialsCompleted && CheatManager.Enabled)
		{
			foreach (var tut in notCompletedTutorials)
			{

			}
		}
	}
}
