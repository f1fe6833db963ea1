/*
 * Groups visual tuning data into nested sections. These cover furniture shadows, camera frost,
 * selection and task colors, street prop frost and snow, and ambient lighting. Further sections
 * hold character icons and lights, tooltip timing and wrapping, task locator fades, blink effects
 * and string length limits. Most values are auto properties with private setters, so outside code
 * reads them but cannot assign them. Two sections compute values: FrozenSettings maps a room
 * temperature to a 0..1 transparency and inverts the warning time, and TooltipSettings turns a
 * character count into a clamped display time and wraps text at configured widths.
 */
using System;
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace Balance
{
	public class VisualSettings : BalanceObject<VisualSettings>
	{
		/// <summary>
		/// Shadow values that outside code can read but only this class can set.
		/// </summary>
		[Serializable]
		public class FurnitureShadows
		{
			public float opacity { get; private set; }

			public float lightPenetration { get; private set; }

			public int furnitureShadowLayer { get; private set; }
		}

		public class FrozenSettings
		{
			/// <summary>
			/// Private serialized field; outside code reaches it only through the inverted
			/// CameraAnomalyWarningTimeSec.
			/// </summary>
			[SerializeField]
			[InspectorTooltip("\u0412\u0440\u0435\u043c\u044f \u0432 \u0441\u0435\u043a\u0443\u043d\u0434\u0430\u0445, \u0437\u0430 \u043a\u043e\u0442\u043e\u0440\u043e\u0435 \u043d\u0430 \u043a\u0430\u043c\u0435\u0440\u0435 \u043f\u043e\u044f\u0432\u043b\u044f\u0435\u0442\u0441\u044f | \u0438\u0441\u0447\u0435\u0437\u0430\u0435\u0442 \u0432\u0438\u0437\u0443\u0430\u043b\u044c\u043d\u044b\u0439 \u044d\u0444\u0444\u0435\u043a\u0442 \u043a\u043e\u0433\u0434\u0430 \u0430\u043d\u043e\u043c\u0430\u043b\u0438\u044f \u043d\u0430\u043d\u043e\u0441\u0438\u0442 \u0443\u0440\u043e\u043d.")]
			private float CameraAnomalyWarningTime;

			[InspectorRange(0f, 1f)]
			[InspectorTooltip("\u041c\u0430\u043a\u0441\u0438\u043c\u0430\u043b\u044c\u043d\u043e\u0435 \u043f\u043e\u043a\u0440\u044b\u0442\u0438\u0435 \u043a\u0430\u043c\u0435\u0440\u044b \u043b\u044c\u0434\u043e\u043c.")]
			public float CameraFrozenMax { get; private set; }

			[InspectorTooltip("\u0415\u0441\u043b\u0438 \u0442\u0435\u043c\u043f\u0435\u0440\u0430\u0442\u0443\u0440\u0430 \u043a\u043e\u043c\u043d\u0430\u0442\u044b \u043d\u0438\u0436\u0435, \u043b\u0438\u0431\u043e \u0440\u0430\u0432\u043d\u0430 \u044d\u0442\u043e\u043c\u0443 \u0437\u043d\u0430\u0447\u0435\u043d\u0438\u044e, \u044d\u0444\u0444\u0435\u043a\u0442 \u0438\u043d\u0435\u044f \u0438 \u043b\u044c\u0434\u0430 \u043d\u0430 \u043a\u0430\u043c\u0435\u0440\u0435 \u043c\u0430\u043a\u0441\u0438\u043c\u0430\u043b\u0435\u043d.")]
			public float FrozenMinTemperature { get; private set; }

			[InspectorTooltip("\u0415\u0441\u043b\u0438 \u0442\u0435\u043c\u043f\u0435\u0440\u0430\u0442\u0443\u0440\u0430 \u043a\u043e\u043c\u043d\u0430\u0442\u044b \u0432\u044b\u0448\u0435, \u043b\u0438\u0431\u043e \u0440\u0430\u0432\u043d\u0430 \u044d\u0442\u043e\u043c\u0443 \u0437\u043d\u0430\u0447\u0435\u043d\u0438\u044e, \u044d\u0444\u0444\u0435\u043a\u0442 \u0438\u043d\u0435\u044f \u0438 \u043b\u044c\u0434\u0430 \u043d\u0430 \u043a\u0430\u043c\u0435\u0440\u0435 \u043e\u0442\u0441\u0442\u0443\u0442\u0432\u0443\u0435\u0442.")]
			public float FrozenMaxTemperature { get; private set; }

			[InspectorTooltip("\u0412\u0440\u0435\u043c\u044f, \u0437\u0430 \u043a\u043e\u0442\u043e\u0440\u043e\u0435 \u043a\u0430\u043c\u0435\u0440\u0430 \u0437\u0430\u043c\u0435\u0440\u0437\u0430\u0435\u0442 | \u043e\u0442\u043e\u0433\u0440\u0435\u0432\u0430\u0435\u0442\u0441\u044f.")]
			public float CameraFrozenTime { get; private set; }

			/// <summary>
			/// Returns the reciprocal of CameraAnomalyWarningTime: 0.5 gives 2 and 4 gives 0.25. A
			/// zero setting returns 1 instead of dividing by zero. It is hidden from the inspector
			/// because it is derived.
			/// </summary>
			[HideInInspector]
			public float CameraAnomalyWarningTimeSec
			{
				get
				{
					return (this.CameraAnomalyWarningTime != 0f) ? (1f / this.CameraAnomalyWarningTime) : 1f;
				}
			}

			/// <summary>
			/// Maps temperature linearly from FrozenMinTemperature (result 1) to
			/// FrozenMaxTemperature (result 0) and clamps outside that band. With min -20 and max
			/// 0, a temperature of -10 gives ratio 0.5 and result 0.5, -30 gives 1, and 5 gives 0.
			/// Min and max must differ; otherwise the division makes the ratio infinite or NaN.
			/// </summary>
			public float TransparanseByTemperature(float temperature)
			{
				float ratio = (temperature - this.FrozenMinTemperature) / (this.FrozenMaxTemperature - this.FrozenMinTemperature);
				return 1f - Mathf.Clamp01(ratio);
			}
		}

		[Serializable]
		public class Selection
		{
			public Color HighlightCharacterColor { get; private set; }

			public Color SelectionGlow { get; private set; }

			public Color LightGlow { get; private set; }

			public Color TargetPropContour { get; private set; }

			public Color TaskStarted { get; private set; }

			public Color TaskMiddled { get; private set; }

			public Color TaskCompleted { get; private set; }

			public Color HighlightColor { get; private set; }

			public Color StatMinColor { get; private set; }

			public Color StatMaxColor { get; private set; }

			public float HeroSelectedContourTime { get; private set; }

			public float HighlightCharacterFadeIn { get; private set; }

			public float HighlightCharacterFadeOut { get; private set; }
		}

		[Serializable]
		public class StreetProps
		{
			public Color Color { get; private set; }

			public Color FrostColor { get; private set; }

			public Vector3 SnowingDirection { get; private set; }

			public float SnowingMin { get; private set; }

			public float SnowingMax { get; private set; }

			public float BaseFrostFactor { get; private set; }

			public float FrostNormalScale { get; private set; }

			public Texture FrostAlbedo { get; private set; }

			public Texture FrostNormalMap { get; private set; }

			public bool changeInRuntime { get; private set; }
		}

		[Serializable]
		public class LightSettings
		{
			/// <summary>
			/// LightAmbient and DarkAmbient are limited to 0..1 in the inspector. Nothing here
			/// enforces that LightTimeScatterMin stays below LightTimeScatterMax.
			/// </summary>
			[InspectorRange(0f, 1f)]
			public float LightAmbient { get; private set; }

			[InspectorRange(0f, 1f)]
			public float DarkAmbient { get; private set; }

			public float LightTimeScatterMin { get; private set; }

			public float LightTimeScatterMax { get; private set; }

			public float WaitToSwitchOnFlashlightTime { get; private set; }

			public float SmoothAmbientTime { get; private set; }
		}

		public class CharacterSettings
		{
			public AssetRef<Sprite> DeadCharacterIcon { get; private set; }

			/// <summary>
			/// The run, walk and idle entries each pair a sprite reference with a float in one
			/// KeyValuePair, read and replaced as a whole.
			/// </summary>
			public KeyValuePair<AssetRef<Sprite>, float> RunCharacterIcon { get; private set; }

			public KeyValuePair<AssetRef<Sprite>, float> WalkCharacterIcon { get; private set; }

			public KeyValuePair<AssetRef<Sprite>, float> IdleCharacterIcon { get; private set; }

			public Vector3 frontLightPosition;

			public Vector3 backLightPosition;

			public Color frontLightColor;

			public Color backLightColor;
		}

		public class TooltipSettings
		{
			public float DialogFadeTime { get; private set; }

			public int MaxCharsInTooltipString { get; private set; }

			public int MaxCharsInDialogString { get; private set; }

			public int MaxCharsInCoinQTEString { get; private set; }

			public float AppearTime { get; private set; }

			public float HideAfterTime { get; private set; }

			public Vector2 CursorOffset { get; private set; }

			public Vector2Int IconDialogOffset { get; private set; }

			public Vector3 DialogOffset { get; private set; }

			public float MinDialogTime { get; private set; }

			public float MaxDialogTime { get; private set; }

			public float SecondsPerSymbol { get; private set; }

			/// <summary>
			/// Scales display time by length, then clamps it. With SecondsPerSymbol 0.05,
			/// MinDialogTime 1 and MaxDialogTime 5, 40 characters give 2, 10 characters give 1, and
			/// 200 give 5.
			/// </summary>
			public float PhraseTimeFromCharCount(int charCount)
			{
				return Mathf.Clamp(charCount * this.SecondsPerSymbol, this.MinDialogTime, this.MaxDialogTime);
			}

			/// <summary>
			/// Dialog text wraps at MaxCharsInDialogString and tooltip text at
			/// MaxCharsInTooltipString; both helpers pass false as the second argument of
			/// WrapStringByLength.
			/// </summary>
			public string WrapTextDialog(string text)
			{
				return text.WrapStringByLength(this.MaxCharsInDialogString, false);
			}

			public string WrapTextTooltip(string text)
			{
				return text.WrapStringByLength(this.MaxCharsInTooltipString, false);
			}
		}

		/// <summary>
		/// Plain fields with defaults of 0.3 for both fades and 0.1 for both appear delays.
		/// </summary>
		public class TaskLocators
		{
			public float fadeInTime = 0.3f;

			public float fadeOutTime = 0.3f;

			public float constAppearDelay = 0.1f;

			public float randomAppearDelay = 0.1f;
		}

		/// <summary>
		/// Uses public fields with defaults of 3 blinks, a 0.3 duration and a minimum of 0.
		/// UISettings holds similar blink values as read-only properties, with BlinkMinFade limited
		/// to 0..1.
		/// </summary>
		[Serializable]
		public class PropsInterfaceSettings
		{
			public float blinkMinValue;

			public int blinkTimes = 3;

			public float blinkDuration = 0.3f;
		}

		[Serializable]
		public class UISettings
		{
			public int BlinkTimes { get; private set; }

			public float BlinkDuration { get; private set; }

			[InspectorRange(0f, 1f)]
			public float BlinkMinFade { get; private set; }
		}

		[Serializable]
		public class Icons
		{
			public Sprite brokenTool;
		}

		/// <summary>
		/// Holds two character limits that are kept apart from the limits in TooltipSettings.
		/// </summary>
		[Serializable]
		public class MaxCharsInStringsForHieroglyphs
		{
			public int maxCharsInDescriptionString;

			public int maxCharsInLogString;
		}

		/// <summary>
		/// The first five sections are public fields; the rest are properties with private setters,
		/// so outside code can read them but not replace them.
		/// </summary>
		public FurnitureShadows furnitureShadows;

		public VisualSettings.Selection selection;

		public VisualSettings.StreetProps streetProps;

		public VisualSettings.TooltipSettings tooltip;

		public VisualSettings.TaskLocators taskLocators;

		public VisualSettings.FrozenSettings Frozen { get; private set; }

		public VisualSettings.LightSettings Light { get; private set; }

		public VisualSettings.CharacterSettings CharacterSetting { get; private set; }

		public VisualSettings.PropsInterfaceSettings PropsUISettings { get; private set; }

		public VisualSettings.UISettings UIsettings { get; private set; }

		public VisualSettings.Icons GameIcons { get; private set; }

		public VisualSettings.MaxCharsInStringsForHieroglyphs maxCharsInStringsForHieroglyphs { get; private set; }
	}
}
