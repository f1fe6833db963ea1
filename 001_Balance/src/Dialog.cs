/*
 * Marks dialog windows as a Control type, adding no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class Dialog : Control
{
}
