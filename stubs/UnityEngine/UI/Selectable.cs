// Stand-in for UnityEngine.UI's controls: Selectable, ColorBlock, Button, Toggle, Slider,
// Dropdown and InputField. They hold their values and raise their events when a value changes;
// pointer events reach them only when called (nothing tracks a pointer here), and their look
// (colour tints, the dropdown's list) is not drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>The colours a control's target graphic is tinted with in each state.</summary>
    [Serializable]
    public struct ColorBlock
    {
        [SerializeField] private Color m_HighlightedColor;
        [SerializeField] private Color m_DisabledColor;

        public Color highlightedColor
        {
            get { return m_HighlightedColor; }
            set { m_HighlightedColor = value; }
        }

        public Color disabledColor
        {
            get { return m_DisabledColor; }
            set { m_DisabledColor = value; }
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public enum Transition
        {
            None,
            ColorTint,
        }

        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private ColorBlock m_Colors;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private bool m_Interactable = true;

        public Transition transition
        {
            get { return m_Transition; }
            set { m_Transition = value; }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        /// <summary>The graphic the transition changes.</summary>
        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        public Image image
        {
            get { return m_TargetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        /// <summary>Takes the graphic beside it as target when none is set, as Unity's editor does
        /// when the component is added.</summary>
        protected override void Awake()
        {
            if (m_TargetGraphic == null)
                m_TargetGraphic = GetComponent<Graphic>();
        }

        /// <summary>Interactable, and no enabled CanvasGroup at or above it forbids interaction.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                    if (group.enabled && !group.interactable)
                        return false;
            return true;
        }

        /// <summary>Makes this the current event system's selected object.</summary>
        public virtual void Select()
        {
            EventSystem system = EventSystem.current;
            if (system != null && !system.alreadySelecting)
                system.SetSelectedGameObject(gameObject);
        }

        /// <summary>A left press selects the control.</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable())
                Select();
        }

        /// <summary>A release would only end the pressed tint, which is not drawn.</summary>
        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
        }

        /// <summary>A left click on an active, interactable button raises onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
                m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField] private bool m_IsOn;

        /// <summary>Setting a new value raises onValueChanged with it.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>A left click on an active, interactable toggle flips isOn.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
                isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private RectTransform m_FillRect;
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        /// <summary>The rectangle that shows the filled part.</summary>
        public RectTransform fillRect
        {
            get { return m_FillRect; }
            set { m_FillRect = value; }
        }

        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                m_MinValue = value;
                this.value = m_Value;
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                m_MaxValue = value;
                this.value = m_Value;
            }
        }

        /// <summary>Kept between minValue and maxValue; a new value raises onValueChanged.</summary>
        public float value
        {
            get { return m_Value; }
            set
            {
                float old = m_Value;
                m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (m_Value != old)
                    m_OnValueChanged.Invoke(m_Value);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private List<string> m_Options = new List<string>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        /// <summary>The index of the chosen option, kept within the options; a new value raises
        /// onValueChanged.</summary>
        public int value
        {
            get { return m_Value; }
            set
            {
                int old = m_Value;
                m_Value = Mathf.Clamp(value, 0, Mathf.Max(0, m_Options.Count - 1));
                if (m_Value != old)
                    m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<string> options)
        {
            m_Options.AddRange(options);
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        /// <summary>Closes the list of options: it is never shown here.</summary>
        public void Hide()
        {
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

        /// <summary>The text, cut to characterLimit when that is above 0.</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                string text = value ?? "";
                m_Text = m_CharacterLimit > 0 && text.Length > m_CharacterLimit ? text.Substring(0, m_CharacterLimit) : text;
            }
        }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                text = m_Text;
            }
        }

        /// <summary>Raised with the text when editing ends; nothing edits the text here.</summary>
        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
        }
    }
}
