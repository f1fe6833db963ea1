/*
 * Colour picker widget. Setting CurrentColor stores the colour and raises onValueChanged, which the
 * inspector wires to whatever the picker edits.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class ColorPicker : MonoBehaviour
{
    [Serializable]
    public class ColorChangedEvent : UnityEvent<Color>
    {
    }

    public ColorChangedEvent onValueChanged = new ColorChangedEvent();

    [SerializeField]
    private Color currentColor = Color.white;

    public Color CurrentColor
    {
        get { return currentColor; }
        set
        {
            currentColor = value;
            onValueChanged.Invoke(value);
        }
    }
}
