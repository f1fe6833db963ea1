/*
 * Drives a map button for one task: it shows the task's static or animated icon, a frame for
 * enabled or disabled, an optional epic badge, and, on hover, the items the task needs. A Ctor
 * overload is called first; it stores the icon set and task, wires both buttons to Click and
 * builds the requirement children. After that, UpdateButton is called, possibly per hero, and
 * recomputes everything visible from the hero, the hover flag kept by the pointer handlers, and
 * whether the squad knows the required equipment. MoveUp, IsReturned and ShouldShow read or drive
 * the Animator and the first child's position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TaskLocatorButton : TaskButton, IPointerEnterHandler, IPointerExitHandler
{
	[SerializeField]
	private Button cancelButton;
	[SerializeField]
	private Image icon;
	[SerializeField]
	private RawImageAnimator epicIcon;
	[SerializeField]
	private GameObject frame;
	[SerializeField]
	private GameObject disabledFrame;
	[SerializeField]
	private LayoutGroup requirements;
	[SerializeField]
	private Transform scaler;

	private Vector3 scale;
	private bool isMouseOver;

	private TaskIconInfo iconResource;
	private RawImageAnimator rawImageAnimator;

	public Animator Animator { get; private set; }

	/// <summary>
	/// True only when the task needs equipment that the squad has not yet learned and that
	/// equipment is not listed as an ordinary requirement item; such tasks show a placeholder icon
	/// instead of their own.
	/// </summary>
	public bool UnknownEquipmentRequire
	{
		get
		{
			return CurrentTask != null && CurrentTask.task.EquipmentRequired && !R.game.world.squad.KnownEquipment.Contains(CurrentTask.task.WhatEquipment)
				&& !CurrentTask.task.ShowEquipmentAsItem;
		}
	}

	protected override void OnAwake()
	{
		// The original scale is saved so OnDisable can restore it after anything has resized the
		// button.
		scale = transform.localScale;
		SetClickButtons((CustomButton)cancelButton);
	}

	private void OnEnable()
	{
		// Requirement children always start hidden and are shown only by UpdateButton while
		// hovered.
		requirements.transform.SetActiveChildren(false);
	}

	private void OnDisable()
	{
		isMouseOver = false;
		transform.localScale = scale;
	}

	public class TaskIconInfo
	{
		public Balance.AnimatedTexture texture;
		public Sprite icon;
		public Sprite invertedIcon;
		public Sprite disabledIcon;	
		public Balance.AnimatedTexture epicIcon;
	}

	/// <summary>
	/// Converts the resource entry into a TaskIconInfo; an animated icon reuses the static icon's
	/// texture with the configured frame rate.
	/// </summary>
	public void Ctor(Balance.ResourceSettings.TaskIcon iconRes, IEnumerable<InteractionPoint> points, TaskInstance instance, bool isClickable = true)
	{
		var info = new TaskIconInfo()
		{
			texture = iconRes.animatedIcon ? new Balance.AnimatedTexture() {texture = iconRes.icon.asset.texture, framesPerSecond = iconRes.framesPerSecond} : null,
			icon = iconRes.icon,
			invertedIcon = iconRes.invertedIcon,
			disabledIcon = iconRes.disabledIcon,
			epicIcon = iconRes.EpicIcon
		};

		Ctor(info, points, instance, isClickable);
	}

	public void Ctor(TaskIconInfo info, IEnumerable<InteractionPoint> points, TaskInstance instance, bool isClickable = true)
	{
		// Only tasks flagged ChangeIconSize resize the scaler, uniformly on all three axes.
		if (instance != null && instance.task != null && instance.task.ChangeIconSize)
		{
			var iconScale = instance.task.IconScale;
			scaler.localScale = new Vector3(iconScale, iconScale, iconScale);
		}

		Animator = GetComponent<Animator>();
		
		if (info.texture != null)
		{
			rawImageAnimator = button.GetComponent<RawImageAnimator>();
			rawImageAnimator.SetTexture(info.texture.texture, info.texture.framesPerSecond);
		}
		
		this.iconResource = info;
		this.CurrentTask = instance;

		// A non-clickable button gets no Points, no click listeners and no requirement children.
		if (isClickable)
		{
			Points = points;
		}

		if (iconResource != null)
		{
			if (iconResource.texture != null)
			{
				rawImageAnimator.SetTexture(iconResource.texture.texture, iconResource.texture.framesPerSecond);
			}
			else
			{
				((Image)button.targetGraphic).sprite = iconResource.icon;
			}

			if (icon != null)
			{
				icon.sprite = iconResource.invertedIcon;
			}
		}

		// Listeners are cleared first so calling Ctor again on the same button does not stack a
		// second Click handler.
		button.onClick.RemoveAllListeners();
		cancelButton.onClick.RemoveAllListeners();

		for (var i = requirements.transform.childCount - 1; i >= 0; i--)
		{
			var oldRequirement = requirements.transform.GetChild(i);
			oldRequirement.SetParent(null);
			Destroy(oldRequirement.gameObject);
		}

		if (isClickable)
		{
			button.onClick.AddListener(() => Click());
			cancelButton.onClick.AddListener(() => Click());
			PrepareRequirements();
		}

		if (epicIcon != null)
		{
			if (info.epicIcon != null)
			{
				epicIcon.SetTexture(info.epicIcon.texture, info.epicIcon.framesPerSecond);
			}
			epicIcon.gameObject.SetActive(info.epicIcon != null);
		}

		UpdateSlider(0.0f);
		UpdateButton();
	}

	private void CreateRequirement(Balance.Item item, int amount)
	{
		var itemUI = Instantiate(B.res.prefabs.TaskRequirmentPrefab.asset);
		itemUI.Ctor(item, amount);

		itemUI.SetParent(requirements);
		// Requirements are created hidden under the layout group; UpdateButton decides their
		// visibility.
		itemUI.SetActive(false);
	}

	private void PrepareRequirements()
	{
		foreach (var itemInstance in CurrentTask.task.RequiredItems)
		{
			CreateRequirement(itemInstance.item, itemInstance.Amount);
		}
		
		if (CurrentTask.task.ShowEquipmentAsItem && CurrentTask.task.WhatEquipment != null)
		{
			CreateRequirement(CurrentTask.task.WhatEquipment, 1);
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		isMouseOver = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		isMouseOver = false;
	}

	public void UpdateButton(Hero hero = null, bool showEnabled = false)
	{
		if (InputController.Instance != null && InputController.Instance.IsCameraOnSamePos && isMouseOver)
		{
			InputController.Instance.NotifyCameraScrolled();
		}

		// With no hero the button counts as enabled; with no hero and no task, the caller's
		// showEnabled decides instead.
		var isEnabled = hero == null || CurrentTask.CanStart(hero.Entity);
		if (hero == null && CurrentTask == null)
		{
			isEnabled = showEnabled;
		}

		// Selected only when a hero is given and that hero is already doing this task, which also
		// keeps the hero dereference on the last line safe.
		var selected = (hero != null) && (hero.Entity.ActiveTask == CurrentTask);
		var hasUnknownEquipment = UnknownEquipmentRequire;

		frame.SetActive(isEnabled);
		disabledFrame.SetActive(!isEnabled);

		if (rawImageAnimator != null)
		{
			// The animated icon plays only while selected, hovered, or when the button has no
			// task.
			rawImageAnimator.Play = selected || isMouseOver || CurrentTask == null;
		}

		// A disabled task needing unknown equipment shows the generic unknown-equipment icon,
		// animated at 16 frames per second if the task's icon is animated.
		if (!isEnabled && hasUnknownEquipment)
		{
			if (iconResource.texture != null)
			{
				var tex = B.res.prefabs.UnknownEquipmentToolAnimated.asset;

				if (rawImageAnimator.Texture != tex)
				{
					rawImageAnimator.SetTexture(tex, 16);
				}
			}
			else
			{
				((Image)button.targetGraphic).sprite = B.gameSettings.resourcesSettings.unknownEquipmentIcon.asset;
			}
		}
		else if (iconResource != null)
		{
			if (iconResource.texture != null)
			{
				if (rawImageAnimator.Texture != iconResource.texture.texture)
				{
					rawImageAnimator.SetTexture(iconResource.texture.texture, iconResource.texture.framesPerSecond);
				}

				// When disabled, the animator component is turned off and the disabled sprite's
				// texture is shown in place of the animated sheet.
				rawImageAnimator.enabled = isEnabled;

				var texture = isEnabled ? iconResource.texture.texture : iconResource.disabledIcon.texture;
				rawImageAnimator.SetTexture(texture, iconResource.texture.framesPerSecond);
			}
			else
			{
				((Image)button.targetGraphic).sprite = isEnabled ? iconResource.icon : iconResource.disabledIcon;
			}
		}

		for (var i = 0; i < requirements.transform.childCount; i++)
		{
			var req = requirements.transform.GetChild(i);
			// Requirements appear only on hover, not for the hero's current task, and not while
			// the equipment is still unknown.
			req.SetActive(!selected && isMouseOver && !hasUnknownEquipment);
		}

		// The cancel button appears only when hovering the hero's active task and the hero has no
		// pending decision.
		cancelButton.SetActive(isMouseOver && selected && hero.MakingDecision == null);
	}

	public void MoveUp(bool state)
	{
		Animator.SetBool("MoveUp", state);
	}

	public bool IsReturned()
	{
		// The button counts as returned when its first child is back at local origin, where the
		// MoveUp animation left it at rest.
		return transform.GetChild(0).transform.localPosition == Vector3.zero;
	}

	public bool ShouldShow()
	{
		// A button stays visible while its task is enabled, just in progress, or its child is
		// still animating back.
		return CurrentTask.enabled || CurrentTask.IsJustInProgress || !IsReturned();
	}
}
