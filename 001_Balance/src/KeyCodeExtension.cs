/*
 * Key code helpers: AllKeyCodes lists every key code except None, for polling which key is pressed.
 */
using System;
using System.Linq;
using UnityEngine;

public static class KeyCodeExtension
{
    public static readonly KeyCode[] AllKeyCodes = ((KeyCode[])Enum.GetValues(typeof(KeyCode)))
        .Where(code => code != KeyCode.None)
        .Distinct()
        .ToArray();
}
