/*
 * Ghost effect for a prop story event. Play runs from the base class Start, so all times count
 * from then. It fades the ghost and its light in, can switch the ghost's Animator to a single
 * animation, and in Time mode fades both out and destroys itself.
 */
using DG.Tweening;
using FullInspector;
using UnityEngine;

public class GhostObject : AttachToPropStoryEventPlayer
{
	[SerializeField]
	[Tooltip("Время, за которое появляется и исчезает призрак.")]
	private float fadeTime;
	[SerializeField, InspectorTooltip("Максимальная прозрачность призрака."), InspectorRange(0f, 1f)]
	private float fadeAppearanceScale;
	[SerializeField]
	private DisappearanceType disappearance;
	[SerializeField, InspectorTooltip("Время, через которое призрак начнёт исчезать. То есть время жизни призрака = этот параметр + fadeTime * 2."), InspectorShowIf("disappearance", DisappearanceType.Time)]
	private float disappearanceTime;
	[SerializeField]
	private bool useAnimation;
	[SerializeField, InspectorTooltip("Имя анимации, которую следует включить при появлении."), InspectorShowIf("useAnimation")]
	private CharacterInteractionAnimationsType animation;
	[SerializeField]
	private GameObject ghost;
	[SerializeField]
	private Light ghostLight;

	protected override void Play()
	{
		// The light's set intensity is saved before it is zeroed, so the tween brings it back up
		// to that value.
		var tempIntensity = ghostLight.intensity;
		ghostLight.intensity = 0;
		ghostLight.DOIntensity(tempIntensity, fadeTime);
		ghost.DOFade(fadeAppearanceScale, fadeTime);
		if (useAnimation)
		{
			var animator = ghost.GetComponent<Animator>();
			// Each listed bool is cleared except the one whose name equals animation.name.
			foreach (var state in B.gameSettings.tagSettings.TaskAnimationTypes)
			{
				animator.SetBool(state, state == animation.name);
			}
		}
		if (disappearance == DisappearanceType.Time)
		{
			Invoke("Disappear", disappearanceTime);
			// The fade-out starts at disappearanceTime and lasts fadeTime, so destruction comes as
			// it ends: with 5 and 1, the fade runs from 5 s to 6 s.
			Destroy(gameObject, disappearanceTime + fadeTime);
		}
	}

	private void Disappear()
	{
		ghost.DOFade(0, fadeTime);
		ghostLight.DOIntensity(0, fadeTime);
	}

	private enum DisappearanceType
	{
		Time,
		None
	}
}
