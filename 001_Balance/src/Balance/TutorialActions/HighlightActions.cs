/*
 * Points the player at one UI button and waits until it is pressed: the button is located, and
 * other input is blocked except on that button. An arrow or glow pointer and an optional speech
 * are shown, and the back button and any parent ScrollRect are disabled while waiting. A periodic
 * raycast stops the step if another object covers the button. Everything is undone afterwards, and
 * if custom actions are given they replace the button's own persistent listeners for this press
 * and play after it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using FullInspector;

namespace Balance.TutorialActions
{	
	public abstract class UIButtonLocator : IHighlightActionObjectLocator
	{
		protected class Log : LogModule<LogModuleConfigs.Tutorial>
		{
		}

		public class LocatedUIButton
		{
			public GameObject gameObject;
			public Button button;

			public static implicit operator bool(LocatedUIButton b)
			{
				// A located button counts as found only if both the button and its object exist,
				// using Unity's destroyed-object check.
				return b != null && b.button && b.gameObject;
			}
		}

		public abstract LocatedUIButton Locate();
	}

	[InspectorDropdownName("Highlight/UI Button")]
	public class HighlightAction : TutorialAction, ITutorialActionsContainer
	{
		public enum PointerType
		{
			Arrow,
			Glow
		}

		public Speech speech;
		public IHighlightActionObjectLocator target;
		public TutorialActionBase[] customActions;
		public bool doNotShowPointer;

		[InspectorHideIf("doNotShowPointer")]
		public PointerType pointerType;
		
		[InspectorHideIf("doNotShowPointer")]
		public Vector2 pointerOffset;
		
		[InspectorHideIf("doNotShowPointer")]
		public float pointerAngle;
		
		[InspectorHideIf("doNotShowPointer")]
		public float pointerScale = 1;

		IEnumerable<TutorialActionBase> ITutorialActionsContainer.subActions
		{
			get
			{
				return customActions;
			}
		}
	}

	public class HighlightActionPlayer : TutorialActionPlayer<HighlightAction>
	{
		public override IEnumerator PlayAction(HighlightAction action)
		{
			// Only UIButtonLocator targets are handled; other targets, a failed locate or a
			// non-interactable button end the step without waiting.
			if (action.target is UIButtonLocator)
			{
				var locator = (UIButtonLocator)action.target;
				var buttonInfo = locator.Locate();

				if (buttonInfo)
				{
					if (!buttonInfo.button.interactable)
					{
						Log.e("Located button is not interactible, skipping action: {0}", buttonInfo.button.name);
						yield break;
					}

					var inputBlocker = Scene.Instantiate(B.res.tutorials.inputBlocker.asset);
					// The blocker's filter is limited to the button's rect so only the highlighted
					// button receives touches.
					inputBlocker.GetComponentInChildren<TouchableFilter>().filterTransform = buttonInfo.gameObject.transform as RectTransform;

					GameObject pointer = null;

					if (!action.doNotShowPointer)
					{
						switch (action.pointerType)
						{
						case HighlightAction.PointerType.Arrow:
						{
							pointer = Scene.Instantiate(B.res.tutorials.arrowPrefab.asset);
							var maskableGraphics = pointer.GetComponentsInChildren<MaskableGraphic>();

							for (var i = 0; i < maskableGraphics.Length; i++)
							{
								var graphic = maskableGraphics[i];
								// Pointer graphics are made non-maskable so masks on the button's
								// parents cannot clip them.
								graphic.maskable = false;
							}

							pointer.SetParent(buttonInfo.button);
						}
						break;
						case HighlightAction.PointerType.Glow:
						{
							pointer = Scene.Instantiate(B.res.tutorials.glowPrefab.asset);
							var maskableGraphics = pointer.GetComponentsInChildren<MaskableGraphic>();

							for (var i = 0; i < maskableGraphics.Length; i++)
							{
								var graphic = maskableGraphics[i];
								graphic.maskable = false;
							}

							pointer.SetParent(buttonInfo.button);

							var canvas = buttonInfo.button.targetGraphic.canvas;
							pointer.UpdateSortingLayer("UI");
							// The glow is drawn one sorting order above the button's canvas so it
							// renders over it.
							pointer.UpdateSortingOrder(canvas.sortingOrder + 1);
						}
						break;
						}

						// Offset, scale and angle are applied in the button's local space, then
						// layout is forced so the pointer keeps its world position when moved
						// under the blocker.
						pointer.GetComponent<Transform>().localPosition = new Vector3(action.pointerOffset.x, action.pointerOffset.y);
						pointer.GetComponent<Transform>().localScale *= action.pointerScale;
						pointer.GetComponent<Transform>().Rotate(0.0f, 0.0f, action.pointerAngle);
						Canvas.ForceUpdateCanvases();
						pointer.transform.SetParent(inputBlocker.transform, true);
					}

					// Persistent listeners are turned off so pressing the button only advances the
					// tutorial; the custom actions run in their place.
					var replacesCustomActions = action.customActions != null && action.customActions.Length > 0;

					if (replacesCustomActions)
					{
						for (var i = 0; i < buttonInfo.button.onClick.GetPersistentEventCount(); i++)
						{
							buttonInfo.button.onClick.SetPersistentListenerState(i, UnityEventCallState.Off);
						}
					}

					var pressed = false;
					// The same delegate is kept so exactly this listener can be removed later.
					UnityAction listener = () => pressed = true;
					buttonInfo.button.onClick.AddListener(listener);

					SingletonComponent<AndroidBackButtonManager>.Instance.DisableBackButton();

					var scrollRect = buttonInfo.gameObject.GetComponentInParent<ScrollRect>();
					if (scrollRect)
					{
						scrollRect.enabled = false;
					}

					PersonageSayControl personageSayControl = null;
					if (action.speech != null && action.speech.hero)
					{
						personageSayControl = Scene.Instantiate(B.res.tutorials.personageSayControlPrefab.asset);
						personageSayControl.Init(action.speech);
					}

					var eventData = new PointerEventData(EventSystem.current);
					eventData.pointerId = -1;
					var results = new List<RaycastResult>();

					// Raycasts run once each waitBeforeRacastCheckTime seconds of unscaled time,
					// so they keep running while the game is paused.
					var waitForCheckTimer = B.res.tutorials.waitBeforeRacastCheckTime;
					var success = true;

					while (!pressed && buttonInfo && success)
					{
						waitForCheckTimer -= Time.unscaledDeltaTime;

						if (waitForCheckTimer <= 0)
						{
							waitForCheckTimer = B.res.tutorials.waitBeforeRacastCheckTime;
							eventData.Reset();
							results.Clear();
							eventData.position = Camera.main.WorldToScreenPoint(buttonInfo.button.transform.position);
							EventSystem.current.RaycastAll(eventData, results);

							// Hits come front-first: reaching the button first means it is
							// uncovered, while any earlier hit that is not inside the button
							// counts as a cover and ends the step.
							foreach (var result in results)
							{
								if (result.gameObject == buttonInfo.button.gameObject)
								{
									break;
								}
								if (!result.gameObject.transform.IsChildOf(buttonInfo.button.transform))
								{
									Log.e("Found input blocker {0}, skipping tutorial", result.gameObject.name);
									success = false;
									break;
								}
							}
						}

						yield return null;
					}

					// Cleanup runs whether the button was pressed, destroyed or covered.
					if (personageSayControl)
					{
						personageSayControl.Hide();
					}

					if (scrollRect)
					{
						scrollRect.enabled = true;
					}

					SingletonComponent<AndroidBackButtonManager>.Instance.EnableBackButton();

					if (buttonInfo)
					{
						buttonInfo.button.onClick.RemoveListener(listener);
					}

					if (!action.doNotShowPointer)
					{
						UnityEngine.Object.Destroy(pointer);
					}

					UnityEngine.Object.Destroy(inputBlocker);

					// Persistent listeners come back as RuntimeOnly and the custom actions play in
					// order, only if the button still exists.
					if (replacesCustomActions && buttonInfo)
					{
						for (var i = 0; i < buttonInfo.button.onClick.GetPersistentEventCount(); i++)
						{
							buttonInfo.button.onClick.SetPersistentListenerState(i, UnityEventCallState.RuntimeOnly);
						}

						foreach (var subAction in action.customActions)
						{
							yield return subActionPlayer.Play(subAction);
						}
					}
				}
			}
		}
	}	

	/// <summary>
	/// Holds settings for highlighting a game object rather than a button; no player for it is
	/// defined here.
	/// </summary>
	[InspectorDropdownName("Highlight/GameObject")]
	public class HighlightObject : TutorialAction
	{
		public Speech speech;
		public GameObjectLocator target;
		public bool doNotShowPointer;

		[InspectorHideIf("doNotShowPointer")]
		public Vector2 pointerOffset;

		[InspectorHideIf("doNotShowPointer")]
		public float pointerAngle;	
	}
}
