/*
 * Drives contour highlighting for a hero on top of ContourHighlighter. Hover turns the contour on
 * and off, except for fallen heroes and, on exit, for the selected hero. Each frame, Update turns
 * the contour off for heroes that can't be selected. Otherwise it casts the hero's capsule toward
 * the camera and shows a glow when a wall tile is in the way. The fadeOutShown flag makes the
 * first frame after a selection change turn the contour off once before wall checks start.
 */
using UnityEngine;

/// <summary>
/// Contour-highlight implementation for Heroes
/// </summary>
public class CharacterHighlight : ContourHighlighter
{
	private CapsuleCollider controller;
	private Hero character;
	private bool fadeOutShown;

	protected override void OnHighlightOn()
	{
		base.OnHighlightOn();

		if (character.IsFallen)
			return;

		SetContourOn();
	}

	protected override void OnHighlightOff()
	{
		base.OnHighlightOff();

		if (character.IsFallen || character.IsThisSelected)
			return;

		// When called through HightLightOff, IsMouseOver is already false here, so the timed lock
		// is cleared and the ContourOff below is not ignored.
		if (!IsMouseOver)
			contourByTime = false;

		SetContourOff();
	}

	public override void Init()
	{
		base.Init();
		// Update reads both fields, so Init has to run before the first Update.
		controller = GetComponent<CapsuleCollider>();
		character = GetComponent<Hero>();
	}

	void Start()
	{
		highlighter.occluder = true;
	}

	void Update()
	{
		if (!character.IsSelectable)
		{
			SetContourOff();
			return;
		}

		// Remain highlighted or highlighting on hero mouse over, return if not highlighted only
		if (Highlighted && !IsMouseOver || (contourByTime || character.IsFallen))
			return;

		// Camera rotation applied to back points from the hero toward the camera, so the cast
		// finds whatever stands between them.
		var backDirection = Camera.main.transform.rotation * Vector3.back;

		// Lower sphere centre of the capsule; for example, height 2 and radius 0.5 put it 0.5
		// below the collider centre.
		Vector3 ftop = controller.transform.position + controller.center;
		ftop.y -= (controller.height / 2 - controller.radius);

		Vector3 fend = controller.transform.position + controller.center;
		fend.y += (controller.height / 2 - controller.radius);

		var castHit = Physics.CapsuleCastAll(ftop, fend, controller.radius, backDirection);

		// The wall check runs only once fadeOutShown is true; on the first frame after a selection
		// change the loop body is skipped.
		for (int i = 0; i < castHit.Length && fadeOutShown; i++)
		{
			if (castHit[i].transform.gameObject.GetComponent<WallTile>() != null)
			{
				// A zero time means no timed lock; returning keeps the glow for this frame.
				ContourOn(B.gameSettings.visual.selection.SelectionGlow, 0f, B.gameSettings.visual.selection.HighlightCharacterFadeIn);
				return;
			}
		}

		// First pass after CharacterSelected cleared the flag: turn the contour off once, then
		// later frames go to the wall check or restore a selected hero's contour.
		if (!fadeOutShown)
		{
			SetContourOff();
			fadeOutShown = true;
		}
		else if (character.IsThisSelected)
			SetContourOn();
	}


	public void CharacterSelected(bool selected)
	{
		SetSeeThroughPermanentOn(selected);

		fadeOutShown = false;
		if (selected)
		{
			// Inside this branch selected is true, so this acts as a toggle: a contour already on,
			// or a hovered hero, gets it off, otherwise on.
			if (IsContourOn || IsMouseOver && selected != false)
				SetContourOff();
			else
				SetContourOn();
		}
		else if (IsMouseOver)
		{
			// Setting the flag here sends the next Update straight to the wall check.
			SetContourOn();
			fadeOutShown = true;
		}
	}

	/// <summary>
	/// Contour:ON by Heroes rules
	/// </summary>
	private void SetContourOn()
	{
		ContourOn(B.gameSettings.visual.selection.HighlightCharacterColor, B.gameSettings.visual.selection.HeroSelectedContourTime, B.gameSettings.visual.selection.HighlightCharacterFadeIn);
	}

	/// <summary>
	/// Same as above
	/// </summary>
	private void SetContourOff()
	{
		ContourOff(B.gameSettings.visual.selection.HeroSelectedContourTime, B.gameSettings.visual.selection.HighlightCharacterFadeOut);
	}
}
