/*
 * Holds serialized and runtime state for dialog and loot tooltips beside a character icon, with no
 * behaviour of its own.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CharacterIconContainer : MonoBehaviour
{
    private DialogTooltip dialogTooltip;

    private FindLootTooltip findLootTooltip;

    [SerializeField]
    private float dialogMovingBackTime = 100f;

    private Coroutine shiftCoroutine;
    private Vector3 startPos;
    private RectTransform dialogPos;
}
