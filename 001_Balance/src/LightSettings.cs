/*
 * UI controller that lets sliders and color pickers edit a directional light and the scene ambient
 * light at runtime. Start copies the current colors into both pickers, and the picker and slider
 * callbacks write values back. The toggle methods keep at most one picker open.
 */
using UnityEngine;
using UnityEngine.UI;

public class LightSettings : MonoBehaviour
{
	[SerializeField]
	private Light dirLight;

	[SerializeField]
	private Slider dirLightSlider;

	[SerializeField]
	private Text dirLightValue;

	[SerializeField]
	private ColorPicker dirLightPicker;

	[SerializeField]
	private Slider ambLightSlider;

	[SerializeField]
	private Text ambLightValue;

	[SerializeField]
	private ColorPicker ambLightPicker;

	/// <summary>
	/// Only the pickers are seeded; the sliders and value labels keep their scene values until
	/// first moved.
	/// </summary>
	private void Start()
	{
		ambLightPicker.CurrentColor = RenderSettings.ambientLight;
		dirLightPicker.CurrentColor = dirLight.color;
	}

	public void dirLightPickerAction(Color color)
	{
		dirLight.color = color;
	}

	public void ambLightPickerAction(Color color)
	{
		RenderSettings.ambientLight = color;
	}

	/// <summary>
	/// Applies the slider value as intensity and shows it with two decimals, so 1.234 displays as
	/// 1.23.
	/// </summary>
	public void DirLightChanged(float value)
	{
		dirLight.intensity = value;
		dirLightValue.text = value.ToString("0.00");
	}

	public void AmbLightChanged(float value)
	{
		RenderSettings.ambientIntensity = value;
		ambLightValue.text = value.ToString("0.00");
	}

	/// <summary>
	/// Opening one picker closes the other; closing one leaves the other as it was.
	/// </summary>
	public void OnOffAmbLightPicker()
	{
		ambLightPicker.gameObject.SetActive(!ambLightPicker.gameObject.activeSelf);
		if (ambLightPicker.gameObject.activeSelf)
		{
			dirLightPicker.gameObject.SetActive(false);
		}
	}

	public void OnOffDirLightPicker()
	{
		dirLightPicker.gameObject.SetActive(!dirLightPicker.gameObject.activeSelf);
		if (dirLightPicker.gameObject.activeSelf)
		{
			ambLightPicker.gameObject.SetActive(false);
		}
	}
}
